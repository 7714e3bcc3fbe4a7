/*
 * Asks the server to reset activation for a product key with a GET whose path holds the key and a
 * fresh Guid, and returns the ActionResult as received.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Product
    {
        public static async Task<LicenseModel.ActionResult> ReSetActivation(string productKey)
        {
            var url = "Product/ReSetActivation/" + productKey + "/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.ActionResult>(url);
        }
    }
}
