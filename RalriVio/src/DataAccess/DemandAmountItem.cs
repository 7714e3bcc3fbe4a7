/*
 * Reads and bulk-inserts DemandAmountItem rows. GetWithChildrenAsync loads one demand's items and
 * sets each one's item from the dictionary that DataManager.GetItemDictionary returns, matched on
 * itemid.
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
    public class DemandAmountItem
    {
        public static async Task<List<Models.DemandAmountItem>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.DemandAmountItem>().ToListAsync();
        }

        public static async Task<List<Models.DemandAmountItem>> GetAsync(Guid demandid)
        {
            // Returns every item row of the demand. An unknown demandid gives an empty list.
            List<Models.DemandAmountItem> objs = await Variables.SQLiteConn.QueryAsync<Models.DemandAmountItem>("SELECT * FROM DemandAmountItem WHERE demandid=?", demandid);
            return objs;
        }

        public static async Task<List<Models.DemandAmountItem>> GetWithChildrenAsync(Guid demandid)
        {
            List<Models.DemandAmountItem> data = await GetAsync(demandid);
            Dictionary<Guid, Models.ItemSync> itemDir = await DataManager.GetItemDictionary();
            foreach (var item in data)
            {
                // Items whose itemid has no entry in the dictionary get no item set here. The loop
                // does not stop or throw for them.
                if (itemDir.ContainsKey(item.itemid))
                {
                    item.item = itemDir[item.itemid];
                }
            }

            return data;
        }

        public static async Task InsertAsync(IEnumerable<Models.DemandAmountItem> demandAmountItems)
        {
            // The batch is inserted inside one transaction, as in the other insert methods.
            await Variables.SQLiteConn.InsertAllAsync(demandAmountItems, true);
        }
    }
}
