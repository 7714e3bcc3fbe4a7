/*
 * Reads all ExpenseGroup rows and inserts them through the shared SQLite connection. It can insert
 * one group or a batch, and a batch runs inside a single transaction.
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
    public class ExpenseGroup
    {
        public static async Task<List<Models.ExpenseGroup>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ExpenseGroup>().ToListAsync();
        }

        public static async Task InsertAsync(Models.ExpenseGroup expenseGroup)
        {
            // A single insert runs outside an explicit transaction.
            await Variables.SQLiteConn.InsertAsync(expenseGroup);
        }

        public static async Task InsertAsync(IEnumerable<Models.ExpenseGroup> expenseGroups)
        {
            await Variables.SQLiteConn.InsertAllAsync(expenseGroups, true);
        }
    }
}
