/*
 * Static client for item_detail rows, addressed by an item id plus a detailno. Single-row and
 * per-item reads build their routes with string.Format. GetByItem blocks through GetSync while
 * GetByItemAsync awaits the same route. Writes post either one record or an array to a route named
 * after the operation and return the service's int.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_detail
    {
    #region Get
        public static async Task<Model.item_detail> Get(Guid itemid, int detailno)
        {
            // The route uses item_detail/Get with a capital G while the list read uses
            // item_detail/get, and both strings are handed to HttpClientService unchanged.
            return await HttpClientService.Get<Model.item_detail>(string.Format("item_detail/Get/{0}/{1}", itemid, detailno));
        }

        public static async Task<IEnumerable<Model.item_detail>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.item_detail>>("item_detail/get");
        }

        /// <summary>
        /// Blocking twin of GetByItemAsync; it returns the deserialized list rather than a Task.
        /// </summary>
        public static IEnumerable<Model.item_detail> GetByItem(Guid itemid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_detail>>(string.Format("item_detail/GetByItem/{0}", itemid));
        }

        public static async Task<IEnumerable<Model.item_detail>> GetByItemAsync(Guid itemid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_detail>>(string.Format("item_detail/GetByItem/{0}", itemid));
        }
    #endregion

    #region Save
        public static async Task<int> Save(Model.item_detail param)
        {
            return await HttpClientService.Post<int>("item_detail/Save", param);
        }

        /// <summary>
        /// Saves and SaveAll send an array body, whereas Save, Insert, Update and Delete send a
        /// single record.
        /// </summary>
        public static async Task<int> Saves(Model.item_detail[] param)
        {
            return await HttpClientService.Post<int>("item_detail/Saves", param);
        }

        public static async Task<int> SaveAll(Model.item_detail[] param)
        {
            return await HttpClientService.Post<int>("item_detail/SaveAll", param);
        }

        public static async Task<int> Insert(Model.item_detail param)
        {
            return await HttpClientService.Post<int>("item_detail/Insert", param);
        }

        public static async Task<int> Update(Model.item_detail param)
        {
            return await HttpClientService.Post<int>("item_detail/Update", param);
        }

        public static async Task<int> Delete(Model.item_detail param)
        {
            return await HttpClientService.Post<int>("item_detail/Delete", param);
        }
        #endregion
    }
}
