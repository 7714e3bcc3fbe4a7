/*
 * Price type row whose branches array is left out of the sqlite-net table mapping.
 */
using System;
using Model;
using SQLite;
using IgnoreAttribute = SQLite.IgnoreAttribute;

namespace RalriVio.Models
{
    public class PriceType : price_type
    {
        [Ignore]
        public override Guid[] branches { get => base.branches; set => base.branches = value; }
    }
}
