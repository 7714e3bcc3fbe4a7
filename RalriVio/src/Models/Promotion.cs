/*
 * Promotion row keyed on promotionid, with its item and branch id arrays left out of the
 * sqlite-net mapping and read-only display strings for the limit and the quantity.
 */
using System;
using SQLite;
using RalriVio.Globals;
using Xamarin.Forms.Shapes;

namespace RalriVio.Models
{
    public class Promotion : Model.promotion
    {
        [PrimaryKey]
        public override Guid promotionid { get => base.promotionid; set => base.promotionid = value; }

        [Ignore]
        public override Guid[] promotion_items { get => base.promotion_items; set => base.promotion_items = value; }
        [Ignore]
        public override Guid[] promotion_branches { get => base.promotion_branches; set => base.promotion_branches = value; }
        public string promo_value { get; set; }
        public string f_pro_limit => Functions.GetNumberFormattedString(pro_limit, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        /// <summary>
        /// A null fq_qty gives an empty string; otherwise, like f_pro_limit, the value is formatted
        /// with the default currency's decimal places.
        /// </summary>
        public string f_fq_qty => fq_qty != null ? Functions.GetNumberFormattedString(fq_qty.Value, Functions.GetDecimalPlace(Variables.DefaultCurrencyId)): "";
    }
}
