/*
 * Stores and fetches the expiry rows of warranty details, keyed by warrantydetailid, on the shared
 * SQLite connection, with a batch read used to attach expiries to many details at once.
 */
using Model;
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class WarrantyDetailExpire
    {
        public static async Task<List<Models.WarrantyDetailExpire>> GetAsync(Guid warrantydetailid)
        {
            var warrantydetailExpire = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailExpire>("SELECT * FROM WarrantyDetailExpire WHERE warrantydetailid=?", warrantydetailid);

            return warrantydetailExpire;
        }

        public static async Task<List<Models.WarrantyDetailExpire>> GetByStockAdjustmentIdAsync(IEnumerable<Guid> warrantydetailids)
        {
            // Builds the IN list by quoting each Guid's string form, so two ids become two quoted
            // values joined by a comma; the id sequence is enumerated here.
            var sql = string.Format("SELECT * FROM WarrantyDetailExpire WHERE warrantydetailid IN ({0})", string.Join(",", warrantydetailids.Select(i => "'" + i + "'")));
            var financialAdjExpire = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailExpire>(sql);

            return financialAdjExpire;
        }

        public static async Task Insert(IEnumerable<Models.WarrantyDetailExpire> expires)
        {
            // All rows go in as one transaction, so a failure leaves none of them inserted.
            await Variables.SQLiteConn.InsertAllAsync(expires, runInTransaction: true);
        }

        public static async Task Delete(Guid warrantydetailid)
        {
            // Removes every expiry row of the given detail; the query result is discarded.
            await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetailExpire>("DELETE FROM WarrantyDetailExpire WHERE warrantydetailid=?", warrantydetailid);
        }
    }
}
