/*
 * Per-customer item discount row holding its linked item, from which itemname is built; a null
 * item yields null name parts.
 */
using SQLite;
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class SaleCustomerItemDiscount : Model.sale_customer_item_discount
    {
        [Ignore]
        public Models.Item item { get; set; }

        public string itemname
        {
            get => Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
            set { }
        }
    }
}
