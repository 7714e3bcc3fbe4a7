/*
 * One item line of a sale_discount. discountid is its parent key, and it holds the same discount
 * and discount_amount pair as sale_customer_item_discount.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_discount_item: common_field
    {
        [PrimaryKey]
        public virtual System.Guid discountitemid { get; set; }
        [ParentKey]
        public System.Guid discountid { get; set; }
        [ForeignKey]
        public System.Guid itemid { get; set; }
        public decimal discount { get; set; }
        public decimal discount_amount { get; set; }
    }
}
