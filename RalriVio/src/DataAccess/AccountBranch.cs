/*
 * Reads and batch-inserts the rows that link accounts to branches; Account.GetWithChildrenAsync
 * uses the by-account query to fill an account's branch ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class AccountBranch
    {
        public static async Task<List<Models.AccountBranch>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.AccountBranch>().ToListAsync();
        }

        public static async Task<List<Models.AccountBranch>> GetAsync(Guid accid)
        {
            // Returns every link for the account, or an empty list when there is none.
            return await Variables.SQLiteConn.QueryAsync<Models.AccountBranch>("SELECT * FROM AccountBranch WHERE accid=?", accid);
        }

        public static async Task InsertAsync(IEnumerable<Models.AccountBranch> accountBranches)
        {
            // The batch runs in one transaction, so it is inserted whole or not at all.
            await Variables.SQLiteConn.InsertAllAsync(accountBranches, true);
        }
    }
}
