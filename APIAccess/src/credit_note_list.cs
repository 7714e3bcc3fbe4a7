/*
 * Thin static client for the credit_note_list routes, where each method builds a route string and
 * makes one HttpClientService call. Most reads come in pairs: a Sync variant returns the value
 * directly and an async variant returns a Task for the same route. GetByDirtyAt sends its date in
 * a Query1DateParameter body rather than in the route, and every write posts the whole record or
 * list and returns the int the service yields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class credit_note_list
    {
        /// <summary>
        /// The Guid is interpolated in its default format, so cnlid becomes a 36-character
        /// hyphenated segment after credit_note_list/get/.
        /// </summary>
        public static Model.credit_note_list Get(Guid cnlid)
        {
            return HttpClientService.GetSync<Model.credit_note_list>($"credit_note_list/get/{cnlid}");
        }
        public static async Task<Model.credit_note_list> GetAsync(Guid cnlid)
        {
            return await HttpClientService.Get<Model.credit_note_list>($"credit_note_list/get/{cnlid}");
        }
        public static IEnumerable<Model.credit_note_list> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.credit_note_list>>($"credit_note_list/get");
        }
        public static async Task<IEnumerable<Model.credit_note_list>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.credit_note_list>>($"credit_note_list/get");
        }
        public static IEnumerable<Model.credit_note_list> GetByBranch(Guid branchid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.credit_note_list>>($"credit_note_list/getbybranch/{branchid}");
        }
        public static async Task<IEnumerable<Model.credit_note_list>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.credit_note_list>>($"credit_note_list/getbybranch/{branchid}");
        }

        /// <summary>
        /// The Patch helper is called with a body object, so the caller's DateTime is carried in
        /// Query1DateParameter.date instead of being formatted into the URL.
        /// </summary>
        public static async Task<IEnumerable<Model.credit_note_list>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.credit_note_list>>($"credit_note_list/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }

        public static async Task<int> Save(Model.credit_note_list param)
        {
            return await HttpClientService.Post<int>("credit_note_list/Save", param);
        }
        public static async Task<int> MultiSave(IEnumerable<Model.credit_note_list> param)
        {
            return await HttpClientService.Post<int>("credit_note_list/MultiSave", param);
        }

        /// <summary>
        /// Takes the same body as Save but goes to a separate route, calculate, written in lower
        /// case unlike the other write routes.
        /// </summary>
        public static async Task<int> Calculate(Model.credit_note_list param)
        {
            return await HttpClientService.Post<int>("credit_note_list/calculate", param);
        }

        public static async Task<int> Insert(Model.credit_note_list param)
        {
            return await HttpClientService.Post<int>("credit_note_list/Insert", param);
        }
        public static async Task<int> Update(Model.credit_note_list param)
        {
            return await HttpClientService.Post<int>("credit_note_list/Update", param);
        }
        public static async Task<int> Delete(Model.credit_note_list param)
        {
            return await HttpClientService.Post<int>("credit_note_list/Delete", param);
        }
    }
}
