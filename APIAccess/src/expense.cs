/*
 * Maps expense service routes to static calls on Shared.HttpClientService. Ids and filter strings
 * go into the path, and date ranges go in Patch bodies. Single-record reads by id or ref id have a
 * blocking GetSync form, while list reads and all writes return tasks. The multi-filter search
 * picks one of three routes depending on which optional ids are present. Writes Post the expense
 * and return the service's int.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class expense
    {
        public static Model.expense Get(Guid expenseid)
        {
            return Shared.HttpClientService.GetSync<Model.expense>($"expense/get/{expenseid}");
        }

        /// <summary>
        /// The string ref id is concatenated as given, so an empty string yields a route that ends
        /// in a slash.
        /// </summary>
        public static Model.expense GetByExpenseRefId(string refid)
        {
            return Shared.HttpClientService.GetSync<Model.expense>("expense/GetByExpenseRefId/" + refid);
        }
        public static async Task<Model.expense> GetAsync(Guid expenseid)
        {
            return await Shared.HttpClientService.Get<Model.expense>($"expense/get/{expenseid}");
        }
        public static async Task<IEnumerable<Model.expense>> Get()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>("expense/Get");
        }
        /// <summary>
        /// The user id is appended as a raw string segment, while GetByRefId below formats a Guid
        /// into the path.
        /// </summary>
        public static async Task<IEnumerable<Model.expense>> GetByUser(string userid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>("expense/GetByUser/" + userid);
        }

        public static async Task<IEnumerable<Model.expense>> GetByRefId(Guid refid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>($"expense/GetByRefId/{refid}");
        }



        /// <summary>
        /// The route id goes in the path, and the date and type filters travel in the Patch body.
        /// </summary>
        public static async Task<IEnumerable<Model.expense>> GetByRouteDate(Guid routeid, Model.Query2DateTypesParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>($"expense/GetByRouteDate/{routeid}", p);
        }

        public static async Task<IEnumerable<Model.expense>> GetByBranchTitleJournalTypeCurrencyDate(Guid? branchid,
                                                                    Guid? expensegroupid,
                                                                    Guid? expensesubid,
                                                                    string journaltype,
                                                                    string currid, DateTime datefrom, DateTime dateto)
        {
            // Only the branch string can reach the path as the literal text null, because the
            // group and sub strings are used only in branches where their id is present.
            var _branchid = branchid == null ? "null" : branchid.ToString();
            var _expensegroupid = expensegroupid == null ? "null" : expensegroupid.ToString();
            var _expensesubid = expensesubid == null ? "null" : expensesubid.ToString();
            var q = new Model.Query2DateParameter
            {
                startDate = datefrom,
                endDate = dateto
            };


            // A group with no sub selects the ByGroupId route; a sub selects the sub route even
            // when a group is also given. For example, branch null, group G, sub null, journal
            // type J and currency C give
            // expense/GetByBranchTitleJournalTypeCurrencyDateByGroupId/null/G/J/C.
            if (expensegroupid != null && expensesubid == null)
            {
                return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>($"expense/GetByBranchTitleJournalTypeCurrencyDateByGroupId/" + _branchid + "/" + _expensegroupid + "/" + journaltype + "/" + currid, q);

            }
            else if (expensesubid != null)
            {
                return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>($"expense/GetByBranchTitleJournalTypeCurrencyDate/" + _branchid + "/" + _expensesubid + "/" + journaltype + "/" + currid, q);

            }
            else
            {

                // With neither group nor sub, journaltype is left out and the path carries only
                // branch and currency; both date bounds still go in the body.
                return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>($"expense/GetByBranchTitleJournalTypeCurrencyDate/" + _branchid + "/" + currid, q);
            }


        }
        /// <summary>
        /// A null branch drops the trailing segment entirely, whereas the search above sends the
        /// text null in its place.
        /// </summary>
        public static async Task<IEnumerable<Model.expense>> GetByJournalType(Guid? branchid, Model.Query2DateGuidTypesParameter param)
        {
            string route = branchid == null ? $"expense/GetByJournalType" : $"expense/GetByJournalType/{branchid}";

            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>(route, param);
        }
        public static async Task<int> Save(Model.expense param)
        {
            return await Shared.HttpClientService.Post<int>($"expense/Save", param);
        }



        public static async Task<int> Insert(Model.expense param)
        {
            return await Shared.HttpClientService.Post<int>("expense/Insert", param);
        }
        public static async Task<int> Update(Model.expense param)
        {
            return await Shared.HttpClientService.Post<int>($"expense/Update", param);
        }
        /// <summary>
        /// Posts the whole expense to a separate UpdateImgUrl route rather than to Update.
        /// </summary>
        public static async Task<int> UpdateImgUrl(Model.expense param)
        {
            return await Shared.HttpClientService.Post<int>($"expense/UpdateImgUrl", param);
        }

        public static async Task<int> Delete(Model.expense param)
        {
            return await Shared.HttpClientService.Post<int>($"expense/Delete", param);
        }
    }
}
