/*
 * A Frame subclass that adds one two-way bindable string, BackgroundColorHexCode, which holds a
 * hex color text with a preset default. The class itself never reads it.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyFrame : Frame
    {
        public static readonly BindableProperty BackgroundColorValueProperty =
        BindableProperty.Create(nameof(BackgroundColorHexCode),
                 returnType: typeof(string),
                 declaringType: typeof(MyFrame), "#e6e6e6", BindingMode.TwoWay);

        public string BackgroundColorHexCode
        {
            get => (string)GetValue(BackgroundColorValueProperty);
            set => SetValue(BackgroundColorValueProperty, value);
        }

        public MyFrame()
        {

        }
    }
}
