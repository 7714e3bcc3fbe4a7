/*
 * Static client for item_assembly records addressed by an item id together with an a_itemid. The
 * whole-table and per-item reads each come as a blocking variant through HttpClientService.GetSync
 * and an async one through HttpClientService.Get, and both of a pair build the same route. Writes
 * go through HttpClientService.Post with the record or array as the body and return the int the
 * service replies with.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class item_assembly
    {
    #region Get
        /// <summary>
        /// Returns the list itself rather than a Task, so the caller waits for the reply; GetAsync
        /// uses the same item_assembly/get route without blocking.
        /// </summary>
        public static IEnumerable<Model.item_assembly> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_assembly>>("item_assembly/get");
        }

        public static async Task<IEnumerable<Model.item_assembly>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.item_assembly>>("item_assembly/get");
        }

        /// <summary>
        /// Both keys go into the route with itemid first and a_itemid second; swapping the
        /// arguments produces a different route.
        /// </summary>
        public static async Task<Model.item_assembly> Get(Guid itemid, Guid a_itemid)
        {
            return await HttpClientService.Get<Model.item_assembly>(string.Format("item_assembly/get/{0}/{1}", itemid, a_itemid));
        }

        /// <summary>
        /// Blocking twin of GetByItemAsync, built on the same GetByItem route.
        /// </summary>
        public static IEnumerable<Model.item_assembly> GetByItem(Guid itemid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.item_assembly>>(string.Format("item_assembly/GetByItem/{0}", itemid));
        }

        public static async Task<IEnumerable<Model.item_assembly>> GetByItemAsync(Guid itemid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item_assembly>>(string.Format("item_assembly/GetByItem/{0}", itemid));
        }
    #endregion

    #region Save
        /// <summary>
        /// Saves, SaveAll and Save differ only in their route and in whether they take an array or
        /// a single record; what each route does with the rows is decided by the service.
        /// </summary>
        public static async Task<int> Saves(Model.item_assembly[] param)
        {
            return await HttpClientService.Post<int>("item_assembly/Saves", param);
        }

        public static async Task<int> SaveAll(Model.item_assembly[] param)
        {
            return await HttpClientService.Post<int>("item_assembly/SaveAll", param);
        }

        public static async Task<int> Save(Model.item_assembly param)
        {
            return await HttpClientService.Post<int>("item_assembly/Save", param);
        }

        public static async Task<int> Insert(Model.item_assembly param)
        {
            return await HttpClientService.Post<int>("item_assembly/Insert", param);
        }

        public static async Task<int> Update(Model.item_assembly param)
        {
            return await HttpClientService.Post<int>("item_assembly/Update", param);
        }

        public static async Task<int> Delete(Model.item_assembly param)
        {
            return await HttpClientService.Post<int>("item_assembly/Delete", param);
        }
        #endregion
    }
}
