/*
 * Static wrappers for the version endpoints, which cover the current version, update information
 * and release notes, each in an overall and a per-application form. Every call is a GET ending in
 * a fresh random Guid. The optional cancellation token is passed straight to the service, so a
 * caller can abandon a request before the 30-minute client timeout.
 */
using LicenseAPIAccess.Shared;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Version
    {
        public static async Task<object> Get(CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<object>($"version/{Guid.NewGuid()}", cancellationToken);

        /// <summary>
        /// The per-app version is read as a decimal, while the overall form is left as object for
        /// the caller to interpret.
        /// </summary>
        public static async Task<decimal> Get(string appName, CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<decimal>($"version/{appName}/{Guid.NewGuid()}", cancellationToken);

        public static async Task<object> GetUpdate(CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<object>($"version/update/{Guid.NewGuid()}", cancellationToken);

        public static async Task<string> GetUpdate(string appName, CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<string>($"version/update/{appName}/{Guid.NewGuid()}", cancellationToken);

        public static async Task<string> GetReleaseNote(string appName, CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<string>($"version/release-note/{appName}/{Guid.NewGuid()}", cancellationToken);

        public static async Task<string> GetReleaseNote(string appName, string versionNo, CancellationToken? cancellationToken = null)
            => await Variables.HttpClientService
                .GetAsync<string>($"version/release-note/{appName}/{versionNo}/{Guid.NewGuid()}", cancellationToken);
    }
}
