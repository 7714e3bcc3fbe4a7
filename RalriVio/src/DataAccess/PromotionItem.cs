/*
 * Reads, bulk-inserts and deletes PromotionItem rows on the shared SQLite connection, keyed by
 * promotionid. GetWithChildrenAsync loads the rows for one promotion and attaches each row's item
 * object from the dictionary that DataManager supplies.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class PromotionItem
    {
        public static async Task<List<Models.PromotionItem>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PromotionItem>().ToListAsync();
        }

        public static async Task<List<Models.PromotionItem>> GetAsync(Guid promotionid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.PromotionItem>("SELECT * FROM PromotionItem WHERE promotionid=?", promotionid);
        }

        /// <summary>
        /// The item dictionary is fetched once per call, not once per row. A row whose itemid is
        /// absent from it keeps its item unchanged, so callers may see that field unset.
        /// </summary>
        public static async Task<List<Models.PromotionItem>> GetWithChildrenAsync(Guid promotionid)
        {
            var result = await GetAsync(promotionid);
            var itemDict = await DataManager.GetItemDictionary();
            foreach (var i in result)
            {
                if (itemDict.ContainsKey(i.itemid))
                    i.item = itemDict[i.itemid];
            }
            return result;
        }

        public static async Task InsertAsync(IEnumerable<Models.PromotionItem> promotionItems)
        {
            await Variables.SQLiteConn.InsertAllAsync(promotionItems);
        }

        /// <summary>
        /// Removes every PromotionItem row for the given promotionid in one statement. If no row
        /// matches, nothing is removed and no error is raised.
        /// </summary>
        public static async Task DeleteAsync(Guid promotionid)
        {
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM PromotionItem WHERE promotionid=?", promotionid);
        }
    }
}
