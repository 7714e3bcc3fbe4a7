/*
 * A demand amount offer with an active window, a price reference, per-item lines carrying a
 * quantity and discount, and the branches it applies to. Items and branches sit in Ignore-marked
 * arrays and correspond to demand_amount_item and demand_amount_branch rows, each keyed by
 * demandid plus itemid or branchid.
 */
using System;

namespace Model
{
    public class demand_amount : common_field
    {
        public demand_amount()
        {
            this.demand_amount_items = new demand_amount_item[] { };
            this.demand_amount_branches = new Guid[] { };
        }

        [PrimaryKey()]
        public virtual Guid demandid { get; set; } = Guid.NewGuid();
        public string name { get; set; } = "";
        public int? priceid { get; set; } = null;
        public bool creditnote { get; set; } = false;
        public bool active { get; set; } = false;
        /// <summary>
        /// active_from and active_to both default to today's date at midnight.
        /// </summary>
        public DateTime active_from { get; set; } = System.DateTime.Today;
        public DateTime active_to { get; set; } = System.DateTime.Today;
        public bool show_public { get; set; } = false;

        [Ignore()]
        public virtual demand_amount_item[] demand_amount_items { get; set; } = new demand_amount_item[] { };
        [Ignore()]
        public virtual Guid[] demand_amount_branches { get; set; } = new Guid[] { };
	}


    public class demand_amount_branch
	{
        [PrimaryKey()]
        [ParentKey()]
        public Guid demandid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.NewGuid();
	}
    public class demand_amount_item
    {
        [PrimaryKey()]
        [ParentKey()]
        public Guid demandid { get; set; } = Guid.NewGuid();
        /// <summary>
        /// A two-part key, so an item appears at most once per demand.
        /// </summary>
        [PrimaryKey()]
        [ForeignKey()]
        public Guid itemid { get; set; } = Guid.NewGuid();
        public decimal qty { get; set; } = 0M;
        public decimal discount { get; set; } = 0M;
    }
}
