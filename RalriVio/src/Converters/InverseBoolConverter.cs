/*
 * Negates a boolean in both directions, so one converter serves two-way bindings; a null or
 * non-bool value makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
