using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;

namespace APIAccess
{
    /// <summary>
    /// Static wrappers over the branch endpoints.
    /// </summary>
    public class branch
    {
        #region "GET METHODS"
        /// <summary>
        /// Get branch by branchid(guid)
        /// </summary>
        /// <param name="branchid"></param>
        /// <returns>Model.branch</returns>
        public static Model.branch Get(Guid branchid)
        {
            return Shared.HttpClientService.GetSync<Model.branch>($"branch/get/{branchid}");
        }
        /*Json*/
        public static async Task<Model.branch> GetAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<Model.branch>($"branch/get/{branchid}");
        }

        public static async Task<int> SetAvailableForAllItems(Guid branchid)
        {
            // Sent as GET but changes data: it marks every item as available at the branch. The
            // int is the service's result count.
            return await Shared.HttpClientService.Get<int>($"branch/SetAvailableForAllItems/{branchid}");
        }

        public static IEnumerable<Model.branch> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.branch>>("branch/get");
        }
        /*Json*/
        public static async Task<IEnumerable<Model.branch>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.branch>>("branch/get");
        }

        /// <summary>
        /// The date is sent in a PATCH body, as in account.GetByDirtyAt. It returns branches whose
        /// dirty timestamp matches the service's comparison with that date.
        /// </summary>
        public static async Task<IEnumerable<Model.branch>> GetByDirtyAt(DateTime dirtyat)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.branch>>($"branch/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }
        #endregion

        #region "POST METHODS"
        /// <summary>
        /// Save branch
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Save(Model.branch param)
        {
            return await Shared.HttpClientService.Post<int>("branch/Save", param);
        }

        /// <summary>
        /// Save Multiple branch
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> MultiSave(IEnumerable<Model.branch> param)
        {
            // All branches go in one JSON array in a single request, and the returned count covers
            // the whole batch.
            return await Shared.HttpClientService.Post<int>("branch/MultiSave", param);
        }

        /// <summary>
        /// Insert branch
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Insert(Model.branch param)
        {
            return await Shared.HttpClientService.Post<int>("branch/Insert", param);
        }

        /// <summary>
        /// Update branch
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Update(Model.branch param)
        {
            return await Shared.HttpClientService.Post<int>("branch/Update", param);
        }

        /// <summary>
        /// Delete branch
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Delete(Model.branch param)
        {
            // The full branch is posted. The shown code does nothing about accounts or transfers
            // that reference it.
            return await Shared.HttpClientService.Post<int>("branch/Delete", param);
        }
        #endregion
    }
}
