/*
 * Reads, bulk-inserts and deletes the expiry entries of purchase-voucher lines, keyed by voucher
 * id, for use by PurchaseVoucherDetail.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class PurchaseVoucherDetailExpire
    {
        public static async Task<List<Models.PurchaseVoucherDetailExpire>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            // Several vouchers are matched at once by quoting each Guid's default text form into
            // an IN list. An empty set of ids matches no rows.
            var cmd = string.Format("SELECT * FROM PurchaseVoucherDetailExpire WHERE voucherid IN ({0})", string.Join(",", voucherids.Select(i => "'" + i + "'")));
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetailExpire>(cmd);

        }

        public static async Task Insert(IEnumerable<Models.PurchaseVoucherDetailExpire> expires)
        {
            await Variables.SQLiteConn.InsertAllAsync(expires,true);
        }

        public static async Task Delete(Guid voucherid)
        {
            // This deletes every expiry entry of the voucher across all its lines.
            // PurchaseVoucherDetail.Insert calls it before inserting the replacements.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetailExpire>("DELETE FROM PurchaseVoucherDetailExpire WHERE voucherid=?", voucherid); ;
        }
    }
}
