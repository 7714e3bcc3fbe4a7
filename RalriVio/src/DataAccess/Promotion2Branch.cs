/*
 * Static helpers read Promotion2Branch rows, either all of them or those linked to one
 * promotion2id, and bulk-insert them in one transaction.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Promotion2Branch
    {
        public static async Task<List<Models.Promotion2Branch>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Promotion2Branch>().ToListAsync();
        }

        public static async Task<List<Models.Promotion2Branch>> GetAsync(Guid promotion2id)
        {
            // Returns every branch row of the promotion, or an empty list when it has none.
            return await Variables.SQLiteConn.QueryAsync<Models.Promotion2Branch>("SELECT * FROM Promotion2Branch WHERE promotion2id=?",promotion2id);
        }

        public static async Task InsertAsync(IEnumerable<Models.Promotion2Branch> promotion2Branches)
        {
            // Passing true runs the whole batch in one transaction.
            await Variables.SQLiteConn.InsertAllAsync(promotion2Branches,true);
        }
    }
}
