/*
 * Promotion line with buy and gift Item objects kept out of sqlite-net; buy_itemname and
 * gift_itemname are rebuilt on each read, passing nulls to Functions.GenerateItemName when an item
 * is unset, and ignore assignments.
 */
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class Promotion2Item : Model.promotion2_item
    {
        [SQLite.Ignore]
        public Item buy_item { get; set; }
        [SQLite.Ignore]
        public Item gift_item { get; set; }
        public string buy_itemname { get => Functions.GenerateItemName(buy_item?.item_name, buy_item?.unit, buy_item?.color, buy_item?.size); set { } }
        public string gift_itemname { get => Functions.GenerateItemName(gift_item?.item_name, gift_item?.unit, gift_item?.color, gift_item?.size); set { } }
        public string promo_value { get; set; }
    }
}
