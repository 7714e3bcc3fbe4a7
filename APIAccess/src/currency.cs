/*
 * Static client for currency routes that wraps HttpClientService, pairing GetSync calls with
 * awaited Get calls for lookup by row Guid, by natural id string and for the full list. Changes
 * are posted as a single record or, for MultiUpdate, a list, and each write returns the int from
 * Post.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess
{
    public class currency
    {
        public static Model.currency Get(Guid rowid)
        {
            return HttpClientService.GetSync<Model.currency>($"currency/get/{rowid}");
        }
        public static async Task<Model.currency> GetAsync(Guid rowid)
        {
            return await HttpClientService.Get<Model.currency>($"currency/get/{rowid}");
        }
        /// <summary>
        /// Looks up by a currency code string rather than the row Guid; currid is appended by plain
        /// concatenation, so "EUR" yields currency/GetByNaturalID/EUR.
        /// </summary>
        public static Model.currency GetByNaturalID(string currid)
        {
            return HttpClientService.GetSync<Model.currency>("currency/GetByNaturalID/" + currid);
        }
        public static async Task<Model.currency> GetByNaturalIDAsync(string currid)
        {
            return await HttpClientService.Get<Model.currency>("currency/GetByNaturalID/" + currid);
        }

        public static IEnumerable<Model.currency> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.currency>>("currency/Get");
        }
        public static async Task<IEnumerable<Model.currency>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.currency>>("currency/Get");
        }

        /// <summary>
        /// Sends the cutoff in a Query1DateParameter body through Patch; the route itself carries
        /// no date.
        /// </summary>
        public static async Task<IEnumerable<Model.currency>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.currency>>($"currency/GetByDirtyAt", new Model.Query1DateParameter() { date = dirtyat });
        }


        public static async Task<int> Insert(Model.currency param)
        {
            return await HttpClientService.Post<int>("currency/Insert", param);
        }
        public static async Task<int> Update(Model.currency param)
        {
            return await HttpClientService.Post<int>("currency/Update", param);
        }
        /// <summary>
        /// Posts the whole list in one call, so one int comes back for the batch rather than one
        /// per record.
        /// </summary>
        public static async Task<int> MultiUpdate(IEnumerable<Model.currency> param)
        {
            return await HttpClientService.Post<int>("currency/MultiUpdate", param);
        }

        public static async Task<int> Delete(Model.currency param)
        {
            return await HttpClientService.Post<int>("currency/Delete", param);
        }
    }
}
