/*
 * Reads and bulk-inserts sales person records in the SalePerson table through the shared SQLite
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SalePerson
    {
        public static async Task<List<Models.SalePerson>> GetAsync() => await Variables.SQLiteConn.Table<Models.SalePerson>().ToListAsync();

        /// <summary>
        /// Returns the first row with this salepersonid, or null when none matches.
        /// </summary>
        public static async Task<Models.SalePerson> GetAsync(Guid salepersonid) => (await Variables.SQLiteConn.QueryAsync<Models.SalePerson>("SELECT * FROM SalePerson WHERE salepersonid=?", salepersonid))?.FirstOrDefault();

        public static async Task InsertAsync(IEnumerable<Models.SalePerson> salePersons) => await Variables.SQLiteConn.InsertAllAsync(salePersons);
    }
}
