/*
 * Models sale targets. A sale_target header has an active window and a ttype char. It owns tiers
 * (sale_target_detail, each with a sale amount and an award), plus branch and item link rows keyed
 * by targetid. The remaining classes are read shapes: sale_target_query flattens a tier with its
 * header fields, sale_target_award pairs the current and next tier with the actual sold amount,
 * and sale_target_item_result pages item rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_target: common_field
    {
        public sale_target()
        {
            // All three arrays start empty, so a new target has no tiers, branches or items rather
            // than null ones.
            sale_target_details = new sale_target_detail[]    {};
            branches = new Guid[] { } ;
            items = new Guid[] { };
        }

        [PrimaryKey]
        public System.Guid targetid { get; set; }
        public string name { get; set; }
        public bool active { get; set; }
        public DateTime active_from { get; set; }
        public DateTime active_to { get; set; }
        public Char ttype { get; set; } 

        [Ignore]
        public virtual sale_target_detail[] sale_target_details{get;set;}
        [Ignore]
        public virtual Guid[] branches { get; set; }     
        [Ignore]
        public virtual Guid[] items { get; set; }
    }

    public class sale_target_detail
    {
        [PrimaryKey]
        public System.Guid targetlimitid { get; set; }
        /// <summary>
        /// Links the tier to its header by value; unlike the branch and item rows, it carries no
        /// key attribute.
        /// </summary>
        public System.Guid targetid { get; set; }
        public decimal sale_amount { get; set; }
        public string award { get; set; }
        public string imgurl { get; set; }
    }
    public class sale_target_branch
    {
        [PrimaryKey]
        [ParentKey]
        public Guid targetid { get; set; }
        [PrimaryKey]
        public Guid  branchid { get; set; }
    }

    public class sale_target_item
    {
        [PrimaryKey]
        [ParentKey]
        public virtual Guid targetid { get; set; }
        [PrimaryKey]
        public virtual Guid itemid { get; set; }
    }
    /// <summary>
    /// Inherits the tier fields and adds the header's ttype, name and active window, so one object
    /// carries both levels.
    /// </summary>
    public class sale_target_query: sale_target_detail
    {
        public char ttype { get; set; }
        public string target_name { get; set; }
        public DateTime active_from { get; set; }
        public DateTime active_to { get; set; }

    }

    public class sale_target_award
    {
        public string target_name { get; set; }
        public decimal actual_sold_amount { get; set; }
        /// <summary>
        /// Both award and next_award are tier objects, and either is null unless set.
        /// </summary>
        public sale_target_detail award { get; set; }
        public sale_target_detail next_award { get; set; }
    }
    public class sale_target_item_result
    {
        public int total { get; set; }
        /// <summary>
        /// total and page_count are plain ints; items uses the item type, which is not defined
        /// here.
        /// </summary>
        public int page_count { get; set; }
        public IEnumerable<item> items { get; set; }
    }
}
