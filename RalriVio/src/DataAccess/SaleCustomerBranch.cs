/*
 * Holds the links between customers and branches, one row per customer–branch pair, in the
 * SaleCustomerBranch table of the shared SQLite connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleCustomerBranch
    {
        /// <summary>
        /// Returns the whole link table. SaleCustomer.GetUnsync groups it by customer.
        /// </summary>
        public static async Task<List<Models.SaleCustomerBranch>> GetAsync() =>
            await Variables.SQLiteConn.Table<Models.SaleCustomerBranch>().ToListAsync();

        public static async Task<List<Models.SaleCustomerBranch>> GetAsync(Guid customerid) =>
            await Variables.SQLiteConn.QueryAsync<Models.SaleCustomerBranch>(
                "SELECT * FROM SaleCustomerBranch WHERE customerid=?", customerid);

        /// <summary>
        /// Adds many link rows in one call; SaleCustomer.InsertAsync uses this for a new customer's
        /// branches.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.SaleCustomerBranch> saleCustomerBranches) =>
            await Variables.SQLiteConn.InsertAllAsync(saleCustomerBranches);
    }
}
