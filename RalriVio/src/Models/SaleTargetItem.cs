/*
 * Item entry of a sale target: an ItemSync with group and subgroup names and a display name built
 * from its own item fields.
 */
using RalriVio.Globals;
using SQLite;

namespace RalriVio.Models
{
    public class SaleTargetItem : Models.ItemSync
    {
        public string itemname
        {
            get => Functions.GenerateItemName(item_name, unit, color, size);
            set { }
        }

        public string group_name { get; set; }
        public string subgroup_name { get; set; }
    }
}
