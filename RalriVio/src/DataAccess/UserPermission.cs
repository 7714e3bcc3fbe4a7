/*
 * Reads and bulk-inserts user permission rows in the local SQLite database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class UserPermission
    {
        public static async Task<List<Models.UserPermission>> GetAsync()
        {
            var d = await Globals.Variables.SQLiteConn.Table<Models.UserPermission>().ToListAsync();

            return d;
        }

        public static async Task<List<Models.UserPermission>> GetAsync(Guid rowid)
        {
            // Despite the parameter name, this filters on userlevelid and returns every permission
            // of that level, which is how UserLevel.GetWithChildAsync uses it.
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.UserPermission>("SELECT * FROM UserPermission WHERE userlevelid=?", rowid);

            return d;
        }

        public static async Task InsertAsync(IEnumerable<Models.UserPermission> userPermissions) {
            await Globals.Variables.SQLiteConn.InsertAllAsync(userPermissions);
        }

    }
}
