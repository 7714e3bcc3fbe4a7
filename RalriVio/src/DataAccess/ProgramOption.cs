/*
 * Reads every ProgramOption row and bulk-inserts option rows in one transaction, both through the
 * shared SQLite connection in Variables.SQLiteConn.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ProgramOption
    {
        public static async Task<List<Models.ProgramOption>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ProgramOption>().ToListAsync();
        }

        public static async Task InsertAsync(IEnumerable<Models.ProgramOption> poptions)
        {
            await Variables.SQLiteConn.InsertAllAsync(poptions, true);
        }
    }
}
