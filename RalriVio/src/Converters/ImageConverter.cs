/*
 * Maps a boolean binding to one of two bundled images, checked for true and unchecked for false,
 * and maps back by comparing the image with the checked one.
 */
using System;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws when the bound value is null or not a bool.
            if ((bool)value)
            {
                return ImageSource.FromFile("checked.png");
            }
            else
            {
                return ImageSource.FromFile("uncheck.png");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Equals(ImageSource.FromFile("checked.png")))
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
