/*
 * Reads and writes smart_pay records through the awaited Get and Post helpers. Records can be read
 * by row id, by pay name or all at once. Insert, Update and Delete each post the full record and
 * return an int from the service.
 */
using Model;
using System;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class smart_pay
    {
        #region Get
        public static async Task<Model.smart_pay> Get(Guid rowid)
        {
            return await Get<Model.smart_pay>($"smart_pay/Get/{rowid}");
        }
        public static async Task<Model.smart_pay> GetByNaturalID(string payname)
        {
            // payname is joined onto the path by plain concatenation with no encoding, so its
            // characters reach the route as they are.
            return await Get<Model.smart_pay>($"smart_pay/GetByNaturalID/" + payname);
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.smart_pay>> Get()
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.smart_pay>>($"smart_pay/Get");
        }
        #endregion

        public static async Task<int> Insert(Model.smart_pay param)
        {
            // Insert, Update and Delete differ only in route; each sends the whole record as the
            // body.
            return await Post<int>($"smart_pay/Insert", param);
        }

        public static async Task<int> Update(Model.smart_pay param)
        {
            return await Post<int>($"smart_pay/Update", param);
        }

        public static async Task<int> Delete(Model.smart_pay param)
        {
            return await Post<int>($"smart_pay/Delete", param);
        }

    }
}
