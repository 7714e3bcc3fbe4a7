/*
 * Per-branch limits for an item: minimum, maximum, reorder level, availability and a note. The key
 * is itemid plus branchid, so each branch has one row per item.
 */
using System;

namespace Model
{
    public class item_branch_limit
    {
        [ParentKey]
        [PrimaryKey]
        public virtual Guid itemid { get; set; }

        [PrimaryKey]
        [ForeignKey]
        public virtual Guid branchid { get; set; }
        public decimal minqty { get; set; }
        public decimal maxqty { get; set; }
        public decimal reorder { get; set; }
        public bool available { get; set; }
        public string note { get; set; }
    }
}
