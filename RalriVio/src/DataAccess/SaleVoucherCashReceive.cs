/*
 * Reads, inserts and deletes cash-receipt rows of sale vouchers in SQLite through the shared
 * connection in Variables.SQLiteConn. Rows are grouped by voucherid, so callers fetch or clear the
 * receipts of one voucher, or fetch those of several vouchers in one query.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class SaleVoucherCashReceive
    {
        /// <summary>
        /// Returns every row in the table, unfiltered.
        /// </summary>
        public static async Task<List<Models.SaleVoucherCashReceive>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.SaleVoucherCashReceive>().ToListAsync();
        }
        public static async Task<List<Models.SaleVoucherCashReceive>> GetAsync(Guid voucherid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>("SELECT * FROM SaleVoucherCashReceive WHERE voucherid=?", voucherid);
        }
        /// <summary>
        /// Quotes each Guid's string form into an IN list, so two ids give IN ('id1','id2') and one
        /// query covers all vouchers.
        /// </summary>
        public static async Task<List<Models.SaleVoucherCashReceive>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            var query = $"SELECT * FROM SaleVoucherCashReceive WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i + "'"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>(query);
        }
        /// <summary>
        /// Passing true makes sqlite-net run all inserts inside one transaction.
        /// </summary>
        public static async Task Insert(IEnumerable<Models.SaleVoucherCashReceive> cashReceives)
        {
            await Variables.SQLiteConn.InsertAllAsync(cashReceives, true);
        }

        /// <summary>
        /// Runs the DELETE through QueryAsync and ignores the returned list; all receipts of the
        /// voucher are removed.
        /// </summary>
        public static async Task Delete(Guid voucherid)
        {
            await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherCashReceive>("DELETE FROM SaleVoucherCashReceive WHERE voucherid=?", voucherid);
        }
    }
}
