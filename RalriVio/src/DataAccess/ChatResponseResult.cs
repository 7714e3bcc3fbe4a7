/*
 * Reads, inserts, updates and deletes ChatResponseResult rows on the shared SQLite connection,
 * with lookups and deletes keyed by a userid string.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class ChatResponseResult
    {
        public static async Task<List<Models.ChatResponseResult>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.ChatResponseResult>().ToListAsync();
        }

        public static async Task<Models.ChatResponseResult> GetAsync(string userid)
        {
            var chatResponseResult = await Variables.SQLiteConn.QueryAsync<Models.ChatResponseResult>("SELECT * FROM ChatResponseResult WHERE userid=?", userid);
            // When several rows share the userid, only the first one returned is used; no match
            // gives null.
            return chatResponseResult?.FirstOrDefault();
        }

        public static async Task InsertAsync(Models.ChatResponseResult chatResponseResult)
        {
            await Variables.SQLiteConn.InsertAsync(chatResponseResult);
        }

        public static async Task InsertAsync(IEnumerable<Models.ChatResponseResult> chatResponseResults)
        {
            // The batch runs in one transaction, so a failing row rolls back the rest.
            await Variables.SQLiteConn.InsertAllAsync(chatResponseResults, true);
        }

        public static async Task UpdateAsync(Models.ChatResponseResult chatResponseResult)
        {
            // UpdateAsync matches the row by the model's primary key.
            await Variables.SQLiteConn.UpdateAsync(chatResponseResult);
        }

        public static async Task DeleteAsync(string userid)
        {
            // Deletes the row whose primary key equals userid; no match deletes nothing.
            await Variables.SQLiteConn.DeleteAsync<Models.ChatResponseResult>(userid);
        }
    }
}
