/*
 * Wraps the commission_item routes. Items can be read singly, per commission, for several
 * commissions at once, in full, or by change date. Writes post an item or a collection and return
 * the server's int. Single-item and per-commission reads are async only, while the full list has
 * both a GetSync form and an awaited form on commission_item/Get.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class commission_item
    {
        public static async Task<Model.commission_item> Get(Guid commissionitemid)
        {           
            return await Shared.HttpClientService.Get<Model.commission_item>(string.Format("commission_item/get/{0}", commissionitemid));
        }

        /// <summary>
        /// Uses Post rather than Get because the array of commission ids is sent as the request
        /// body, while the response is still read as a list of items. An empty array is sent as is,
        /// with no local check.
        /// </summary>
        public static async Task<IEnumerable<Model.commission_item>> GetByCommissionIDs(Guid[] commissionid)
        {            
            return await Shared.HttpClientService.Post<IEnumerable<Model.commission_item>>("commission_item/GetByCommissionIDs", commissionid);
        }

        /// <summary>
        /// The single-id counterpart of GetByCommissionIDs, with the id placed in the route instead
        /// of the body.
        /// </summary>
        public static async Task<IEnumerable<Model.commission_item>> GetByCommissionID(Guid commissionid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.commission_item>>(string.Format("commission_item/GetByCommissionID/{0}", commissionid));
        }

        public static IEnumerable<Model.commission_item> Get()
        {            
            return Shared.HttpClientService.GetSync<IEnumerable<Model.commission_item>>("commission_item/Get");
        }

        public static async Task<IEnumerable<Model.commission_item>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.commission_item>>("commission_item/Get");
        }

        /// <summary>
        /// The date goes in a Query1DateParameter body through Patch.
        /// </summary>
        public static async Task<IEnumerable<Model.commission_item>> GetByDirtyAt(DateTime dirtyat)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.commission_item>>("commission_item/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
        }

        public static async Task<int> Save(Model.commission_item param)
        {
            return await Shared.HttpClientService.Post<int>("commission_item/Save", param);
        }

        /// <summary>
        /// One call carries the whole collection and returns one int.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.commission_item> param)
        {
            return await Shared.HttpClientService.Post<int>("commission_item/MultiSave", param);
        }

        public static async Task<int> Insert(Model.commission_item param)
        {
            return await Shared.HttpClientService.Post<int>("commission_item/Insert", param);
        }

        public static async Task<int> Update(Model.commission_item param)
        {
            return await Shared.HttpClientService.Post<int>("commission_item/Update", param);
        }

        public static async Task<int> Delete(Model.commission_item param)
        {
            return await Shared.HttpClientService.Post<int>("commission_item/Delete", param);
        }
    }
}
