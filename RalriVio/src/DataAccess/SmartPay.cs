/*
 * Reads and writes SmartPay records in SQLite through the shared connection, with single-record
 * lookup and delete keyed by payname and whole-list reads and batch inserts alongside them.
 */
using RalriVio.Globals;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class SmartPay
    {
        public static async Task<List<Models.SmartPay>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.SmartPay>().ToListAsync();
        }
        /// <summary>
        /// Queries the SmartPaySync table by payname and returns the first match, or null when
        /// nothing matches.
        /// </summary>
        public static async Task<Models.SmartPay> GetAsync(string payname)
        {
            var models = await Variables.SQLiteConn.QueryAsync<Models.SmartPay>("SELECT * FROM SmartPaySync WHERE payname=?", payname);
            return models?.FirstOrDefault();
        }
        public static async Task InsertAsync(Models.SmartPay smartPay)
        {
            await Variables.SQLiteConn.InsertAsync(smartPay);
        }
        /// <summary>
        /// Passing true runs the whole batch in one transaction.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<Models.SmartPay> smartPays)
        {
            await Variables.SQLiteConn.InsertAllAsync(smartPays, true);
        }
        /// <summary>
        /// sqlite-net finds the row to update by the model's primary key.
        /// </summary>
        public static async Task UpdateAsync(Models.SmartPay smartPay)
        {
            await Variables.SQLiteConn.UpdateAsync(smartPay);
        }
        /// <summary>
        /// sqlite-net DeleteAsync&lt;T&gt; takes a primary-key value, so payname is passed as that
        /// key.
        /// </summary>
        public static async Task DeleteAsync(string payname)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.SmartPay>(payname);
        }
    }
}
