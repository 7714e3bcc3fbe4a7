/*
 * Static helpers for Promotion rows on the shared SQLite connection. They list all rows, fetch one
 * by promotionid, insert singly or in a batch, update, and delete by primary key.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Promotion
    {
        public static async Task<List<Models.Promotion>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Promotion>().ToListAsync();
        }

        public static async Task<Models.Promotion> GetAsync(Guid promotionid)
        {
            // Returns null when no promotion has this id.
            var n = await Variables.SQLiteConn.QueryAsync<Models.Promotion>("SELECT * FROM Promotion WHERE promotionid=?",promotionid);
            return n?.FirstOrDefault();
        }

        public static async Task InsertAsync(Models.Promotion promotion)
        {
            await Variables.SQLiteConn.InsertAsync(promotion);
        }

        public static async Task InsertAsync(IEnumerable<Models.Promotion> promotions)
        {
            // The batch goes in one transaction, so a failing row inserts none of them.
            await Variables.SQLiteConn.InsertAllAsync(promotions, true);
        }

        public static async Task UpdateAsync(Models.Promotion promotion)
        {
            await Variables.SQLiteConn.UpdateAsync(promotion);
        }

        public static async Task DeleteAsync(Guid promotionid)
        {
            // Removes the row whose primary key equals promotionid.
            await Variables.SQLiteConn.DeleteAsync<Models.Promotion>(promotionid);
        }
    }
}
