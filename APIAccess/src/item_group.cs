/*
 * Static client for item_group records. Several reads come in pairs, a blocking form using
 * HttpClientService.GetSync and an async form using Get on the same route. Branch-scoped reads put
 * the branch id in the route, and the marketplace reads drop that segment when no branch is given.
 * GetByDirtyAt sends its timestamp in a Query1DateParameter body through Patch. Writes post either
 * one group or, for MultiSave, a sequence of groups.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_group
    {
    #region Get
        public static Model.item_group Get(Guid groupid)
        {
            // Blocking form of GetAsync(groupid), using the same item_group/get/{groupid} route;
            // note that item_group/get without an id returns the whole list instead.
            return HttpClientService.GetSync<Model.item_group>(string.Format("item_group/get/{0}", groupid));
        }

        public static async Task<Model.item_group> GetAsync(Guid groupid)
        {
            return await HttpClientService.Get<Model.item_group>(string.Format("item_group/get/{0}", groupid));
        }

        public static IEnumerable<Model.item_group> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_group>>("item_group/get");
        }

        public static async Task<IEnumerable<Model.item_group>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.item_group>>("item_group/get");
        }

        public static IDictionary<Guid, IEnumerable<Model.item_group>> GetItemGroupWithBranch()
        {
            // The reply is taken as a dictionary keyed by Guid, with each key mapping to a list of
            // groups, exactly as deserialized from the service.
            return HttpClientService.GetSync<IDictionary<Guid, IEnumerable<Model.item_group>>>("item_group/GetItemGroupWithBranch");
        }

        public static async Task<IEnumerable<Guid>> GetGroupIds(Guid from_groupid, Guid to_groupid)
        {
            // from_groupid comes before to_groupid in the route, and the reply holds only group
            // ids, not group records.
            return await HttpClientService.Get<IEnumerable<Guid>>(String.Format("item_group/GetGroupIds/{0}/{1}", from_groupid, to_groupid));
        }

        public static async Task<IDictionary<Guid, IEnumerable<Model.item_group>>> GetItemGroupWithBranchAsync()
        {
            return await HttpClientService.Get<IDictionary<Guid, IEnumerable<Model.item_group>>>("item_group/GetItemGroupWithBranch");
        }

        public static IEnumerable<Model.item_group> GetByBranch(Guid branchid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_group>>(string.Format("item_group/GetByBranch/{0}", branchid));
        }

        public static async Task<IEnumerable<Model.item_group>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_group>>(string.Format("item_group/GetByBranch/{0}", branchid));
        }

        public static async Task<int> GetMarketplaceGroupCount(Guid? branchid = null)
        {
            // A null branchid, which is also what an omitted argument gives, yields
            // item_group/GetMarketplaceGroupCount; a value yields
            // item_group/GetMarketplaceGroupCount/{branchid} with the Guid in hyphenated form.
            string route = (branchid == null) ? "item_group/GetMarketplaceGroupCount" : string.Format("item_group/GetMarketplaceGroupCount/{0}", branchid);
            return await HttpClientService.Get<int>(route);
        }

        public static async Task<IEnumerable<Model.item_group>> GetMarketplaceGroup(Guid? branchid = null)
        {
            // Uses the same null-or-branch route choice as GetMarketplaceGroupCount but returns
            // the group records rather than a count.
            string route = (branchid == null) ? "item_group/GetMarketplaceGroup" : string.Format("item_group/GetMarketplaceGroup/{0}", branchid);
            return await HttpClientService.Get<IEnumerable<Model.item_group>>(route);
        }

        public static async Task<IEnumerable<Model.item_group>> GetByDirtyAt(DateTime dirtyat)
        {
            // The timestamp is sent in the body rather than the route, so its wire format is left
            // to HttpClientService; its Kind is not adjusted here.
            return await HttpClientService.Patch<IEnumerable<Model.item_group>>("item_group/GetByDirtyAt", 
                                            new Query1DateParameter { date = dirtyat });
        }
    #endregion

        public static async Task<int> Save(Model.item_group param)
        {
            return await HttpClientService.Post<int>("item_group/Save", param);
        }

        public static async Task<int> MultiSave(IEnumerable<Model.item_group> param)
        {
            // Accepts any IEnumerable rather than an array and posts the whole sequence as one
            // request body.
            return await HttpClientService.Post<int>("item_group/MultiSave", param);
        }

        public static async Task<int> Insert(Model.item_group param)
        {
            return await HttpClientService.Post<int>("item_group/Insert", param);
        }

        public static async Task<int> Update(Model.item_group param)
        {
            return await HttpClientService.Post<int>("item_group/Update", param);
        }

        public static async Task<int> Delete(Model.item_group param)
        {
            return await HttpClientService.Post<int>("item_group/Delete", param);
        }
    }
}
