/*
 * Reads and writes WarehouseTransfer rows through the shared SQLite connection held in Variables.
 * It offers plain reads, reads that attach warehouse objects, and insert, update and delete. Rows
 * carry a dirty flag: HasUnsync and GetUnsync look at rows with dirty=1, while
 * DeleteSyncWarehouseTransfer removes rows with dirty=0. GetNewWarehouseTransferId builds the next
 * reference number for today by finding the highest stored one that shares its prefix.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace RalriVio.DataAccess
{
    public class WarehouseTransfer
    {
        /// <summary>
        /// Loads every row of the table with no warehouse objects attached.
        /// </summary>
        public static async Task<List<Models.WarehouseTransfer>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.WarehouseTransfer>().ToListAsync();
        }
        public static async Task<Models.WarehouseTransfer> GetAsync(Guid stocktransferid)
        {
            // The query returns a list, and FirstOrDefault turns an empty result into null, so
            // callers get null for an unknown id.
            var data = await Variables.SQLiteConn.QueryAsync<Models.WarehouseTransfer>("SELECT * FROM WarehouseTransfer WHERE stocktransferid=?", stocktransferid);
            return data?.FirstOrDefault();
        }
        public static async Task<List<Models.WarehouseTransfer>> GetWithChildAsync()
        {
            var warehouseTransfers =  await GetAsync();
            // An empty table returns early, so the warehouse dictionary is not loaded when there
            // is nothing to fill.
            if (!warehouseTransfers.Any()) return new List<Models.WarehouseTransfer>();
            // One dictionary load serves every row, where the single-id overload does one lookup
            // per warehouse. An id that is missing from the dictionary leaves that warehouse
            // property unset.
            var warehouse_dict = await DataManager.GetWarehouseDictionary();
            foreach (var item in warehouseTransfers)
            {
                if (item.from_warehouseid != null)
                {
                    if (warehouse_dict.ContainsKey(item.from_warehouseid))
                    {
                        item.from_warehouse = warehouse_dict[item.from_warehouseid];
                    }
                }
                if (item.to_warehouseid != null)
                {
                    if (warehouse_dict.ContainsKey(item.to_warehouseid))
                    {
                        item.to_warehouse = warehouse_dict[item.to_warehouseid];
                    }
                }
            }
            return warehouseTransfers;
        }
        public static async Task<Models.WarehouseTransfer> GetWithChildAsync(Guid stocktransferid)
        {
            // Returns null when no row has this id. Otherwise each warehouse is fetched separately
            // through ObjectDataManager, and a null id leaves that side unset.
            var warehouseTransfer = await GetAsync(stocktransferid);
            if (warehouseTransfer == null) return null;
            if (warehouseTransfer.from_warehouseid != null)
            {
                warehouseTransfer.from_warehouse = await ObjectDataManager.GetWarehouse(warehouseTransfer.from_warehouseid);
            }
            if (warehouseTransfer.to_warehouseid != null)
            {
                warehouseTransfer.to_warehouse = await ObjectDataManager.GetWarehouse(warehouseTransfer.to_warehouseid);
            }
            return warehouseTransfer;
        }
        public static async Task<string> GetNewWarehouseTransferId(string type)
        {
            string type_text = "";
            // Types in and out share the ST prefix and sdo and sdr share SD. Any other type gives
            // an empty prefix, so the number starts straight with the counter id.
            if (type == "in" || type == "out")
            {
                type_text = "ST";
            }else if(type == "sdo" || type == "sdr")
            {
                type_text = "SD";
            }
            
            // The prefix is the type text, the counter id, a dash and today's date as yyMMdd. A
            // five-digit sequence is appended below.
            string warehouseTransferNo = type_text + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // A leading @ is stripped from stored refs before matching, so marked and unmarked
            // refs share one sequence. LIKE with prefix% keeps only today's refs for this type and
            // counter. The descending text order puts the highest first, which matches numeric
            // order while suffixes stay five digits. Only the first row's value is read.
            string lastWHStockTranNo = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.stocktransfer_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN stocktransfer_ref_id LIKE '@%' THEN SUBSTR(stocktransfer_ref_id,2)
			                        ELSE stocktransfer_ref_id 
		                        END
	                        ) AS stocktransfer_ref_id
	                        FROM WarehouseTransfer
                        )t
                        WHERE t.stocktransfer_ref_id LIKE ? ORDER BY stocktransfer_ref_id DESC", warehouseTransferNo + "%");
            if (!string.IsNullOrWhiteSpace(lastWHStockTranNo))
            {
                // Example: the last ref is the prefix plus 00007. The tail after the prefix parses
                // to 7, so the new ref ends in 00008. A tail that is not an integer yields the
                // literal xxxxx instead.
                if (int.TryParse(lastWHStockTranNo.Substring(warehouseTransferNo.Length), out int number))
                {
                    number += 1;
                    warehouseTransferNo = warehouseTransferNo + number.ToString("00000");
                }
                else
                {
                    warehouseTransferNo = warehouseTransferNo + "xxxxx";
                }
            }
            else
            {
                // No ref exists yet today for this prefix, so the sequence starts at 00001.
                warehouseTransferNo = warehouseTransferNo + "00001";
            }

            return warehouseTransferNo;

        }
        public static async Task<bool> HasUnsync()
        {

            // LIMIT 1 stops at the first dirty row. The scalar is null when none exist, which
            // gives false.
            return (await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM WarehouseTransfer WHERE dirty=1 LIMIT 1")) != null;
        }
        public static async Task<List<Models.WarehouseTransfer>> GetUnsync()
        {
            return await Variables.SQLiteConn.QueryAsync<Models.WarehouseTransfer>("SELECT * FROM WarehouseTransfer WHERE dirty=1");
        }

        public static async Task InsertAsync(Models.WarehouseTransfer warehouseTransfer)
        {
            await Variables.SQLiteConn.InsertAsync(warehouseTransfer);
        }
        public static async Task InsertAsync(IEnumerable<Models.WarehouseTransfer> warehouseTransfers)
        {
            await Variables.SQLiteConn.InsertAllAsync(warehouseTransfers);
        }

        public static async Task UpdateAsync(Models.WarehouseTransfer warehouseTransfer)
        {
            await Variables.SQLiteConn.UpdateAsync(warehouseTransfer);
        }

        public static async Task DeleteAsync(Guid stocktransferid)
        {
            // Passes the id to the connection's generic delete, which removes the row whose
            // primary key matches it.
            await Variables.SQLiteConn.DeleteAsync<Models.WarehouseTransfer>(stocktransferid);
        }
        public static async Task DeleteSyncWarehouseTransfer()
        {
            // Deletes only rows with dirty=0. Rows with dirty=1 stay in place and are still
            // returned by GetUnsync.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM WarehouseTransfer WHERE stocktransferid in (SELECT stocktransferid FROM WarehouseTransfer WHERE dirty=0);");
        }
    }
}
