/*
 * Wraps the server's city routes and offers most reads in two forms on the same route. The
 * blocking form calls the helper's GetSync or PatchSync and returns the value; the Async form
 * awaits Get or Patch. Lookups by id, route, branch and route-plus-region return Model.city rows,
 * while GetCityRoute returns Model.city_route rows. GetByDirtyAt wraps its date in a
 * Query1DateParameter body, and the write methods post one city or a collection and pass back the
 * server's int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class city
    {
        /// <summary>
        /// Uses the same route as GetAsync, but this synchronous form hands back a finished value
        /// rather than a Task.
        /// </summary>
        public static Model.city Get(Guid cityid)
        {           
            return Shared.HttpClientService.GetSync<Model.city>(string.Format("city/get/{0}", cityid));
        }

        public static async Task<Model.city> GetAsync(Guid cityid)
        {
            
            return await Shared.HttpClientService.Get<Model.city>(string.Format("city/get/{0}", cityid));
        }

        public static IEnumerable<Model.city> Get()
        {           
            return Shared.HttpClientService.GetSync<IEnumerable<Model.city>>("city/get");
        }

        public static async Task<IEnumerable<Model.city>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.city>>("city/get");
        }

        /// <summary>
        /// The lookup by route exists only in async form.
        /// </summary>
        public static async Task<IEnumerable<Model.city>> GetByRouteAsync(Guid routeid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.city>>(string.Format("city/getbyroute/{0}", routeid));
        }

        public static IEnumerable<Model.city_route> GetCityRoute()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.city_route>>("city/GetCityRoute");
        }

        public static async Task<IEnumerable<Model.city_route>> GetCityRouteAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.city_route>>("city/GetCityRoute");
        }

        public static IEnumerable<Model.city> GetByBranch(Guid branchid)
        {           
            return Shared.HttpClientService.GetSync<IEnumerable<Model.city>>(string.Format("city/GetByBranch/{0}", branchid));
        }

        public static async Task<IEnumerable<Model.city>> GetByBranchAsync(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.city>>(string.Format("city/GetByBranch/{0}", branchid));
        }

        /// <summary>
        /// Uses PatchSync with the caller's QueryRouteParameter as the body, rather than putting
        /// ids in the route.
        /// </summary>
        public static IEnumerable<Model.city> GetByRouteAndRegion(Model.QueryRouteParameter param)
        {
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.city>>("city/GetByRouteAndRegion", param);
        }

        /// <summary>
        /// The date goes in the body as Query1DateParameter.date, and this call has no synchronous
        /// twin.
        /// </summary>
        public static async Task<IEnumerable<Model.city>> GetByDirtyAt(DateTime dirtyat)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.city>>("city/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
        }

        public static async Task<IEnumerable<Model.city>> GetByRouteAndRegionAsync(Model.QueryRouteParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.city>>("city/GetByRouteAndRegion", param);
        }

        public static async Task<int> Save(Model.city param)
        {
            return await Shared.HttpClientService.Post<int>("city/Save", param);
        }

        /// <summary>
        /// Sends the whole collection in one call and gets back a single int for the batch.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.city> param)
        {
            return await Shared.HttpClientService.Post<int>("city/MultiSave", param);
        }

        public static async Task<int> Insert(Model.city param)
        {
            return await Shared.HttpClientService.Post<int>("city/Insert", param);
        }

        public static async Task<int> Update(Model.city param)
        {
            return await Shared.HttpClientService.Post<int>("city/Update", param);
        }

        public static async Task<int> Delete(Model.city param)
        {
            return await Shared.HttpClientService.Post<int>("city/Delete", param);
        }
    }
}
