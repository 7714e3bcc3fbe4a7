/*
 * Async-only client for device routes: the full list, one device found by user, device id and
 * license type, the devices of a user, and writes posting one device or a list. Each method makes
 * one HttpClientService call and returns its deserialized value or int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class device
    {
        public static async Task<IEnumerable<Model.device>> Get()
        {
            return await HttpClientService.Get<IEnumerable<Model.device>>("device/get");
        }

        /// <summary>
        /// The three strings are joined with slashes, so user u1, device d1 and license type pro
        /// give device/get/u1/d1/pro.
        /// </summary>
        public static async Task<Model.device> Get(string userid, string deviceid, string license_type)
        {
            return await HttpClientService.Get<Model.device>("device/get/" + userid + "/" + deviceid + "/" + license_type);
        }

        /// <summary>
        /// Shares the name Get with the lookup above but uses the GetByUser route and returns a
        /// list.
        /// </summary>
        public static async Task<IEnumerable<Model.device>> Get(string userid)
        {
            return await HttpClientService.Get<IEnumerable<Model.device>>("device/GetByUser/" + userid);
        }


        public static async Task<int> Save(Model.device param)
        {
            return await HttpClientService.Post<int>("device/Save", param);
        }
        public static async Task<int> MultiSave(IEnumerable<Model.device> param)
        {
            return await HttpClientService.Post<int>("device/MultiSave", param);
        }

        public static async Task<int> Insert(Model.device param)
        {
            return await HttpClientService.Post<int>("device/Insert", param);
        }
        public static async Task<int> Update(Model.device param)
        {
            return await HttpClientService.Post<int>("device/Update", param);
        }
        /// <summary>
        /// Posts the full device to its own UpdateActive route rather than the general Update
        /// route.
        /// </summary>
        public static async Task<int> UpdateActive(Model.device param)
        {
            return await HttpClientService.Post<int>("device/UpdateActive", param);
        }

        public static async Task<int> Delete(Model.device param)
        {
            return await HttpClientService.Post<int>("device/Delete", param);
        }

    }
}
