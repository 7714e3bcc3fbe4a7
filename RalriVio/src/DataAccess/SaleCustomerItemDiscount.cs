/*
 * Reads and bulk-inserts the per-customer item discount rows in the SaleCustomerItemDiscount table
 * through the shared SQLite connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleCustomerItemDiscount
    {
        public static async Task<List<Models.SaleCustomerItemDiscount>> GetAsync() =>
            await Variables.SQLiteConn.Table<Models.SaleCustomerItemDiscount>().ToListAsync();

        /// <summary>
        /// Returns every discount row for the given customer, as an empty list when it has none.
        /// </summary>
        public static async Task<List<Models.SaleCustomerItemDiscount>> GetAsync(Guid customerid) =>
            await Variables.SQLiteConn.QueryAsync<Models.SaleCustomerItemDiscount>(
                "SELECT * FROM SaleCustomerItemDiscount WHERE customerid=?", customerid);

        public static async Task InsertAsync(IEnumerable<Models.SaleCustomerItemDiscount> cusDiscounts) =>
            await Variables.SQLiteConn.InsertAllAsync(cusDiscounts);
    }
}
