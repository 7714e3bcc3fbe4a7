/*
 * Static wrappers for tag routes under "tag/". Reads go through HttpClientService.Get or GetSync,
 * the dirty-date query through Patch, and Save and Delete through Post.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess {
    public class tag {
        public async static Task<IEnumerable<Model.tag>> Get() {
            return await HttpClientService.Get<IEnumerable<Model.tag>>("tag/Get");
        }
        /// <summary>
        /// Blocking twin of Get on the same route, for callers that cannot await.
        /// </summary>
        public static IEnumerable<Model.tag> GetSync() {
            return HttpClientService.GetSync<IEnumerable<Model.tag>>("tag/Get");
        }
        public static async Task<Model.tag> Get(Guid tagid) {
            return await HttpClientService.Get<Model.tag>(String.Format("tag/Get/{0}", tagid));
        }
        public static async Task<IEnumerable<tag_data>> GetTagDataById(Guid tagid) {
            return await HttpClientService.Get<IEnumerable<tag_data>>(String.Format("tag/GetTagDataById/{0}", tagid));
        }
        /// <summary>
        /// The cutoff date travels in a Query1DateParameter body, not in the route.
        /// </summary>
        public static async Task<IEnumerable<Model.tag>> GetByDirtyAt(DateTime dirtyat) {
            return await HttpClientService.Patch<IEnumerable<Model.tag>>("tag/GetByDirtyAt", new Query1DateParameter() { date = dirtyat });
        }
        /// <summary>
        /// Save and Delete both post the whole Model.tag and return the int the call yields.
        /// </summary>
        public static async Task<int> Save(Model.tag param) {
            return await HttpClientService.Post<int>("tag/Save", param);
        }
        public static async Task<int> Delete(Model.tag param) {
            return await HttpClientService.Post<int>("tag/Delete", param);
        }
    }
}
