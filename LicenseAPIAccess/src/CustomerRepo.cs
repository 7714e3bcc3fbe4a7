/*
 * Wraps the CustomerRepo endpoints on the shared Variables.HttpClientService, with paths built
 * from LicenseModel.EndPoints.CustomerRepo. Single reads use GET with a fresh Guid suffix,
 * filtered lists, messaging and inserts use POST, updates use PUT and deletes use DELETE.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class CustomerRepo
    {
        public static async Task<LicenseModel.CustomerRepo> Get(Guid repoId)
        => await Variables.HttpClientService.GetAsync<LicenseModel.CustomerRepo>($"{LicenseModel.EndPoints.CustomerRepo}/{ repoId }/" + Guid.NewGuid().ToString());

        public static async Task<CustomerRepoResult> Get(CustomerRepoParam param) =>
            await Variables.HttpClientService.PostAsync<CustomerRepoResult>($"{LicenseModel.EndPoints.CustomerRepo}/ByParam", param);

        public static async Task<ActionResult> SendMessage(LicenseModel.CustomerRepo customerRepo) =>
            await Variables.HttpClientService.PostAsync<ActionResult>($"{LicenseModel.EndPoints.CustomerRepo}/SendMessage", customerRepo);

        /// <summary>
        /// The flag is formatted into the path by string interpolation, so true produces
        /// ".../Insert/True" and false produces ".../Insert/False"; the record itself travels in
        /// the body.
        /// </summary>
        public static async Task<ActionResult> Insert(LicenseModel.CustomerRepo customerRepo, bool isSentSms) =>
           await Variables.HttpClientService.PostAsync<ActionResult>($"{LicenseModel.EndPoints.CustomerRepo}/Insert/{isSentSms}", customerRepo);

        public static async Task<ActionResult> Update(LicenseModel.CustomerRepo customerRepo) =>
            await Variables.HttpClientService.PutAsync<ActionResult>($"{LicenseModel.EndPoints.CustomerRepo}", customerRepo);

        public static async Task<ActionResult> Delete(Guid repoId) =>
            await Variables.HttpClientService.DeleteAsync<ActionResult>($"{LicenseModel.EndPoints.CustomerRepo}/{repoId}");
    }
}
