/*
 * Purchase request line keyed on prdetailid, with an unmapped Item and group names for display.
 */
using System;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.Models
{
    public class PurchaseRequestDetail : Model.purchase_request_detail
    {
        [PrimaryKey]
        public Guid prdetailid { get; set; }
        [Ignore]
        public Item item { get; set; }
        public decimal item_price { get; set; }
        /// <summary>
        /// The name comes from this row's item_name, color and size, but the unit comes from item,
        /// which is null when item is unset; assignments are discarded.
        /// </summary>
        public string itemname { get => Functions.GenerateItemName(this.item_name, item?.unit, this.color, this.size); set { } }

        public string item_group_name { get; set; }
        public string item_subgroup_name { get; set; }
    }
}
