using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    /// <summary>
    /// True when the value is empty (null or a blank text), the reverse of showing a part only
    /// when it has a value.
    /// </summary>
    public class ReverseEmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
