/*
 * Static client for demand_discount routes built like the demand_amount client: one
 * HttpClientService call per method, reads by Guid, in full, active only, by branch, by active
 * branch and by change date, and writes that post a record or a list and return an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class demand_discount
    {
        /// <summary>
        /// The demandid Guid is interpolated in its default hyphenated form as the last route
        /// segment.
        /// </summary>
        public static Model.demand_discount Get(Guid demandid)
        {
            return HttpClientService.GetSync<Model.demand_discount>($"demand_discount/get/{demandid}");
        }
        public static async Task<Model.demand_discount> GetAsync(Guid demandid)
        {
            return await HttpClientService.Get<Model.demand_discount>($"demand_discount/get/{demandid}");
        }
        public static IEnumerable<Model.demand_discount> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.demand_discount>>($"demand_discount/get");
        }
        public static async Task<IEnumerable<Model.demand_discount>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_discount>>($"demand_discount/get");
        }
        /// <summary>
        /// Route demand_discount/get/active shares the get prefix, with active as a fixed segment;
        /// async only.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_discount>> GetActive()
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_discount>>($"demand_discount/get/active");
        }

        /// <summary>
        /// Plain branch filter with an async form only; GetByActiveBranch below uses its own route
        /// and also has a blocking form.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_discount>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_discount>>($"demand_discount/GetByBranch/{branchid}");
        }

        public static IEnumerable<Model.demand_discount> GetByActiveBranch(Guid branchid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.demand_discount>>($"demand_discount/GetByActiveBranch/{branchid}");
        }
        public static async Task<IEnumerable<Model.demand_discount>> GetByActiveBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.demand_discount>>($"demand_discount/GetByActiveBranch/{branchid}");
        }


        /// <summary>
        /// The change-since date is wrapped in Query1DateParameter and sent as the Patch body.
        /// </summary>
        public static async Task<IEnumerable<Model.demand_discount>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.demand_discount>>($"demand_discount/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }


        public static async Task<int> Save(Model.demand_discount param)
        {
            return await HttpClientService.Post<int>("demand_discount/Save", param);
        }
        /// <summary>
        /// The list is posted in a single call, so one int is returned for all of its records
        /// together.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.demand_discount> param)
        {
            return await HttpClientService.Post<int>("demand_discount/MultiSave", param);
        }

        /// <summary>
        /// Insert and Update send the same record shape as Save but to separate routes; choosing
        /// among them is left to the caller.
        /// </summary>
        public static async Task<int> Insert(Model.demand_discount param)
        {
            return await HttpClientService.Post<int>("demand_discount/Insert", param);
        }
        public static async Task<int> Update(Model.demand_discount param)
        {
            return await HttpClientService.Post<int>("demand_discount/Update", param);
        }

        public static async Task<int> Delete(Model.demand_discount param)
        {
            return await HttpClientService.Post<int>("demand_discount/Delete", param);
        }
    }
}
