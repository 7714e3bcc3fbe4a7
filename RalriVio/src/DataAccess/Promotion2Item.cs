/*
 * Reads, bulk-inserts and deletes Promotion2Item rows through the shared SQLite connection in
 * Variables.SQLiteConn. GetWithChildrenAsync reuses the promotion2id-filtered GetAsync, then
 * attaches the buy and gift item objects from the item dictionary that DataManager returns.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Promotion2Item
    {
        public static async Task<List<Models.Promotion2Item>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Promotion2Item>().ToListAsync();
        }

        public static async Task<List<Models.Promotion2Item>> GetAsync(Guid promotion2id)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.Promotion2Item>("SELECT * FROM Promotion2Item WHERE promotion2id=?", promotion2id);
        }

        /// <summary>
        /// Rows come back in query order. Each row's buy_item is filled only when buyitemid is a
        /// key of the dictionary; otherwise it keeps whatever value the row was loaded with.
        /// </summary>
        public static async Task<List<Models.Promotion2Item>> GetWithChildrenAsync(Guid promotion2id)
        {
            var result = await GetAsync(promotion2id);
            var itemDict = await DataManager.GetItemDictionary();
            foreach (var i in result)
            {
                if (itemDict.ContainsKey(i.buyitemid))
                    i.buy_item = itemDict[i.buyitemid];
                // giveitemid is nullable, so the gift lookup runs only when an id is present. A
                // null or unknown id leaves gift_item as loaded.
                if (i.giveitemid != null)
                {
                    if (itemDict.ContainsKey(i.giveitemid.Value))
                        i.gift_item = itemDict[i.giveitemid.Value];
                }    
            }
            return result;
        }

        public static async Task InsertAsync(IEnumerable<Models.Promotion2Item> promotion2Items)
        {
            await Variables.SQLiteConn.InsertAllAsync(promotion2Items);
        }

        /// <summary>
        /// Removes every item row whose promotion2id equals the id passed in.
        /// </summary>
        public static async Task DeleteAsync(Guid promotion2id)
        {
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM Promotion2Item WHERE promotion2id=?", promotion2id);
        }
    }
}
