/*
 * Gives static access to expense_journal service routes through Shared.HttpClientService. Reads
 * come in pairs over the same route: one blocking GetSync call and one task-returning Get call.
 * The pairs cover one journal by id, every journal, and the journals filtered by an expense id.
 * Writes Post a single journal and return the service's int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class expense_journal
    {
        public static Model.expense_journal Get(Guid journalid)
        {
            return Shared.HttpClientService.GetSync<Model.expense_journal>($"expense_journal/get/{journalid}");
        }
        public static async Task<Model.expense_journal> GetAsync(Guid journalid)
        {
            return await Shared.HttpClientService.Get<Model.expense_journal>($"expense_journal/get/{journalid}");
        }
        public static IEnumerable<Model.expense_journal> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.expense_journal>>("expense_journal/get");
        }
        public static async Task<IEnumerable<Model.expense_journal>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_journal>>($"expense_journal/get");
        }

        /// <summary>
        /// Filters journals by the expense id placed in the path; GetByExpenseIdAsync below calls
        /// the same route without blocking.
        /// </summary>
        public static IEnumerable<Model.expense_journal> GetByExpenseId(Guid expenseid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.expense_journal>>($"expense_journal/GetByExpenseId/{expenseid}");
        }
        public static async Task<IEnumerable<Model.expense_journal>> GetByExpenseIdAsync(Guid expenseid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense_journal>>($"expense_journal/GetByExpenseId/{expenseid}");
        }

        /// <summary>
        /// Save, Insert, Update and Delete each Post the same journal object to their own route and
        /// pass the int back untouched.
        /// </summary>
        public static async Task<int> Save(Model.expense_journal param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_journal/Save", param);
        }
        public static async Task<int> Insert(Model.expense_journal param)
        {
            return await Shared.HttpClientService.Post<int>("expense_journal/Insert", param);
        }
        public static async Task<int> Update(Model.expense_journal param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_journal/Update", param);
        }
        public static async Task<int> Delete(Model.expense_journal param)
        {
            return await Shared.HttpClientService.Post<int>($"expense_journal/Delete", param);
        }

    }
}
