/*
 * Fetches location lists (states, districts, townships and cities) through the shared, statically
 * imported Get helper. Every route ends in a freshly generated Guid, so no two calls request the
 * same path. The overloads that take a code narrow the list by its parent: districts by st_pcode,
 * townships by dt_pcode, cities by ts_pcode.
 */
using Model;
using System;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class State
    {
        public static async Task<System.Collections.Generic.IEnumerable<Model.State>> GetAll()
        {
            // Guid.NewGuid() gives a new final segment on each call, for example state/all/<new
            // guid>.
            return await Get<System.Collections.Generic.IEnumerable<Model.State>>($"state/all/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.State>> GetState()
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.State>>($"state/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<District>> GetDistrict()
        {
            return await Get<System.Collections.Generic.IEnumerable<District>>($"state/district/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<District>> GetDistrict(string st_pcode)
        {
            // A null, empty or whitespace-only code returns an empty array at once and makes no
            // request, so GetDistrict(" ") yields zero districts.
            if (string.IsNullOrWhiteSpace( st_pcode )) return Array.Empty<District>();
            return await Get<System.Collections.Generic.IEnumerable<District>>($"state/district/{st_pcode}/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Township>> GetTownship()
        {
            return await Get<System.Collections.Generic.IEnumerable<Township>>($"state/township/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Township>> GetTownship(string dt_pcode)
        {
            // Same early return as GetDistrict: a blank dt_pcode gives an empty township list with
            // no call made.
            if (string.IsNullOrWhiteSpace(dt_pcode)) return Array.Empty<Township>();
            return await Get<System.Collections.Generic.IEnumerable<Township>>($"state/township/{dt_pcode}/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<City2>> GetCity()
        {
            return await Get<System.Collections.Generic.IEnumerable<City2>>($"state/city/{Guid.NewGuid()}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<City2>> GetCity(string ts_pcode)
        {
            // A blank ts_pcode returns an empty city list without reaching the service.
            if (string.IsNullOrWhiteSpace(ts_pcode)) return Array.Empty<City2>();
            return await Get<System.Collections.Generic.IEnumerable<City2>>($"state/city/{ts_pcode}/{Guid.NewGuid()}");
        }
    }
}
