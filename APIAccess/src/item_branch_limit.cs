/*
 * Static client for item_branch_limit rows, each addressed by an item id and a branch id. Reads
 * list every row (blocking through GetSync or async), filter by item or by branch, or fetch one
 * row by both ids placed in the route. Per-row and array writes are posted through
 * HttpClientService.Post. Two maintenance calls, SaveForAllItemsAndBranches and UpdateItemMinMax,
 * are issued as Get requests with no body and return an int.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_branch_limit
    {
    #region Get
        public static IEnumerable<Model.item_branch_limit> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_branch_limit>>("item_branch_limit/get");
        }

        public static async Task<IEnumerable<Model.item_branch_limit>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.item_branch_limit>>("item_branch_limit/get");
        }

        /// <summary>
        /// The route takes itemid first and branchid second, for example
        /// item_branch_limit/get/{itemid}/{branchid}.
        /// </summary>
        public static async Task<Model.item_branch_limit> Get(Guid itemid, Guid branchid)
        {
            return await HttpClientService.Get<Model.item_branch_limit>(string.Format("item_branch_limit/get/{0}/{1}", itemid, branchid));
        }

        public static async Task<IEnumerable<Model.item_branch_limit>> GetByItem(Guid itemid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_branch_limit>>(string.Format("item_branch_limit/GetByItem/{0}", itemid));
        }

        public static async Task<IEnumerable<Model.item_branch_limit>> GetByBranch(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_branch_limit>>(string.Format("item_branch_limit/GetByBranch/{0}", branchid));
        }
    #endregion

        public static async Task<int> SaveForAllItemsAndBranches()
        {
            // Sent through Get with no body and no arguments, so the caller cannot narrow it; the
            // int the service returns is passed through unchanged.
            return await HttpClientService.Get<int>("item_branch_limit/SaveForAllItemsAndBranches");
        }

        public static async Task<int> UpdateItemMinMax(Guid? branchid)
        {
            // A null branchid leaves the suffix off, giving item_branch_limit/UpdateItemMinMax; a
            // value appends "/" and the Guid in hyphenated form as an extra route segment.
            return await HttpClientService.Get<int>("item_branch_limit/UpdateItemMinMax" + (!branchid.HasValue ? "" : "/" + branchid));
        }

        public static async Task<int> Save(Model.item_branch_limit param)
        {
            return await HttpClientService.Post<int>("item_branch_limit/Save", param);
        }

        /// <summary>
        /// Saves and SaveAll both post the whole array in one request and differ only in route.
        /// </summary>
        public static async Task<int> Saves(Model.item_branch_limit[] ps)
        {
            return await HttpClientService.Post<int>("item_branch_limit/Saves", ps);
        }

        public static async Task<int> SaveAll(Model.item_branch_limit[] ps)
        {
            return await HttpClientService.Post<int>("item_branch_limit/SaveAll", ps);
        }

        /// <summary>
        /// Insert, Update and Delete each post a single record, and the service's int reply is
        /// returned as is.
        /// </summary>
        public static async Task<int> Insert(Model.item_branch_limit param)
        {
            return await HttpClientService.Post<int>("item_branch_limit/Insert", param);
        }

        public static async Task<int> Update(Model.item_branch_limit param)
        {
            return await HttpClientService.Post<int>("item_branch_limit/Update", param);
        }

        public static async Task<int> Delete(Model.item_branch_limit param)
        {
            return await HttpClientService.Post<int>("item_branch_limit/Delete", param);
        }
    }
}
