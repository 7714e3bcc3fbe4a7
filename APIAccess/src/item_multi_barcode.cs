/*
 * Static client for item_multi_barcode rows, which are addressed either by a rowid Guid or by an
 * item code and barcode pair. Reads by rowid and the full list go through Get routes. Lookups by
 * string keys and by change time send their keys in a body through Patch. Blocking GetSync and
 * PatchSync variants sit beside the async ones. Writes post to Save, Insert, Update or Delete, and
 * only Save takes an array.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_multi_barcode
    {
    #region Get
        public static Model.item_multi_barcode Get(Guid rowid)
        {
            // Blocking form of GetAsync(rowid), using the lowercase item_multi_barcode/get/{rowid}
            // route.
            return HttpClientService.GetSync<Model.item_multi_barcode>(string.Format("item_multi_barcode/get/{0}", rowid));
        }

        public static async Task<Model.item_multi_barcode> GetAsync(Guid rowid)
        {
            return await HttpClientService.Get<Model.item_multi_barcode>(string.Format("item_multi_barcode/get/{0}", rowid));
        }

        public static async Task<Model.item_multi_barcode> GetByNaturalID(string item_code, string barcode)
        {
            // item_code goes in value1 and barcode in value2 of a Query2StringParameter; because
            // the strings travel in the body, a "/" inside a code cannot add a route segment.
            return await HttpClientService.Patch<Model.item_multi_barcode>("item_multi_barcode/GetByNaturalID", 
                                            new Query2StringParameter { value1 = item_code, value2 = barcode });
        }

        public static IEnumerable<Model.item_multi_barcode> GetByParentKey(string item_code)
        {
            // Blocking form of GetByParentKeyAsync; the item code is sent in a
            // QueryStringParameter body through PatchSync.
            return HttpClientService.PatchSync<IEnumerable<Model.item_multi_barcode>>("item_multi_barcode/GetByParentKey", 
                                            new QueryStringParameter { value = item_code });
        }

        public static async Task<IEnumerable<Model.item_multi_barcode>> GetByParentKeyAsync(string item_code)
        {
            return await HttpClientService.Patch<IEnumerable<Model.item_multi_barcode>>("item_multi_barcode/GetByParentKey", 
                                            new QueryStringParameter { value = item_code });
        }

        public static IEnumerable<Model.item_multi_barcode> Get()
        {
            // This route is spelled item_multi_barcode/Get with a capital G, unlike the lowercase
            // get used for single-row reads by rowid.
            return HttpClientService.GetSync<IEnumerable<Model.item_multi_barcode>>("item_multi_barcode/Get");
        }

        public static async Task<IEnumerable<Model.item_multi_barcode>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.item_multi_barcode>>("item_multi_barcode/Get");
        }

        public static async Task<IEnumerable<Model.item_multi_barcode>> GetByDirtyAt(DateTime dirtyat)
        {
            // The timestamp goes in a Query1DateParameter body, the same way
            // item_group.GetByDirtyAt sends it.
            return await HttpClientService.Patch<IEnumerable<Model.item_multi_barcode>>("item_multi_barcode/GetByDirtyAt",
                                            new Query1DateParameter { date = dirtyat });
        }
        #endregion

        public static async Task<int> Save(Model.item_multi_barcode[] param)
        {
            // Unlike Insert, Update and Delete here, Save takes an array and posts all of its rows
            // in one request.
            return await HttpClientService.Post<int>("item_multi_barcode/Save", param);
        }

        public static async Task<int> Insert(Model.item_multi_barcode param)
        {
            return await HttpClientService.Post<int>("item_multi_barcode/Insert", param);
        }

        public static async Task<int> Update(Model.item_multi_barcode param)
        {
            return await HttpClientService.Post<int>("item_multi_barcode/Update", param);
        }

        public static async Task<int> Delete(Model.item_multi_barcode param)
        {
            return await HttpClientService.Post<int>("item_multi_barcode/Delete", param);
        }
    }
}
