/*
 * Exposes the route endpoints of the HTTP API as static methods, each of which builds a relative
 * path under "route/" and hands it to HttpClientService. Reads use GET, the change-tracking query
 * sends its date in a PATCH body, and every write posts the route or a list of routes and returns
 * the int the service yields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;


namespace APIAccess
{
    public class route
    {
/// <summary>
/// Blocking counterpart of GetAsync on the same path; a null routeid formats as an empty string,
/// giving "route/Get/".
/// </summary>
public static Model.route Get(Guid? routeid)
        { 
            return HttpClientService.GetSync<Model.route>(string.Format("route/Get/{0}",routeid)); 
        }

        public static async Task<Model.route> GetAsync(Guid? routeid)
        { 
            return await HttpClientService.Get<Model.route>(string.Format("route/Get/{0}",routeid)); 
        }
        /// <summary>
        /// Without an id the path has no trailing segment, so the whole route list is requested.
        /// </summary>
        public static IEnumerable<Model.route> Get() 
        {
                return HttpClientService.GetSync<IEnumerable<Model.route>>("route/Get"); 
        }

        public static async Task<IEnumerable<Model.route>> GetAsync() 
        {
                return await HttpClientService.Get<IEnumerable<Model.route>>("route/Get"); 
        }

public static async Task<IEnumerable<Model.route>> GetByBranch(Guid branchid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.route>>(string.Format("route/getbybranch/{0}",branchid)); 
}

public static async Task<IEnumerable<Model.route>> GetByCity(Guid cityid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.route>>(string.Format("route/getbycity/{0}",cityid)); 
}

/// <summary>
/// The date travels in a Query1DateParameter body sent with PATCH instead of in the path.
/// </summary>
public static async Task<IEnumerable<Model.route>> GetByDirtyAt(DateTime dirtyat)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.route>>("route/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat}); 
}


        public static async Task<int> Save(Model.route param)
        {
            return await HttpClientService.Post<int>("route/Save", param);
        }

        public static async Task<int> MultiSave(IEnumerable<Model.route> param)
        {
            return await HttpClientService.Post<int>("route/MultiSave", param);
        }
        public static async Task<int> Insert(Model.route param)
        {
            return await HttpClientService.Post<int>("route/Insert", param);
        }
        public static async Task<int> Update(Model.route param)
        {
            return await HttpClientService.Post<int>("route/Update", param);
        }
        public static async Task<int> Delete(Model.route param)
        {
            return await HttpClientService.Post<int>("route/Delete", param);
        }

    }
}
