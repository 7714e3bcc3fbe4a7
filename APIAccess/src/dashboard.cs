/*
 * Fetches dashboard rows either unfiltered by Get or, for a named dtype, by Patch with a
 * Query2DateParameter body, each form offered both blocking and as a Task.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess
{
    public class dashboard
    {
        public static IEnumerable<Model.dashboard> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.dashboard>>("dashboard/get");
        }
        public static async Task<IEnumerable<Model.dashboard>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.dashboard>>("dashboard/get");
        }

        /// <summary>
        /// dtype becomes the last route segment, so "sales" gives dashboard/get/sales; the date
        /// range travels in param.
        /// </summary>
        public static IEnumerable<Model.dashboard> Get(string dtype, Query2DateParameter param)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.dashboard>>("dashboard/get/" + dtype, param);
        }
        public static async Task<IEnumerable<Model.dashboard>> GetAsync(string dtype, Query2DateParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.dashboard>>("dashboard/get/" + dtype, param);
        }
    }
}
