/*
 * Covers the user_tbl resource: user lookups by row id, login id or branch; the user's linked
 * routes, accounts, warehouses, branches and suppliers; refresh-token reads and writes; existence
 * checks; and record writes. Some reads exist only in blocking GetSync form, some only as
 * awaitable calls, and a few in both. Path values are either Guids formatted by string.Format or
 * strings appended directly. Queries that need more than a path segment, such as a list of ids or
 * a change timestamp, are sent as a Patch with a parameter object in the body.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace APIAccess
{
    public class user_tbl
    {
        public static IEnumerable<Model.user_tbl> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl>>("user_tbl/Get");
        }

        public static int GetCount()
        {
            // A fresh Guid is appended on every call, which makes each count request's path
            // distinct from the last.
            return HttpClientService.GetSync<int>("user_tbl/getcount/" + Guid.NewGuid().ToString());
        }

        public static async Task<IEnumerable<Model.user_tbl>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_tbl>>("user_tbl/Get");
        }

        public static async Task<IEnumerable<Model.user_tbl>> GetAll()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_tbl>>("user_tbl/GetAll");
        }

        /// <summary>
        /// This single-row read shares the Get path of the list read and is distinguished only by
        /// the trailing Guid segment.
        /// </summary>
        public static Model.user_tbl Get(Guid rowid)
        {
            return HttpClientService.GetSync<Model.user_tbl>(string.Format("user_tbl/Get/{0}", rowid));
        }

        public static async Task<Model.user_tbl> GetAsync(Guid rowid)
        {
            return await HttpClientService.Get<Model.user_tbl>(string.Format("user_tbl/Get/{0}", rowid));
        }

        public static async Task<string> GetUserName(Guid rowid)
        {
            return await HttpClientService.Get<string>(string.Format("user_tbl/GetUserName/{0}", rowid));
        }

        /// <summary>
        /// Both ids go into the path in order, branch first and then the user row id. Swapping the
        /// arguments would still compile, because both are Guid.
        /// </summary>
        public static async Task<IEnumerable<Model.route>> GetRouteByBranchAndUser(Guid branchid, Guid rowid)
        {
            return await HttpClientService.Get<IEnumerable<Model.route>>(string.Format("user_tbl/GetRouteByBranchAndUser/{0}/{1}", branchid, rowid));
        }

        public static async Task<IEnumerable<Model.user_tbl>> GetByBranch(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.user_tbl>>(string.Format("user_tbl/GetByBranch/{0}", branchid));
        }

        public static IEnumerable<Model.user_tbl_account> GetFullAccessAccount(Guid rowid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_account>>(string.Format("user_tbl/GetFullAccessAccount/{0}", rowid));
        }

        public static async Task<string> GetRefreshToken(string userid)
        {
            return await HttpClientService.Get<string>("user_tbl/GetRefreshToken/" + userid);
        }

        /// <summary>
        /// Although it changes stored state, this call is a GET. Both the user id and the new token
        /// are placed as path segments, and the server's integer is returned.
        /// </summary>
        public static async Task<int> UpdateRefreshToken(string userid, string refreshtoken)
        {
            return await HttpClientService.Get<int>("user_tbl/UpdateRefreshToken/" + userid + "/" + refreshtoken);
        }

        /// <summary>
        /// Sends a row id alongside the login id, unlike IsUserIdExist, which sends only the user
        /// id. The sync and async versions hit the same path.
        /// </summary>
        public static bool IsLoginIDExist(Guid rowid, string userid)
        {
            return HttpClientService.GetSync<bool>(string.Format("user_tbl/IsLoginIDExist/{0}/{1}", rowid, userid));
        }

        public static async Task<bool> IsLoginIDExistAsync(Guid rowid, string userid)
        {
            return await HttpClientService.Get<bool>(string.Format("user_tbl/IsLoginIDExist/{0}/{1}", rowid, userid));
        }

        public static async Task<bool> IsUserIdExist(string userid)
        {
            return await HttpClientService.Get<bool>("user_tbl/IsUserIdExist/" + userid);
        }

        /// <summary>
        /// Unlike the other reads, this returns the shared ResponseData wrapper rather than a model
        /// type.
        /// </summary>
        public static async Task<Shared.ResponseData> SyncChatUserGroupData(Guid customerid)
        {
            return await HttpClientService.Get<Shared.ResponseData>(string.Format("user_tbl/SyncChatUserGroupData/{0}", customerid));
        }

        public static async Task<Model.user_tbl> GetByNaturalID(string userid)
        {
            return await HttpClientService.Get<Model.user_tbl>("user_tbl/GetByNaturalID/" + userid);
        }

        public static async Task<IEnumerable<Model.user_tbl>> GetUserOnly()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_tbl>>("user_tbl/GetUserOnly");
        }

        public static IEnumerable<Model.user_tbl_account> GetAccount(Guid rowid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_account>>(string.Format("user_tbl/GetAccount/{0}", rowid));
        }

        public static IEnumerable<Model.user_tbl_route> GetRoutes()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_route>>("user_tbl/GetRoutes");
        }

        public static IEnumerable<Model.user_tbl_account> GetAccounts()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_account>>("user_tbl/GetAccounts");
        }

        public static IEnumerable<Model.user_tbl_warehouse> GetWarehouses()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_warehouse>>("user_tbl/GetWarehouses");
        }

        public static IEnumerable<Model.user_tbl_branch> GetBranches()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_branch>>("user_tbl/GetBranches");
        }

        public static IEnumerable<Model.user_tbl_supplier> GetSuppliers()
        {

            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_supplier>>("user_tbl/GetSuppliers");
        }

        /// <summary>
        /// rowids is copied into an array by ToArray before sending, so it is enumerated exactly
        /// once here, and a null sequence throws ArgumentNullException before any request is made.
        /// </summary>
        public static async Task<IEnumerable<Model.user_tbl>> GetNameByRowIds(IEnumerable<Guid> rowids)
        {
            return await HttpClientService.Patch<IEnumerable<Model.user_tbl>>("user_tbl/GetNameByRowIds",
                new QueryGuidsParameter()
                {
                    ids = rowids.ToArray()
                });
        }

        /// <summary>
        /// The change timestamp travels in the Query1DateParameter body of a Patch, the same way as
        /// in user_level's GetByDirtyAt.
        /// </summary>
        public static async Task<IEnumerable<Model.user_tbl>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.user_tbl>>("user_tbl/GetByDirtyAt",
                new Query1DateParameter()
                {
                    date = dirtyat
                });
        }

        public static async Task<int> Save(Model.user_tbl param)
        {
            return await HttpClientService.Post<int>("user_tbl/Save", param);
        }

        public static async Task<int> MultiSave(IEnumerable<Model.user_tbl> param)
        {
            return await HttpClientService.Post<int>("user_tbl/MultiSave", param);
        }

        /// <summary>
        /// Posts to a separate MultiSaveForSync path rather than to MultiSave. Both take the same
        /// sequence type and return the server's integer.
        /// </summary>
        public static async Task<int> MultiSaveForSync(IEnumerable<Model.user_tbl> param)
        {
            return await HttpClientService.Post<int>("user_tbl/MultiSaveForSync", param);
        }


        public static async Task<int> Insert(Model.user_tbl param)
        {
            return await HttpClientService.Post<int>("user_tbl/Insert", param);
        }

        public static async Task<int> Update(Model.user_tbl param)
        {
            return await HttpClientService.Post<int>("user_tbl/Update", param);
        }

        /// <summary>
        /// Posts the full user_tbl record to a dedicated path instead of using Update.
        /// </summary>
        public static async Task<int> UpdateCurrentBranchId(Model.user_tbl param)
        {
            return await HttpClientService.Post<int>("user_tbl/UpdateCurrentBranchId", param);
        }

        /// <summary>
        /// Takes a sequence of user_tbl_account items, the same type that GetAccount and
        /// GetAccounts return, and posts them as one batch.
        /// </summary>
        public static async Task<int> UpdateAccount(IEnumerable<Model.user_tbl_account> param)
        {
            return await HttpClientService.Post<int>("user_tbl/UpdateAccount", param);
        }

        public static async Task<int> Delete(Model.user_tbl param)
        {
            return await HttpClientService.Post<int>("user_tbl/Delete", param);
        }
    }
}
