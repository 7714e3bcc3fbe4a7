/*
 * Fetches all license types with one GET on the LicenseModel.EndPoints.LicenseType path, suffixed
 * with a fresh Guid so each call's URL differs.
 */
using LicenseAPIAccess.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class LicenseType
    {
        public static async Task<IEnumerable<LicenseModel.LicenseType>> Get() =>
            await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.LicenseType>>($"{LicenseModel.EndPoints.LicenseType}/" + Guid.NewGuid().ToString());
    }
}
