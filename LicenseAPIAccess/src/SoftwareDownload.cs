/*
 * Lists downloadable software and increments a download counter. Both are GETs whose last segment
 * is a fresh Guid, so each URL is unique.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class SoftwareDownload
    {
        public static async Task<IEnumerable<LicenseModel.SoftwareDownload>> Get()
        {
            var url = "SoftwareDownload/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.SoftwareDownload>>(url);
        }

        public static async Task<int> UpdateCount(string softwareId)
        {
            var url = "SoftwareDownload/UpdateDownloadCount/" + softwareId + "/" + Guid.NewGuid().ToString();
            var result = await HttpClientService.GetAsync<string>(url);

            // The reply is read as a string and parsed. A non-numeric reply throws
            // FormatException, and a null reply throws ArgumentNullException.
            return int.Parse(result);
        }
    }
}
