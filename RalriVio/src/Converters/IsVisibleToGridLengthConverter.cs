/*
 * Converts a visibility flag into a grid row or column size: true gives a star size weighted by
 * the parameter, and false collapses the track to zero absolute units.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class IsVisibleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            try
            {
                // Defaults to one star, but a non-numeric parameter makes TryParse write 0, so
                // "abc" yields a zero-star size while "2" yields two stars.
                double returnSize = 1;
                if (parameter != null)
                {
                    double.TryParse(parameter.ToString(), out returnSize);
                }

                if (value != null)
                {
                    return (bool)value ? new GridLength(returnSize, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a value that is not a bool, returns null instead of
                // throwing.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            return null;
        }
    }
}
