/*
 * Static helpers read Promotion2CusType rows, either all of them or those of one promotion2id, and
 * bulk-insert them through the shared SQLite connection.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Promotion2CusType
    {
        public static async Task<List<Models.Promotion2CusType>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Promotion2CusType>().ToListAsync();
        }
        public static async Task<List<Models.Promotion2CusType>> GetAsync(Guid promotion2id)
        {
            // Returns every customer-type row linked to the promotion, or an empty list when none
            // exist.
            return await Variables.SQLiteConn.QueryAsync<Models.Promotion2CusType>("SELECT * FROM Promotion2CusType WHERE promotion2id=?", promotion2id);
        }

        public static async Task InsertAsync(IEnumerable<Models.Promotion2CusType> promotion2CusTypes)
        {
            // The batch is inserted in one transaction, so a failure inserts none of it.
            await Variables.SQLiteConn.InsertAllAsync(promotion2CusTypes,true);
        }
    }
}
