/*
 * Static client for delivery_company routes: lookup by Guid and the full list, each offered
 * blocking and async, an async date-filtered fetch, and writes that post one record or a list.
 * Every call goes through HttpClientService with a fixed route prefix and returns its result
 * without further handling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class delivery_company
    {
        public static Model.delivery_company Get(Guid delcid)
        {
            return HttpClientService.GetSync<Model.delivery_company>($"delivery_company/get/{delcid}");
        }
        public static async Task<Model.delivery_company> GetAsync(Guid delcid)
        {
            return await HttpClientService.Get<Model.delivery_company>($"delivery_company/get/{delcid}");
        }
        public static IEnumerable<Model.delivery_company> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.delivery_company>>($"delivery_company/get");
        }
        public static async Task<IEnumerable<Model.delivery_company>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.delivery_company>>($"delivery_company/get");
        }

        /// <summary>
        /// The date is placed in a Query1DateParameter body passed to Patch rather than encoded in
        /// the route.
        /// </summary>
        public static async Task<IEnumerable<Model.delivery_company>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.delivery_company>>($"delivery_company/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }

        public static async Task<int> Save(Model.delivery_company param)
        {
            return await HttpClientService.Post<int>("delivery_company/Save", param);
        }
        /// <summary>
        /// Sends the whole collection in one post, and one int is returned for the batch.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.delivery_company> param)
        {
            return await HttpClientService.Post<int>("delivery_company/MultiSave", param);
        }

        public static async Task<int> Delete(Model.delivery_company param)
        {
            return await HttpClientService.Post<int>("delivery_company/Delete", param);
        }

    }
}
