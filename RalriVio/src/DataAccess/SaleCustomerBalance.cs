/*
 * Stores and reads customer balance rows in the SaleCustomerBalance table through the shared
 * connection in Variables.SQLiteConn. Each method is a single database call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleCustomerBalance
    {
        public static async Task<List<Models.SaleCustomerBalance>> GetAsync() => await Variables.SQLiteConn.Table<Models.SaleCustomerBalance>().ToListAsync();

        /// <summary>
        /// Returns the first balance row with this customerid, or null when there is none.
        /// </summary>
        public static async Task<Models.SaleCustomerBalance> GetAsync(Guid customerid) => (await Variables.SQLiteConn.QueryAsync<Models.SaleCustomerBalance>("SELECT * FROM SaleCustomerBalance WHERE customerid=?", customerid))?.FirstOrDefault();

        public static async Task InsertAsync(Models.SaleCustomerBalance saleCustomerBalance) => await Variables.SQLiteConn.InsertAsync(saleCustomerBalance);
        public static async Task InsertAsync(IEnumerable<Models.SaleCustomerBalance> saleCustomerBalances) => await Variables.SQLiteConn.InsertAllAsync(saleCustomerBalances);

        public static async Task UpdateAsync(Models.SaleCustomerBalance saleCustomerBalance) => await Variables.SQLiteConn.UpdateAsync(saleCustomerBalance);

        /// <summary>
        /// Removes the balance row whose primary key equals rowId.
        /// </summary>
        public static async Task DeleteAsync(Guid rowId) => await Variables.SQLiteConn.DeleteAsync<Models.SaleCustomerBalance>(rowId);
    }
}
