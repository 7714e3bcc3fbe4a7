/*
 * Asynchronously fetches every Period record from the period/get endpoint through the shared
 * HttpClientService helper.
 */
using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class period
    {
        /// <summary>
        /// Get Periods
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Period>> Get()
        {
            // Returns the deserialized sequence unchanged, with no filtering or caching in this
            // wrapper.
            return (await HttpClientService.Get<IEnumerable<Period>>($"period/get", false));
        }
    }
}
