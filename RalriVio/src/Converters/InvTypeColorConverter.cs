/*
 * Turns a type code string into a display color: only "r" maps to IndianRed and any other code
 * gives null, while converting back gives "r" for IndianRed and "s" for every other color.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class InvTypeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            var type = value as string;

            switch(type)
            {
                case "r":
                    return Color.IndianRed;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            // Unboxing throws when the value is null or not a Color.
            var color = (Color)value;

            if(color == Color.IndianRed)
            {
                return "r";
            }
            else
            {
                return "s";
            }
        }
    }
}
