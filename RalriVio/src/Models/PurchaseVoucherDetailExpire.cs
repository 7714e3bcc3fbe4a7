/*
 * Expiry entry of a purchase line, inheriting every member unchanged.
 */
using SQLite;

namespace RalriVio.Models
{
    public class PurchaseVoucherDetailExpire : Model.purchase_voucher_detail_expire
    {
    }
}
