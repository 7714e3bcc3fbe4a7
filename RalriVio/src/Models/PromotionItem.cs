/*
 * Promotion item row whose display name is built on each read from its unmapped Item, passing
 * nulls when item is unset.
 */
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class PromotionItem : Model.promotion_item
    {
        [SQLite.Ignore]
        public Item item { get; set; }
        public string itemname { get => Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size); set { } }
    }
}
