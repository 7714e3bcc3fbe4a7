/*
 * Exposes the server's account_transfer routes as static calls forwarding to
 * Shared.HttpClientService. The first region holds the reads, which mix blocking GetSync/PatchSync
 * calls with awaitable Get/Patch ones. Date-range reads put ids in the path and pass a
 * Query2DateParameter holding startDate and endDate as the Patch argument. The second region holds
 * the writes, each posting a Model.account_transfer to its route and returning an int.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class account_transfer
    {
        #region
        public static Model.account_transfer Get(Guid tranid)
        {
            return Shared.HttpClientService.GetSync<Model.account_transfer>($"account_transfer/get/{tranid}");
        }
        public static Model.account_transfer GetByRefId(string tranid)
        {
            // Unlike Get, this identifier is a string appended as-is, so it must not contain a
            // slash or it will split into extra path segments.
            return Shared.HttpClientService.GetSync<Model.account_transfer>("account_transfer/GetByRefId/" + tranid);
        }
        public static async Task<Model.account_transfer> GetAsync(Guid tranid)
        {
            return await Shared.HttpClientService.Get<Model.account_transfer>($"account_transfer/get/{tranid}");
        }

        /// <summary>
        /// In this class the parameterless Get returns a Task and must be awaited, unlike
        /// account.Get(), which blocks.
        /// </summary>
        public static async Task<IEnumerable<Model.account_transfer>> Get()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account_transfer>>("account_transfer/get");
        }

        public static async Task<IEnumerable<Model.account_transfer>> GetByUser(string userid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account_transfer>>("account_transfer/GetByUser/" + userid);
        }

        public static IEnumerable<Model.account_transfer> GetOpening(Guid to_accid)
        {
            // Guid.ToString() yields the same hyphenated form that interpolation produces, so
            // GetOpening and GetOpeningAsync hit an identical path.
            return Shared.HttpClientService.GetSync<IEnumerable<Model.account_transfer>>("account_transfer/GetOpening/" + to_accid.ToString());
        }
        /*Json*/
        public static async Task<IEnumerable<Model.account_transfer>> GetOpeningAsync(Guid to_accid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.account_transfer>>("account_transfer/GetOpening/" + to_accid.ToString());
        }

        public static IEnumerable<Model.account_transfer> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.account_transfer>>("account_transfer/GetByBranchDate/" + branchid.ToString(),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static IEnumerable<Model.account_transfer> GetByDate(DateTime startDate, DateTime endDate)
        {
            // Uses the same request shape as GetByBranchDate, with the branch segment left out of
            // the route.
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.account_transfer>>("account_transfer/GetByDate",
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public static async Task<IEnumerable<Model.account_transfer>> GetByBranchDateAsync(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account_transfer>>("account_transfer/GetByBranchDate/" + branchid.ToString(),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static async Task<IEnumerable<Model.account_transfer>> GetByBranchUserDate(Guid branchid, string userid, DateTime startDate, DateTime endDate)
        {
            // The path gets two segments, branchid and then the raw userid string, as in
            // account_transfer/GetByBranchUserDate/{branch guid}/u01. The date range goes in the
            // body.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account_transfer>>("account_transfer/GetByBranchUserDate/" + branchid.ToString() + "/" + userid,
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        #endregion

        #region

        public static async Task<int> Save(Model.account_transfer param)
        {
            return await Shared.HttpClientService.Post<int>("account_transfer/Save", param);
        }

        public static async Task<int> Insert(Model.account_transfer param)
        {
            return await Shared.HttpClientService.Post<int>("account_transfer/Insert", param);
        }

        public static async Task<int> Update(Model.account_transfer param)
        {
            return await Shared.HttpClientService.Post<int>("account_transfer/Update", param);
        }

        public static async Task<int> UpdateUrlAttach(Model.account_transfer param)
        {
            // Posts to a separate UpdateUrlAttach route, so it is a distinct server call from
            // Update even though both send the whole transfer object.
            return await Shared.HttpClientService.Post<int>("account_transfer/UpdateUrlAttach", param);
        }

        public static async Task<int> Delete(Model.account_transfer param)
        {
            return await Shared.HttpClientService.Post<int>("account_transfer/Delete", param);
        }


        #endregion
    }
}
