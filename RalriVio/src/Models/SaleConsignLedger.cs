/*
 * Consign ledger row that carries its linked item and builds a display name from it.
 */
using SQLite;
using RalriVio.Globals;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class SaleConsignLedger : Model.sale_consign_ledger 
    {
        [Ignore]
        public Models.Item item { get; set; }

        /// <summary>
        /// When item is null, all four name parts passed to GenerateItemName are null.
        /// </summary>
        public string itemname
        {
            get => Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
            set { }
        }
    }
}
