using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps supplier cash payment endpoints: reads, prepaid balances, payment traces and writes.
    /// </summary>
    public class purchase_cash_paid
    {
        /// <summary>
        /// SaveMobile purchase_cash_paid
        /// </summary>
        /// <param name = "param">purchase_cash_paid record</param>
        /// <returns></returns>
        public static async Task<int> SaveMobile(post_purchase_payment param)
        {
            // The body is a post_purchase_payment, not a purchase_cash_paid, and it goes to its
            // own "savemobile" route.
            return (await HttpClientService.Post<int>("purchase_cash_paid/savemobile", param));
        }
        /// <summary>
        /// Get Records purchase_cash_paid
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_cash_paid>> Get()
        {
            return (await HttpClientService.Get<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/get", false));
        }
        /// <summary>
        /// Get PrePaid Balance purchase_cash_paid
        /// </summary>
        /// <param name="cash_paid_id">unspecified</param>
        /// <returns></returns>
        public static async Task<decimal> Get_purchase_prepaid_balance(Guid cash_paid_id)
        {
            // The balance comes back as a decimal, so money values are not rounded through a
            // double.
            return (await HttpClientService.Get<decimal>($"purchase_cash_paid/Get_purchase_prepaid_balance/{cash_paid_id}", false));
        }
        /// <summary>
        /// Get Records by purchase_cash_paid
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<purchase_payment_trace>> GetPurchasePaymentTrace()
        {
            // Returns trace rows of type purchase_payment_trace, not purchase_cash_paid records.
            return (await HttpClientService.Get<IEnumerable<purchase_payment_trace>>($"purchase_cash_paid/GetPurchasePaymentTrace", false));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="cash_paid_id">purchase_cash_paid cash_paid_id</param>
        /// <returns></returns>
        public static Model.purchase_cash_paid Get(Guid cash_paid_id)
        {
            // Blocking lookup by Guid. GetAsync uses the same route.
            return (HttpClientService.GetSync<Model.purchase_cash_paid>($"purchase_cash_paid/get/{cash_paid_id}"));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="cash_paid_id">purchase_cash_paid cash_paid_id</param>
        /// <returns></returns>
        public static async Task<Model.purchase_cash_paid> GetAsync(Guid cash_paid_id)
        {
            return (await HttpClientService.Get<Model.purchase_cash_paid>($"purchase_cash_paid/get/{cash_paid_id}", false));
        }
        /// <summary>
        /// Gets Records purchase_cash_paid
        /// </summary>
        /// <param name="cash_paid_ids">purchase_cash_paid cash_paid_ids</param>
        /// <returns></returns>
        public static IEnumerable<Model.purchase_cash_paid> Gets(Guid?[] cash_paid_ids)
        {
            // The id array is sent as a PATCH body, so any number of ids fits without lengthening
            // the URL. Its elements are nullable, so nulls are sent as they are.
            return (HttpClientService.PatchSync<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/gets", cash_paid_ids));
        }
        /// <summary>
        /// Gets Records purchase_cash_paid
        /// </summary>
        /// <param name="cash_paid_ids">purchase_cash_paid cash_paid_ids</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_cash_paid>> GetsAsync(Guid?[] cash_paid_ids)
        {
            // Async twin of Gets; same route and body.
            return (await HttpClientService.Patch<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/gets", cash_paid_ids));
        }
        /// <summary>
        /// Get Records by purchase_cash_paid
        /// </summary>
        /// <param name="supplierid">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_cash_paid>> GetPrePaidBySupplierID(Guid supplierid)
        {
            // Only the supplier Guid is sent in the route.
            return (await HttpClientService.Get<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/GetPrePaidBySupplierID/{supplierid}", false));
        }
        /// <summary>
        /// Get Records by purchase_cash_paid
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_cash_paid>> GetByRefId(String cash_paid_ref_id)
        {
            // cash_paid_ref_id is appended unencoded, so it must be one path segment.
            return (await HttpClientService.Get<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/GetByRefId/" + cash_paid_ref_id, false));
        }
        /// <summary>
        /// Get Records by purchase_cash_paid
        /// </summary>
        /// <param name="supplierid">unspecified</param>
        /// <param name="currid">unspecified</param>
        /// <param name="startDate">unspecified</param>
        /// <param name="endDate">unspecified</param>
        /// <param name="branchid">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.purchase_cash_paid>> GetBySupplierCurrencyDate(Guid supplierid, String currid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            // supplierid and currid go in the route, while the dates and the optional branch go in
            // the body. currid is not encoded, so it must be one path segment. A null branchid is
            // sent as null in the body.
            return (await HttpClientService.Patch<IEnumerable<Model.purchase_cash_paid>>($"purchase_cash_paid/GetBySupplierCurrencyDate/{supplierid}/{currid}", new Model.Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid }));
        }
        /// <summary>
        /// Save purchase_cash_paid
        /// </summary>
        /// <param name = "param">purchase_cash_paid record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.purchase_cash_paid param)
        {
            // Save, Insert and Update each post the whole record to their own routes.
            return (await HttpClientService.Post<int>("purchase_cash_paid/save", param));
        }
        /// <summary>
        /// Insert purchase_cash_paid
        /// </summary>
        /// <param name = "param">purchase_cash_paid record</param>
        /// <returns></returns>
        public static async Task<int> Insert(Model.purchase_cash_paid param)
        {
            return (await HttpClientService.Post<int>("purchase_cash_paid/Insert", param));
        }
        /// <summary>
        /// Update purchase_cash_paid
        /// </summary>
        /// <param name = "param">purchase_cash_paid record</param>
        /// <returns></returns>
        public static async Task<int> Update(Model.purchase_cash_paid param)
        {
            return (await HttpClientService.Post<int>("purchase_cash_paid/Update", param));
        }
        /// <summary>
        /// Delete purchase_cash_paid
        /// </summary>
        /// <param name = "param">purchase_cash_paid record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.purchase_cash_paid param)
        {
            // Delete posts the full record.
            return (await HttpClientService.Post<int>("purchase_cash_paid/Delete", param));
        }
    }
}
