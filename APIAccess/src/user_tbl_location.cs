/*
 * Reads and writes user_tbl_location records, mostly in blocking and awaitable pairs that share a
 * path. Last-location reads put a Guid in the path. Date queries travel as Patch bodies: either a
 * caller-built Query1DateIdParameter, or a Query2DateGuidParameter assembled here from a start
 * date, an end date and an optional row id. Writes post one record or a batch, and the two deletes
 * put the row id in the path.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class user_tbl_location
    {
        /// <summary>
        /// Despite the name Get, this requests the GetLastLocation path and returns one location
        /// record for the id.
        /// </summary>
        public static Model.user_tbl_location Get(Guid id)
        {
            return HttpClientService.GetSync<Model.user_tbl_location>(string.Format("user_tbl_location/GetLastLocation/{0}", id));
        }

        public static async Task<Model.user_tbl_location> GetAsync(Guid id)
        {
            return await HttpClientService.Get<Model.user_tbl_location>(string.Format("user_tbl_location/GetLastLocation/{0}", id));
        }

        public static IEnumerable<Model.user_tbl_location> GetByDate(Query1DateIdParameter param)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.user_tbl_location>>("user_tbl_location/GetByDate", param);
        }

        public static async Task<IEnumerable<Model.user_tbl_location>> GetByDateAsync(Query1DateIdParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.user_tbl_location>>("user_tbl_location/GetByDate", param);
        }

        /// <summary>
        /// rowid is nullable and passed through unchanged, so a call may leave the id empty and
        /// send only the date range.
        /// </summary>
        public static IEnumerable<Model.user_tbl_location> GetBy2Date(DateTime startDate, DateTime endDate, Guid? rowid)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.user_tbl_location>>("user_tbl_location/GetBy2Date",
                new Query2DateGuidParameter()
                {
                    startDate = startDate,
                    endDate = endDate,
                    id = rowid
                });
        }

        public static async Task<IEnumerable<Model.user_tbl_location>> GetBy2DateAsync(DateTime startDate, DateTime endDate, Guid? rowid)
        {
            return await HttpClientService.Patch<IEnumerable<Model.user_tbl_location>>("user_tbl_location/GetBy2Date",
                new Query2DateGuidParameter()
                {
                    startDate = startDate,
                    endDate = endDate,
                    id = rowid
                });
        }


        /// <summary>
        /// Returns user_last_location items, a different model type from the branch-level
        /// last-location read, which yields user_tbl_location.
        /// </summary>
        public static IEnumerable<Model.user_last_location> GetLastLocationByCustomer(Guid customerid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_last_location>>(string.Format("user_tbl_location/GetLastLocationByCustomer/{0}", customerid));
        }

        public static async Task<IEnumerable<Model.user_last_location>> GetLastLocationByCustomerAsync(Guid customerid)
        {
            return await HttpClientService.Get<IEnumerable<Model.user_last_location>>(string.Format("user_tbl_location/GetLastLocationByCustomer/{0}", customerid));
        }

        public static IEnumerable<Model.user_tbl_location> GetLastLocationByBranch(Guid id)
        {
            return HttpClientService.GetSync<IEnumerable<Model.user_tbl_location>>(string.Format("user_tbl_location/GetLastLocationByBranch/{0}", id));
        }

        public static async Task<IEnumerable<Model.user_tbl_location>> GetLastLocationByBranchAsync(Guid id)
        {
            return await HttpClientService.Get<IEnumerable<Model.user_tbl_location>>(string.Format("user_tbl_location/GetLastLocationByBranch/{0}", id));
        }

        public static async Task<int> Insert(Model.user_tbl_location param)
        {
            return await HttpClientService.Post<int>("user_tbl_location/Insert", param);
        }

        /// <summary>
        /// Posts the whole sequence in one request instead of making one Insert call per location.
        /// </summary>
        public static async Task<int> InsertMany(IEnumerable<Model.user_tbl_location> param)
        {
            return await HttpClientService.Post<int>("user_tbl_location/InsertMany", param);
        }

        /// <summary>
        /// The row id sits in the path and the post body is null, so nothing else is sent.
        /// </summary>
        public static async Task<int> DeleteRowId(Guid rowid)
        {
            return await HttpClientService.Post<int>(string.Format("user_tbl_location/DeleteRowId/{0}", rowid), null);
        }

        /// <summary>
        /// Only endDate is set on the Query2DateParameter, taken from untilDate, while startDate
        /// keeps its default value. The row id goes in the path.
        /// </summary>
        public static async Task<int> DeleteOldRecords(Guid rowid, DateTime untilDate)
        {
            return await HttpClientService.Post<int>(string.Format("user_tbl_location/DeleteOldRecords/{0}", rowid),
                new Query2DateParameter()
                {
                    endDate = untilDate
                });

        }
    }
}
