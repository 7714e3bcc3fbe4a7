/*
 * Stores and fetches the product code rows of warranty details, keyed by warrantydetailid, on the
 * shared SQLite connection, with a batch read used to attach codes to many details at once.
 */
using Model;
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class WarrantyDetailProductCode
    {
        public static async Task<List<Models.WarrantyDetailProductCode>> GetAsync(Guid warrantydetailid)
        {
            var warrantydetailProductCode = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailProductCode>("SELECT * FROM WarrantyDetailProductCode WHERE warrantydetailid=?", warrantydetailid);

            return warrantydetailProductCode;
        }

        public static async Task<List<Models.WarrantyDetailProductCode>> GetByStockAdjustmentIdAsync(IEnumerable<Guid> warrantydetailids)
        {
            // Builds the IN list by quoting each Guid's string form, so two ids become two quoted
            // values joined by a comma; the id sequence is enumerated here.
            var sql = string.Format("SELECT * FROM WarrantyDetailProductCode WHERE warrantydetailid IN ({0})", string.Join(",", warrantydetailids.Select(i => "'" + i + "'")));
            var financialAdjProducts = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailProductCode>(sql);

            return financialAdjProducts;
        }

        public static async Task Insert(IEnumerable<Models.WarrantyDetailProductCode> productCodes)
        {
            // All rows go in as one transaction, so a failure leaves none of them inserted.
            await Variables.SQLiteConn.InsertAllAsync(productCodes, runInTransaction: true);
        }

        public static async Task Delete(Guid warrantydetailid)
        {
            // Removes every product code row of the given detail; the query result is discarded.
            await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailProductCode>("DELETE FROM WarrantyDetailProductCode WHERE warrantydetailid=?", warrantydetailid);
        }
    }
}
