/*
 * Sale pricing shapes. sale_item_price holds one item's quantity, price, discounts and amount.
 * sale_item_group holds quantity, discount and line amount for an optional group.
 * purchased_group_item pairs a set of groups with item_info rows.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class sale_item_price
    {
        public string currid { get; set; }
        public Guid itemid { get; set; }
        public decimal qty { get; set; }
        public decimal price { get; set; }
        public decimal discount { get; set; }
        public decimal dis_plus { get; set; }
        public decimal amount { get; set; }
    }

    public class sale_item_group
    {
        public string currid { get; set; }
        public Guid? groupid { get; set; }
        public decimal qty { get; set; }
        public decimal discount_amount { get; set; }
        public decimal lineamount { get; set; }
    }

    public class purchased_group_item
    {
        public IEnumerable<item_group> item_groups { get; set; }
        public IEnumerable<item_info> items { get; set; }
    }
}
