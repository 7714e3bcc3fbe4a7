/*
 * Wraps the backup-data routes under backup/data as static calls on the shared
 * Variables.HttpClientService. Guid-keyed reads and deletes use GET and DELETE, a BackupDataParam
 * is POSTed for filtered lists, inserts POST the model and updates PUT it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;


namespace LicenseAPIAccess
{
    public class BackupData
    {
        public static async Task<BackupDataDetail> Get(Guid dataId)
        {
            return await Variables.HttpClientService.GetAsync<BackupDataDetail>($"backup/data/{dataId}");
        }

        public static async Task<BackupDatasResult> Get(BackupDataParam param)
        {
            return await Variables.HttpClientService.PostAsync<BackupDatasResult>("backup/data/byparam", param);
        }

        public static async Task<ActionResult> Insert(LicenseModel.BackupData backupData)
        {
            return await Variables.HttpClientService.PostAsync<ActionResult>("backup/data", backupData);
        }

        /// <summary>
        /// Builds the path by plain concatenation, so "20" and "ab" give backup/Data/20/ab; both
        /// strings go in unescaped and must not contain '/' or '?', and the data object travels in
        /// the POST body.
        /// </summary>
        public static async Task<ActionResult> UpdateBackupData(string TimeStampString, string HashString, LicenseModel.BackupData data)
        {
            return await Variables.HttpClientService.PostAsync<ActionResult>("backup/Data/" + TimeStampString + "/" + HashString, data);
        }

        public static async Task<ActionResult> Update(LicenseModel.BackupData backupData)
        {
            return await Variables.HttpClientService.PutAsync<ActionResult>("backup/data", backupData);
        }

        public static async Task<ActionResult> Delete(Guid dataId)
        {
            return await Variables.HttpClientService.DeleteAsync<ActionResult>($"backup/data/{dataId}");
        }
    }
}
