/*
 * Reads and inserts DemandDiscountItem rows, singly or in batches. GetWithChildrenAsync loads one
 * demand's items and attaches each item's ItemSync record. It takes these from the list that
 * DataManager.GetItems returns, searching that list once per row.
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
    public class DemandDiscountItem
    {
        public static async Task<List<Models.DemandDiscountItem>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.DemandDiscountItem>().ToListAsync();
        }

        public static async Task<List<Models.DemandDiscountItem>> GetAsync(Guid demandid)
        {
            List<Models.DemandDiscountItem> objs = await Variables.SQLiteConn.QueryAsync<Models.DemandDiscountItem>("SELECT * FROM DemandDiscountItem WHERE demandid=?", demandid);
            return objs;
        }

        public static async Task<List<Models.DemandDiscountItem>> GetWithChildrenAsync(Guid demandid)
        {
            List<Models.DemandDiscountItem> data = await GetAsync(demandid);
            List<Models.ItemSync> itemList = await DataManager.GetItems();
            foreach (var item in data)
            {
                // Find scans the whole list for each row and returns null when no itemid matches,
                // so an unmatched row's item is overwritten with null.
                item.item = itemList.Find(i => i.itemid == item.itemid);
            }

            return data;
        }

        public static async Task InsertAsync(Models.DemandDiscountItem demandDiscountItem)
        {
            // Inserts one row without an explicit transaction. The IEnumerable overload below runs
            // its batch in one transaction.
            await Variables.SQLiteConn.InsertAsync(demandDiscountItem);
        }

        public static async Task InsertAsync(IEnumerable<Models.DemandDiscountItem> demandDiscountItems)
        {
            await Variables.SQLiteConn.InsertAllAsync(demandDiscountItems, true);
        }
    }
}
