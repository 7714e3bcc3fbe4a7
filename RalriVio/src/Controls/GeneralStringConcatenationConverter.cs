using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    /// <summary>
    /// Joins the texts of a MultiBinding's values into one text ("A - B"); empty values are left
    /// out.
    /// </summary>
    public class GeneralStringConcatenationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Join(" - ", (values ?? new object[0]).Select(v => v?.ToString()).Where(t => !string.IsNullOrWhiteSpace(t)));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
