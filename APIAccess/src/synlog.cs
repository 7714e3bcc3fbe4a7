/*
 * Static wrappers for sync-log routes: an awaited Get that returns all Model.synlog entries, and a
 * blocking overload that fetches one entry using bname and ltype as route segments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    public class synlog
    {
        public async static Task<IEnumerable<Model.synlog>> Get()
        {
            return await HttpClientService.Get<IEnumerable<Model.synlog>>("synlog/get");
        }

        public static Model.synlog Get(string bname, String ltype)
        {
            return HttpClientService.GetSync<Model.synlog>("synlog/get/" + bname + "/" + ltype);
        }
    }
}
