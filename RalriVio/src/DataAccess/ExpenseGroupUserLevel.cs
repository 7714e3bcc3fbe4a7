/*
 * Reads ExpenseGroupUserLevel rows through the shared SQLite connection, either all of them or
 * those for one accid, and bulk-inserts them in one transaction.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class ExpenseGroupUserLevel
    {
        public static async Task<List<Models.ExpenseGroupUserLevel>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ExpenseGroupUserLevel>().ToListAsync();
        }

        public static async Task<List<Models.ExpenseGroupUserLevel>> GetAsync(Guid accid)
        {
            // Returns every row for the accid. An unknown accid gives an empty list rather than
            // null.
            List<Models.ExpenseGroupUserLevel> results = await Variables.SQLiteConn.QueryAsync<Models.ExpenseGroupUserLevel>("SELECT * FROM ExpenseGroupUserLevel WHERE accid=?", accid);
            return results;
        }

        public static async Task InsertAsync(IEnumerable<Models.ExpenseGroupUserLevel> expenseGroupUserLevels)
        {
            await Variables.SQLiteConn.InsertAllAsync(expenseGroupUserLevels, true);
        }
    }
}
