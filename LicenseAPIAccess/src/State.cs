/*
 * Fetches a location hierarchy of states, districts, townships and cities. Each level can be
 * listed in full, filtered by its parent's code, or fetched singly by its own code. Every request
 * is a GET ending in a new Guid, so no two URLs repeat. The filtered lists return an empty array
 * without any request when the parent code is null, empty or whitespace, so a chain of lookups
 * with an unset parent yields empty lists.
 */
using static LicenseAPIAccess.Shared.Variables;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class State
    {
        public static async Task<IEnumerable<LicenseModel.State>> GetAll()
        {
            // GetAll and GetState call different paths (state/all and state); the server decides
            // how their results differ.
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.State>>($"state/all/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<LicenseModel.State>> GetState()
        {
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.State>>($"state/{Guid.NewGuid()}");
        }

        public static async Task<LicenseModel.State> GetStateByCode(string st_pcode)
        {
            return await HttpClientService.GetAsync<LicenseModel.State>($"state/bycode/{st_pcode}/{Guid.NewGuid()}");
        }


        public static async Task<IEnumerable<District>> GetDistrict()
        {
            return await HttpClientService.GetAsync<IEnumerable<District>>($"state/district/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<District>> GetDistrict(string st_pcode)
        {
            // For example, a st_pcode of " " returns District[0] at once, while "ABC" requests
            // state/district/ABC/<new Guid>.
            if (string.IsNullOrWhiteSpace(st_pcode)) return new District[0];
            return await HttpClientService.GetAsync<IEnumerable<District>>($"state/district/{st_pcode}/{Guid.NewGuid()}");
        }

        public static async Task<District> GetDistrictByCode(string dt_pcode)
        {
            // The by-code lookups have no blank check, so an empty code produces a path such as
            // state/district/bycode//<Guid>.
            return await HttpClientService.GetAsync<District>($"state/district/bycode/{dt_pcode}/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<Township>> GetTownship()
        {
            return await HttpClientService.GetAsync<IEnumerable<Township>>($"state/township/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<Township>> GetTownship(string dt_pcode)
        {
            if (string.IsNullOrWhiteSpace(dt_pcode)) return new Township[0];
            return await HttpClientService.GetAsync<IEnumerable<Township>>($"state/township/{dt_pcode}/{Guid.NewGuid()}");
        }

        public static async Task<Township> GetTownshipByCode(string ts_pcode)
        {
            return await HttpClientService.GetAsync<Township>($"state/township/bycode/{ts_pcode}/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<City2>> GetCity()
        {
            return await HttpClientService.GetAsync<IEnumerable<City2>>($"state/city/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<City2>> GetCity(string ts_pcode)
        {
            // Applies the same blank check as the district and township filters; cities use the
            // City2 element type.
            if (string.IsNullOrWhiteSpace(ts_pcode)) return new City2[0];
            return await HttpClientService.GetAsync<IEnumerable<City2>>($"state/city/{ts_pcode}/{Guid.NewGuid()}");
        }

        public static async Task<City2> GetCityByCode(string ct_pcode)
        {
            return await HttpClientService.GetAsync<City2>($"state/city/bycode/{ct_pcode}/{Guid.NewGuid()}");
        }
    }
}
