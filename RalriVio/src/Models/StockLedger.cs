/*
 * Adds item-name text to stock ledger rows and formatted price to item history rows, and groups
 * history rows under a transaction-type label.
 */
using System.Collections.Generic;
using Model;
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class StockLedger : stock_ledger
    {
        /// <summary>
        /// Not mapped to a column, so code must set item after a row is read; until then itemname
        /// is built from null arguments.
        /// </summary>
        [SQLite.Ignore]
        public Item item { get; set; }
        public string itemname
        {
            get => Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
            set { }
        }
    }

    public class ItemHistory : Model.report.item_history
    {
        public int dec_place { get; set; }
        public string f_price
        {
            // dec_place is 0 until set, and currid comes from the inherited history row.
            get => Functions.GetNumberFormattedString(price, dec_place, currid);
        }
    }

    public class StockLedgerGroupBy : List<ItemHistory>
    {
        public string trans_type { get; private set; }

        public StockLedgerGroupBy(string type, IEnumerable<ItemHistory> item_Histories) : base(item_Histories)
        {
            trans_type = type;
        }
    }
}
