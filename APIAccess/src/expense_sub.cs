/*
 * Maps expense_sub service routes to static calls through Shared.HttpClientService. Single and
 * full-list reads have a blocking GetSync form and an async twin. The branch, group and sub-branch
 * lookups, the dirty-at query and all writes return tasks. The dirty-at query uses Patch with the
 * date in its body. Writes Post one sub, or a sequence for MultiSave, and return the service's
 * int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class expense_sub
    {
        public static Model.expense_sub Get(Guid expensesubid)
        {
            return Shared.HttpClientService.GetSync<Model.expense_sub>($"expense_sub/get/{expensesubid}");
        }
        public static async Task<Model.expense_sub> GetAsync(Guid expensesubid)
        {
            return await Shared.HttpClientService.Get<Model.expense_sub>($"expense_sub/get/{expensesubid}");
        }

        public static IEnumerable<Model.expense_sub> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.expense_sub>>("expense_sub/get");
        }
        public static async Task<IEnumerable<Model.expense_sub>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_sub>>($"expense_sub/get");
        }

        /// <summary>
        /// The branch id goes in the path of a route spelled getforsaleperson in lower case; there
        /// is no blocking form.
        /// </summary>
        public static async Task<IEnumerable<Model.expense_sub>> GetForSalePersonAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_sub>>($"expense_sub/getforsaleperson/{branchid}");
        }

        /// <summary>
        /// Lists subs under one expense group id taken from the path.
        /// </summary>
        public static async Task<IEnumerable<Model.expense_sub>> GetByGroup(Guid expensegroupid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_sub>>($"expense_sub/GetByGroup/{expensegroupid}");
        }
        /// <summary>
        /// Returns expense_sub_branch rows rather than expense_sub, from a route that takes no
        /// filter.
        /// </summary>
        public static async Task<IEnumerable<Model.expense_sub_branch>> GetExpenseSubBranch()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_sub_branch>>($"expense_sub/GetExpenseSubBranch");
        }


        /// <summary>
        /// The date is wrapped in a Query1DateParameter and sent as a Patch body, because this
        /// route takes no path parameter.
        /// </summary>
        public static async Task<IEnumerable<Model.expense_sub>> GetByDirtyAt(DateTime dirtyat)
        {
            var q = new Model.Query1DateParameter() { date = dirtyat };
            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense_sub>>($"expense_sub/GetByDirtyAt", q);
        }

        public static async Task<int> Save(Model.expense_sub param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_sub/Save", param);
        }
        /// <summary>
        /// One request carries the whole sequence, so no per-record Save calls are needed.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.expense_sub> param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_sub/MultiSave", param);
        }
        public static async Task<int> Insert(Model.expense_sub param)
        {
            return await Shared.HttpClientService.Post<int>("expense_sub/Insert", param);
        }
        public static async Task<int> Update(Model.expense_sub param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_sub/Update", param);
        }
        public static async Task<int> Delete(Model.expense_sub param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_sub/Delete", param);
        }
    }
}
