/*
 * Reads, inserts and deletes the expiry rows of stock adjustments; rows are selected and deleted
 * by the parent's stock_adjust_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using static RalriVio.Globals.Variables;

namespace RalriVio.DataAccess
{
    public class StockAdjustmentExpire
    {
        public static async Task<List<Models.StockAdjustmentExpire>> GetAsync(Guid stock_adjust_id)
        {
            return await SQLiteConn.QueryAsync<Models.StockAdjustmentExpire>("SELECT * FROM StockAdjustmentExpire WHERE stock_adjust_id=?", stock_adjust_id);
        }

        public static async Task<List<Models.StockAdjustmentExpire>> GetByStockAdjustmentIdAsync(IEnumerable<Guid> stock_adjust_ids)
        {
            // Each id is quoted and the ids are joined into an IN list, so two ids give IN
            // ('id1','id2') and all matching rows come back from one query.
            string query = $"SELECT * FROM StockAdjustmentExpire WHERE stock_adjust_id IN ({string.Join(",", stock_adjust_ids.Select(i => $"'{i}'"))})";
            return await SQLiteConn.QueryAsync<Models.StockAdjustmentExpire>(query);
        }

        public static async Task Insert(IEnumerable<Models.StockAdjustmentExpire> expires)
        {
            // All rows are inserted in a single transaction.
            await SQLiteConn.InsertAllAsync(expires, true);
        }

        public static async Task Delete(Guid stock_adj_id)
        {
            // Removes every expiry row of the adjustment. StockAdjustment calls this before it
            // reinserts children on update and before it deletes the parent.
            await SQLiteConn.QueryAsync<Models.StockAdjustmentExpire>("DELETE FROM StockAdjustmentExpire WHERE stock_adjust_id=?", stock_adj_id);
        }
    }
}
