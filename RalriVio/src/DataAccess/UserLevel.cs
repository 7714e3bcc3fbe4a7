/*
 * Reads and inserts user level rows in the local SQLite database, and GetWithChildAsync attaches
 * each level's permission rows from UserPermission.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class UserLevel
    {
        public static async Task<List<Models.UserLevel>> GetAsync()
        {
            var d = await Globals.Variables.SQLiteConn.Table<Models.UserLevel>().ToListAsync();

            return d;
        }

        public static async Task<Models.UserLevel> GetAsync(Guid userlevelid)
        {
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.UserLevel>("SELECT * FROM UserLevel WHERE userlevelid=?", userlevelid);

            return d?.FirstOrDefault();
        }

        /// <summary>
        /// Get one instance of UserLevel with children
        /// </summary>
        public static async Task<Models.UserLevel> GetWithChildAsync(Guid userlevelid) {
            var d = await GetAsync(userlevelid);

            // An unknown level id returns null without querying permissions.
            if (d == null)
                return null;

            var userPermission = await DataAccess.UserPermission.GetAsync(d.userlevelid);
            // Permissions are matched on userlevelid; a level with no permission rows gets an
            // empty array.
            d.permissions = userPermission.ToArray();

            return d;
        }

        public static async Task InsertAsync(IEnumerable<Models.UserLevel> userLevels) {
            await Globals.Variables.SQLiteConn.InsertAllAsync(userLevels);
        }
    }
}
