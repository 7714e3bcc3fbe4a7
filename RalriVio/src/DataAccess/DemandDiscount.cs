/*
 * Reads and bulk-inserts DemandDiscount rows. It mirrors the DemandAmount access class.
 * GetWithChildAsync loads the single row for a demand, then attaches its price type and the
 * DemandDiscountItem rows sharing its demandid. A missing row gives null.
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
    public class DemandDiscount
    {
        public static async Task<List<Models.DemandDiscount>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.DemandDiscount>().ToListAsync();
        }

        public static async Task<Models.DemandDiscount> GetAsync(Guid demandid)
        {
            // Only the first row for the demandid is kept. No match gives null.
            List<Models.DemandDiscount> demandAmounts = await Variables.SQLiteConn.QueryAsync<Models.DemandDiscount>("SELECT * FROM DemandDiscount WHERE demandid=?", demandid);
            return demandAmounts?.FirstOrDefault();
        }

        public static async Task<Models.DemandDiscount> GetWithChildAsync(Guid demandid)
        {
            var data = await GetAsync(demandid);
            if (data == null) return null;

            // Without a priceid, a placeholder PriceType named Variables.All is attached, so
            // price_type is never left null.
            if (data.priceid != null)
                data.price_type = await PriceType.GetAsync(data.priceid.Value);
            else
                data.price_type = new Models.PriceType() { price_name = Variables.All };

            data.demand_discount_items = (await DemandDiscountItem.GetAsync(data.demandid)).ToArray();

            return data;
        }

        public static async Task InsertAsync(IEnumerable<Models.DemandDiscount> demandDiscounts)
        {
            // All rows go in under a single transaction.
            await Variables.SQLiteConn.InsertAllAsync(demandDiscounts, true);
        }
    }
}
