/*
 * Stores expiry entries of sale voucher detail lines in SQLite, read and cleared by voucherid.
 * SaleVoucherDetail uses it to attach expiries to loaded lines and to replace a voucher's expiries
 * after inserting its lines.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class SaleVoucherDetailExpire
    {
        /// <summary>
        /// Returns expiries for all given vouchers in one query; callers match them to lines by
        /// voucherid and detailno.
        /// </summary>
        public static async Task<List<Models.SaleVoucherDetailExpire>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            var query = $"SELECT * FROM SaleVoucherDetailExpire WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i + "'"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailExpire>(query);
        }
        public static async Task Insert(IEnumerable<Models.SaleVoucherDetailExpire> expires)
        {
            await Variables.SQLiteConn.InsertAllAsync(expires, true);
        }
        public static async Task Delete(Guid voucherid)
        {
            await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailExpire>("DELETE FROM SaleVoucherDetailExpire WHERE voucherid=?", voucherid);
        }
    }
}
