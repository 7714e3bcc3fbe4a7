/*
 * Wraps the service_foc routes. Reads come in two forms: synchronous ones through GetSync and
 * PatchSync that return results directly, and awaited ones through Get and Patch. Date filters
 * travel in a Query1DateParameter body rather than in the path. Save, MultiSave and Delete post
 * the records and return the service's int result.
 */
using Model;
using System;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class service_foc
    {
        #region Get
        public static Model.service_foc Get(Guid servicefocid)
        {
            return GetSync<Model.service_foc>($"service_foc/get/{servicefocid}");
        }
        public static System.Collections.Generic.IEnumerable<Model.service_foc> Get()
        {
            // Returns the list directly rather than a Task; GetAsync below reaches the same
            // service_foc/get route through the awaited helper.
            return GetSync<System.Collections.Generic.IEnumerable<Model.service_foc>>($"service_foc/get");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.service_foc>> GetAsync()
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.service_foc>>($"service_foc/get");
        }
        #endregion

        #region For New SQL Method
        public static System.Collections.Generic.IEnumerable<Model.service_foc> GetByBranch(Guid branchid)
        {
            return GetSync<System.Collections.Generic.IEnumerable<Model.service_foc>>($"service_foc/GetByBranch/{branchid}");
        }
        public static Model.service_foc GetByItemBranch(Guid itemid, Guid branchid, DateTime invdate)
        {
            // Item and branch go into the path, while invdate is sent in the body as
            // Query1DateParameter.date.
            return PatchSync<Model.service_foc>($"service_foc/GetByItemBranch/{itemid}/{branchid}", new Query1DateParameter { date = invdate });
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.service_foc>> GetByDirtyAt(DateTime dirtyat)
        {
            // No path segment carries the filter; the dirtyat date is the only input, sent in the
            // body.
            return await Patch<System.Collections.Generic.IEnumerable<Model.service_foc>>($"service_foc/GetByDirtyAt",  new Query1DateParameter { date = dirtyat });
        }
  
        #endregion

        public static async Task<int> Save(Model.service_foc param)
        {
            return await Post<int>($"service_foc/Save", param);
        }

        #region Multi
        public static async Task<int> MultiSave(System.Collections.Generic.IEnumerable<Model.service_foc> param)
        {
            // The whole collection goes out in a single Post call rather than one call per record.
            return await Post<int>($"service_foc/MultiSave", param);
        }
        #endregion

        public static async Task<int> Delete(Model.service_foc param)
        {
            return await Post<int>($"service_foc/Delete", param);
        }

    }
}
