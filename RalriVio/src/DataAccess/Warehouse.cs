/*
 * Loads warehouse rows from the local SQLite database, either all of them or one by warehouseid,
 * and bulk-inserts new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Warehouse
    {
        /// <summary>
        /// To Get Warehouse collection from local database
        /// </summary>
        public static async Task<List<Models.Warehouse>> GetAsync() {
            var d = await Globals.Variables.SQLiteConn.Table<Models.Warehouse>().ToListAsync();

            return d;
        }

        public static async Task<Models.Warehouse> GetAsync(Guid warehouseid)
        {
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.Warehouse>("SELECT * FROM Warehouse WHERE warehouseid=?", warehouseid);

            // Yields null when no warehouse has this id.
            return d?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.Warehouse> accounts)
        {
            // Inserts the whole collection in one call; the parameter holds warehouses despite its
            // name.
            await RalriVio.Globals.Variables.SQLiteConn.InsertAllAsync(accounts);
        }
    }
}
