/*
 * Reads ExpenseSubGroup rows, all of them or one by expensesubid, and bulk-inserts them in one
 * transaction. The Expense class uses the single-row lookup indirectly when it attaches subgroups.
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
    public class ExpenseSubGroup
    {
        public static async Task<List<Models.ExpenseSubGroup>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ExpenseSubGroup>().ToListAsync();
        }

        public static async Task<Models.ExpenseSubGroup> GetAsync(Guid? expensesubid)
        {
            // A null id is passed to the query as is. The first matching row is returned, or null
            // when none matches.
            List<Models.ExpenseSubGroup> results = await Variables.SQLiteConn.QueryAsync<Models.ExpenseSubGroup>("SELECT * FROM ExpenseSubGroup WHERE expensesubid=?", expensesubid);
            return results?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.ExpenseSubGroup> expenseSubGroups)
        {
            await Variables.SQLiteConn.InsertAllAsync(expenseSubGroups, true);
        }
    }
}
