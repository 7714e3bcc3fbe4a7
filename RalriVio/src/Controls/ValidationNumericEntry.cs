/*
 * A numeric entry with an error label beneath it that keeps a decimal NumberValue in two-way sync
 * with the typed text. Typing parses the text into NumberValue. Setting NumberValue from outside
 * rewrites the text with FormatString, or "{0:N0}" when that is blank. The shared internalChanged
 * flag stops each direction from echoing back into the other. On focus the text shows the raw
 * value for editing, and on unfocus it is reformatted. Validate runs Rules against the current
 * text and shows the first failing rule's message, while IsValid drives the entry's valid state
 * and the error label.
 */
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Controls
{ 
    public class ValidationNumericEntry : StackLayout
    {


        public static readonly BindableProperty FormatStringProperty =
            BindableProperty.Create(
                nameof(FormatString),
                typeof(string),
                typeof(ValidationNumericEntry),
                null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Changing the format re-parses the entry's current text (null counts as "0",
                    // text that fails to parse becomes 0) and rewrites it. That Text assignment is
                    // not guarded by internalChanged, so TextChanged also parses the new text back
                    // into NumberValue.
                    var control = ((ValidationNumericEntry)bindable);
                    decimal.TryParse(control.entry.Text ?? "0", out decimal decimalValue);

                    var format = newValue?.ToString();
                    if (!string.IsNullOrWhiteSpace(format))
                    {
                        control.entry.Text = string.Format(format, decimalValue);
                    }
                    else
                    {
                        control.entry.Text = string.Format("{0:N0}", decimalValue);
                    }
                });

        public static readonly BindableProperty NumberValueProperty =
            BindableProperty.Create(
                nameof(NumberValue),
                typeof(decimal),
                typeof(ValidationNumericEntry),
                decimal.Zero,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = ((ValidationNumericEntry)bindable);

                    // NumberValueChanged fires for every change, including those that come from
                    // typing, because it runs before the guard; only outside changes reach the
                    // reformatting below.
                    control.NumberValueChanged?.Invoke(bindable, (decimal)newValue);

                    // Set while TextChanged is pushing typed text in, so the text the user typed
                    // is left as it is rather than rewritten.
                    if (control.internalChanged)
                        return;

                    // Raised so that the Text assignment below, which fires TextChanged, does not
                    // parse the formatted string back into NumberValue.
                    control.internalChanged = true;

                    if (!string.IsNullOrWhiteSpace(control.FormatString))
                    {
                        control.entry.Text = string.Format(control.FormatString, (decimal)newValue);
                    }
                    else
                    {
                        control.entry.Text = string.Format("{0:N0}", (decimal)newValue);
                    }

                    control.internalChanged = false;
                });

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(
                 nameof(ErrorText),
                 typeof(string),
                 typeof(ValidationNumericEntry),
                 null,
                 propertyChanged: (bindable, oldValue, newValue) =>
                 {
                     var control = ((ValidationNumericEntry)bindable);
                     control.errorLabel.Text = newValue?.ToString();
                 });

        public static readonly BindableProperty CustomBindingObjectProperty =
            BindableProperty.Create(
                nameof(CustomBindingObject), typeof(object), typeof(ValidationNumericEntry), null);

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(
            nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(ValidationNumericEntry), TextAlignment.End,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                {
                    // Forwards the alignment to the inner entry; the default is End.
                    if (newValue is TextAlignment textAlignment)
                    {
                        var control = (ValidationNumericEntry)bindable;
                        control.entry.HorizontalTextAlignment = textAlignment;
                    }
                }
            });

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
            nameof(IsReadOnly), typeof(bool), typeof(ValidationNumericEntry), false,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                {
                    if (newValue is bool isReadOnly)
                    {
                        var control = (ValidationNumericEntry)bindable;
                        control.entry.IsReadOnly = isReadOnly;
                    }
                }
            });

        public event System.EventHandler<decimal> NumberValueChanged;
        public event EventHandler<FocusEventArgs> NumericEntryFocused;

        readonly Label errorLabel;
        readonly EntryValid entry;

        /// <summary>
        /// Re-entrancy guard shared by TextChanged and the NumberValue handler. It is set only
        /// around one synchronous assignment and cleared right after.
        /// </summary>
        bool internalChanged;
        bool isValid;

        public List<ValidationRule> Rules { get; set; }

        /// <summary>
        /// Not a bindable property: the setter raises PropertyChanged itself, pushes the state to
        /// the inner entry, and shows the error label only when the value is false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }

            set
            {
                isValid = value;
                entry.IsValid = isValid;
                errorLabel.IsVisible = !isValid;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Định dạng text trả về
        /// </summary>
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// Giá trị
        /// </summary>
        public decimal NumberValue
        {
            get { return (decimal)GetValue(NumberValueProperty); }
            set { SetValue(NumberValueProperty, value); }
        }

        /// <summary>
        /// Thông báo lỗi mặc định
        /// </summary>
        public string ErrorText
        {
            get { return GetValue(ErrorTextProperty)?.ToString(); }
            set { SetValue(ErrorTextProperty, value); }
        }

        public object CustomBindingObject
        {
            get => GetValue(CustomBindingObjectProperty);
            set { SetValue(CustomBindingObjectProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ValidationNumericEntry()
        {
            // HorizontalTextAlignment is read before anything sets it, so the entry starts with
            // the bindable default, End.
            entry = new EntryValid
            {
                Keyboard = Keyboard.Numeric,
                IsSelectAllOnFocus = true,
                HorizontalTextAlignment = HorizontalTextAlignment
            };

            errorLabel = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false,
                Margin = new Thickness(2, 0, 0, 5),
                Style = (Style)Application.Current.Resources["TextStyle"],
                LineBreakMode = LineBreakMode.CharacterWrap
            };

            Rules = new List<ValidationRule>();

            Spacing = 5;
            Padding = 0;
            Children.Add(entry);
            Children.Add(errorLabel);

            VerticalOptions = LayoutOptions.FillAndExpand;

            //Events
            entry.TextChanged += NumericEntry_TextChanged;
            entry.Focused += NumericEntry_Focused;
            entry.Unfocused += NumericEntry_Unfocused;

           
        }

        void NumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (internalChanged)
                return;

            // Empty text maps straight to zero without parsing.
            if (e.NewTextValue == "")
            {
                internalChanged = true;
                NumberValue = decimal.Zero;
                internalChanged = false;
                return;
            }

            // Text that does not parse, such as "12a" or whitespace, leaves result at 0.
            // NumberValue then becomes 0 while the entry keeps showing what was typed.
            decimal.TryParse(e.NewTextValue, out decimal result);

            internalChanged = true;
            NumberValue = result;
            internalChanged = false;
        }

        void NumericEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // With a blank FormatString the text stays as typed; "{0:N0}" is not applied on
            // unfocus.
            if (!string.IsNullOrWhiteSpace(FormatString))
            {
                entry.Text = string.Format(FormatString, NumberValue);
            }
        }

        /// <summary>
        /// Strips formatting for editing: "1,234" becomes "1234", shown from NumberValue rather
        /// than re-read from the displayed text.
        /// </summary>
        void NumericEntry_Focused(object sender, FocusEventArgs e)
        {
            entry.Text = NumberValue.ToString();
            // Raised after the text has been swapped to the raw value, so subscribers see the
            // editable form.
            NumericEntryFocused?.Invoke(sender, e);
        }


        /// <summary>
        /// Focus vào entry
        /// </summary>
        public void FocusTextBox()
        {
            entry.Focus();
        }

        /// <summary>
        /// The entered number (NumberValue), under the name the payment pages use.
        /// </summary>
        public decimal Number => NumberValue;

        /// <summary>
        /// Shows the message under the entry, marks it invalid, focuses it and vibrates the device
        /// (where it can), so the user sees which value to correct.
        /// </summary>
        public void AlertMessageAndVibrate(string message)
        {
            errorLabel.Text = message;
            IsValid = false;
            FocusTextBox();
            // Any failure from the vibration call is swallowed; the message, invalid state and
            // focus are already in place.
            try
            {
                Xamarin.Essentials.Vibration.Vibrate(100);
            }
            catch { }
        }

        /// <summary>
        /// Kiểm tra nếu entry vi phạm các quy tắt xác thực và hiển thị thông báo
        /// </summary>
        public bool Validate()
        {
            // Rules run in list order and stop at the first failure, and an empty list always
            // passes. Each rule sees the displayed text, which may be formatted after unfocus, not
            // NumberValue.
            foreach (var rule in Rules)
            {
                var isRepect = rule.Rule(entry.Text);

                if (!isRepect)
                {
                    // A rule without its own message falls back to ErrorText.
                    if (!string.IsNullOrWhiteSpace(rule.ErrMsg))
                    {
                        errorLabel.Text = rule.ErrMsg;
                    }
                    else
                    {
                        errorLabel.Text = ErrorText;
                    }
                    IsValid = isRepect;
                    return false;
                }
            }

            IsValid = true;
            return true;
        }
    }
}
