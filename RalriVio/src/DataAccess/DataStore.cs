/*
 * Keeps string values in SQLite under a string key: SaveAsync writes or overwrites a row,
 * GetDataAsync reads its data back, and DeleteAsync removes it.
 */
using RalriVio.Globals;
using System;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class DataStore
    {
        public static async Task<string> GetDataAsync(string dataId)
        {
            try
            {
                // GetAsync looks the row up by primary key and throws when none exists.
                var data = await Variables.SQLiteConn.GetAsync<Models.DataStore>(dataId);
                return data?.data;
            }
            catch
            {
                // Any failure, including a missing key, is turned into null, so callers cannot
                // tell an absent key from an error.
                return null;
            }
        }

        public static async Task SaveAsync(Models.DataStore data)
        {
            // InsertOrReplace overwrites an existing row with the same key instead of failing on
            // the duplicate.
            await Variables.SQLiteConn.InsertOrReplaceAsync(data);
        }

        public static async Task DeleteAsync(string dataId)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.DataStore>(dataId);
        }
    }
}
