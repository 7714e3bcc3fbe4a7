/*
 * Wraps the Customer endpoints as static calls on the shared Variables.HttpClientService, building
 * every path from the LicenseModel.EndPoints.Customer constant. Reads append a fresh Guid segment
 * so each GET has a distinct URL, and insert, update and delete map to POST, PUT and DELETE on the
 * same base path.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Customer
    {
        public static async Task<LicenseModel.Customer> Get(Guid cusId)
        => await Variables.HttpClientService.GetAsync<LicenseModel.Customer>($"{LicenseModel.EndPoints.Customer}/{ cusId }/" + Guid.NewGuid().ToString());

        public static async Task<CustomerResult> Get(CustomerParam param)
        => await Variables.HttpClientService.PostAsync<CustomerResult>($"{LicenseModel.EndPoints.Customer}/ByParam", param);

        public static async Task<bool> IsPhoneNoDuplicate(Guid cusId, string phone)
        {
            // Both the customer id and the phone number are path segments; the server's answer
            // comes back inside ActionResult<bool>, and only its Value is returned.
            var result = await Variables.HttpClientService.GetAsync<ActionResult<bool>>($"{LicenseModel.EndPoints.Customer}/IsPhoneNoDuplicate/{ cusId }/{ phone }/" + Guid.NewGuid().ToString());
            return result.Value;
        }

        public static async Task<ActionResult> Insert(LicenseModel.Customer customer)
        => await Variables.HttpClientService.PostAsync<ActionResult>($"{LicenseModel.EndPoints.Customer}", customer);

        public static async Task<ActionResult> Update(LicenseModel.Customer customer)
        => await Variables.HttpClientService.PutAsync<ActionResult>($"{LicenseModel.EndPoints.Customer}", customer);

        public static async Task<ActionResult> Delete(Guid cusId)
        => await Variables.HttpClientService.DeleteAsync<ActionResult>($"{LicenseModel.EndPoints.Customer}/{ cusId }");
    }
}
