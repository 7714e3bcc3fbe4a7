/*
 * Reads PromotionBranch rows, either all of them or those for one promotionid, and inserts a batch
 * in one InsertAllAsync call on the shared SQLite connection.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class PromotionBranch
    {
        public static async Task<List<Models.PromotionBranch>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PromotionBranch>().ToListAsync();
        }

        /// <summary>
        /// The id is passed as a bound parameter, and an id with no rows gives an empty list.
        /// </summary>
        public static async Task<List<Models.PromotionBranch>> GetAsync(Guid promotionid)
        {
            return await Variables.SQLiteConn.QueryAsync<Models.PromotionBranch>("SELECT * FROM PromotionBranch WHERE promotionid=?", promotionid);
        }

        public static async Task InsertAsync(IEnumerable<Models.PromotionBranch> promotionBranches)
        {
            await Variables.SQLiteConn.InsertAllAsync(promotionBranches);
        }
    }
}
