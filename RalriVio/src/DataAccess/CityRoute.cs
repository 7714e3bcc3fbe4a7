/*
 * Reads and inserts CityRoute rows, looking them up by cityid, with single-row and batch inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class CityRoute
    {
        public static async Task<List<Models.CityRoute>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.CityRoute>().ToListAsync();
        }

        public static async Task<Models.CityRoute> GetAsync(Guid cityid)
        {
            // A city with several route rows returns only the first the query yields, and null
            // when it has none.
            return (await Variables.SQLiteConn.QueryAsync<Models.CityRoute>("SELECT * FROM CityRoute WHERE cityid=?", cityid))?.FirstOrDefault();
        }

        public static async Task InsertAsync(Models.CityRoute cityRoute)
        {
            await Variables.SQLiteConn.InsertAsync(cityRoute);
        }

        public static async Task InsertAsync(IEnumerable<Models.CityRoute> cityRoutes)
        {
            // The batch runs in one transaction, so a failure leaves none of it inserted.
            await Variables.SQLiteConn.InsertAllAsync(cityRoutes, true);
        }
    }
}
