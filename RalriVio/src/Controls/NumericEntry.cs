/*
 * Keeps a decimal NumberValue and the entry's text in step in both directions. The TextChanged
 * handler parses typed text into NumberValue. A NumberValue set from code or a binding is
 * formatted back into Text with FormatString or a currency format. The internalChanged flag marks
 * each side's write so the other side ignores the echo. Focusing shows the raw number, and leaving
 * reformats it when FormatString is set.
 */
using System;
using RalriVio.Globals;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class NumericEntry : EntryValid
    {
        /// <summary>
        /// Raised by the NumberValue callback before its guard check, so it fires for every change,
        /// including those that come from typing.
        /// </summary>
        public event EventHandler<decimal> NumberValueChanged;
        private bool internalChanged;

        private bool isSetBackgroundColor;
        /// <summary>
        /// Plain property that raises PropertyChanged under its own name; nothing here reads it.
        /// </summary>
        public bool IsSetBackgroundColor
        {
            get { return isSetBackgroundColor; }
            set 
            {
                isSetBackgroundColor = value;
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty FormatStringProperty =
            BindableProperty.Create(
                propertyName: nameof(FormatString),
                returnType: typeof(string),
                declaringType: typeof(NumericEntry),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ct = bindable as NumericEntry;
                    if (!string.IsNullOrWhiteSpace(newValue?.ToString()))
                    {
                        // Unlike the NumberValue callback, this writes Text with internalChanged
                        // false, so TextChanged parses the formatted string back into NumberValue.
                        // Example: "{0:N2}" and 1234.5 give "1,234.50" under an en-US culture.
                        ct.Text = string.Format(newValue?.ToString(), ct.NumberValue);
                    }
                    else
                    {
                        // The escaped braces make a result R of GetCurrencyFormat(0) into the
                        // composite format "{0:R}".
                        ct.Text = string.Format($"{{0:{Model.functions.GetCurrencyFormat(0)}}}", ct.NumberValue);
                    }
                });
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public static readonly BindableProperty NumberValueProperty =
            BindableProperty.Create(
                propertyName: "NumberValue",
                returnType: typeof(decimal),
                declaringType: typeof(NumericEntry),
                defaultValue: decimal.Zero,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var ct = bindable as NumericEntry;
                    ct.NumberValueChanged?.Invoke(bindable, (decimal)newValue);

                    if (ct.internalChanged)
                        return;

                    // While the flag is set, the TextChanged raised by this write returns at once,
                    // so the formatted text is not parsed back.
                    ct.internalChanged = true;
                    if (!string.IsNullOrWhiteSpace(ct.FormatString))
                    {
                        ct.Text = string.Format(ct.FormatString, (decimal)newValue);
                    }
                    else
                    {
                        ct.Text = string.Format($"{{0:{Model.functions.GetCurrencyFormat(0)}}}", (decimal)newValue);
                    }
                    ct.internalChanged = false;
                });
        public decimal NumberValue
        {
            get { return (decimal)GetValue(NumberValueProperty); }
            set { SetValue(NumberValueProperty, value); }
        }

        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += NumericEntry_TextChanged;

            Focused += NumericEntry_Focused;
            Unfocused += NumericEntry_Unfocused;
        }

        private void NumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (internalChanged)
                return;

            // Cleared text maps to zero. The flag keeps the NumberValue callback from writing "0"
            // back, so the box stays empty.
            if (e.NewTextValue == "")
            {
                internalChanged = true;
                NumberValue = decimal.Zero;
                internalChanged = false;

                return;
            }
            // TryParse leaves result at 0 when the cleaned text is not a number, so such input
            // sets NumberValue to 0 while the typed text stays.
            decimal.TryParse(e.NewTextValue.RemoveAlphabetsFromString(), out var result);
            internalChanged = true;
            NumberValue = result;
            internalChanged = false;
        }

        private void NumericEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.FormatString))
            {
                this.Text = string.Format(this.FormatString, this.NumberValue);
            }
        }

        private void NumericEntry_Focused(object sender, FocusEventArgs e)
        {
            // Shows the stored NumberValue as a bare number for editing, rather than re-reading
            // the formatted text, which may be rounded or carry symbols.
            this.Text = this.NumberValue.ToString();
        }
    }
}
