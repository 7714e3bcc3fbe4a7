/*
 * Demand amount record keyed in SQLite by demandid; its branch and item arrays and price type are
 * not mapped. Each DemandAmountItem builds itemname on read from its item's name, unit, color and
 * size.
 */
using System;

namespace RalriVio.Models
{
    public class DemandAmount : Model.demand_amount
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid demandid { get => base.demandid; set => base.demandid = value; }

        [SQLite.Ignore]
        public override Guid[] demand_amount_branches { get => base.demand_amount_branches; set => base.demand_amount_branches = value; }

        [SQLite.Ignore]
        public override Model.demand_amount_item[] demand_amount_items { get => base.demand_amount_items; set => base.demand_amount_items = value; }

        [SQLite.Ignore]
        public PriceType price_type { get; set; }
    }

    public class DemandAmountBranch : Model.demand_amount_branch
    {

    }

    public class DemandAmountItem : Model.demand_amount_item
    {
        [SQLite.Ignore]
        public Item item { get; set; }
        /// <summary>
        /// With item null every argument passed is null; the empty setter discards writes.
        /// </summary>
        public string itemname { get => Globals.Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size); set { } }
    }
}
