/*
 * An Entry that applies the CustomEntryFont application style when it is constructed.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyCustomEntry : Entry
    {
        public MyCustomEntry()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
        }
    }
}
