/*
 * Reads currency rows, all of them or one by its string currid, and inserts them in batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class Currency
    {
        public static async Task<List<Models.Currency>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Currency>().ToListAsync();
        }

        public static async Task<Models.Currency> GetAsync(string currid)
        {
            // The key is a string, not a Guid; FirstOrDefault yields null when no currency
            // matches.
            return (await Variables.SQLiteConn.QueryAsync<Models.Currency>("SELECT * FROM Currency WHERE currid=?", currid))?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.Currency> currencies)
        {
            // The batch runs in one transaction, so it is inserted whole or not at all.
            await Variables.SQLiteConn.InsertAllAsync(currencies, true);
        }
    }
}
