/*
 * Static helpers list price types, fetch one by priceid and bulk-insert them on the shared
 * connection.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class PriceType
    {
        public static async Task<List<Models.PriceType>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PriceType>().ToListAsync();
        }

        /// <summary>
        /// Only price types with show_in_pos = 1 match, so a hidden type returns null, the same as
        /// an unknown id.
        /// </summary>
        public static async Task<Models.PriceType> GetAsync(Int32 priceid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<Models.PriceType>("SELECT * FROM PriceType WHERE show_in_pos=1 AND priceid=?", priceid);
            return n?.FirstOrDefault();
        }

        /// <summary>
        /// The batch is inserted in one transaction, so a failure inserts none of it.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.PriceType> pricetypes)
        {
            await Variables.SQLiteConn.InsertAllAsync(pricetypes,true);
        }
    }
}
