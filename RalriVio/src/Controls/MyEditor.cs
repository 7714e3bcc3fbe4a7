/*
 * An Editor that takes the CustomEditorFont application style on construction. It also carries an
 * IsValid flag, default true, which it stores but does not act on itself.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyEditor : Editor
    {
        public static readonly BindableProperty IsValidProperty =
          BindableProperty.Create(propertyName: nameof(IsValid),
                                  returnType: typeof(bool),
                                  declaringType: typeof(Entry),
                                  defaultValue: true,
                                  defaultBindingMode: BindingMode.OneWay);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public MyEditor()
        {
            // Application.Current must hold this resource key before an instance is built.
            Style = (Style)Application.Current.Resources["CustomEditorFont"];
        }
    }
}
