using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps the purchase_request endpoints: reads by id, branch and date range, voucher
    /// navigation, and writes.
    /// </summary>
    public class purchase_request
    {
        /// <summary>
        /// Get Records purchase_request
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_request>> Get()
        {
            // Fetches every purchase request, with no filter.
            return (await HttpClientService.Get<IEnumerable<Model.purchase_request>>($"purchase_request/get", false));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="prid">purchase_request prid</param>
        /// <returns></returns>
        public static async Task<Model.purchase_request> Get(Guid prid)
        {
            // An overload of Get, told apart only by the Guid argument.
            return (await HttpClientService.Get<Model.purchase_request>($"purchase_request/get/{prid}", false));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_request>> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            // The branch goes in the route and the date range in the PATCH body.
            return (await HttpClientService.Patch<IEnumerable<Model.purchase_request>>($"purchase_request/GetByBranchDate/{branchid}", new Model.Query2DateParameter() { startDate = startDate, endDate = endDate }));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_request>> GetByDate(DateTime startDate, DateTime endDate)
        {
            // Same date body as GetByBranchDate, without a branch segment.
            return (await HttpClientService.Patch<IEnumerable<Model.purchase_request>>($"purchase_request/GetByDate", new Model.Query2DateParameter() { startDate = startDate, endDate = endDate }));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<purchase_request_detail>> GetDetailsByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            // Returns detail rows of type purchase_request_detail rather than whole requests.
            return (await HttpClientService.Patch<IEnumerable<purchase_request_detail>>($"purchase_request/GetDetailsByBranchDate/{branchid}", new Model.Query2DateParameter() { startDate = startDate, endDate = endDate }));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<purchase_request_item>> GetPurchaseRequestItems(Guid branchid, DateTime startDate, DateTime endDate)
        {
            // Three GetPurchaseRequestItems overloads share one route prefix. This one uses PATCH
            // with both a branch and dates.
            return (await HttpClientService.Patch<IEnumerable<purchase_request_item>>($"purchase_request/GetPurchaseRequestItems/{branchid}", new Model.Query2DateParameter() { startDate = startDate, endDate = endDate }));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<purchase_request_item>> GetPurchaseRequestItems(Guid branchid)
        {
            // This overload is a GET with only the branch. It reaches the same path as the PATCH
            // overload, and differs only in verb and body.
            return (await HttpClientService.Get<IEnumerable<purchase_request_item>>($"purchase_request/GetPurchaseRequestItems/{branchid}", false));
        }
        /// <summary>
        /// Get Records by purchase_request
        /// </summary>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<purchase_request_item>> GetPurchaseRequestItems(DateTime startDate, DateTime endDate)
        {
            // This overload sends dates only, with no branch segment.
            return (await HttpClientService.Patch<IEnumerable<purchase_request_item>>($"purchase_request/GetPurchaseRequestItems", new Model.Query2DateParameter() { startDate = startDate, endDate = endDate }));
        }
        /// <summary>
        /// Get Previous purchase_request
        /// </summary>
        /// <param name="refid">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.purchase_request> GetPreviousVoucher(String refid)
        {
            // refid is appended unencoded. The result is the request before that reference.
            return (await HttpClientService.Get<Model.purchase_request>($"purchase_request/GetPreviousVoucher/" + refid, false));
        }
        /// <summary>
        /// Get Next purchase_request
        /// </summary>
        /// <param name="refid">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.purchase_request> GetNextVoucher(String refid)
        {
            // Mirror of GetPreviousVoucher; it returns the request after refid.
            return (await HttpClientService.Get<Model.purchase_request>($"purchase_request/GetNextVoucher/" + refid, false));
        }
        /// <summary>
        /// Save purchase_request
        /// </summary>
        /// <param name = "param">purchase_request record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.purchase_request param)
        {
            // Save, Insert and Update post the same record to separate routes.
            return (await HttpClientService.Post<int>("purchase_request/Save", param));
        }
        /// <summary>
        /// Insert purchase_request
        /// </summary>
        /// <param name = "param">purchase_request record</param>
        /// <returns></returns>
        public static async Task<int> Insert(Model.purchase_request param)
        {
            return (await HttpClientService.Post<int>("purchase_request/Insert", param));
        }
        /// <summary>
        /// Update purchase_request
        /// </summary>
        /// <param name = "param">purchase_request record</param>
        /// <returns></returns>
        public static async Task<int> Update(Model.purchase_request param)
        {
            return (await HttpClientService.Post<int>("purchase_request/Update", param));
        }
        /// <summary>
        /// Delete purchase_request
        /// </summary>
        /// <param name = "param">purchase_request record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.purchase_request param)
        {
            // Delete posts the full record.
            return (await HttpClientService.Post<int>("purchase_request/Delete", param));
        }
    }
}
