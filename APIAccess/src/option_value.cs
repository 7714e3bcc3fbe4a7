using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Static wrappers over the option_value endpoints. Each method makes one service call, and
    /// each blocking method has an async twin that uses the same route.
    /// </summary>
    public class option_value
    {
        /// <summary>
        /// Get record option_value
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public static async Task<Model.option_value> Get(Guid oid)
        {
            // The Guid is formatted into the route in its default hyphenated form, so the route is
            // "option_value/get/" followed by the hyphenated Guid.
            return (await HttpClientService.Get<Model.option_value>($"option_value/get/{oid}", false));
        }
        /// <summary>
        /// Get Records option_value
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Model.option_value> Get()
        {
            // This blocks the calling thread until the service answers. Prefer GetAsync on UI or
            // request threads.
            return (HttpClientService.GetSync<IEnumerable<Model.option_value>>($"option_value/get"));
        }
        /// <summary>
        /// Get Records option_value
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.option_value>> GetAsync()
        {
            return (await HttpClientService.Get<IEnumerable<Model.option_value>>($"option_value/get", false));
        }
        /// <summary>
        /// Get Records by option_value
        /// </summary>
        /// <param name="otype">unspecified</param>
        /// <returns></returns>
        public static IEnumerable<Model.option_value> GetByType(String otype)
        {
            // otype is appended to the path as-is, so it must be a single path segment. A value
            // containing "/" or "?" would change the route that is called.
            return (HttpClientService.GetSync<IEnumerable<Model.option_value>>($"option_value/GetByType/" + otype));
        }
        /// <summary>
        /// Get Records by option_value
        /// </summary>
        /// <param name="otype">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.option_value>> GetByTypeAsync(String otype)
        {
            // This is the same route as GetByType. Keep the two in step if the route changes.
            return (await HttpClientService.Get<IEnumerable<Model.option_value>>($"option_value/GetByType/" + otype, false));
        }
        /// <summary>
        /// Save option_value
        /// </summary>
        /// <param name = "param">option_value record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.option_value param)
        {
            // Save, MultiSave and SaveArray all return the int sent back by the service.
            return (await HttpClientService.Post<int>("option_value/save", param));
        }
        /// <summary>
        /// Multi Save option_value
        /// </summary>
        /// <param name = "param">option_value record</param>
        /// <returns></returns>
        public static async Task<int> MultiSave(IEnumerable<Model.option_value> param)
        {
            // The whole sequence is serialized into one request body, so a large set goes in a
            // single call.
            return (await HttpClientService.Post<int>("option_value/MultiSave", param));
        }
        /// <summary>
        /// Save option_value
        /// </summary>
        /// <param name = "param">option_value record</param>
        /// <returns></returns>
        public static async Task<int> SaveArray(Model.option_value[] param)
        {
            // This route is separate from MultiSave, even though both post a set of records.
            return (await HttpClientService.Post<int>("option_value/saveArray", param));
        }
        /// <summary>
        /// Delete option_value
        /// </summary>
        /// <param name = "param">option_value record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.option_value param)
        {
            // Delete is a POST that carries the full record, not a DELETE request keyed by id.
            return (await HttpClientService.Post<int>("option_value/delete", param));
        }
    }
}
