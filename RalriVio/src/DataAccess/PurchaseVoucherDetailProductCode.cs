/*
 * Reads, bulk-inserts and deletes the product codes of purchase-voucher lines, keyed by voucher
 * id. PurchaseVoucherDetail uses it both to attach codes to loaded lines and to replace them on
 * save.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RalriVio.Models;
using RalriVio.Globals;
using Xamarin.Forms;

namespace RalriVio.DataAccess
{
    public class PurchaseVoucherDetailProductCode
    {
        public static async Task<List<Models.PurchaseVoucherDetailProductCode>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            // One query covers all requested vouchers through an IN list of quoted Guid strings.
            // No ids means no rows.
            var cmd = string.Format("SELECT * FROM PurchaseVoucherDetailProductCode WHERE voucherid IN ({0})", string.Join(",", voucherids.Select(i => "'" + i + "'")));
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetailProductCode>(cmd);
        }

        public static async Task Insert(IEnumerable<Models.PurchaseVoucherDetailProductCode> productCodes)
        {
            // The true argument makes sqlite-net insert the whole batch inside one transaction.
            await Variables.SQLiteConn.InsertAllAsync(productCodes,true);
        }

        public static async Task Delete(Guid voucherid)
        {
            // This removes the codes of every line of the voucher at once.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetailProductCode>("DELETE FROM PurchaseVoucherDetailProductCode WHERE voucherid=?", voucherid); ;
        }
    }
}
