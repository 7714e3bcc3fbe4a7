/*
 * Flattens an item with its group and sub-group names and a set of prices.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class item_price_info
    {
        public Guid itemid { get; set; }
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string unit { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public string brand { get; set; }

        public Guid? groupid { get; set; }
        public string group_name { get; set; }
        public string group_remark { get; set; }

        public Guid? subgroupid { get; set; }
        public string subgroupname { get; set; }
        public string imgurl { get; set; }

        public bool has_pro { get; set; }
        public string pro_type { get; set; }
        public decimal pro_value { get; set; }

        /// <summary>
        /// Keyed by an int, the same type as item_price.priceid. No constructor creates it, so it
        /// is null until assigned.
        /// </summary>
        public Dictionary<int,decimal> item_prices { get; set; }
    }
}
