/*
 * Gives awaitable access to user_device records: a read by device id string, a read of the whole
 * list, and Save, Insert, Update and Delete posts that each return the server's integer.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class user_device
    {
        /// <summary>
        /// deviceid is concatenated as is, so a null id becomes an empty segment and the request
        /// path ends with "user_device/Get/".
        /// </summary>
        public static async Task<Model.user_device> Get(string deviceid)
        {
            return await HttpClientService.Get<Model.user_device>("user_device/Get/" + deviceid);
        }

        public static async Task<IEnumerable<Model.user_device>> Get()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_device>>("user_device/Get");
        }

        public static async Task<int> Save(Model.user_device param)
        {
            return await HttpClientService.Post<int>("user_device/Save", param);
        }

        public static async Task<int> Insert(Model.user_device param)
        {
            return await HttpClientService.Post<int>("user_device/Insert", param);
        }

        public static async Task<int> Update(Model.user_device param)
        {
            return await HttpClientService.Post<int>("user_device/Update", param);
        }

        public static async Task<int> Delete(Model.user_device param)
        {
            return await HttpClientService.Post<int>("user_device/Delete", param);
        }
    }
}
