/*
 * Wraps the discount_onpayment service routes as static methods. Each method builds a relative
 * route and hands it, with any body, to Shared.HttpClientService, then returns what that call
 * yields. Reads come in pairs: the plain method uses GetSync and returns the value directly, while
 * its Async twin uses Get and returns a task for the same route. The dirty-at query uses Patch
 * with the date in a body. Each write uses Post with the record or records as the body and passes
 * the service's int back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class discount_onpayment
    {
        /// <summary>
        /// The Guid fills the final path segment in its default string form; GetAsync below calls
        /// the same route without blocking.
        /// </summary>
        public static Model.discount_onpayment Get(Guid discountid)
        {
            return Shared.HttpClientService.GetSync<Model.discount_onpayment>($"discount_onpayment/get/{discountid}");
        }
        public static async Task<Model.discount_onpayment> GetAsync(Guid discountid)
        {
            return await Shared.HttpClientService.Get<Model.discount_onpayment>($"discount_onpayment/get/{discountid}");
        }
        /// <summary>
        /// The parameterless overload lists every record, and GetAsync() is its task-returning twin
        /// on the same route.
        /// </summary>
        public static IEnumerable<Model.discount_onpayment> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.discount_onpayment>>("discount_onpayment/Get");
        }
        public static async Task<IEnumerable<Model.discount_onpayment>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.discount_onpayment>>($"discount_onpayment/Get");
        }

        /// <summary>
        /// Active records only, from a route that takes no parameters; the branch-filtered variant
        /// below adds the branch id as a path segment.
        /// </summary>
        public static IEnumerable<Model.discount_onpayment> GetByActive()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.discount_onpayment>>("discount_onpayment/GetByActive");
        }
        public static async Task<IEnumerable<Model.discount_onpayment>> GetByActiveAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.discount_onpayment>>($"discount_onpayment/GetByActive");
        }
        public static IEnumerable<Model.discount_onpayment> GetByActiveBranch(Guid branchid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.discount_onpayment>>($"discount_onpayment/GetByActiveBranch/{branchid}");
        }
        public static async Task<IEnumerable<Model.discount_onpayment>> GetByActiveBranchAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.discount_onpayment>>($"discount_onpayment/GetByActiveBranch/{branchid}");
        }


        /// <summary>
        /// The timestamp goes in a Query1DateParameter body instead of the path, which is why this
        /// read uses Patch rather than Get; it has no synchronous form.
        /// </summary>
        public static async Task<IEnumerable<Model.discount_onpayment>> GetByDirtyAt(DateTime dirtyat)
        {
            var q = new Model.Query1DateParameter() { date = dirtyat };
            return await Shared.HttpClientService.Patch<IEnumerable<Model.discount_onpayment>>($"discount_onpayment/GetByDirtyAt", q);
        }

        public static async Task<int> Save(Model.discount_onpayment param)
        {
            return await Shared.HttpClientService.Post<int>($"discount_onpayment/Save", param);
        }
        /// <summary>
        /// Sends the whole sequence as one request body, so a batch takes one round trip instead of
        /// one Save call per record.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.discount_onpayment> param)
        {
            return await Shared.HttpClientService.Post<int>($"discount_onpayment/MultiSave", param);
        }
        public static async Task<int> Insert(Model.discount_onpayment param)
        {
            return await Shared.HttpClientService.Post<int>("discount_onpayment/Insert", param);
        }
        public static async Task<int> Update(Model.discount_onpayment param)
        {
            return await Shared.HttpClientService.Post<int>($"discount_onpayment/Update", param);
        }
        public static async Task<int> Delete(Model.discount_onpayment param)
        {
            return await Shared.HttpClientService.Post<int>($"discount_onpayment/Delete", param);
        }

    }
}
