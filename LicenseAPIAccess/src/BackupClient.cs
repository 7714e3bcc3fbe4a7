/*
 * Static wrappers that map backup-client reads and writes onto relative routes under
 * backup/client, all sent through the shared Variables.HttpClientService. Single reads and deletes
 * put the client Guid in the path, while filtered reads and inserts POST a body. Updates use PUT
 * on the same route that insert POSTs to, so only the HTTP verb tells an insert from an update.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class BackupClient
    {
        public static async Task<LicenseModel.BackupClient> Get(Guid clientId)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.BackupClient>($"backup/client/{clientId}");
        }

        public static async Task<BackupClientsResult> Get(ClientsParam param)
        {
            return await Variables.HttpClientService.PostAsync<BackupClientsResult>("backup/client/byparam", param);
        }

        public static async Task<ActionResult> Insert(LicenseModel.BackupClient client)
        {
            return await Variables.HttpClientService.PostAsync<ActionResult>("backup/client", client);
        }

        public static async Task<ActionResult> Update(LicenseModel.BackupClient client)
        {
            return await Variables.HttpClientService.PutAsync<ActionResult>("backup/client", client);
        }

        public static async Task<ActionResult> Delete(Guid clientId)
        {
            return await Variables.HttpClientService.DeleteAsync<ActionResult>($"backup/client/{clientId}");
        }
    }
}
