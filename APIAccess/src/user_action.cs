/*
 * Fetches the list of user_action records and posts single records to the Save, Insert and Update
 * paths, each returning the integer the server sends back. No delete or single-record read is
 * offered here.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class user_action
    {
        public static async Task<IEnumerable<Model.user_action>> Get()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_action>>("user_action/Get");
        }

        public static async Task<int> Save(Model.user_action param)
        {
            return await HttpClientService.Post<int>("user_action/Save", param);
        }

        public static async Task<int> Insert(Model.user_action param)
        {
            return await HttpClientService.Post<int>("user_action/Insert", param);
        }

        public static async Task<int> Update(Model.user_action param)
        {
            return await HttpClientService.Post<int>("user_action/Update", param);
        }
    }
}
