/*
 * Wraps the cloud hosting user routes on the shared Variables.HttpClientService, keyed by a userId
 * string. The full list is a GET with a trailing new Guid, and one user is fetched by PATCH with
 * the id in the body. Paging, the existence and duplicate checks, and delete are POSTs, and a full
 * model update is a PUT. Changing a user's id is a separate POST carrying the old and new ids.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class CloudHostingUser
    {
        public static async Task<IEnumerable<LicenseModel.CloudHostingUser>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.CloudHostingUser>>($"CloudHostingUser/{Guid.NewGuid().ToString()}");
        }

        public static async Task<LicenseModel.CloudHostingUser> Get(string userId)
        {
            return await Variables.HttpClientService.PatchAsync<LicenseModel.CloudHostingUser>($"CloudHostingUser/single", new { userId });
        }
        
        public static async Task<CloudHostingUserResult> Get(CloudHostingUserParam param)
        {
            return await Variables.HttpClientService.PostAsync<CloudHostingUserResult>("CloudHostingUser/paging", param);
        }

        public static async Task<bool> IsExistsUserId(string userId)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingUser/checkUserIdExist", new { userId });
            return result["result"];
        }

        /// <summary>
        /// Returns the result entry of the reply dictionary, so a missing entry throws
        /// KeyNotFoundException rather than yielding false.
        /// </summary>
        public static async Task<bool> IsUserIdDuplicate(string oldUserId, string newUserId)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingUser/checkUserIdDuplicate", new { oldUserId, newUserId });
            return result["result"];
        }

        public static async Task<ResponseData> Insert(LicenseModel.CloudHostingUser user)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingUser", user);
        }

        /// <summary>
        /// The id change is its own POST with oldUserId and newUserId in an anonymous body, while
        /// Update sends the whole model by PUT.
        /// </summary>
        public static async Task<ResponseData> UpdateUserId(string oldUserId, string newUserId)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingUser/updateUserId", new {oldUserId, newUserId});
        }

        public static async Task<ResponseData> Update(LicenseModel.CloudHostingUser user)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>("CloudHostingUser", user);
        }

        public static async Task<ResponseData> Delete(string userId)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingUser/delete", new { userId });
        }
    }
}
