using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    /// <summary>
    /// True when the value is set (not null), e.g. to show a part only when it has something to
    /// act on.
    /// </summary>
    public class ReverseNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
