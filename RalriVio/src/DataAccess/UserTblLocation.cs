using RalriVio.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess {
    /// <summary>
    /// Stores user location records until they are sent to the server.
    /// </summary>
    public class UserTblLocation {
        /// <summary>
        /// Insert userlocation by sync into sqlite
        /// </summary>
        /// <param name="userTblLocationSync"></param>
        public static async Task InsertAsync(Models.UserTblLocationSync userTblLocationSync) { 
            await Globals.Variables.SQLiteConn.InsertAsync(userTblLocationSync);
        }

        /// <summary>
        /// Get unsynced data from sqlite database
        /// </summary>
        public static async Task<List<UserTblLocationSync>> GetUnsync() {
            // Only rows flagged dirty are returned; rows already synced stay in the table but are
            // skipped.
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.UserTblLocationSync>("SELECT * FROM UserTblLocationSync WHERE dirty=1");

            return d;
        }
    }
}
