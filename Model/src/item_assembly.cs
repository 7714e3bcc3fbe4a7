/*
 * Links an item to a component a_itemid with quantity a_qty. The two ids together form the key.
 */
using System;

namespace Model
{
    public class item_assembly
    {
        [PrimaryKey]
        [ForeignKey]
        public Guid itemid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public Guid a_itemid { get; set; }
        public decimal a_qty { get; set; }
    }
}
