/*
 * Colors text from a boolean flag: true shows black and false shows the color given as the binding
 * parameter; converting back treats black as true and any other color as false.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class SyncColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter falls back to black before the casts below can throw.
            if (value == null || parameter == null)
            {
                return Color.Black;
            }

            Color red = (Color)parameter;

            if ((bool)value)
            {
                return Color.Black;
            }
            else
            {
                return red;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((Color)value == Color.Black)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
