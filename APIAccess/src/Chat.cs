/*
 * Thin async wrapper over the Chat server routes. Reads go through Shared.HttpClientService.Get,
 * one by id and one for the full list. Each write posts the whole Model.Chat and returns the int
 * the server sends back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class Chat
    {
        /// <summary>
        /// The id is formatted into the route in default Guid form, so the route is Chat/get/
        /// followed by the 36-character hyphenated string.
        /// </summary>
        public static async Task<Model.Chat> Get(Guid lId)
        {           
            return await Shared.HttpClientService.Get<Model.Chat>(string.Format("Chat/get/{0}", lId));
        }
        public static async Task<IEnumerable<Model.Chat>> Get()
        {            
            return await Shared.HttpClientService.Get<IEnumerable<Model.Chat>>("Chat/get");
        }
        public static async Task<int> Save(Model.Chat param)
        {
            return await Shared.HttpClientService.Post<int>("Chat/Save", param);
        }
        public static async Task<int> Insert(Model.Chat param)
        {
            return await Shared.HttpClientService.Post<int>("Chat/Insert", param);
        }
        public static async Task<int> Update(Model.Chat param)
        {
            return await Shared.HttpClientService.Post<int>("Chat/Update", param);
        }
        public static async Task<int> Delete(Model.Chat param)
        {
            return await Shared.HttpClientService.Post<int>("Chat/Delete", param);
        }
    }
}
