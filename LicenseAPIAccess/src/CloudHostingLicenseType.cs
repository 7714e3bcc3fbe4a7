/*
 * Wraps the cloud hosting license-type routes on the shared Variables.HttpClientService. Only the
 * full list is a GET, made unique by a trailing new Guid. Single and filtered lookups are sent as
 * PATCH with the key in the body, and the paged list and the existence and duplicate checks are
 * POSTs. Updates come in three forms: a full PUT of the model, and separate POSTs that change just
 * the license type or just the service type. Deletion is also a POST, keyed by a
 * CloudHostingLicenseTypeQuery.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class CloudHostingLicenseType
    {
        public static async Task<IEnumerable<LicenseModel.CloudHostingLicenseType>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.CloudHostingLicenseType>>($"CloudHostingLicenseType/{Guid.NewGuid().ToString()}");
        }

        /// <summary>
        /// The Get overloads differ by argument: a CloudHostingLicenseTypeQuery returns one record,
        /// and a plain licenseType string returns many, sent in an anonymous object with the
        /// property licenseType. A paging param returns a CloudHostingLicenseTypeResult.
        /// </summary>
        public static async Task<LicenseModel.CloudHostingLicenseType> Get(CloudHostingLicenseTypeQuery param)
        {
            return await Variables.HttpClientService.PatchAsync<LicenseModel.CloudHostingLicenseType>($"CloudHostingLicenseType/single", param);
        }

        public static async Task<IEnumerable<LicenseModel.CloudHostingLicenseType>> Get(string licenseType)
        {
            return await Variables.HttpClientService.PatchAsync<IEnumerable<LicenseModel.CloudHostingLicenseType>>($"CloudHostingLicenseType/byLicenseType", new {licenseType });
        }

        public static async Task<IEnumerable<LicenseModel.CloudHostingLicenseType>> GetByServiceType(string serviceType)
        {
            return await Variables.HttpClientService.PatchAsync<IEnumerable<LicenseModel.CloudHostingLicenseType>>($"CloudHostingLicenseType/byServiceType", new {serviceType});
        }

        public static async Task<CloudHostingLicenseTypeResult> Get(CloudHostingLicenseTypeParam param)
        {
            return await Variables.HttpClientService.PostAsync<CloudHostingLicenseTypeResult>("CloudHostingLicenseType/paging", param);
        }

        /// <summary>
        /// The reply is read as a string-to-bool dictionary and only its result entry is returned.
        /// A reply without that key throws KeyNotFoundException, and any other entries are ignored;
        /// the two duplicate checks below follow the same rule.
        /// </summary>
        public static async Task<bool> IsExistsLicenseType(CloudHostingLicenseTypeQuery param)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingLicenseType/checkLicenseTypeExist", param);
            return result["result"];
        }

        public static async Task<bool> IsLicenseTypeDuplicate(LicenseTypeParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingLicenseType/checkLicenseTypeDuplicate", param);
            return result["result"];
        }

        public static async Task<bool> IsServiceTypeDuplicate(ServiceTypeParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<Dictionary<string, bool>>($"CloudHostingLicenseType/checkServiceTypeDuplicate", param);
            return result["result"];
        }
        public static async Task<ResponseData> Insert(LicenseModel.CloudHostingLicenseType licenseType)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingLicenseType", licenseType);
        }

        public static async Task<ResponseData> Update(LicenseModel.CloudHostingLicenseType licenseType)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>("CloudHostingLicenseType", licenseType);
        }

        /// <summary>
        /// UpdateLicenseType and UpdateServiceType take the same LicenseTypeParam and
        /// ServiceTypeParam types as the duplicate checks, so one object can be passed to the check
        /// and then to the update.
        /// </summary>
        public static async Task<ResponseData> UpdateLicenseType(LicenseTypeParam param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingLicenseType/updateLicenseType", param);
        }

        public static async Task<ResponseData> UpdateServiceType(ServiceTypeParam param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingLicenseType/updateServiceType", param);
        }

        public static async Task<ResponseData> Delete(CloudHostingLicenseTypeQuery param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("CloudHostingLicenseType/delete", param);
        }
    }
}
