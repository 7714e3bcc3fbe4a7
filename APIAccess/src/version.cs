/*
 * Queries version information and server time. The version number and the update address come from
 * a fixed external host and are flagged fullURL. The version object and the date come either from
 * a relative version path or from a caller-given base URL. Each call appends a fresh Guid, so no
 * two requests share a path.
 */
using Model;
using APIAccess.Shared;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace APIAccess
{  
    public class version
    {
        /// <summary>
        /// The application name is fixed in this path, while GetVersionNumberAsync takes it as the
        /// name argument.
        /// </summary>
        public static double GetVersionNumber()
        {
            return HttpClientService.GetSyncFullURL<double>(string.Format("https://license.vendor.example/api/version/VALNOTEC_Desktop/{0}", Guid.NewGuid()));
        }

        public static async Task<double> GetVersionNumberAsync(string name)
        {
            return await HttpClientService.Get<double>(string.Format("https://license.vendor.example/api/version/{0}/{1}", name, Guid.NewGuid()), fullURL: true);
        }

        public static appVersion GetVersionObject()
        {
            return HttpClientService.GetSync<appVersion>(string.Format("version/{0}", Guid.NewGuid()));
        }

        public static async Task<appVersion> GetVersionObjectAsync()
        {
            return await HttpClientService.Get<appVersion>(string.Format("version/{0}", Guid.NewGuid()));
        }

        /// <summary>
        /// baseUrl is joined with "/api/version/", so a base of X becomes
        /// X/api/version/&lt;guid&gt;. A trailing slash on the base would produce a doubled slash.
        /// </summary>
        public static async Task<appVersion> GetVersionObjectAsync(string baseUrl)
        {
            return await HttpClientService.Get<appVersion>(string.Format("{0}/api/version/{1}", baseUrl, Guid.NewGuid()), fullURL: true);
        }

        public static string GetUpdateURL()
        {
            return HttpClientService.GetSyncFullURL<string>(string.Format("https://license.vendor.example/api/version/update/VALNOTEC_Desktop_Url/{0}", Guid.NewGuid()));
        }

        public static async Task<string> GetUpdateURLAsync()
        {
            return await HttpClientService.Get<string>(string.Format("https://license.vendor.example/api/version/update/VALNOTEC_Desktop_Url/{0}", Guid.NewGuid()), fullURL: true);
        }


        public static DateTime GetDate()
        {
            return HttpClientService.GetSync<DateTime>(string.Format("version/getdate/{0}", Guid.NewGuid()));
        }
        /// <summary>
        /// The optional token is forwarded. The base-URL overload below builds its full path the
        /// same way as GetVersionObjectAsync(string).
        /// </summary>
        public static async Task<DateTime> GetDateAsync(CancellationToken? cancellationToken = null)
        {
            return await HttpClientService.Get<DateTime>(string.Format("version/getdate/{0}", Guid.NewGuid()), cancellationToken: cancellationToken);
        }

        public static async Task<DateTime> GetDateAsync(string baseUrl, CancellationToken? cancellationToken = null)
        {
            return await HttpClientService.Get<DateTime>(string.Format("{0}/api/version/getdate/{1}", baseUrl, Guid.NewGuid()), fullURL: true, cancellationToken: cancellationToken);
        }
    }
}
