/*
 * Reads and writes stock adjustment rows in the local SQLite store, together with the product-code
 * and expiry child rows that the two companion classes handle. Loads attach either the related
 * item and warehouse or the child arrays. Inserts and updates write the parent first and then the
 * children, while deletes remove the children before the parent. A dirty flag separates rows
 * waiting to sync, which GetUnsync and HasUnsync read, from synced rows, which
 * DeleteSyncStockAdjustment clears. New reference numbers continue from the highest existing one
 * for the same counter and day.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using static RalriVio.Globals.Variables;
using static RalriVio.Globals.Extensions;
using static RalriVio.Globals.DataManager;
using static RalriVio.Globals.ObjectDataManager;
using SQLite;

namespace RalriVio.DataAccess
{
    public class StockAdjustment
    {
        public static async Task<List<Models.StockAdjustment>> GetAsync()
        {
            return await SQLiteConn.Table<Models.StockAdjustment>().ToListAsync();
        }

        public static async Task<Models.StockAdjustment> GetAsync(Guid? stock_adjust_id)
        {
            // Returns null when no row has this id, because FirstOrDefault is taken on the query
            // result.
            return (await SQLiteConn.QueryAsync<Models.StockAdjustment>("SELECT * FROM StockAdjustment WHERE stock_adjust_id=?", stock_adjust_id))?.FirstOrDefault();
        }

        public static async Task<List<Models.StockAdjustment>> GetWithChildAsync()
        {
            var stockAdjustments = await GetAsync();
            // Item and warehouse lookups are loaded once, before the loop, so each adjustment is
            // matched by key instead of by one query per row. An adjustment whose key is absent
            // from a lookup keeps its item or warehouse unset.
            var item_dict = await GetItemDictionary();
            var warehouse_dict = await GetWarehouseDictionary();

            foreach (var adj in stockAdjustments)
            {
                if (adj.itemid != null && item_dict.ContainsKey(adj.itemid.Value))
                {
                    adj.item = item_dict[adj.itemid.Value];
                }
                if (warehouse_dict.ContainsKey(adj.warehouseid))
                {
                    adj.warehouse = warehouse_dict[adj.warehouseid];
                }
            }

            return stockAdjustments;
        }

        public static async Task<Models.StockAdjustment> GetWithChildAsync(Guid stock_adjust_id)
        {
            var stockAdjustment = await GetAsync(stock_adjust_id);
            var proCodes = await StockAdjustmentProductCode.GetAsync(stock_adjust_id);
            var expires = await StockAdjustmentExpire.GetAsync(stock_adjust_id);
            
            if (stockAdjustment.itemid != null)
            {
                stockAdjustment.item = await GetItem(stockAdjustment.itemid.Value);
            }

            if (stockAdjustment.warehouseid != null)
            {
                stockAdjustment.warehouse = await GetWarehouse(stockAdjustment.warehouseid);
            }

            // The child lists from the two queries are copied into arrays, so an adjustment with
            // no children gets empty arrays rather than null.
            stockAdjustment.stock_adjustment_product_codes = proCodes.ToArray();
            stockAdjustment.stock_adjustment_expires = expires.ToArray();

            return stockAdjustment;
        }

        public static async Task<string> GetNewAdjustmentId()
        {
            // The prefix is AJ, the counter id, a dash and today's date as yyMMdd. A five-digit
            // sequence is appended to it below.
            string adjNo = "AJ" + CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // A leading @ is stripped from stored references so those rows still count toward the
            // sequence. Sorting in descending order puts the highest sequence first, because every
            // generated sequence is zero-padded to five digits.
            string query = @"SELECT t.stock_adjust_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN stock_adjust_ref_id LIKE '@%' THEN SUBSTR(stock_adjust_ref_id,2)
			                        ELSE stock_adjust_ref_id 
		                        END
	                        ) AS stock_adjust_ref_id
	                        FROM StockAdjustment
                        )t" +
                        " WHERE t.stock_adjust_ref_id LIKE ? ORDER BY stock_adjust_ref_id DESC";
            // ExecuteScalar yields the first column of the first row, which is the highest
            // matching reference, or null when none exists for this prefix.
            var v_ref_no = await SQLiteConn.ExecuteScalarAsync<string>(query, adjNo + "%");
            if (!string.IsNullOrWhiteSpace(v_ref_no))
            {
                // Example: if the highest match is the prefix followed by 00007, the tail parses
                // to 7 and the new id ends in 00008. With no match at all, the id ends in 00001.
                var last_digi = v_ref_no.Substring(adjNo.Length);
                if (int.TryParse(last_digi, out int numb))
                {
                    numb++;
                    adjNo = adjNo + numb.ToString("00000");
                }
                else
                {
                    adjNo = adjNo + "xxxxx";
                }
            }
            else
            {
                adjNo = adjNo + "00001";
            }

            return adjNo;
        }

        public static async Task<List<Models.StockAdjustment>> GetUnsync()
        {
            var stockAdjustments = await SQLiteConn.QueryAsync<Models.StockAdjustment>("SELECT * FROM StockAdjustment WHERE dirty=1");
            var stock_adjust_ids = stockAdjustments.Select(v => v.stock_adjust_id);

            // Children of all pending adjustments are fetched with one query per child table and
            // grouped by adjustment id. Each adjustment then takes its array by dictionary lookup,
            // and one without children keeps its arrays as loaded.
            var proCodes = await StockAdjustmentProductCode.GetByStockAdjustmentIdAsync(stock_adjust_ids);
            var procode_dict = proCodes?.GroupBy(d => d.stock_adjust_id)
                .ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.StockAdjustmentProductCode[]>();

            var expires = await StockAdjustmentExpire.GetByStockAdjustmentIdAsync(stock_adjust_ids);
            var expire_dict = expires?.GroupBy(d => d.stock_adjust_id)
                .ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.StockAdjustmentExpire[]>();

            foreach (var stockAdjust in stockAdjustments)
            {
                if (procode_dict.ContainsKey(stockAdjust.stock_adjust_id))
                {
                    stockAdjust.stock_adjustment_product_codes = procode_dict[stockAdjust.stock_adjust_id];
                }
                if (expire_dict.ContainsKey(stockAdjust.stock_adjust_id))
                {
                    stockAdjust.stock_adjustment_expires = expire_dict[stockAdjust.stock_adjust_id];
                }
            }

            return stockAdjustments;
        }

        public static async Task InsertAsync(Models.StockAdjustment stockAdjustment)
        {
            // The parent row is written first. Each child array is then cast to its row type and
            // inserted only when it holds at least one entry.
            await SQLiteConn.InsertAsync(stockAdjustment);

            if (stockAdjustment.stock_adjustment_product_codes?.Length > 0)
            {
                await StockAdjustmentProductCode.Insert(stockAdjustment.stock_adjustment_product_codes.Select(d => d.CastObj<Models.StockAdjustmentProductCode>()));
            }
            if (stockAdjustment.stock_adjustment_expires?.Length > 0)
            {
                await StockAdjustmentExpire.Insert(stockAdjustment.stock_adjustment_expires.Select(d => d.CastObj<Models.StockAdjustmentExpire>()));
            }
        }

        public static async Task InsertAsync(IEnumerable<Models.StockAdjustment> stockAdjustments)
        {
            // Only the parent rows are inserted here, in one transaction; child arrays on them are
            // not written.
            await SQLiteConn.InsertAllAsync(stockAdjustments, true);
        }

        public static async Task UpdateAsync(Models.StockAdjustment stockAdjustment)
        {
            await SQLiteConn.UpdateAsync(stockAdjustment);

            // Children are replaced by delete-then-insert only when the new array is non-empty, so
            // a null or empty array leaves the stored child rows as they were.
            if (stockAdjustment.stock_adjustment_product_codes?.Length > 0)
            {
                await StockAdjustmentProductCode.Delete(stockAdjustment.stock_adjust_id);
                await StockAdjustmentProductCode.Insert(stockAdjustment.stock_adjustment_product_codes.Select(d => d.CastObj<Models.StockAdjustmentProductCode>()));
            }
            if (stockAdjustment.stock_adjustment_expires?.Length > 0)
            {
                await StockAdjustmentExpire.Delete(stockAdjustment.stock_adjust_id);
                await StockAdjustmentExpire.Insert(stockAdjustment.stock_adjustment_expires.Select(d => d.CastObj<Models.StockAdjustmentExpire>()));
            }
        }

        public static async Task DeleteAsync(Guid stock_adj_id)
        {
            // Child rows are removed before the parent row they refer to.
            await StockAdjustmentProductCode.Delete(stock_adj_id);
            await StockAdjustmentExpire.Delete(stock_adj_id);
            await SQLiteConn.DeleteAsync<Models.StockAdjustment>(stock_adj_id);
        }

        public static async Task<bool> HasUnsync()
        {
            var result = await SQLiteConn.ExecuteScalarAsync<string>(@"SELECT 1 FROM StockAdjustment WHERE dirty=1 LIMIT 1");
            // The scalar is null when no dirty row exists, so any non-null result means at least
            // one adjustment is pending.
            return result != null;
        }

        public static async Task DeleteSyncStockAdjustment()
        {
            // Removes every adjustment whose dirty flag is 0 and leaves rows still pending sync in
            // place.
            await SQLiteConn.ExecuteAsync(@"DELETE FROM StockAdjustment WHERE stock_adjust_id in (SELECT stock_adjust_id FROM StockAdjustment WHERE dirty=0);");
        }

    }
}
