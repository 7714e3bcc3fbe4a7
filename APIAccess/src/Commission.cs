/*
 * Forwards commission reads and writes to the server's commission routes through
 * Shared.HttpClientService. Single and full-list reads come in a blocking GetSync form and an
 * awaited Get form on identical routes. GetByDirtyAt sends its date in a Query1DateParameter body.
 * Writes post a commission or a collection and return the server's int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class commission
    {
        public static Model.commission Get(Guid commissionid)
        {            
            return Shared.HttpClientService.GetSync<Model.commission>(string.Format("commission/get/{0}", commissionid));
        }

        /// <summary>
        /// The awaited twin of Get(Guid): the route is the same, and only the helper call differs.
        /// </summary>
        public static async Task<Model.commission> GetAsync(Guid commissionid)
        {
            return await Shared.HttpClientService.Get<Model.commission>(string.Format("commission/get/{0}", commissionid));
        }

        public static IEnumerable<Model.commission> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.commission>>("commission/get");
        }

        public static async Task<IEnumerable<Model.commission>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.commission>>("commission/get");
        }

        /// <summary>
        /// Exists only in async form and uses the same body shape as the other GetByDirtyAt
        /// wrappers.
        /// </summary>
        public static async Task<IEnumerable<Model.commission>> GetByDirtyAt(DateTime dirtyat)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.commission>>("commission/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
        }

        public static async Task<int> Save(Model.commission param)
        {
            return await Shared.HttpClientService.Post<int>("commission/Save", param);
        }

        /// <summary>
        /// Posts the collection as one body, and the single int result is the only value returned
        /// for the whole batch.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.commission> param)
        {
            return await Shared.HttpClientService.Post<int>("commission/MultiSave", param);
        }

        public static async Task<int> Insert(Model.commission param)
        {
            return await Shared.HttpClientService.Post<int>("commission/Insert", param);
        }

        public static async Task<int> Update(Model.commission param)
        {
            return await Shared.HttpClientService.Post<int>("commission/Update", param);
        }

        public static async Task<int> Delete(Model.commission param)
        {
            return await Shared.HttpClientService.Post<int>("commission/Delete", param);
        }
    }
}
