using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Same shape as promotion, but uses the promotion2 routes and model, and has no Insert or
    /// Update.
    /// </summary>
    public class promotion2
    {
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="promotion2id">unspecified</param>
        /// <returns></returns>
        public static Model.promotion2 Get(Guid promotion2id)
        {
            // Blocks the caller until the record arrives.
            return (HttpClientService.GetSync<Model.promotion2>($"promotion2/get/{promotion2id}"));
        }
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="promotion2id">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.promotion2> GetAsync(Guid promotion2id)
        {
            return (await HttpClientService.Get<Model.promotion2>($"promotion2/get/{promotion2id}", false));
        }
        /// <summary>
        /// Get Records promotion2
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Model.promotion2> Get()
        {
            // Blocking fetch of all promotion2 records.
            return (HttpClientService.GetSync<IEnumerable<Model.promotion2>>($"promotion2/get"));
        }
        /// <summary>
        /// Get Records promotion2
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion2>> GetAsync()
        {
            return (await HttpClientService.Get<IEnumerable<Model.promotion2>>($"promotion2/get", false));
        }
        /// <summary>
        /// Get active Records promotion2
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion2>> GetActive()
        {
            // "active" sits under the same "get/" prefix as the Guid lookup.
            return (await HttpClientService.Get<IEnumerable<Model.promotion2>>($"promotion2/get/active", false));
        }
        /// <summary>
        /// Get Records by promotion2
        /// </summary>
        /// <param name="dirtyat">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.promotion2>> GetByDirtyAt(DateTime dirtyat)
        {
            // The date is sent in a PATCH body wrapped in Query1DateParameter.
            return (await HttpClientService.Patch<IEnumerable<Model.promotion2>>($"promotion2/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat }));
        }
        /// <summary>
        /// Save promotion2
        /// </summary>
        /// <param name = "param">promotion2 record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.promotion2 param)
        {
            // Save is the only single-record write here besides Delete.
            return (await HttpClientService.Post<int>("promotion2/Save", param));
        }
        /// <summary>
        /// Multi Save promotion2
        /// </summary>
        /// <param name = "param">promotion2 record</param>
        /// <returns></returns>
        public static async Task<int> MultiSave(IEnumerable<Model.promotion2> param)
        {
            // The collection is posted in one request.
            return (await HttpClientService.Post<int>("promotion2/MultiSave", param));
        }
        /// <summary>
        /// Delete promotion2
        /// </summary>
        /// <param name = "param">promotion2 record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.promotion2 param)
        {
            // Delete posts the full record.
            return (await HttpClientService.Post<int>("promotion2/Delete", param));
        }
    }
}
