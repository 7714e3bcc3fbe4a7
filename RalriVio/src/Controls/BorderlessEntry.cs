/*
 * Entry whose look comes entirely from the app's CustomEntryFont style resource.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
        }
    }
}
