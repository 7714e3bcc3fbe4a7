/*
 * A demand discount offer with one discount figure on the header, an active window, a price
 * reference, the items it covers with a quantity each, and the branches it applies to. Its item
 * and branch arrays are Ignore-marked and correspond to demand_discount_item and
 * demand_discount_branch rows keyed by demandid plus itemid or branchid.
 */
using System;

namespace Model
{
    public class demand_discount : common_field
    {
        public demand_discount()
        {
            this.demand_discount_items = new demand_discount_item[] { };
            this.demand_discount_branches = new Guid[] { };
        }

        [PrimaryKey()]
        public virtual Guid demandid { get; set; } = Guid.NewGuid();
        public string name { get; set; } = "";
        /// <summary>
        /// Unlike demand_amount, the discount sits on the header, and item rows carry only qty.
        /// </summary>
        public decimal discount { get; set; } = 0M;
        public int? priceid { get; set; } = null;
        public bool creditnote { get; set; } = false;
        public bool active { get; set; } = false;
        public DateTime active_from { get; set; } = System.DateTime.Today;
        public DateTime active_to { get; set; } = System.DateTime.Today;
        public bool show_public { get; set; } = false;

        [Ignore()]
        public virtual demand_discount_item[] demand_discount_items { get; set; } = new demand_discount_item[] { };

        [Ignore()]
        public virtual Guid[] demand_discount_branches { get; set; } = new Guid[] { };

    }


    public class demand_discount_branch
    {
        [PrimaryKey()]
        [ParentKey()]
        public Guid demandid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.NewGuid();
    }
    public class demand_discount_item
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
    }
}
