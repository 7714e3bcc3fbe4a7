/*
 * Reads and bulk-inserts DemandAmount rows through the shared SQLite connection held in Variables.
 * GetWithChildAsync first loads one row with the single-row GetAsync. It then attaches the row's
 * price type and its DemandAmountItem rows. If no row matches, it returns null before any child
 * lookup.
 */
using System;
using SQLite;
using System.Linq;
using RalriVio.Models;
using System.Threading.Tasks;
using RalriVio.Globals;
using System.Collections.Generic;

namespace RalriVio.DataAccess
{
    public class DemandAmount
    {
        public static async Task<List<Models.DemandAmount>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.DemandAmount>().ToListAsync();
        }

        public static async Task<Models.DemandAmount> GetAsync(Guid demandid)
        {
            // When several rows share the demandid, only the first one the query returns is used.
            // No match gives null.
            List<Models.DemandAmount> demandAmounts = await Variables.SQLiteConn.QueryAsync<Models.DemandAmount>("SELECT * FROM DemandAmount WHERE demandid=?", demandid);
            return demandAmounts?.FirstOrDefault();
        }

        public static async Task<Models.DemandAmount> GetWithChildAsync(Guid demandid)
        {
            var data = await GetAsync(demandid);
            if (data == null) return null;
            // A null priceid gets a placeholder PriceType whose name is Variables.All, so callers
            // can read price_name without checking for null.
            if(data.priceid!=null)
            data.price_type = await PriceType.GetAsync(data.priceid.Value);
            else
                data.price_type = new Models.PriceType() { price_name=Variables.All };
            data.demand_amount_items = (await DemandAmountItem.GetAsync(data.demandid)).ToArray();

            return data;
        }

        public static async Task InsertAsync(IEnumerable<Models.DemandAmount> demandAmounts)
        {
            // The true argument makes sqlite-net run the whole batch in one transaction, so a
            // failing row rolls back the rows before it.
            await Variables.SQLiteConn.InsertAllAsync(demandAmounts, true);
        }
    }
}
