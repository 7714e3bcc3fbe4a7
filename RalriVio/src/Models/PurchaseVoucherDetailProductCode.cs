/*
 * Product code of a purchase line, inheriting every member unchanged.
 */
using SQLite;

namespace RalriVio.Models
{
    public class PurchaseVoucherDetailProductCode : Model.purchase_voucher_detail_product_code
    {
    }
}
