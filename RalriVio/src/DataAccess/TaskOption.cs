/*
 * Reads and writes rows of the TaskOption table, each linking one option oid to one taskid,
 * through the shared SQLite connection; TaskInfo uses the per-task read, bulk insert and per-task
 * delete to keep a task's options array in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class TaskOption
    {
        public static async Task<List<Models.TaskOption>> GetAsync() {
            return await RalriVio.Globals.Variables.SQLiteConn.Table<Models.TaskOption>().ToListAsync();
        }

        public static async Task<List<Models.TaskOption>> GetAsync(Guid taskid) {
            return await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.TaskOption>("SELECT * FROM TaskOption WHERE taskid=?", taskid);
        }

        public static async Task InsertAsync(Models.TaskOption taskOption) {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAsync(taskOption);
        }

        public static async Task InsertAsync(IEnumerable<Models.TaskOption> taskOptions) {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAllAsync(taskOptions);
        }

        public static async Task UpdateAsync(Models.TaskOption taskOption) {
            await RalriVio.Globals.Variables.SQLiteConn.UpdateAsync(taskOption);
        }

        /// <summary>
        /// Deletes a single option row by its primary key value, whereas Delete below clears every
        /// option row of one task.
        /// </summary>
        public static async Task DeleteAsync(Guid oid) {
            await RalriVio.Globals.Variables.SQLiteConn.DeleteAsync<Models.TaskOption>(oid);
        }

        public static async Task Delete(Guid taskid) {
            // Removes all option rows whose taskid matches; TaskInfo calls this before rewriting
            // or deleting a task.
            await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.TaskOption>("DELETE FROM TaskOption WHERE taskid=?", taskid);
        }
    }
}
