/*
 * Requests a SAS token string with a GET to AzureBlob/GetSasToken through the shared HTTP client
 * service.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class AzureBlob
    {
        public static async Task<string> GetSasToken()
        {
            return await Variables.HttpClientService.GetAsync<string>($"AzureBlob/GetSasToken");
        }
    }
}
