/*
 * Holds two sqlite-net row types keyed on itemid, whose overrides pass through to the base
 * storage. ItemWarehouseBalance adds its Warehouse object; ItemBalanceRemaining adds the item
 * name, item code and sub-group name for display.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class ItemWarehouseBalance : Model.item_warehouse_balance
    {
        [PrimaryKey]
        public override Guid itemid { get => base.itemid; set => base.itemid = value; }
        public Warehouse warehouse { get; set; }
    }
    public class ItemBalanceRemaining : Model.item_balance_remaining
    {
        [PrimaryKey]
        public override Guid itemid { get => base.itemid; set => base.itemid = value; }
        public string item_d_name { get; set; }
        public string item_code { get; set; }
        public string subgroupname { get; set; }
    }
}
