/*
 * Shows a nullable date either as plain label text or in a read-only gray Entry, with IsJustLabel
 * choosing which of the two is visible. Whenever Date changes, both children get the same
 * formatted text. The format is Variables.DateTimeFormat when IsDateTime is true and
 * Variables.DateFormat otherwise, so switching between label and entry needs no reformatting.
 * TextColor styles only the label, and the entry stays gray.
 */
using System;
using RalriVio.Globals;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace RalriVio.Controls
{
    public class DateTimeView : StackLayout
    {
        /// <summary>
        /// The format is picked from IsDateTime at the moment Date changes, so setting IsDateTime
        /// before Date gives both children the intended format. A null Date blanks both children.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DateTimeView), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var dateTimeView = bindable as DateTimeView;
            if (newValue != null)
            {
                if (dateTimeView.IsDateTime)
                {
                    dateTimeView.label.Text = string.Format(Variables.DateTimeFormat, (DateTime)newValue);
                    dateTimeView.entry.Text = string.Format(Variables.DateTimeFormat, (DateTime)newValue);
                }
                else
                {
                    dateTimeView.label.Text = string.Format(Variables.DateFormat, (DateTime)newValue);
                    dateTimeView.entry.Text = string.Format(Variables.DateFormat, (DateTime)newValue);
                }
            }
            else
            {
                dateTimeView.label.Text = "";
                dateTimeView.entry.Text = "";
            }
        });

        /// <summary>
        /// Applies the color to the label only.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(DateTimeView), Color.Black, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var dateTimeView = bindable as DateTimeView;
            if (dateTimeView == null)
            {
                return;
            }
            dateTimeView.label.TextColor = (Color)newValue;
        });

        /// <summary>
        /// True shows the label at size 14 and hides the entry. False shows the entry, hides the
        /// label and sets the label back to size 15.
        /// </summary>
        public static readonly BindableProperty IsJustLabelProperty = BindableProperty.Create(nameof(IsJustLabel), typeof(bool), typeof(DateTimeView), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var dateTimeView = bindable as DateTimeView;
            if (dateTimeView == null)
            {
                return;
            }
            if ((bool)newValue)
            {
                dateTimeView.label.FontSize = 14;
                dateTimeView.label.IsVisible = true;
                dateTimeView.entry.IsVisible = false;
            }
            else
            {
                dateTimeView.label.FontSize = 15;
                dateTimeView.label.IsVisible = false;
                dateTimeView.entry.IsVisible = true;
            }
        });

        /// <summary>
        /// Reformats only the label from the current Date. When Date is null there is nothing to
        /// format, so it returns early.
        /// </summary>
        public static readonly BindableProperty IsDateTimeProperty = BindableProperty.Create(nameof(IsDateTime), typeof(bool), typeof(DateTimeView), false, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var dateTimeView = bindable as DateTimeView;
            if (dateTimeView == null || dateTimeView.Date == null)
            {
                return;
            }
            if ((bool)newValue)
            {
                dateTimeView.label.Text = string.Format(Variables.DateTimeFormat, dateTimeView.Date);
            }
            else
            {
                dateTimeView.label.Text = string.Format(Variables.DateFormat, dateTimeView.Date);
            }
        });

        public DateTime? Date
        {
            // The getter returns the stored value as DateTime?.
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public bool IsJustLabel
        {
            get => (bool)GetValue(IsJustLabelProperty);
            set => SetValue(IsJustLabelProperty, value);
        }

        public bool IsDateTime
        {
            get => (bool)GetValue(IsDateTimeProperty);
            set => SetValue(IsDateTimeProperty, value);
        }

        /// <summary>
        /// Created once in the constructor. The property callbacks write into these directly.
        /// </summary>
        Label label;
        Entry entry;
        public DateTimeView()
        {
            // The label starts hidden and the entry visible, the same layout that IsJustLabel
            // false gives. The label style is looked up in the application resources under the key
            // TextStyle, so that key must exist.
            label = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false,
            };
            // Read-only, so the entry only displays the formatted date.
            entry = new Entry
            {
                IsReadOnly = true,
                TextColor = Color.Gray
            };
            Spacing = 0;
            Children.Add(label);
            Children.Add(entry);
        }
    }
}
