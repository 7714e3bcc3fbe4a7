/*
 * Reads the rows that link branches to warehouses, either all of them or those for one branch, and
 * inserts them in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class BranchWarehouse
    {
        public static async Task<List<Models.BranchWarehouse>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.BranchWarehouse>().ToListAsync();
        }

        public static async Task<List<Models.BranchWarehouse>> GetAsync(Guid branchid)
        {
            // Returns every warehouse link for the branch, or an empty list when there is none.
            return await Variables.SQLiteConn.QueryAsync<Models.BranchWarehouse>("SELECT * FROM BranchWarehouse WHERE branchid=?", branchid);
        }

        public static async Task InsertAsync(IEnumerable<Models.BranchWarehouse> branchWarehouses)
        {
            // The batch runs in one transaction, so it is inserted whole or not at all.
            await Variables.SQLiteConn.InsertAllAsync(branchWarehouses, true);
        }
    }
}
