/*
 * Stores product codes of sale voucher detail lines in SQLite, read and cleared by voucherid.
 * Besides the batch lookup used by SaleVoucherDetail, it can return the codes of every voucher
 * that SaleVoucher.GetSaleVoucherAsync yields.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class SaleVoucherDetailProductCode
    {
        public static async Task<List<Models.SaleVoucherDetailProductCode>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            var query = $"SELECT * FROM SaleVoucherDetailProductCode WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i + "'"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>(query);
        }
        /// <summary>
        /// Works in two steps: loads vouchers from SaleVoucher.GetSaleVoucherAsync, then selects
        /// codes whose voucherid is among theirs, quoted into an IN list the same way as
        /// GetByVoucherIdAsync.
        /// </summary>
        public static async Task<List<Models.SaleVoucherDetailProductCode>> GetOfflineProductCodeAsync()
        {
            var vouchers = await SaleVoucher.GetSaleVoucherAsync();
            var voucherids = vouchers.Select(d => d.voucherid);
            var query = $"SELECT * FROM SaleVoucherDetailProductCode WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i + "'"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>(query);
        }
        public static async Task Insert(IEnumerable<Models.SaleVoucherDetailProductCode> productCodes)
        {
            await Variables.SQLiteConn.InsertAllAsync(productCodes, true);
        }
        /// <summary>
        /// Removes all codes of one voucher; SaleVoucherDetail.Insert calls it before inserting the
        /// replacement set.
        /// </summary>
        public static async Task Delete(Guid voucherid)
        {
            await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetailProductCode>("DELETE FROM SaleVoucherDetailProductCode WHERE voucherid=?", voucherid);
        }
    }
}
