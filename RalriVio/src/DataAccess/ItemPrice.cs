/*
 * Static helpers read item prices: all rows, every price of one item, or the prices of one price
 * type as lightweight ItemPriceVM rows. Batches are inserted in one transaction.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ItemPrice
    {
        public static async Task<List<Models.ItemPrice>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ItemPrice>().ToListAsync();
        }

        /// <summary>
        /// Returns an empty list when the item has no prices. Item.GetWithChildrenAsync turns this
        /// list into an array.
        /// </summary>
        public static async Task<List<Models.ItemPrice>> GetByItemAsync(Guid itemid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.ItemPrice>("SELECT * FROM ItemPrice WHERE itemid=?", itemid);
        }

        /// <summary>
        /// Only itemid, priceid and price are selected, so the other members of ItemPriceVM keep
        /// their defaults.
        /// </summary>
        public static async Task<List<ItemPriceVM>> GetByPriceTypeAsync(int priceid)
        {
            return await Variables.SQLiteConn.QueryAsync<ItemPriceVM>("SELECT itemid,priceid,price FROM ItemPrice WHERE priceid=?", priceid);
        }

        /// <summary>
        /// Returns null when the item has no price of this type.
        /// </summary>
        public static async Task<ItemPriceVM> GetByPriceTypeAsync(Guid itemid,int priceid)
        {
            var n = await Variables.SQLiteConn.QueryAsync<ItemPriceVM>("SELECT itemid,priceid,price FROM ItemPrice WHERE itemid=? AND priceid=?", itemid, priceid);
            return n?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.ItemPrice> itemPrices)
        {
            await Variables.SQLiteConn.InsertAllAsync(itemPrices,true);
        }
    }
}
