/*
 * Reads and writes township_delivery records through HttpClientService. Each read comes both as a
 * blocking GetSync call and as an awaitable Get call against the same path. Every write posts the
 * record or list to its own action path and returns the server's integer.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class township_delivery
    {
        /// <summary>
        /// ts_pcode is appended to the path verbatim, so a null value yields a path ending in
        /// "Get/", which differs from the list path only by its trailing slash.
        /// </summary>
        public static Model.township_delivery Get(string ts_pcode)
        {
            return HttpClientService.GetSync<Model.township_delivery>("township_delivery/Get/" + ts_pcode);
        }

        public static async Task<Model.township_delivery> GetAsync(string ts_pcode)
        {
            return await HttpClientService.Get<Model.township_delivery>("township_delivery/Get/" + ts_pcode);
        }

        public static IEnumerable<Model.township_delivery> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.township_delivery>>("township_delivery/Get");
        }

        public static async Task<IEnumerable<Model.township_delivery>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.township_delivery>>("township_delivery/Get");
        }

        public static async Task<int> Save(Model.township_delivery param)
        {
            return await HttpClientService.Post<int>("township_delivery/Save", param);
        }

        /// <summary>
        /// Sends the whole sequence in one post instead of one Save call per record.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.township_delivery> param)
        {
            return await HttpClientService.Post<int>("township_delivery/MultiSave", param);
        }

        public static async Task<int> Insert(Model.township_delivery param)
        {
            return await HttpClientService.Post<int>("township_delivery/Insert", param);
        }

        public static async Task<int> Update(Model.township_delivery param)
        {
            return await HttpClientService.Post<int>("township_delivery/Update", param);
        }

        public static async Task<int> Delete(Model.township_delivery param)
        {
            return await HttpClientService.Post<int>("township_delivery/Delete", param);
        }
    }
}
