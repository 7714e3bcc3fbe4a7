/*
 * Holds only the parent and costing relation fields of an item, keyed by itemid, with the same
 * names and types as on item.
 */
using System;

namespace Model
{
    public class item_unit_conversion : common_field
    {
        [PrimaryKey]
        public virtual Guid itemid { get; set; }

        //relation for master
        [ForeignKey]
        public Guid? parent_itemid { get; set; }
        public decimal parent_require_qty { get; set; }


        //relation for costing
        [ForeignKey]
        public Guid? costing_itemid { get; set; }
        public decimal costing_require_qty { get; set; }
        public int? costing_sorting_no { get; set; }
    }
}
