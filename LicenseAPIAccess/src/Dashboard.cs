/*
 * Fetches dashboard summary data and software license information by GET from the Dashboard
 * routes, each path ending in a fresh Guid so that every call's URL differs.
 */
using LicenseAPIAccess.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Dashboard
    {
        public static async Task<LicenseModel.Dashboard> Get() =>
            await Variables.HttpClientService.GetAsync<LicenseModel.Dashboard>("Dashboard/" + Guid.NewGuid().ToString());
        public static async Task<IEnumerable<LicenseModel.SoftwareLicense>> GetSoftwareLicenseInfo() =>
        await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.SoftwareLicense>>("Dashboard/SoftwareLicenseInfo/" + Guid.NewGuid().ToString());
    }
}
