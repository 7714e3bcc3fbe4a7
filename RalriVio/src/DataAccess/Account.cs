/*
 * Reads and writes account rows through the shared connection in Variables.SQLiteConn, which must
 * be assigned before any call. GetWithChildrenAsync builds on the by-id lookup and then fills the
 * account's branch ids from the AccountBranch table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.DataAccess
{
    public class Account
    {
        public static async Task<List<Models.Account>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Account>().ToListAsync();
        }

        public static async Task<Models.Account> GetAsync(Guid accid)
        {
            // QueryAsync returns a list, so FirstOrDefault yields null when no row has this accid.
            return (await Variables.SQLiteConn.QueryAsync<Models.Account>("SELECT * FROM Account WHERE accid=?", accid))?.FirstOrDefault();
        }

        public static async Task<Models.Account> GetWithChildrenAsync(Guid accid)
        {
            var account = await GetAsync(accid);
            if (account == null) return null;

            var accBranches = await AccountBranch.GetAsync(accid);
            // Each AccountBranch row for the account gives one branchid; an account with no rows
            // gets an empty array, not null.
            account.branches = accBranches.Select(d => d.branchid).ToArray();

            return account;
        }

        public static async Task InsertAsync(IEnumerable<Models.Account> accounts)
        {
            // Passing true runs the whole batch in one transaction, so a failing row rolls back
            // the rows already inserted by this call.
            await Variables.SQLiteConn.InsertAllAsync(accounts, true);
        }
    }
}
