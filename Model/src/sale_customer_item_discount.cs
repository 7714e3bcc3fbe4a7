/*
 * A per-customer, per-item discount, held as both a rate-style discount and a discount_amount.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_customer_item_discount
    {
        public System.Guid customerid { get; set; }
        public System.Guid itemid { get; set; }
        public decimal discount { get; set; }
        public decimal discount_amount { get; set; }
    }

    /// <summary>
    /// Adds the discountid the item discount came from.
    /// </summary>
    public class customer_item_discount : sale_customer_item_discount
    {
        public System.Guid discountid { get; set; }
    }
}
