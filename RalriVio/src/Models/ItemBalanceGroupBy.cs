/*
 * List of ItemBalance rows under a group_name heading; the constructor copies the given rows into
 * the list and sets the name, which cannot change afterwards.
 */
using System.Collections.Generic;

namespace RalriVio.Models
{
    public class ItemBalanceGroupBy : List<ItemBalance>
    {
        public string group_name { get; private set; }

        public ItemBalanceGroupBy(string name, IEnumerable<ItemBalance> itemBalances)
            : base(itemBalances)
        {
            this.group_name = name;
        }
    }
}
