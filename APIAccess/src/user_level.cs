/*
 * Serves user_level records through paired blocking and awaitable reads, either by id or as a
 * list, plus a GetAll list path, a change query, and single or batch writes. Each read builds its
 * path from the Guid, and each write posts the record or sequence and returns the server's
 * integer.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class user_level
    {
        public static Model.user_level Get(Guid userlevelid)
        {
            // The Guid is formatted in its default hyphenated form, so the path is
            // "user_level/Get/" followed by 36 characters.
            return HttpClientService.GetSync<Model.user_level>(string.Format("user_level/Get/{0}", userlevelid));
        }

        public static async Task<Model.user_level> GetAsync(Guid userlevelid)
        {
            return await HttpClientService.Get<Model.user_level>(string.Format("user_level/Get/{0}", userlevelid));
        }

        public static IEnumerable<Model.user_level> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_level>>("user_level/Get");
        }

        public static async Task<IEnumerable<Model.user_level>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_level>>("user_level/Get");
        }

        public static async Task<IEnumerable<Model.user_level>> GetAll()
        {
            return await HttpClientService.Get<IEnumerable<Model.user_level>>("user_level/GetAll");
        }


        /// <summary>
        /// Although it only reads, this query is sent as a Patch, with the timestamp carried in the
        /// body as Query1DateParameter.date rather than in the path.
        /// </summary>
        public static async Task<IEnumerable<Model.user_level>> GetByDirtyAt(DateTime dirtyat)
        {
            return await HttpClientService.Patch<IEnumerable<Model.user_level>>("user_level/GetByDirtyAt",
                new Query1DateParameter()
                {
                    date = dirtyat
                });
        }

        public static async Task<int> Save(Model.user_level param)
        {
            return await HttpClientService.Post<int>("user_level/Save", param);
        }

        public static async Task<int> MultiSave(IEnumerable<Model.user_level> param)
        {
            return await HttpClientService.Post<int>("user_level/MultiSave", param);
        }

        public static async Task<int> Insert(Model.user_level param)
        {
            return await HttpClientService.Post<int>("user_level/Insert", param);
        }

        public static async Task<int> Update(Model.user_level param)
        {
            return await HttpClientService.Post<int>("user_level/Update", param);
        }

        public static async Task<int> Delete(Model.user_level param)
        {
            return await HttpClientService.Post<int>("user_level/Delete", param);
        }
    }
}
