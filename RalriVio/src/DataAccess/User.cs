using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess {
    /// <summary>
    /// Data access for UserSync rows, the user records used for local sign-in.
    /// </summary>
    public class User {

        /// <summary>
        /// Get all UserSync from Database
        /// </summary>
        public static async Task<List<Models.UserSync>> GetAsync()
        {
            return await Globals.Variables.SQLiteConn.Table<Models.UserSync>().ToListAsync();
        }

        /// <summary>
        /// Get an instance of UserSync from database by userid
        /// </summary>
        /// <param name="userid">userid</param>
        public static async Task<Models.UserSync> GetAsync(string userid)
        {
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.UserSync>("SELECT * FROM UserSync WHERE userid=?", userid);
            return d?.FirstOrDefault();
        }

        /// <summary>
        /// Get an instance of UserSync from the database by user id and password
        /// </summary>
        public static async Task<Models.UserSync> GetAsync(string userid, string password)
        {
            // Blank or whitespace credentials return null without querying, so they can never
            // match a stored row.
            if (string.IsNullOrWhiteSpace(userid) || string.IsNullOrWhiteSpace(password)) {
                return null;
            }
            // Compares the given password directly with the stored pwd1 value; a user matches only
            // when both fields are equal.
            var d = await Globals.Variables.SQLiteConn.QueryAsync<Models.UserSync>("SELECT * FROM UserSync WHERE userid=? AND pwd1=?", userid, password);
            return d?.FirstOrDefault();
        }

        public static async Task InsertAsync(IEnumerable<Models.UserSync> users) {
            await Globals.Variables.SQLiteConn.InsertAllAsync(users);
        }

        public static async Task UpdateAsync(Models.UserSync user)
        {
            await Globals.Variables.SQLiteConn.UpdateAsync(user);
        }
    }
}
