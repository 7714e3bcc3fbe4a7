/*
 * Static helpers read, insert, update and delete ItemBalance model rows on the shared SQLite
 * connection. IsDataExistsInItemBalanceTabel reports whether the table holds at least one row.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ItemBalance
    {
        public static async Task<List<Models.ItemBalance>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ItemBalance>().ToListAsync();
        }

        public static async Task<bool> IsDataExistsInItemBalanceTabel()
        {
            // LIMIT 1 stops at the first row. Only whether a row came back is used, not the value
            // read into it.
            var f = await Variables.SQLiteConn.QueryAsync<Guid>($"SELECT itemid FROM ItemBalance LIMIT 1");
            return f != null && f.Count > 0;
        }

        public static async Task InsertAsync(Models.ItemBalance itemBalance)
        {
            await Variables.SQLiteConn.InsertAsync(itemBalance);
        }

        public static async Task InsertAsync(IEnumerable<Models.ItemBalance> itemBalances)
        {
            // The batch is inserted inside one transaction, so a failure inserts none of it.
            await Variables.SQLiteConn.InsertAllAsync(itemBalances, true);
        }

        public static async Task UpdateAsync(Models.ItemBalance itemBalance)
        {
            await Variables.SQLiteConn.UpdateAsync(itemBalance);
        }

        public static async Task DeleteAsync(Guid itemid)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.ItemBalance>(itemid);
        }
    }
}
