/*
 * Reads, inserts and deletes the product-code rows of stock adjustments; rows are selected and
 * deleted by the parent's stock_adjust_id, one id at a time or a list of ids at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using static RalriVio.Globals.Variables;

namespace RalriVio.DataAccess
{
    public class StockAdjustmentProductCode
    {
        public static async Task<List<Models.StockAdjustmentProductCode>> GetAsync(Guid stock_adjust_id)
        {
            return await SQLiteConn.QueryAsync<Models.StockAdjustmentProductCode>("SELECT * FROM StockAdjustmentProductCode WHERE stock_adjust_id=?", stock_adjust_id);
        }

        public static async Task<List<Models.StockAdjustmentProductCode>> GetByStockAdjustmentIdAsync(IEnumerable<Guid> stock_adjust_ids)
        {
            // Each id is quoted and the ids are joined into an IN list, so two ids give IN
            // ('id1','id2') and every matching row is returned by a single query.
            string query = $"SELECT * FROM StockAdjustmentProductCode WHERE stock_adjust_id IN ({string.Join(",", stock_adjust_ids.Select(i => $"'{i}'"))})";
            return await SQLiteConn.QueryAsync<Models.StockAdjustmentProductCode>(query);
        }

        public static async Task Insert(IEnumerable<Models.StockAdjustmentProductCode> productCodes)
        {
            // All rows are inserted in a single transaction.
            await SQLiteConn.InsertAllAsync(productCodes, true);
        }

        public static async Task Delete(Guid stock_adjust_id)
        {
            // Removes every product-code row of the adjustment. StockAdjustment calls this before
            // it reinserts children on update and before it deletes the parent.
            await SQLiteConn.QueryAsync<Models.StockAdjustmentProductCode>("DELETE FROM StockAdjustmentProductCode WHERE stock_adjust_id=?", stock_adjust_id);
        }
    }
}
