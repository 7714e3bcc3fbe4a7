/*
 * Static helpers list item subgroups, fetch one by subgroupid and bulk-insert them. The single
 * lookup feeds Item.GetWithChildrenAsync.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ItemSubGroup
    {
        public static async Task<List<Models.ItemSubGroup>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ItemSubGroup>().ToListAsync();
        }

        /// <summary>
        /// Returns the first row with this subgroupid, or null when none exists.
        /// </summary>
        public static async Task<Models.ItemSubGroup> GetAsync(Guid subgroupid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<Models.ItemSubGroup>("SELECT * FROM ItemSubGroup WHERE subgroupid=?", subgroupid);
            return n?.FirstOrDefault();
        }
        /// <summary>
        /// The batch is inserted in one transaction, so a failure inserts none of it.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.ItemSubGroup> isubgroups)
        {
            await Variables.SQLiteConn.InsertAllAsync(isubgroups,true);
        }
    }
}
