/*
 * Adds nothing to Model.item_price; it only gives the type a name in RalriVio.Models.
 */
using SQLite;

namespace RalriVio.Models
{
    public class ItemPrice : Model.item_price
    {
    }
}
