/*
 * Fetches the full city list with a GET to city/ followed by a new Guid, so each call uses a
 * different URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class City
    {
        public static async Task<IEnumerable<LicenseModel.City>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.City>>($"city/{Guid.NewGuid()}");
        }
    }
}
