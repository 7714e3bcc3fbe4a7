/*
 * Formats a sale voucher detail as promotion text through SaleManager.GetPromotionString, passing
 * the binding parameter along when it is a PromotionLabel.
 */
using System;
using RalriVio.Globals;
using RalriVio.Models;
using Xamarin.Forms;

namespace RalriVio.Converters
{
    public class PromoFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is null)
                return null;

            // Any other parameter becomes null, and the as cast below passes a value that is not a
            // sale_voucher_detail on as null.
            var lbl = parameter is PromotionLabel ? (PromotionLabel)parameter : null;

            var pro  = SaleManager.GetPromotionString(value as Model.sale_voucher_detail, lbl);
        
            return pro;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back only reports whether any text is present.
            if(value!=null)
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
