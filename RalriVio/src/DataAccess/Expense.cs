/*
 * Reads, writes and deletes Expense rows, and tracks their sync state through the dirty column.
 * The list form of GetWithChildAsync attaches subgroups from DataManager's dictionary. The
 * single-row form resolves account, subgroup, currency and route through ObjectDataManager, but
 * only for the ids that are set. GetNewExpenseId builds the next reference number from this
 * device's counter, the current date and the highest stored suffix. GetUnsync and HasUnsync find
 * rows with dirty=1, while DeleteSyncExpense removes only rows with dirty=0.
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
    public class Expense
    {
        public static async Task<List<Models.Expense>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Expense>().ToListAsync();
        }

        public static async Task<Models.Expense> GetAsync(Guid? expenseId)
        {
            // A null expenseId is passed straight into the query. The first matching row is
            // returned, or null if there is none.
            List<Models.Expense> results = await Variables.SQLiteConn.QueryAsync<Models.Expense>("SELECT * FROM Expense WHERE expenseid=?", expenseId);
            return results?.FirstOrDefault();
        }

        public static async Task<List<Models.Expense>> GetWithChildAsync()
        {
            List<Models.Expense> data = await GetAsync();

            Dictionary<Guid, Models.ExpenseSubGroup> expenseSubGroupDir = await DataManager.GetExpenseSubGroupDictionary();
            foreach (var item in data)
            {
                // Expenses whose subgroup id is not in the dictionary keep no subgroup set here.
                if (expenseSubGroupDir.ContainsKey(item.expensesubid))
                {
                    item.expense_subgroup = expenseSubGroupDir[item.expensesubid];
                }
            }

            return data;
        }

        public static async Task<Models.Expense> GetWithChildAsync(Guid? expenseId)
        {
            Models.Expense expense = await GetAsync(expenseId);
            // Each lookup runs only when its id is present, so unset ids leave the related object
            // untouched.
            if (expense.accid != null) expense.account = await ObjectDataManager.GetAccount(expense.accid.Value);
            if (expense.expensesubid != null) expense.expense_subgroup = await ObjectDataManager.GetExpenseSub(expense.expensesubid);
            if (expense.currid != null) expense.currency = await ObjectDataManager.GetCurrency(expense.currid);
            if (expense.routeid != null) expense.route = await ObjectDataManager.GetRoute(expense.routeid.Value);
            return expense;
        }

        public static async Task<List<Models.Expense>> GetLocalDataByReferenceAsync(Guid refid)
        {
            // Loads the whole table and filters in memory. Only rows with is_serverdata false and
            // a matching refid are kept.
            List<Models.Expense> data = await GetAsync();
            if (data != null)
                data = data.FindAll(d => (d.is_serverdata == false && d.refid == refid));
            return data;
        }

        public static async Task<List<Models.Expense>> GetUnsync()
        {
            List<Models.Expense> results = await Variables.SQLiteConn.QueryAsync<Models.Expense>("SELECT * FROM Expense WHERE dirty=1");
            return results;
        }

        public static async Task<string> GetNewExpenseId()
        {
            // The prefix is TR, then Variables.CounterId, a hyphen and today's date as yyMMdd. A
            // five-character suffix is appended to it below.
            string expenseNo = $"TR{Variables.CounterId}-{DateTime.Now.ToString("yyMMdd")}";

            // The inner query strips a leading '@' from stored refs so marked and unmarked refs
            // compare alike. Ordering descending puts the greatest ref first, and
            // ExecuteScalarAsync takes that first value.
            string expenseMaxRef = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.expense_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN expense_ref_id LIKE '@%' THEN SUBSTR(expense_ref_id,2)
			                        ELSE expense_ref_id 
		                        END
	                        ) AS expense_ref_id
	                        FROM Expense
                        )t
                        WHERE t.expense_ref_id LIKE ? ORDER BY expense_ref_id DESC", expenseNo + "%");
            if (!string.IsNullOrWhiteSpace(expenseMaxRef))
            {
                // The suffix is everything after the prefix. For prefix P with a highest ref of
                // P00041, m is 41, and the result is P00042.
                bool r = int.TryParse(expenseMaxRef.Substring(expenseNo.Length), out int m);
                if (r)
                {
                    m += 1;
                    // The zero padding to five digits keeps string order in the query the same as
                    // numeric order.
                    expenseNo += m.ToString("00000");
                }
                else
                {
                    // A suffix that is not an integer gives the literal xxxxx instead of a number.
                    expenseNo += "xxxxx";
                }
            }
            else
            {
                // No existing ref with this prefix today means numbering starts at 00001.
                expenseNo += "00001";
            }
            return expenseNo;
        }

        public static async Task InsertAsync(Models.Expense expense)
        {
            await Variables.SQLiteConn.InsertAsync(expense);
        }

        public static async Task InsertAsync(IEnumerable<Models.Expense> expenses)
        {
            await Variables.SQLiteConn.InsertAllAsync(expenses, true);
        }

        public static async Task UpdateAsync(Models.Expense expense)
        {
            await Variables.SQLiteConn.UpdateAsync(expense);
        }

        public static async Task DeleteAsync(Guid expenseId)
        {
            // Deletes by primary key value.
            await Variables.SQLiteConn.DeleteAsync<Models.Expense>(expenseId);
        }

        public static async Task<bool> HasUnsync()
        {
            // Reads at most one dirty row. Any result means at least one expense is unsynced.
            return await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM Expense WHERE dirty=1 LIMIT 1") != null ? true : false;
        }

        public static async Task DeleteSyncExpense()
        {
            // Keeps every row with dirty=1, so local changes that are not yet sent survive the
            // purge.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM Expense WHERE expenseid in (SELECT expenseid FROM Expense WHERE dirty=0);");
        }
    }
}
