/*
 * Fetches a SAS token string for Azure Blob Storage from the API's AzureBlob/GetSasToken route.
 */
using System.Threading.Tasks;
namespace APIAccess
{
    public class AzureBlob
    {
        public static async Task<string> GetSasToken()
        {
            return await Shared.HttpClientService.Get<string>("AzureBlob/GetSasToken");
        }
    }
}
