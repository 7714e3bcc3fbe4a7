using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps the price_type endpoints. Records can be reached by int id, by natural id, by row
    /// Guid, by branch, or by change time.
    /// </summary>
    public class price_type
    {
        /// <summary>
        /// Get Record by bigint
        /// </summary>
        /// <param name="id">price_type id</param>
        /// <returns></returns>
        public static Model.price_type Get(Int32 id)
        {
            // The int id is concatenated into the route, so a negative id becomes a path segment
            // such as "-1".
            return (HttpClientService.GetSync<Model.price_type>($"price_type/get/" + id));
        }
        /// <summary>
        /// Get Record by bigint
        /// </summary>
        /// <param name="id">price_type id</param>
        /// <returns></returns>
        public static async Task<Model.price_type> GetAsync(Int32 id)
        {
            // This is the async twin of Get(Int32) and uses the same route.
            return (await HttpClientService.Get<Model.price_type>($"price_type/get/" + id, false));
        }
        /// <summary>
        /// Get Record by NaturalID
        /// </summary>
        /// <param name="priceid">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.price_type> GetByNaturalID(Int32 priceid)
        {
            // Lookup by natural id takes an int like Get(Int32), but it goes to a different route.
            // Don't swap the two.
            return (await HttpClientService.Get<Model.price_type>($"price_type/GetByNaturalID/{priceid}", false));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="id">price_type rowguid</param>
        /// <returns></returns>
        public static async Task<Model.price_type> GetByRowId(Guid id)
        {
            // Lookup by the row Guid rather than by the int id.
            return (await HttpClientService.Get<Model.price_type>($"price_type/GetByRowId/{id}", false));
        }
        /// <summary>
        /// Get Records price_type
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Model.price_type> Get()
        {
            // Returns all price types and blocks the caller until the reply arrives.
            return (HttpClientService.GetSync<IEnumerable<Model.price_type>>($"price_type/Get"));
        }
        /// <summary>
        /// Get Records price_type
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.price_type>> GetAsync()
        {
            return (await HttpClientService.Get<IEnumerable<Model.price_type>>($"price_type/Get", false));
        }
        /// <summary>
        /// Get Records by price_type
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <returns></returns>
        public static IEnumerable<Model.price_type> GetByBranch(Guid branchid)
        {
            // The route carries branchid as a hyphenated Guid. Guid.Empty is still sent as a
            // normal segment of all zeros.
            return (HttpClientService.GetSync<IEnumerable<Model.price_type>>($"price_type/GetByBranch/{branchid}"));
        }
        /// <summary>
        /// Get Records by price_type
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.price_type>> GetByBranchAsync(Guid branchid)
        {
            return (await HttpClientService.Get<IEnumerable<Model.price_type>>($"price_type/GetByBranch/{branchid}", false));
        }
        /// <summary>
        /// Get Records by price_type
        /// </summary>
        /// <param name="branchid">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.price_type>> GetPublicByBranch(Guid branchid)
        {
            // This uses a separate route from GetByBranch, so its result set can differ from
            // GetByBranch for the same branch.
            return (await HttpClientService.Get<IEnumerable<Model.price_type>>($"price_type/GetPublicByBranch/{branchid}", false));
        }
        /// <summary>
        /// Get Records by price_type
        /// </summary>
        /// <param name="dirtyat">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.price_type>> GetByDirtyAt(DateTime dirtyat)
        {
            // The date goes in a PATCH body wrapped in Query1DateParameter, not in the URL. That
            // keeps the DateTime's serialized form, including its Kind, intact on the wire.
            return (await HttpClientService.Patch<IEnumerable<Model.price_type>>($"price_type/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat }));
        }
        /// <summary>
        /// Save price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.price_type param)
        {
            // Save, Insert, Update and UpdateLock each go to their own route with the same record
            // shape. Choosing the method chooses the server behaviour.
            return (await HttpClientService.Post<int>("price_type/Save", param));
        }
        /// <summary>
        /// Multi Save price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> MultiSave(IEnumerable<Model.price_type> param)
        {
            // The whole collection is posted in one request.
            return (await HttpClientService.Post<int>("price_type/MultiSave", param));
        }
        /// <summary>
        /// Insert price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> Insert(Model.price_type param)
        {
            return (await HttpClientService.Post<int>("price_type/Insert", param));
        }
        /// <summary>
        /// Update price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> Update(Model.price_type param)
        {
            return (await HttpClientService.Post<int>("price_type/Update", param));
        }
        /// <summary>
        /// UpdateLock price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> UpdateLock(Model.price_type param)
        {
            // UpdateLock has its own route, separate from Update.
            return (await HttpClientService.Post<int>("price_type/UpdateLock", param));
        }
        /// <summary>
        /// Delete price_type
        /// </summary>
        /// <param name = "param">price_type record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.price_type param)
        {
            // Delete posts the whole record.
            return (await HttpClientService.Post<int>("price_type/Delete", param));
        }
    }
}
