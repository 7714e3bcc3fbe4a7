/*
 * Reads branch rows from the shared SQLite connection, all at once or by branchid, and inserts
 * them in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class Branch
    {
        public static async Task<List<Models.Branch>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Branch>().ToListAsync();
        }

        public static async Task<Models.Branch> GetAsync(Guid branchid)
        {
            // FirstOrDefault yields null when no branch has this id.
            return (await Variables.SQLiteConn.QueryAsync<Models.Branch>("SELECT * FROM Branch WHERE branchid=?", branchid))?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.Branch> brands)
        {
            // The batch runs in one transaction, so a failure leaves none of it inserted.
            await Variables.SQLiteConn.InsertAllAsync(brands, true);
        }
    }
}
