/*
 * Static client for delivery routes, each method one HttpClientService call on a route built from
 * its arguments. Reads cover a single delivery, its deliveryinfo, all deliveries, deliveries by
 * status with or without a date range, and deliveryinfo for a branch and customer filtered by
 * types. Status updates, save and delete post the whole delivery and return an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class delivery
    {
        public static Model.delivery Get(Guid delid)
        {
            return HttpClientService.GetSync<Model.delivery>($"delivery/get/{delid}");
        }
        public static async Task<Model.delivery> GetAsync(Guid delid)
        {
            return await HttpClientService.Get<Model.delivery>($"delivery/get/{delid}");
        }
        public static async Task<deliveryinfo> GetInfoAsync(Guid delid)
        {
            return await HttpClientService.Get<deliveryinfo>($"delivery/GetInfo/{delid}");
        }
        /// <summary>
        /// Status and filter both go into the route, so status "open" and filter 2 give
        /// delivery/GetByStatusDate/open/2, while the two dates are wrapped in a new
        /// Query2DateParameter body; this read has no async twin.
        /// </summary>
        public static IEnumerable<Model.delivery> GetByStatusDate(string status, int filter, DateTime startDate, DateTime endDate)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.delivery>>("delivery/GetByStatusDate/" + status + "/" + filter.ToString()
                , new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static IEnumerable<Model.delivery> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.delivery>>($"delivery/get");
        }
        public static async Task<IEnumerable<Model.delivery>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.delivery>>($"delivery/get");
        }

        /// <summary>
        /// Accepts the invtypes form of the parameter and copies invtypes into a fresh
        /// QueryTypesParameter, so the server gets the same body shape on the same route as the
        /// overload below.
        /// </summary>
        public static IEnumerable<deliveryinfo> Get(Guid branchid, Guid customerid, QueryInvTypesParameter param)
        {
            return HttpClientService.PatchSync<IEnumerable<deliveryinfo>>($"delivery/get/{branchid}/{customerid}", new Model.QueryTypesParameter() { types = param.invtypes });
        }

        /// <summary>
        /// Rebuilds the body from param.types instead of sending param itself, so only the types
        /// member reaches the server.
        /// </summary>
        public static IEnumerable<deliveryinfo> Get(Guid branchid, Guid customerid, QueryTypesParameter param)
        {
            return HttpClientService.PatchSync<IEnumerable<deliveryinfo>>($"delivery/get/{branchid}/{customerid}", new Model.QueryTypesParameter() { types = param.types });
        }
        public static async Task<IEnumerable<deliveryinfo>> GetAsync(Guid branchid, Guid customerid, QueryTypesParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<deliveryinfo>>($"delivery/get/{branchid}/{customerid}", new Model.QueryTypesParameter() { types = param.types });
        }

        public static IEnumerable<Model.delivery> GetByStatus(string status)
        {
            return HttpClientService.GetSync<IEnumerable<Model.delivery>>("delivery/getByStatus/" + status);
        }
        public static async Task<IEnumerable<Model.delivery>> GetByStatusAsync(string status)
        {
            return await HttpClientService.Get<IEnumerable<Model.delivery>>("delivery/getByStatus/" + status);
        }

        public static async Task<int> UpdateStatus(Model.delivery param)
        {
            return await HttpClientService.Post<int>("delivery/UpdateStatus", param);
        }
        /// <summary>
        /// Same argument and return type as UpdateStatus but a distinct route,
        /// UpdateStatusWithFeedback.
        /// </summary>
        public static async Task<int> UpdateStatusWithFeedback(Model.delivery param)
        {
            return await HttpClientService.Post<int>("delivery/UpdateStatusWithFeedback", param);
        }

        public static async Task<int> Save(Model.delivery param)
        {
            return await HttpClientService.Post<int>("delivery/Save", param);
        }

        public static async Task<int> Delete(Model.delivery param)
        {
            return await HttpClientService.Post<int>("delivery/Delete", param);
        }
    }
}
