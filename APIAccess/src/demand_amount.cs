/*
 * Static client for demand_amount routes, each method forwarding one request through
 * HttpClientService. Reads fetch one record by Guid, all records, the active subset, records for a
 * branch or the active ones for a branch, and records changed since a date. Writes post a single
 * record or, through MultiSave, a list, and each returns the int the post yields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class demand_amount
    {
        public static Model.demand_amount Get(Guid demandid)
        {
            return HttpClientService.GetSync<Model.demand_amount>($"demand_amount/get/{demandid}");
        }
        public static async Task<Model.demand_amount> GetAsync(Guid demandid)
        {
            return await HttpClientService.Get<Model.demand_amount>($"demand_amount/get/{demandid}");
        }
        public static IEnumerable<Model.demand_amount> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.demand_amount>>($"demand_amount/get");
        }
        public static async Task<IEnumerable<Model.demand_amount>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_amount>>($"demand_amount/get");
        }
        /// <summary>
        /// Reuses the get prefix with a literal active segment, giving demand_amount/get/active;
        /// only the async form exists.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_amount>> GetActive()
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_amount>>($"demand_amount/get/active");
        }

        /// <summary>
        /// Branch lookup without the active filter has only an async form, while GetByActiveBranch
        /// below has both.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_amount>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_amount>>($"demand_amount/GetByBranch/{branchid}");
        }

        public static IEnumerable<Model.demand_amount> GetByActiveBranch(Guid branchid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.demand_amount>>($"demand_amount/GetByActiveBranch/{branchid}");
        }
        public static async Task<IEnumerable<Model.demand_amount>> GetByActiveBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_amount>>($"demand_amount/GetByActiveBranch/{branchid}");
        }


        /// <summary>
        /// The cutoff travels as Query1DateParameter.date in a Patch body, not in the route.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_amount>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.demand_amount>>($"demand_amount/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }


        /// <summary>
        /// Save, Insert and Update each post the same single-record shape to their own route; this
        /// class does not choose between them.
        /// </summary>
        public static async Task<int> Save(Model.demand_amount param)
        {
            return await HttpClientService.Post<int>("demand_amount/Save", param);
        }
        /// <summary>
        /// One post carries the whole list, and one int comes back for it.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.demand_amount> param)
        {
            return await HttpClientService.Post<int>("demand_amount/MultiSave", param);
        }

        public static async Task<int> Insert(Model.demand_amount param)
        {
            return await HttpClientService.Post<int>("demand_amount/Insert", param);
        }
        public static async Task<int> Update(Model.demand_amount param)
        {
            return await HttpClientService.Post<int>("demand_amount/Update", param);
        }

        public static async Task<int> Delete(Model.demand_amount param)
        {
            return await HttpClientService.Post<int>("demand_amount/Delete", param);
        }
    }
}
