/*
 * Reads all routes, looks one up by routeid, and bulk-inserts routes in one transaction through
 * the shared SQLite connection.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class Route
    {
        public static async Task<List<Models.Route>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Route>().ToListAsync();
        }

        public static async Task<Models.Route> GetAsync(Guid routeid)
        {
            var x=await Variables.SQLiteConn.QueryAsync<Models.Route>("SELECT * FROM Route WHERE routeid=?", routeid);
            // Returns the first matching row, or null when no route has that id.
            return x?.FirstOrDefault();
        }
        
        public static async Task InsertAsync(IEnumerable<Models.Route> routes)
        {
            await Variables.SQLiteConn.InsertAllAsync(routes,true);
        }
    }
}
