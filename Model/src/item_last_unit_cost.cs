/*
 * Pairs an item with one cost value.
 */
using System;

namespace Model
{
    public class item_last_unit_cost
    {
        public Guid itemid { get; set; }
        public decimal cost { get; set; }
    }
}
