/*
 * A Button subclass with an empty constructor that adds no behavior.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyButton : Button
    {
        public MyButton()
        {

        }
    }
}
