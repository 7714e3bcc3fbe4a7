/*
 * Manages purchase request headers on the shared SQLite connection, together with their
 * PurchaseRequestDetail rows. Reads can filter to locally created requests, resolve requester and
 * approver users through ObjectDataManager, or collect dirty headers with their details for
 * syncing. GetNewPurchaseRequestId issues the next PQ reference for today, and DeleteAsync removes
 * a request's details before its header.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

namespace RalriVio.DataAccess
{
    public class PurchaseRequest
    {

        public static async Task<List<Models.PurchaseRequest>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseRequest>().ToListAsync();
        }

        /// <summary>
        /// Keeps only rows whose is_serverdata is false; the null check guards the FindAll call on
        /// the loaded list.
        /// </summary>
        public static async Task<List<Models.PurchaseRequest>> GetLocalDataAsync()
        {
            var purchaseRequests = await GetAsync();
            if (purchaseRequests != null)
                purchaseRequests = purchaseRequests.FindAll(d => d.is_serverdata == false);
            return purchaseRequests;
        }

        public static async Task<Models.PurchaseRequest> GetAsync(Guid? prid)
        {
            var purchaseRequests = await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequest>("SELECT * FROM PurchaseRequest WHERE prid=?", prid);
            return purchaseRequests?.FirstOrDefault();
        }

        public static async Task<Models.PurchaseRequest> GetWithChildAsync(Guid? prid)
        {
            var result = await GetAsync(prid);
            if (result != null)
            {
                var requestUser = string.IsNullOrWhiteSpace(result.requ_by) ? null : await ObjectDataManager.GetUser(result.requ_by);
                // The name is userid and username joined by a comma. When requ_by is blank or the
                // user is not found, both parts are null and the result is just ",".
                result.requestby_name = requestUser?.userid + "," + requestUser?.username;
                // The approver user is loaded only when appr_by is non-blank and approved is true;
                // otherwise appr_user_by is set to null.
                result.appr_user_by = string.IsNullOrWhiteSpace(result.appr_by) == false && result.approved ? await ObjectDataManager.GetUser(string.IsNullOrWhiteSpace(result.appr_by) ? null : result.appr_by) : null;
            }
            return result;
        }

        /// <summary>
        /// Builds PQ, CounterId, a dash and yyMMdd, then a five-digit sequence. For example, a
        /// highest stored suffix of 00002 gives 00003; no match starts at 00001, and an unparsable
        /// suffix gives xxxxx.
        /// </summary>
        public static async Task<string> GetNewPurchaseRequestId()
        {
            string purchaseRequestNo = "PQ" + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");

            // A leading '@' is removed before matching, so such ids still count toward today's
            // highest number.
            var last = await Variables.SQLiteConn.ExecuteScalarAsync<string>(
                @"SELECT t.refid
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN refid LIKE '@%' THEN SUBSTR(refid,2)
			                        ELSE refid 
		                        END
	                        ) AS refid
	                        FROM PurchaseRequest
                        )t
                        WHERE t.refid LIKE ? ORDER BY refid DESC", purchaseRequestNo + "%");
            if (!string.IsNullOrWhiteSpace(last))
            {
                int lastNo;
                if (int.TryParse(last.Substring(purchaseRequestNo.Length), out lastNo))
                {
                    lastNo++;
                    purchaseRequestNo += lastNo.ToString("00000");
                }
                else
                    purchaseRequestNo += "xxxxx";
            }
            else
                purchaseRequestNo += "00001";
            return purchaseRequestNo;
        }

        public static async Task<List<Models.PurchaseRequest>> GetUnsync()
        {
            var purchaseRequests = await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequest>(@"SELECT * FROM PurchaseRequest WHERE dirty=1");
            // Details for every dirty request are fetched in one call and grouped by prid into
            // arrays. A request with no detail rows keeps its detail unset.
            var temp = await PurchaseRequestDetail.GetByPrIdAsync(purchaseRequests.Select(v => v.prid));
            var details = temp == null ? null : temp.GroupBy(d => d.prid).ToDictionary(d => d.Key, d => d.ToArray());
            // A null detail result is replaced by an empty dictionary so the loop below still
            // runs.
            if (details == null) details = new Dictionary<Guid, Models.PurchaseRequestDetail[]>();
            foreach (var j in purchaseRequests)
            {
                if (details.ContainsKey(j.prid))
                    j.detail = details[j.prid];
            }
            return purchaseRequests;
        }

        public static async Task InsertAsync(Models.PurchaseRequest purchaseRequest)
        {
            await Variables.SQLiteConn.InsertAsync(purchaseRequest);
        }

        public static async Task InsertAsync(IEnumerable<Models.PurchaseRequest> purchaseRequests)
        {
            // The second argument asks sqlite-net to insert the whole batch in one transaction.
            await Variables.SQLiteConn.InsertAllAsync(purchaseRequests, true);
        }

        public static async Task UpdateAsync(Models.PurchaseRequest purchaseRequest)
        {
            await Variables.SQLiteConn.UpdateAsync(purchaseRequest);
        }

        public static async Task DeleteAsync(Guid prid)
        {
            // The request's detail rows are deleted first, then the header is deleted by its
            // primary key.
            await PurchaseRequestDetail.Delete(prid);
            await Variables.SQLiteConn.DeleteAsync<Models.PurchaseRequest>(prid);
        }

        public static async Task<bool> HasUnsync()
        {
            // Returns true as soon as one dirty row exists, since LIMIT 1 stops the scan there.
            return await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT 1 FROM PurchaseRequest WHERE dirty=1 LIMIT 1") != null;
        }

        public static async Task DeleteSyncPurchaseRequest()
        {
            // Removes requests already marked clean (dirty=0); their detail rows are not touched
            // here.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM PurchaseRequest WHERE prid in " +
                "(SELECT prid FROM PurchaseRequest WHERE dirty=0);");
        }

    }
}
