/*
 * Wraps an EntryValid and a red error label in a vertical stack to make a text field with length
 * validation. Typing in the inner entry copies the new text into the bindable Text property and
 * raises this control's TextChanged. Setting Text pushes the value into the inner entry, and each
 * non-null change of Text reruns IsValid. IsValid sets the inner entry's IsValid flag and picks
 * the error message. An inverse-bool binding shows the label exactly when that flag is false.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class MyEntry : StackLayout
    {
        private readonly Label errorLabel;
        /// <summary>
        /// Exposed so callers can reach the inner entry directly; its IsValid flag drives the error
        /// label.
        /// </summary>
        public EntryValid Entry;
        public static readonly BindableProperty WarningTypeProperty
         = BindableProperty.Create(nameof(WarningType), typeof(string), typeof(MyEntry), default(string), BindingMode.OneWay);

        public static readonly BindableProperty MaxWarningProperty
         = BindableProperty.Create(nameof(MaxWarning), typeof(string), typeof(MyEntry), default(string), BindingMode.OneWay);

        /// <summary>
        /// When false, IsValid leaves the inner entry's flag unchanged and only returns it.
        /// </summary>
        public static readonly BindableProperty CheckValidProperty
          = BindableProperty.Create(nameof(CheckValid), typeof(bool), typeof(MyEntry), true, BindingMode.OneWay);

        public static readonly BindableProperty MinProperty
          = BindableProperty.Create(nameof(Min), typeof(int), typeof(MyEntry), 0, BindingMode.OneWay);

        public static readonly BindableProperty MaxProperty
         = BindableProperty.Create(nameof(Max), typeof(int), typeof(MyEntry), 0, BindingMode.OneWay);

        /// <summary>
        /// Two-way by default, so bindings receive what the user types; a null new value skips
        /// revalidation.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(MyEntry),
            defaultValue: default(string),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var var = bindable as MyEntry;
                if (newValue != null)
                {
                    var.Text = newValue?.ToString();
                    var.IsValid();
                }
            },
            defaultBindingMode: BindingMode.TwoWay);

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// Forwards the inner entry's old and new text as this control's own TextChanged event,
        /// with this control as sender.
        /// </summary>
        private static void OnTextChanged(BindableObject bindable, string oldValue, string newValue)
        {
            (bindable as MyEntry)?.TextChanged?.Invoke(bindable, new TextChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Lets outside code flag an error that the length rules cannot see. Any change reruns
        /// IsValid, so the CustomWarning message can appear or be hidden.
        /// </summary>
        public static readonly BindableProperty IsErrorProperty = BindableProperty.Create(
            propertyName: nameof(IsError),
            returnType: typeof(bool),
            declaringType: typeof(MyEntry),
            defaultValue: false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var var = bindable as MyEntry;
                if (var != null)
                {
                    var.IsValid();
                }
            },
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CustomWarningProperty
            = BindableProperty.Create(nameof(CustomWarning), typeof(string), typeof(MyEntry), default(string), BindingMode.TwoWay);


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); Entry.Text = value; }
        }

        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public string CustomWarning
        {
            get { return (string)GetValue(CustomWarningProperty); }
            set { SetValue(CustomWarningProperty, value); }
        }

        public string WarningType
        {
            get { return (string)GetValue(WarningTypeProperty); }
            set { SetValue(WarningTypeProperty, value); }
        }

        public string MaxWarning
        {
            get { return (string)GetValue(MaxWarningProperty); }
            set { SetValue(MaxWarningProperty, value); }
        }

        public bool CheckValid
        {
            get { return (bool)GetValue(CheckValidProperty); }
            set { SetValue(CheckValidProperty, value); }
        }

        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public MyEntry()
        {

            Entry = new EntryValid()
            {
                Text = Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Null text from the inner entry is ignored, so Text keeps its last value in that
            // case.
            Entry.TextChanged += (sd, er) =>
            {
                if (er.NewTextValue != null)
                {
                    Text = er.NewTextValue;
                    OnTextChanged(this, er.OldTextValue, er.NewTextValue);
                }
            };
            Thickness margins = new Thickness();
            if (Device.RuntimePlatform == Device.iOS)
            {
                margins = new Thickness(5, 0, 0, 0);
            }
            else
            {
                // Outside iOS, a negative top margin of 7 pulls the error label up towards the
                // entry.
                margins = new Thickness(5, -7, 0, 0);
            }

            errorLabel = new Label()
            {
                TextColor = Color.Red,
                Margin = margins
            };

            // The binding's source is the inner entry and the converter inverts IsValid, so the
            // label is visible only while the entry is invalid. Its text is left as it was when
            // the entry turns valid again.
            errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "IsValid", Converter = (IValueConverter)Application.Current.Resources["InverseBoolConverter"], Source = Entry, Mode = BindingMode.TwoWay });

            Children.Add(Entry);
            Children.Add(errorLabel);
        }

        public bool IsValid()
        {
            if (CheckValid)
            {
                var textLength = Text?.Length ?? 0;
                // With Max above 0, the length must lie between Min and Max. With Max of 0, the
                // second test (textLength >= 0) always holds, so only Min applies. Example: Min 3,
                // Max 10 and a 12-character text give valid false.
                var valid = Min <= textLength && (Max > 0
                    ? textLength <= Max : textLength >= Max);
                Entry.IsValid = valid && !IsError;
                if (!Entry.IsValid)
                {
                    // Length errors take priority: 2 characters with Min 3 shows WarningType, and
                    // 12 with Max 10 shows MaxWarning. CustomWarning is considered only when the
                    // length passes.
                    if (!valid)
                    {
                        if (textLength < Min)
                            errorLabel.Text = WarningType;
                        else if (textLength > Max)
                        {
                            errorLabel.Text = MaxWarning;
                        }
                    }

                    if (valid)
                    {
                        if (IsError)
                        {
                            errorLabel.Text = CustomWarning;
                        }
                    }
                }
            }
            // Returns the flag just computed, or the entry's previous flag when CheckValid is
            // false.
            return Entry.IsValid;
        }

    }

}
