using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps the promotion endpoints.
    /// </summary>
    public class promotion
    {
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="promotionid">unspecified</param>
        /// <returns></returns>
        public static Model.promotion Get(Guid promotionid)
        {
            // Blocks the caller; the route is "promotion/get/" followed by the hyphenated Guid.
            return (HttpClientService.GetSync<Model.promotion>($"promotion/get/{promotionid}"));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="promotionid">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.promotion> GetAsync(Guid promotionid)
        {
            // Async twin of Get(Guid).
            return (await HttpClientService.Get<Model.promotion>($"promotion/get/{promotionid}", false));
        }
        /// <summary>
        /// Get Records promotion
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Model.promotion> Get()
        {
            // Blocking fetch of every promotion.
            return (HttpClientService.GetSync<IEnumerable<Model.promotion>>($"promotion/get"));
        }
        /// <summary>
        /// Get Records promotion
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion>> GetAsync()
        {
            return (await HttpClientService.Get<IEnumerable<Model.promotion>>($"promotion/get", false));
        }
        /// <summary>
        /// Get active Records promotion
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion>> GetActive()
        {
            // "active" shares the "promotion/get/" prefix with the Guid lookup. It only differs by
            // that last segment, which is not a Guid.
            return (await HttpClientService.Get<IEnumerable<Model.promotion>>($"promotion/get/active", false));
        }
        /// <summary>
        /// Get Records by promotion
        /// </summary>
        /// <param name="dirtyat">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion>> GetByDirtyAt(DateTime dirtyat)
        {
            // The date goes in a PATCH body, not in the URL, as in the other GetByDirtyAt methods.
            return (await HttpClientService.Patch<IEnumerable<Model.promotion>>($"promotion/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat }));
        }
        /// <summary>
        /// Save promotion
        /// </summary>
        /// <param name = "param">promotion record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.promotion param)
        {
            // Save, Insert and Update each have their own route.
            return (await HttpClientService.Post<int>("promotion/Save", param));
        }
        /// <summary>
        /// Multi Save promotion
        /// </summary>
        /// <param name = "param">promotion record</param>
        /// <returns></returns>
        public static async Task<int> MultiSave(IEnumerable<Model.promotion> param)
        {
            // The collection is posted as one body.
            return (await HttpClientService.Post<int>("promotion/MultiSave", param));
        }
        /// <summary>
        /// Insert promotion
        /// </summary>
        /// <param name = "param">promotion record</param>
        /// <returns></returns>
        public static async Task<int> Insert(Model.promotion param)
        {
            return (await HttpClientService.Post<int>("promotion/Insert", param));
        }
        /// <summary>
        /// Update promotion
        /// </summary>
        /// <param name = "param">promotion record</param>
        /// <returns></returns>
        public static async Task<int> Update(Model.promotion param)
        {
            return (await HttpClientService.Post<int>("promotion/Update", param));
        }
        /// <summary>
        /// Delete promotion
        /// </summary>
        /// <param name = "param">promotion record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.promotion param)
        {
            // Delete posts the full record.
            return (await HttpClientService.Post<int>("promotion/Delete", param));
        }
    }
}
