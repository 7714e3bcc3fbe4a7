/*
 * Static helpers for Promotion2 rows on the shared SQLite connection. They list all rows, fetch
 * one by promotion2id, insert one row or a batch, update a row, and delete by primary key.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Promotion2
    {
        public static async Task<List<Models.Promotion2>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Promotion2>().ToListAsync();
        }

        public static async Task<Models.Promotion2> GetAsync(Guid promotion2id)
        {
            // Returns the first row with this promotion2id, or null when none exists.
            var n = await Variables.SQLiteConn.QueryAsync<Models.Promotion2>("SELECT * FROM Promotion2 WHERE promotion2id=?", promotion2id);
            return n?.FirstOrDefault();
        }

        public static async Task InsertAsync(Models.Promotion2 promotion2)
        {
            await Variables.SQLiteConn.InsertAsync(promotion2);
        }

        public static async Task InsertAsync(IEnumerable<Models.Promotion2> promotion2s)
        {
            // Passing true inserts the batch in one transaction, so a failure inserts none of it.
            await Variables.SQLiteConn.InsertAllAsync(promotion2s, true);
        }

        public static async Task UpdateAsync(Models.Promotion2 promotion2)
        {
            await Variables.SQLiteConn.UpdateAsync(promotion2);
        }

        public static async Task DeleteAsync(Guid promotion2id)
        {
            // Removes the row whose primary key equals promotion2id.
            await Variables.SQLiteConn.DeleteAsync<Models.Promotion2>(promotion2id);
        }
    }
}
