/*
 * Reads and writes UserInfo rows in the local SQLite database, and builds a full user object by
 * attaching its user level with permissions and the account, warehouse, route and branch id lists
 * kept in DataStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class UserInfo
    {
        public static async Task<List<Models.UserInfo>> GetAsync() {
            var d = await RalriVio.Globals.Variables.SQLiteConn.Table<Models.UserInfo>().ToListAsync();

            return d;
        }

        public static async Task<Models.UserInfo> GetAsync(Guid? rowid)
        {
            var d = await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.UserInfo>("SELECT * FROM UserInfo WHERE rowid=?", rowid);

            // Yields null when no row has this rowid.
            return d?.FirstOrDefault();
        }

        /// <summary>
        /// Get only one record with rowid, includes child classes
        /// </summary>
        public static async Task<Models.UserInfo> GetWithChildAsync(Guid rowid) {
            var d = await GetAsync(rowid);
            if (d == null) {
                // A missing user returns null before any child data is looked up.
                return null;
            }

            // Fills the level together with its permissions; a level id with no row leaves
            // userLevel null.
            d.userLevel = await DataAccess.UserLevel.GetWithChildAsync(d.userlevelid);

            // The four lists come from fixed DataStore keys as JSON arrays of Guid; the keys do
            // not include rowid, so every call attaches the same stored lists, and a key with no
            // stored value leaves that field untouched.
            var str = await DataStore.GetDataAsync("CurrentUserAccounts");
            if (str != null) {
                d.accounts = Helpers.JsonHelper.Deserialize<Guid[]>(str);
            }

            str = await DataStore.GetDataAsync("CurrentUserWarehouses");
            if (str != null) {
                d.warehouses = Helpers.JsonHelper.Deserialize<Guid[]>(str);
            }

            str = await DataStore.GetDataAsync("CurrentUserRoutes");
            if (str != null) {
                d.routes = Helpers.JsonHelper.Deserialize<Guid[]>(str);
            }

            str = await DataStore.GetDataAsync("CurrentUserBranches");
            if (str != null)
            {
                d.branches = Helpers.JsonHelper.Deserialize<Guid[]>(str);
            }

            return d;
        }

        public static async Task InsertAsync(Models.UserInfo userInfo) {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAsync(userInfo);
        }

        public static async Task InsertAsync(IEnumerable<Models.UserInfo> userInfos) {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAllAsync(userInfos);
        }

        public static async Task UpdateAsync(Models.UserInfo userInfo) {
            await RalriVio.Globals.Variables.SQLiteConn.UpdateAsync(userInfo);
        }

        public static async Task UpdateTokenAsync(string userid, string token) {
            // Matches on the userid column rather than the rowid key, so every row with that
            // userid gets the new token.
            await RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("UPDATE UserInfo SET token=? WHERE userid=?", token, userid);
        }

        public static async Task DeleteAsync(Guid accId) {
            await RalriVio.Globals.Variables.SQLiteConn.DeleteAsync<Models.UserInfo>(accId);
        }
    }
}
