/*
 * An Entry that styles itself from the CustomEntryFont application resource when created and
 * carries three bindable flags. The flags are only stored here and nothing in this class reacts to
 * them. Their effect comes from whatever reads them, such as MyEntry, which sets IsValid and binds
 * an error label's visibility to it.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class EntryValid : Entry
    {
        /// <summary>
        /// Defaults to true, so a new entry counts as valid until something sets it false.
        /// </summary>
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(propertyName: nameof(IsValid),
                                    returnType: typeof(bool),
                                    declaringType: typeof(Entry),
                                    defaultValue: true,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsSelectAllOnFocusProperty =
            BindableProperty.Create(propertyName: nameof(IsSelectAllOnFocus),
                                    returnType: typeof(bool),
                                    declaringType: typeof(Entry),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IsClearBtnVisibleProperty =
         BindableProperty.Create(propertyName: nameof(IsClearBtnVisible),
                                 returnType: typeof(bool),
                                 declaringType: typeof(EntryValid),
                                 defaultValue: false,
                                 defaultBindingMode: BindingMode.OneWay);

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
        public bool IsSelectAllOnFocus
        {
            get { return (bool)GetValue(IsSelectAllOnFocusProperty); }
            set { SetValue(IsSelectAllOnFocusProperty, value); }
        }

        public bool IsClearBtnVisible
        {
            get { return (bool)GetValue(IsClearBtnVisibleProperty); }
            set { SetValue(IsClearBtnVisibleProperty, value); }
        }

        public EntryValid()
        {
            // The resource is read through Application.Current, so the application and this style
            // key must exist before any instance is built.
            Style = (Style)Application.Current.Resources["CustomEntryFont"];
        }
    }
}
