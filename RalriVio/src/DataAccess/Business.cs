/*
 * Reads and inserts business rows; GetAsync returns the first row in the table, or null when it is
 * empty, so only one business is ever returned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class Business
    {
        public static async Task<Models.Business> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Business>().FirstOrDefaultAsync();
        }

        public static async Task InsertAsync(Models.Business business)
        {
            await Variables.SQLiteConn.InsertAsync(business);
        }
    }
}
