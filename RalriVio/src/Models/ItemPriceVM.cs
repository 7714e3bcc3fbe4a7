/*
 * Plain holder of an item's price for one priceid; itemid is virtual, so subclasses can override
 * it.
 */
using System;

namespace RalriVio.Models
{
    public class ItemPriceVM
    {
        public virtual Guid itemid { get; set; }
        public int priceid { get; set; }
        public decimal price { get; set; }
    }
}
