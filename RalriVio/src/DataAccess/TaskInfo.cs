/*
 * Stores and loads tasks in the local SQLite database through the shared connection in
 * Globals.Variables.SQLiteConn, and keeps each task's options array in step with rows of the
 * TaskOption table. Reads either return bare rows or, through GetWithChildAsync and GetUnsync,
 * also fill in the assigned user, the customer and the option ids. Writes go to TaskInfo first and
 * then to option rows, while DeleteAsync removes option rows before the task. Rows flagged dirty=1
 * are the ones GetUnsync and HasUnsync report as waiting to be sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class TaskInfo
    {
        public static async Task<List<Models.TaskInfo>> GetAsync() {
            // Reads every task row with no filter; the local-data methods below build on this
            // list.
            return await RalriVio.Globals.Variables.SQLiteConn.Table<Models.TaskInfo>().ToListAsync();
        }

        /// <summary>
        /// Get local data checked with is_serverdata = false
        /// </summary>
        public static async Task<List<Models.TaskInfo>> GetLocalDataAsync()
        {
            // Loads the whole table and filters in memory, so cost grows with every stored task; a
            // null list is passed through unchanged.
            var d = await GetAsync();
            if (d != null)
            {
                d = d.FindAll(d1 => d1.is_serverdata == false);
            }
            return d;
        }

        /// <summary>
        /// Get local data checked with is_serverdata = false and matching the given reference
        /// </summary>
        public static async Task<List<Models.TaskInfo>> GetLocalDataByReferenceAsync(string reftype, Guid refid)
        {
            var d = await GetAsync();
            if (d != null)
            {
                // All three conditions must hold, so a task with is_serverdata true is left out
                // even when its reference type and id match.
                d = d.FindAll(d1 => d1.is_serverdata == false && d1.ref_type == reftype && d1.ref_id == refid);
            }

            return d;
        }

        public static async Task<Models.TaskInfo> GetAsync(Guid? taskId)
        {
            var d = await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.TaskInfo>("SELECT * FROM TaskInfo WHERE taskid=?", taskId);

            // Yields null when no row has this taskid.
            return d?.FirstOrDefault();
        }

        /// <summary>
        /// Get only one record with taskid, includes child classes
        /// </summary>
        public static async Task<Models.TaskInfo> GetWithChildAsync(Guid taskId) {
            var d = await GetAsync(taskId);
            if (d != null) {

                // handle user
                d.assign_user = d.assign_userid != null ? await Globals.ObjectDataManager.GetUser(d.assign_userid, null) : null;

                // The customer is looked up only when customerid is set; otherwise sale_customer
                // is not touched.
                if (d.customerid != null)
                {
                    d.sale_customer = await Globals.ObjectDataManager.GetSaleCustomer((Guid)d.customerid);
                }

                // handle task option
                var taskOptions = await DataAccess.TaskOption.GetAsync(taskId);
                // Only the option ids are kept, and options is set only when the query result is
                // non-null; no matching rows give an empty array.
                if (taskOptions != null) {
                    d.options = taskOptions.Select(d1 => d1.oid).ToArray();
                }
            }

            return d;
        }

        public static async Task<Models.Count> GetIncompleteCountByUserAsync(string userid)
        {
            var condition_expr = "";
            var args = new List<object> { userid, userid };
            // Adds one status<>? test per end status, joined with AND, and appends that status to
            // args after the two userid values. Example: end statuses A and B give the clause '
            // status<>? AND status<>?' and args [userid, userid, A, B], so only tasks whose userid
            // or assign_userid equals the given id and whose status is neither A nor B are
            // counted.
            foreach (string i in Model.variables._task_end_status)
            {
                string andor = string.IsNullOrWhiteSpace(condition_expr) ? "" : "AND";
                condition_expr = $"{condition_expr} {andor} status<>?";
                args.Add(i);
            }

            var d = await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.Count>($"SELECT COUNT(*) As count FROM TaskInfo WHERE (userid=? OR assign_userid=?) AND ({condition_expr})", args.ToArray());

            return d?.FirstOrDefault();
        }

        public static async Task<List<Models.TaskInfo>> GetUnsync() {
            var taskInfos = await RalriVio.Globals.Variables.SQLiteConn.QueryAsync<Models.TaskInfo>("SELECT * FROM TaskInfo WHERE dirty=1");

            // All option rows are read once and grouped by taskid into arrays of oid, so each
            // dirty task below takes its options from this dictionary instead of running a query
            // per task.
            var taskOptions = (await DataAccess.TaskOption.GetAsync()).GroupBy(r => r.taskid).ToDictionary(r => r.Key, r => r.Select(t => t.oid).ToArray());

            foreach (var d in taskInfos)
            {
                // Tasks with no option rows get an empty array rather than null.
                d.options = new Guid[] { };
                var taskid = d.taskid;
                if (taskOptions.ContainsKey(taskid)) {
                    d.options = taskOptions[taskid];
                }
            }
            return taskInfos;
        }

        public static async Task<bool> HasUnsync() {
            // SELECT 1 with LIMIT 1 stops at the first dirty row; the scalar is null when no such
            // row exists, which becomes false.
            var d = await RalriVio.Globals.Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM TaskInfo WHERE dirty=1 LIMIT 1");
            return d != null;
        }

        public static async Task InsertAsync(Models.TaskInfo taskInfo) {
            await RalriVio.Globals.Variables.SQLiteConn.InsertAsync(taskInfo);

            // handle task option
            if (taskInfo.options != null && taskInfo.options.Any())
            {
                // Option rows are written only after the task row and only for a non-empty array,
                // each pairing one oid with this taskid.
                await DataAccess.TaskOption.InsertAsync(taskInfo.options.Select(d => new Models.TaskOption() { oid = d, taskid = taskInfo.taskid }));
            }
        }

        public static async Task InsertAsync(IEnumerable<Models.TaskInfo> taskInfos) {
            // Bulk insert writes only the task rows; options arrays on these tasks are not stored
            // in TaskOption.
            await RalriVio.Globals.Variables.SQLiteConn.InsertAllAsync(taskInfos);
        }

        public static async Task UpdateAsync(Models.TaskInfo taskInfo) {
            await RalriVio.Globals.Variables.SQLiteConn.UpdateAsync(taskInfo);

            // handle task option
            if (taskInfo.options != null && taskInfo.options.Any())
            {
                // Existing options are deleted and rewritten only when the new array has entries;
                // a null or empty options array leaves the stored option rows as they were.
                await DataAccess.TaskOption.Delete(taskInfo.taskid);
                await DataAccess.TaskOption.InsertAsync(taskInfo.options.Select(d => new Models.TaskOption() { oid = d, taskid = taskInfo.taskid }));
            }
        }

        public static async Task DeleteAsync(Guid taskid) {
            // handle task option
            await DataAccess.TaskOption.Delete(taskid);

            // Option rows for the task are removed first, then the task row is deleted by its
            // primary key value.
            await RalriVio.Globals.Variables.SQLiteConn.DeleteAsync<Models.TaskInfo>(taskid);
        }

        public static async Task DeleteSyncStockAdjustment()
        {
            // Removes every task whose dirty flag is 0, keeping only rows still marked dirty=1.
            await RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("DELETE FROM TaskInfo WHERE taskid in (SELECT taskid FROM TaskInfo WHERE dirty=0);");
        }
    }
}
