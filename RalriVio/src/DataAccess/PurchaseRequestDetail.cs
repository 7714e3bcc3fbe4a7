/*
 * Reads and writes purchase request detail rows through the shared SQLite connection in Variables,
 * with "?" placeholders bound in order to the parameters passed. Lookups filter by parent request
 * id, by detail id, or by a set of request ids. A date-range lookup joins each detail to its
 * parent PurchaseRequest and returns the result as PurchaseRequestItem with header columns added.
 * GetWithChildAsync runs the parent-id query, then attaches item, group and subgroup objects taken
 * from DataManager dictionaries. Deletes remove rows by key, by parent id, or for every parent
 * request marked dirty=0.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class PurchaseRequestDetail
	{
		public static async Task<List<Models.PurchaseRequestDetail>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.PurchaseRequestDetail>().ToListAsync();
		}

		public static async Task<List<Models.PurchaseRequestDetail>> GetAsync(Guid prid)
		{
			// Returns every detail line of one request; a prid with no rows gives an empty list.
			return await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequestDetail>($"SELECT * FROM {nameof(Models.PurchaseRequestDetail)} WHERE prid=?", prid);
		}

        public static async Task<List<PurchaseRequestItem>> GetByDateAsync(DateTime startDate, DateTime endDate)
        {
            // BETWEEN includes both ends, so rows dated exactly startDate or endDate are returned;
            // prdate, refid, requ_by and branchid come from the joined PurchaseRequest row.
            return await Variables.SQLiteConn.QueryAsync<PurchaseRequestItem>("SELECT d.*, r.prdate, r.refid, r.requ_by, r.branchid FROM PurchaseRequestDetail AS d INNER JOIN PurchaseRequest AS r ON d.prid = r.prid WHERE(r.prdate BETWEEN ? AND ?)", startDate, endDate);
        }

        public static async Task<Models.PurchaseRequestDetail> GetDetailAsync(Guid prdetailid)
        {
            var data = await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequestDetail>($"SELECT * FROM {nameof(Models.PurchaseRequestDetail)} WHERE prdetailid=?", prdetailid);
            // Gives null when no row has this prdetailid.
            return data?.FirstOrDefault();
        }

        public static async Task<List<Models.PurchaseRequestDetail>> GetWithChildAsync(Guid prid)
        {
            var purchaseRequestDetails = await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequestDetail>($"SELECT * FROM {nameof(Models.PurchaseRequestDetail)} WHERE prid=?", prid);

            // Each lookup dictionary is loaded once and reused for every detail row, not queried
            // per row.
            var item_dict = await DataManager.GetItemDictionary();
            var item_group_dict = await DataManager.GetItemGroupDictionary();
            var item_subgroup_dict = await DataManager.GetItemSubGroupDictionary();

            foreach (var r in purchaseRequestDetails)
            {
                // A link is set only when its id is present and found in its dictionary; otherwise
                // item, item_group or item_subgroup is not assigned by this method.
                if (r.itemid.HasValue)
                    if (item_dict.ContainsKey(r.itemid.Value))
                    {
                        r.item = item_dict[r.itemid.Value];

                        if (r.item != null)
                        {
							// Group and subgroup are resolved independently, so an item can
							// receive one without the other.
							if (r.item.groupid.HasValue)
                                if (item_group_dict.ContainsKey(r.item.groupid.Value))
                                {
                                    r.item.item_group = item_group_dict[r.item.groupid.Value];
                                }

							if (r.item.subgroupid.HasValue)
                                if (item_subgroup_dict.ContainsKey(r.item.subgroupid.Value))
                                {
                                    r.item.item_subgroup = item_subgroup_dict[r.item.subgroupid.Value];
                                }
                        }
                    }
            }

			return purchaseRequestDetails;
        }

        public static async Task<List<Models.PurchaseRequestDetail>> GetByPrIdAsync(IEnumerable<Guid> prids)
        {
            // prids is enumerated once, so the placeholder count and the bound values come from
            // the same list.
            var idList = prids.ToList();
            // One placeholder per id, e.g. three ids give "prid IN (?,?,?)", bound to the ids in
            // list order.
            string qIn = $"SELECT * FROM {nameof(Models.PurchaseRequestDetail)} WHERE prid IN ({string.Join(",", idList.Select(i => "?"))})";
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequestDetail>(qIn, idList.Cast<object>().ToArray());
        }

        public static async Task InsertAsync(Models.PurchaseRequestDetail purchaseRequestDetail)
		{
			await Variables.SQLiteConn.InsertAsync(purchaseRequestDetail);
		}

		public static async Task InsertAsync(IEnumerable<Models.PurchaseRequestDetail> purchaseRequestDetails)
		{
			await Variables.SQLiteConn.InsertAllAsync(purchaseRequestDetails);
		}

		public static async Task UpdateAsync(Models.PurchaseRequestDetail purchaseRequestDetail)
		{
			await Variables.SQLiteConn.UpdateAsync(purchaseRequestDetail);
		}

		public static async Task DeleteAsync(Guid prid)
		{
			// Deletes through the model's mapped primary key, with prid passed as that key value.
			await Variables.SQLiteConn.DeleteAsync<Models.PurchaseRequestDetail>(prid);
		}

        public static async Task Delete(Guid prid)
        {
            // Removes every detail line whose parent request is prid.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseRequestDetail>($"DELETE FROM {nameof(Models.PurchaseRequestDetail)} WHERE prid=?", prid);
        }

		public static async Task DeleteSyncPurchaseRequestDetail()
		{
			// Clears the detail lines of all requests with dirty=0 and leaves lines of requests
			// with dirty set untouched.
			await Variables.SQLiteConn.ExecuteAsync($"DELETE FROM {nameof(Models.PurchaseRequestDetail)} WHERE prid in (SELECT prid FROM PurchaseRequest WHERE dirty=0);");
		}
	}
}
