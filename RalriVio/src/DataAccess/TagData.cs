/*
 * Reads, inserts and deletes tag data rows keyed by an objectid column; queries select by a single
 * objectid or by a list of them, and inserts run in one transaction.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using static RalriVio.Globals.Variables;

namespace RalriVio.DataAccess
{
    public class TagData
    {
        public static async Task<List<Models.TagData>> GetAsync()
        {
            return await SQLiteConn.Table<Models.TagData>().ToListAsync();
        }

        public static async Task<List<Models.TagData>> GetAsync(Guid objectid)
        {
            return await SQLiteConn.QueryAsync<Models.TagData>("SELECT * FROM TagData WHERE objectid=?", objectid);
        }

        public static async Task<List<Models.TagData>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            // Voucher ids are matched against objectid. Each id is quoted and the ids are joined
            // into one IN list, so a single query returns the rows for every voucher.
            return await SQLiteConn.QueryAsync<Models.TagData>($"SELECT * FROM TagData WHERE objectid IN ({string.Join(",", voucherids.Select(i => $"'{i}'"))})");
        }

        public static async Task Insert(IEnumerable<Models.TagData> cashReceives)
        {
            await SQLiteConn.InsertAllAsync(cashReceives, true);
        }

        public static async Task Delete(Guid objectid)
        {
            // Removes every row for the given objectid.
            await SQLiteConn.QueryAsync<Models.TagData>("DELETE FROM TagData WHERE objectid=?", objectid);
        }
    }
}
