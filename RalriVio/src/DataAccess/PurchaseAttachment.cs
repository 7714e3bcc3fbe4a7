/*
 * Reads, inserts and deletes purchase attachment rows, which are grouped by voucherid, on the
 * shared SQLite connection. Single-voucher reads and deletes bind the id as a parameter, while
 * GetByVoucherIdAsync fetches several vouchers in one query.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace RalriVio.DataAccess
{
    public class PurchaseAttachment
    {
        public static async Task<List<Models.PurchaseAttachment>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseAttachment>().ToListAsync();
        }

        public static async Task<List<Models.PurchaseAttachment>> GetAsync(Guid voucherid)
        {
             return await Variables.SQLiteConn.QueryAsync<Models.PurchaseAttachment>("SELECT * FROM PurchaseAttachment WHERE voucherid=?", voucherid);
        }

        /// <summary>
        /// Each Guid is written in its quoted string form and the results are joined with commas,
        /// so ids a and b give IN ('a','b'). This matches only when voucherid is stored as that
        /// same text.
        /// </summary>
        public static async Task<List<Models.PurchaseAttachment>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            var sql = $"SELECT * FROM PurchaseAttachment WHERE voucherid IN ({string.Join(",", voucherids.Select(i => $"'{i.ToString()}'"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseAttachment>(sql);
        }

        public static async Task Insert(IEnumerable<Models.PurchaseAttachment> expires)
        {
            await Variables.SQLiteConn.InsertAllAsync(expires);
        }

        public static async Task Delete(Guid voucherid)
        {
            // The DELETE runs through QueryAsync, and the returned list is discarded.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseAttachment>("DELETE FROM PurchaseAttachment WHERE voucherid=?", voucherid);
        }
    }
}
