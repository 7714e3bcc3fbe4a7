/*
 * Static helpers list OptionValue rows, fetch one by oid and bulk-insert them through the shared
 * SQLite connection.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class OptionValue
    {
        public static async Task<List<Models.OptionValue>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.OptionValue>().ToListAsync();
        }

        /// <summary>
        /// Returns null when no row has this oid.
        /// </summary>
        public static async Task<Models.OptionValue> GetAsync(Guid oid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<Models.OptionValue>("SELECT * FROM OptionValue WHERE oid=?", oid);
            return n?.FirstOrDefault();
        }

        /// <summary>
        /// Passing true inserts the whole batch in one transaction.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.OptionValue> optionValues)
        {
            await Variables.SQLiteConn.InsertAllAsync(optionValues, true);
        }
    }
}
