/*
 * Passes SaleCustomerActivity records straight to the shared SQLite connection for reading,
 * inserting, updating and deleting. Each method is a single call with no extra checks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleCustomerActivity
    {
        public static async Task<List<Models.SaleCustomerActivity>> GetAsync() =>
            await Variables.SQLiteConn.Table<Models.SaleCustomerActivity>().ToListAsync();

        public static async Task InsertAsync(Models.SaleCustomerActivity saleCustomerActivity) =>
            await Variables.SQLiteConn.InsertAsync(saleCustomerActivity);

        public static async Task InsertAsync(IEnumerable<Models.SaleCustomerActivity> saleCustomerActivities) =>
            await Variables.SQLiteConn.InsertAllAsync(saleCustomerActivities);

        public static async Task UpdateAsync(Models.SaleCustomerActivity saleCustomerActivity) =>
            await Variables.SQLiteConn.UpdateAsync(saleCustomerActivity);

        /// <summary>
        /// Removes the activity row whose primary key equals aid.
        /// </summary>
        public static async Task DeleteAsync(Guid aid) => await Variables.SQLiteConn.DeleteAsync<Models.SaleCustomerActivity>(aid);
    }
}
