/*
 * Same shape as the demand amount model but for discounts: keyed by demandid, with arrays and
 * price type unmapped, and the discount shown as text.
 */
using RalriVio.Globals;
using System;

namespace RalriVio.Models
{
    public class DemandDiscount : Model.demand_discount
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid demandid { get => base.demandid; set => base.demandid = value; }

        [SQLite.Ignore]
        public override Guid[] demand_discount_branches { get => base.demand_discount_branches; set => base.demand_discount_branches = value; }

        [SQLite.Ignore]
        public override Model.demand_discount_item[] demand_discount_items { get => base.demand_discount_items; set => base.demand_discount_items = value; }

        [SQLite.Ignore]
        public PriceType price_type { get; set; }

        /// <summary>
        /// Formats with Variables.DiscountPercentDecPlace instead of a currency's places, e.g.
        /// discount 5 goes in as (5, DiscountPercentDecPlace).
        /// </summary>
        public string f_discount { get => Functions.GetNumberFormattedString(discount, Variables.DiscountPercentDecPlace); }
    }

    public class DemandDiscountBranch : Model.demand_discount_branch
    {
    }

    public class DemandDiscountItem : Model.demand_discount_item
    {
        [SQLite.Ignore]
        public Item item { get; set; }
        /// <summary>
        /// A null item gives null arguments; writes are ignored.
        /// </summary>
        public string itemname { get => Globals.Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size); set { } }
    }
}
