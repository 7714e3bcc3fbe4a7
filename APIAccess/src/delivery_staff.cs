/*
 * Static client for delivery_staff routes, reading one staff record by Guid, all staff, or staff
 * filtered by a delcid, and posting single or bulk changes. Reads other than GetByCompany come as
 * blocking and async pairs, and writes each return the int from HttpClientService.Post.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class delivery_staff
    {
        public static Model.delivery_staff Get(Guid del_staffid)
        {
            return HttpClientService.GetSync<Model.delivery_staff>($"delivery_staff/get/{del_staffid}");
        }
        public static async Task<Model.delivery_staff> GetAsync(Guid del_staffid)
        {
            return await HttpClientService.Get<Model.delivery_staff>($"delivery_staff/get/{del_staffid}");
        }
        public static IEnumerable<Model.delivery_staff> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.delivery_staff>>($"delivery_staff/get");
        }
        /// <summary>
        /// delcid.ToString() yields the same hyphenated format that interpolation gives in the
        /// other lookups; only a blocking form exists.
        /// </summary>
        public static IEnumerable<Model.delivery_staff> GetByCompany(Guid delcid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.delivery_staff>>($"delivery_staff/GetByCompany/" + delcid.ToString());
        }

        public static async Task<IEnumerable<Model.delivery_staff>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.delivery_staff>>($"delivery_staff/get");
        }

        public static async Task<int> Save(Model.delivery_staff param)
        {
            return await HttpClientService.Post<int>("delivery_staff/Save", param);
        }
        public static async Task<int> MultiSave(IEnumerable<Model.delivery_staff> param)
        {
            return await HttpClientService.Post<int>("delivery_staff/MultiSave", param);
        }
        /// <summary>
        /// SaveAll and MultiSave take the same list type but hit different routes, so callers must
        /// pick the one the service expects.
        /// </summary>
        public static async Task<int> SaveAll(IEnumerable<Model.delivery_staff> param)
        {
            return await HttpClientService.Post<int>("delivery_staff/SaveAll", param);
        }

        public static async Task<int> Delete(Model.delivery_staff param)
        {
            return await HttpClientService.Post<int>("delivery_staff/Delete", param);
        }
    }
}
