/*
 * Stores printer data text under a string id. Saving inserts or replaces the row, reading returns
 * its data text, and deleting removes the row by key.
 */
using RalriVio.Models;
using System;
using System.Threading.Tasks;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class PrinterDataStore
    {
        public static async Task<string> GetDataAsync(string dataId)
        {
            try
            {
                // GetAsync looks up the row by primary key and throws when none matches. The empty
                // catch turns that, and any other failure, into null.
                var data = await Variables.SQLiteConn.GetAsync<Models.PrinterDataStore>(dataId);
                return data?.data;
            }
            catch
            {
            }

            return null;
        }

        public static async Task SaveAsync(Models.PrinterDataStore data)
        {
            // Insert-or-replace means that saving the same id twice keeps only the latest data.
            await Variables.SQLiteConn.InsertOrReplaceAsync(data);
        }

        public static async Task DeleteAsync(string dataId)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.PrinterDataStore>(dataId);
        }
    }
}
