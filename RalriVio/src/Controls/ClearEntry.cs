/*
 * Entry styled with CustomEntryFont and black text, carrying a bindable IsClearBtnVisible flag.
 * The flag only stores its value: its change handler is empty, so anything that acts on it must
 * read it or bind to it.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class ClearEntry : Entry
    {
        public static readonly BindableProperty IsClearBtnVisibleProperty =
            BindableProperty.Create(
                propertyName: nameof(IsClearBtnVisible),
                returnType: typeof(bool),
                declaringType: typeof(ClearEntry),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                });

        public bool IsClearBtnVisible
        {
            get { return (bool)GetValue(IsClearBtnVisibleProperty); }
            set { SetValue(IsClearBtnVisibleProperty, value); }
        }

        public ClearEntry()
        {
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
            TextColor = Color.Black;
        }
    }
}
