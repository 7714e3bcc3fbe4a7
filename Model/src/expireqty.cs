/*
 * Pairs one expiry date with a decimal quantity.
 */
using System;

namespace Model
{
    public class expireqty
    {
        public DateTime expire { get; set; }
        public decimal qty { get; set; }
    }
}
