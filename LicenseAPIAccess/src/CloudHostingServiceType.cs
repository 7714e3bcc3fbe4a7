/*
 * Wraps the cloud hosting service-type routes on the shared Variables.HttpClientService, keyed by
 * a service-type string rather than a Guid. The full list is a GET ending in a new Guid. A single
 * lookup is a PATCH, and the existence check, duplicate check and delete are POSTs, each carrying
 * the key in an anonymous object property named serviceType. Boolean checks return the result
 * entry of a string-to-bool dictionary and throw KeyNotFoundException if it is absent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class CloudHostingServiceType
    {
        public static async Task<IEnumerable<LicenseModel.CloudHostingServiceType>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.CloudHostingServiceType>>($"CloudHostingServiceType/{Guid.NewGuid().ToString()}");
        }

        public static async Task<LicenseModel.CloudHostingServiceType> Get(string serviceType)
        {
            return await Variables.HttpClientService.PatchAsync<LicenseModel.CloudHostingServiceType>($"CloudHostingServiceType/single", new { serviceType });
        }

        public static async Task<CloudHostingServiceTypeResult> Get(CloudHostingServiceTypeParam param)
        {
            return await Variables.HttpClientService.PostAsync<CloudHostingServiceTypeResult>("CloudHostingServiceType/paging", param);
        }

        public static async Task<bool> IsExistsServiceType(string serviceType)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingServiceType/checkServiceTypeExist", new { serviceType });
            return result["result"];
        }

        /// <summary>
        /// Sends the current and proposed names under the property names oldserviceType and
        /// newserviceType, and those exact casings are what appear in the body.
        /// </summary>
        public static async Task<bool> IsServiceTypeDuplicate(string oldserviceType, string newserviceType)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingServiceType/checkServiceTypeDuplicate", new { oldserviceType, newserviceType });
            return result["result"];
        }
        public static async Task<ResponseData> Insert(LicenseModel.CloudHostingServiceType serviceType)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingServiceType", serviceType);
        }

        /// <summary>
        /// Update takes a ServiceTypeUpdateParam rather than the model that Insert takes, and sends
        /// it with PUT.
        /// </summary>
        public static async Task<ResponseData> Update(ServiceTypeUpdateParam param)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>("CloudHostingServiceType", param);
        }

        public static async Task<ResponseData> Delete(string serviceType)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingServiceType/delete", new { serviceType });
        }
    }
}
