/*
 * Wraps the server's account routes as static calls that forward to Shared.HttpClientService and
 * return its deserialized result, keeping no state between calls. Most reads come in pairs on the
 * same route: a blocking variant built on GetSync that returns the value directly, and an
 * awaitable variant built on Get. Date-filtered reads use Patch with a one-date parameter object
 * rather than a URL segment. Every write posts a Model.account, or a list of them, to a named
 * route and returns an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;

namespace APIAccess
{
    public class account
    {
        #region "GET METHODS"
        /// <summary>
        /// Get Account by accid(guid)
        /// </summary>
        /// <param name="accid"></param>
        /// <returns>Model.account</returns>
        public static Model.account Get(Guid accid)
        {
            // The Guid is interpolated in its default hyphenated form, giving a path like
            // account/get/3f2504e0-4f89-11d3-9a0c-0305e82c3301. GetSync returns the value itself,
            // so the calling thread waits for the response.
            return Shared.HttpClientService.GetSync<Model.account>($"account/get/{accid}");
        }
        /*Json*/
        public static async Task<Model.account> GetAsync(Guid accid)
        {
            return await Shared.HttpClientService.Get<Model.account>($"account/get/{accid}");
        }

        public static IEnumerable<Model.account> Get()
        {
            // With no id, account/get is the collection form, so the reply is deserialized as a
            // list rather than as a single account.
            return Shared.HttpClientService.GetSync<IEnumerable<Model.account>>("account/get");
        }
        /*Json*/
        public static async Task<IEnumerable<Model.account>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account>>("account/get");
        }

        public static Model.account GetByAccNoAndAccType(string acc_no, string acc_type)
        {
            // acc_no and acc_type are concatenated as raw path segments with no encoding, so each
            // must be a single segment. For acc_no 111 and acc_type A, the path is
            // account/GetByAccNoAndAccType/111/A.
            return Shared.HttpClientService.GetSync<Model.account>("account/GetByAccNoAndAccType/" + acc_no + "/" + acc_type);
        }
        /*Json*/
        public static async Task<Model.account> GetByAccNoAndAccTypeAsync(string acc_no, string acc_type)
        {
            return await Shared.HttpClientService.Get<Model.account>("account/GetByAccNoAndAccType/" + acc_no + "/" + acc_type);
        }

        public static IEnumerable<Model.account> GetByBranch(Guid branchid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.account>>($"account/GetByBranch/{branchid}");
        }
        /*Json*/
        public static async Task<IEnumerable<Model.account>> GetByBranchAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account>>($"account/GetByBranch/{branchid}");
        }

        public static IEnumerable<Model.account> GetByBranchAndUser(Guid branchid, Guid rowid)
        {
            // branchid comes first and rowid second in the path, matching the argument order. Both
            // are Guids, so swapping them still compiles but sends a different path.
            return Shared.HttpClientService.GetSync<IEnumerable<Model.account>>($"account/getbybranchanduser/{branchid}/{rowid}");
        }
        /*Json*/
        public static async Task<IEnumerable<Model.account>> GetByBranchAndUserAsync(Guid branchid, Guid rowid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account>>($"account/getbybranchanduser/{branchid}/{rowid}");
        }

        public static IEnumerable<Model.account> GetByUser(Guid rowid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.account>>($"account/getbyuser/{rowid}");
        }
        /*Json*/
        public static async Task<IEnumerable<Model.account>> GetByUserAsync(Guid rowid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account>>($"account/getbyuser/{rowid}");
        }

        public static async Task<IEnumerable<Model.account>> GetByDirtyAt(DateTime dirtyat)
        {
            // The cutoff date is not placed in the URL. It travels inside a Query1DateParameter
            // passed as the body of a Patch call, and the reply is read as a list of accounts.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account>>($"account/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }

        public static async Task<IEnumerable<Model.account_balance>> GetAccountBalance(DateTime date)
        {
            // Uses the same Patch-with-date pattern as GetByDirtyAt, but deserializes the reply
            // into account_balance rows rather than accounts.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account_balance>>($"account/GetAccountBalance", new Model.Query1DateParameter() { date = date });
        }
        public static async Task<IEnumerable<Model.account_balance>> GetAccountBalanceByRowId(Guid rowid, DateTime date)
        {
            // Combines both patterns: rowid narrows the route as a path segment, while date goes
            // in the body object.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account_balance>>($"account/GetAccountBalanceByRowId/{rowid}", new Model.Query1DateParameter() { date = date });
        }
        #endregion

        #region "POST METHODS"
        /// <summary>
        /// Save account
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Save(Model.account param)
        {
            return await Shared.HttpClientService.Post<int>("account/Save", param);
        }

        /// <summary>
        /// Save Multiple account
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> MultiSave(IEnumerable<Model.account> param)
        {
            // Sends the whole sequence in one Post, so a single int comes back for the batch
            // rather than one per account.
            return await Shared.HttpClientService.Post<int>("account/MultiSave", param);
        }

        /// <summary>
        /// Insert account
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Insert(Model.account param)
        {
            return await Shared.HttpClientService.Post<int>("account/Insert", param);
        }

        /// <summary>
        /// Update account
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Update(Model.account param)
        {
            return await Shared.HttpClientService.Post<int>("account/Update", param);
        }

        /// <summary>
        /// Delete account
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Delete(Model.account param)
        {
            return await Shared.HttpClientService.Post<int>("account/Delete", param);
        }
        #endregion
    }
}
