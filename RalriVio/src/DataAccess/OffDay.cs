/*
 * Reads all OffDay rows from the shared SQLite connection and bulk-inserts new ones, with each
 * batch run in one transaction.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class OffDay
    {
        public static async Task<List<Models.OffDay>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.OffDay>().ToListAsync();
        }

        public static async Task InsertAsync(IEnumerable<Models.OffDay> offDays)
        {
            await Variables.SQLiteConn.InsertAllAsync(offDays,true);
        }
    }
}
