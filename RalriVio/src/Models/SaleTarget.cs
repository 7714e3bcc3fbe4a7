/*
 * Sale target row with an extra type_string value held outside the base.
 */
using SQLite;

namespace RalriVio.Models
{
    public class SaleTarget : Model.sale_target
    {
        public string type_string { get; set; }
    }
}
