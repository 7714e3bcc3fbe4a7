/*
 * Static helpers list item groups, fetch one by groupid and bulk-insert them. The single lookup is
 * used by Item.GetWithChildrenAsync.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ItemGroup
    {
        public static async Task<List<Models.ItemGroup>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ItemGroup>().ToListAsync();
        }

        /// <summary>
        /// Returns null when no group has this id.
        /// </summary>
        public static async Task<Models.ItemGroup> GetAsync(Guid groupid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<Models.ItemGroup>("SELECT * FROM ItemGroup WHERE groupid=?", groupid);
            return n?.FirstOrDefault();
        }

        /// <summary>
        /// Inserts the batch in one transaction, so a failure inserts none of it.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.ItemGroup> igroups)
        {
            await Variables.SQLiteConn.InsertAllAsync(igroups,true);
        }
    }
}
