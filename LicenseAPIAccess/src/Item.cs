/*
 * Wraps the Item endpoints on the shared Variables.HttpClientService, with paths taken from
 * LicenseModel.EndPoints.Item. Plain reads are GETs ending in a fresh Guid, while the endpoint
 * lookup, paging and colour queries post a body. Paged results arrive inside a ResponseData<T>
 * envelope and are unwrapped to its Result, whereas insert, update and delete return the whole
 * ResponseData.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Item
    {
        public static async Task<IEnumerable<LicenseModel.Item>> Get()
             => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Item>>($"{LicenseModel.EndPoints.Item}/" + Guid.NewGuid().ToString());

        public static async Task<LicenseModel.Item> Get(Guid itemid)
         => await Variables.HttpClientService.GetAsync<LicenseModel.Item>($"{LicenseModel.EndPoints.Item}/{ itemid }/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.Item>> GetByGroup(Guid groupid)
               => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Item>>($"{LicenseModel.EndPoints.Item}/getByGroup/{ groupid }/" + Guid.NewGuid().ToString());

        /// <summary>
        /// The endpoint string travels in an ApiEndPorintParam body rather than the path, so a
        /// value containing slashes is not split into path segments.
        /// </summary>
        public static async Task<IEnumerable<LicenseModel.Item>> GetByApiEndPoint(string apiEndPoint)
               => await Variables.HttpClientService.PostAsync<IEnumerable<LicenseModel.Item>>($"{LicenseModel.EndPoints.Item}/getByApiEndPoint", new ApiEndPorintParam { ApiEndPoint = apiEndPoint });

        /// <summary>
        /// Posts the paging parameters and returns only the Result of the
        /// ResponseData&lt;ItemResult&gt; reply, dropping the envelope.
        /// </summary>
        public static async Task<ItemResult> Get(ItemParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<ResponseData<ItemResult>>($"{LicenseModel.EndPoints.Item}/paging", param);
            return result.Result;
        }

        /// <summary>
        /// Posts the same ItemParam as the paged Get but to the itemWithColor route, then unwraps
        /// Result from the ResponseData&lt;ItemWithColorResult&gt; reply.
        /// </summary>
        public static async Task<ItemWithColorResult> GetItemWithColor(ItemParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<ResponseData<ItemWithColorResult>>($"{LicenseModel.EndPoints.Item}/itemWithColor", param);
            return result.Result;
        }

        public static async Task<ResponseData> Insert(LicenseModel.Item item)
       => await Variables.HttpClientService.PostAsync<ResponseData>($"{LicenseModel.EndPoints.Item}", item);

        public static async Task<ResponseData> Update(LicenseModel.Item item)
       => await Variables.HttpClientService.PutAsync<ResponseData>($"{LicenseModel.EndPoints.Item}", item);

        public static async Task<ResponseData> Delete(Guid itemid)
               => await Variables.HttpClientService.DeleteAsync<ResponseData>($"{LicenseModel.EndPoints.Item}/{ itemid }");
    }
}
