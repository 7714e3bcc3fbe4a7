/*
 * Reads, inserts and deletes the cash-receive rows of purchase vouchers through the shared SQLite
 * connection in Variables.SQLiteConn. Rows are picked by voucher id, either one id with a bound
 * parameter or many ids with an IN list built as text.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class PurchaseVoucherCashReceive
    {
        public static async Task<List<Models.PurchaseVoucherCashReceive>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseVoucherCashReceive>().ToListAsync();
        }

        public static async Task<List<Models.PurchaseVoucherCashReceive>> GetAsync(Guid voucherid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherCashReceive>("SELECT * FROM PurchaseVoucherCashReceive WHERE voucherid=?",voucherid);

        }


        public static async Task<List<Models.PurchaseVoucherCashReceive>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            // Each Guid is quoted in its default text form, so rows match only where voucherid is
            // stored as that same text. An empty sequence gives IN (), which SQLite treats as
            // matching no rows.
            var cmd = string.Format("SELECT * FROM PurchaseVoucherCashReceive WHERE voucherid IN ({0})", string.Join(",", voucherids.Select(i => "'" + i + "'")));
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherCashReceive>(cmd);
        }

        public static async Task Insert(IEnumerable<Models.PurchaseVoucherCashReceive>cashReceives)
        {
            // The true argument makes sqlite-net insert the whole batch inside one transaction.
            await Variables.SQLiteConn.InsertAllAsync(cashReceives,true);
        }


        public static async Task Delete(Guid voucherid)
        {
            // The DELETE is sent through QueryAsync and the returned list is thrown away.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherCashReceive>("DELETE FROM PurchaseVoucherCashReceive WHERE voucherid=?", voucherid); ;
        }
    }
}
