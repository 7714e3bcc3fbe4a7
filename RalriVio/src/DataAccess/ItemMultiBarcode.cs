/*
 * Static helpers list ItemMultiBarcode rows, fetch one by its rowid column and bulk-insert them on
 * the shared SQLite connection.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ItemMultiBarcode
    {
        public static async Task<List<Models.ItemMultiBarcode>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ItemMultiBarcode>().ToListAsync();
        }

        /// <summary>
        /// Filters the rowid column with a Guid and returns the first match, or null when nothing
        /// matches.
        /// </summary>
        public static async Task<Models.ItemMultiBarcode> GetAsync(Guid rowid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<Models.ItemMultiBarcode>("SELECT * FROM ItemMultiBarcode WHERE rowid=?", rowid);
            return n?.FirstOrDefault();
        }

        /// <summary>
        /// Passing true runs the whole batch in one transaction.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.ItemMultiBarcode> ItemMultiBarcode)
        {
            await Variables.SQLiteConn.InsertAllAsync(ItemMultiBarcode, true);
        }
    }
}
