/*
 * A view that carries two one-way bindable properties, a foreground Color and a string Source, and
 * has no drawing code of its own. FilePickerFrame uses it for its trash and back icons, giving an
 * image file name and a tint.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class IconView : View
    {
        public static readonly BindableProperty ForegroundProperty =
          BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), default(Color), BindingMode.OneWay);

        public Color Foreground
        {
            get
            {
                return (Color)GetValue(ForegroundProperty);
            }

            set
            {
                base.SetValue(ForegroundProperty, value);
            }
        }

        /// <summary>
        /// Source is a plain string, such as "trash.png", not an ImageSource.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
           BindableProperty.Create(nameof(Source), typeof(string), typeof(IconView), null, BindingMode.OneWay);

        public string Source
        {
            get
            {
                return (string)GetValue(SourceProperty);
            }

            set
            {
                base.SetValue(SourceProperty, value);
            }
        }
    }
}
