/*
 * Reads city rows from the shared SQLite connection, all at once or by cityid, and inserts them in
 * batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class City
    {
        public static async Task<List<Models.City>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.City>().ToListAsync();
        }

        public static async Task<Models.City> GetAsync(Guid cityid)
        {
            // FirstOrDefault yields null when no city has this id.
            return (await Variables.SQLiteConn.QueryAsync<Models.City>("SELECT * FROM City WHERE cityid=?", cityid))?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.City> cities)
        {
            // The batch runs in one transaction, so it is inserted whole or not at all.
            await Variables.SQLiteConn.InsertAllAsync(cities, true);
        }
    }
}
