/*
 * Exposes expense_group service routes as static calls through Shared.HttpClientService. Lookups
 * by group id, by expense sub id and by branch each come as a blocking GetSync call, and most also
 * have an async Get twin on the same route. Changes since a given time are fetched with a Patch
 * whose body carries the date. Writes Post the group, or a sequence of groups for MultiSave, and
 * return the service's int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class expense_group
    {
        public static Model.expense_group Get(Guid expensegroupid)
        {
            return Shared.HttpClientService.GetSync<Model.expense_group>($"expense_group/get/{expensegroupid}");
        }
        public static async Task<Model.expense_group> GetAsync(Guid expensegroupid)
        {
            return await Shared.HttpClientService.Get<Model.expense_group>($"expense_group/get/{expensegroupid}");
        }

        /// <summary>
        /// Finds the group for an expense sub id placed in the path; unlike the other reads here,
        /// it has no async counterpart.
        /// </summary>
        public static Model.expense_group GetByExpenseSub(Guid expensesubid)
        {
            return Shared.HttpClientService.GetSync<Model.expense_group>($"expense_group/GetByExpenseSub/{expensesubid}");
        }
        /// <summary>
        /// This route is spelled in lower case, get, the same as the single-record route, which
        /// adds the id as one more segment.
        /// </summary>
        public static IEnumerable<Model.expense_group> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.expense_group>>("expense_group/get");
        }
        public static async Task<IEnumerable<Model.expense_group>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_group>>("expense_group/get");
        }

        public static IEnumerable<Model.expense_group> GetByBranch(Guid branchid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.expense_group>>($"expense_group/GetByBranch/{branchid}");
        }
        public static async Task<IEnumerable<Model.expense_group>> GetByBranchAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_group>>($"expense_group/GetByBranch/{branchid}");
        }


        /// <summary>
        /// Wraps the date in a Query1DateParameter so that it travels in the request body instead
        /// of the path.
        /// </summary>
        public static async Task<IEnumerable<Model.expense_group>> GetByDirtyAt(DateTime dirtyat)
        {
            var q = new Model.Query1DateParameter() { date = dirtyat };
            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense_group>>($"expense_group/GetByDirtyAt", q);
        }

        public static async Task<int> Save(Model.expense_group param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_group/Save", param);
        }
        /// <summary>
        /// The whole sequence goes as one body, so one request covers every group in it.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.expense_group> param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_group/MultiSave", param);
        }
        public static async Task<int> Insert(Model.expense_group param)
        {
            return await Shared.HttpClientService.Post<int>("expense_group/Insert", param);
        }
        public static async Task<int> Update(Model.expense_group param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_group/Update", param);
        }
        public static async Task<int> Delete(Model.expense_group param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_group/Delete", param);
        }

    }
}
