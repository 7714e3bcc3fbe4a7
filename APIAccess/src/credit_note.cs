/*
 * Wraps the credit_note routes. It reads by id, in full, by cnlid, by customer and by customer
 * with branch, and it reads per-note detail and summary rows. Writes post a single credit note and
 * return the server's int. Several reads pair a blocking GetSync method with an awaited Get method
 * on the same route. Two reads share the GetByCustomerUnUsedByBranch route name and differ only in
 * how many segments follow it, which selects between a plain list and a paged
 * Model.credit_note_result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class credit_note
    {
        public static Model.credit_note Get(Guid cnoteid)
        {            
            return Shared.HttpClientService.GetSync<Model.credit_note>(string.Format("credit_note/get/{0}", cnoteid));
        }

        public static async Task<Model.credit_note> GetAsync(Guid cnoteid)
        {
            return await Shared.HttpClientService.Get<Model.credit_note>(string.Format("credit_note/get/{0}", cnoteid));
        }

        public static IEnumerable<Model.credit_note> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.credit_note>>("credit_note/get");
        }

        public static async Task<IEnumerable<Model.credit_note>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>("credit_note/get");
        }

        /// <summary>
        /// The cnlid value is placed in the route, and the sync and async forms hit the same path.
        /// </summary>
        public static IEnumerable<Model.credit_note> GetByCreditNoteList(Guid cnlid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCreditNoteList/{0}", cnlid));
        }

        public static async Task<IEnumerable<Model.credit_note>> GetByCreditNoteListAsync(Guid cnlid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCreditNoteList/{0}", cnlid));
        }

        /// <summary>
        /// Takes the same note id as Get but returns rows of Model.credit_note_detail_with_item
        /// rather than the note itself.
        /// </summary>
        public static IEnumerable<Model.credit_note_detail_with_item> GetCreditNoteDetailWithItem(Guid cnoteid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.credit_note_detail_with_item>>(string.Format("credit_note/GetCreditNoteDetailWithItem/{0}", cnoteid));
        }

        public static async Task<IEnumerable<Model.credit_note_detail_with_item>> GetCreditNoteDetailWithItemAsync(Guid cnoteid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note_detail_with_item>>(string.Format("credit_note/GetCreditNoteDetailWithItem/{0}", cnoteid));
        }

        /// <summary>
        /// Takes the same id and returns the summary shape: rows of
        /// Model.credit_note_detail_summary.
        /// </summary>
        public static IEnumerable<Model.credit_note_detail_summary> GetCreditNoteDetailSummary(Guid cnoteid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.credit_note_detail_summary>>(string.Format("credit_note/GetCreditNoteDetailSummary/{0}", cnoteid));
        }

        public static async Task<IEnumerable<Model.credit_note_detail_summary>> GetCreditNoteDetailSummaryAsync(Guid cnoteid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note_detail_summary>>(string.Format("credit_note/GetCreditNoteDetailSummary/{0}", cnoteid));
        }
        /// <summary>
        /// Two segments follow the route name: the customer id, then the branch id. Both are Guids,
        /// so swapped arguments still form a valid-looking route, and argument order matters.
        /// </summary>
        public static async Task<IEnumerable<Model.credit_note>> GetByCustomerUnUsedByBranchAsync(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCustomerUnUsedByBranch/{0}/{1}", customerid, branchid));
        }
        /// <summary>
        /// Four segments follow in the order skip, take, customerid, branchid. For example, skip 20
        /// and take 10 give credit_note/GetByCustomerUnUsedByBranch/20/10/ followed by both Guids.
        /// The integers are written as plain decimals with no local range check, so zero or
        /// negative values reach the server unchanged. Returns one Model.credit_note_result rather
        /// than a list.
        /// </summary>
        public static async Task<Model.credit_note_result> GetByCustomerUnUsedByBranch(int skip, int take, Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<Model.credit_note_result>(string.Format("credit_note/GetByCustomerUnUsedByBranch/{0}/{1}/{2}/{3}", skip, take, customerid, branchid));
        }


        /// <summary>
        /// This and the next two customer reads differ only in route name, and each returns
        /// credit_note rows for the given customer id.
        /// </summary>
        public static async Task<IEnumerable<Model.credit_note>> GetByCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCustomer/{0}", customerid));
        }

        public static async Task<IEnumerable<Model.credit_note>> GetByCustomerOpening(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCustomerOpening/{0}", customerid));
        }

        public static async Task<IEnumerable<Model.credit_note>> GetByCustomerUnUsed(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.credit_note>>(string.Format("credit_note/GetByCustomerUnUsed/{0}", customerid));
        }

        /// <summary>
        /// The writes have no synchronous form, and each returns the int sent back by the server.
        /// </summary>
        public static async Task<int> Save(Model.credit_note param)
        {
            return await Shared.HttpClientService.Post<int>("credit_note/Save", param);
        }

        public static async Task<int> Insert(Model.credit_note param)
        {
            return await Shared.HttpClientService.Post<int>("credit_note/Insert", param);
        }

        public static async Task<int> Update(Model.credit_note param)
        {
            return await Shared.HttpClientService.Post<int>("credit_note/Update", param);
        }

        public static async Task<int> Delete(Model.credit_note param)
        {
            return await Shared.HttpClientService.Post<int>("credit_note/Delete", param);
        }
    }
}
