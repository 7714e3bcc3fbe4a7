/*
 * Reads tag rows from the local SQLite store, either all of them or one by tagid, and bulk-inserts
 * tags in one transaction.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using static RalriVio.Globals.Variables;

namespace RalriVio.DataAccess
{
    public class Tag
    {
        public static async Task<List<Models.Tag>> GetAsync()
        {
            return await SQLiteConn.Table<Models.Tag>().ToListAsync();
        }

        public static async Task<Models.Tag> GetAsync(Guid tagid)
        {
            // Returns null when no tag has this id.
            return (await SQLiteConn.QueryAsync<Models.Tag>("SELECT * FROM Tag WHERE tagid=?", tagid))?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.Tag> tags)
        {
            await SQLiteConn.InsertAllAsync(tags, true);
        }
    }
}
