/*
 * Stores suppliers through the shared SQLite connection and keeps their branch links in the
 * PurchaseSupplierBranch table. Inserting a single supplier also writes one link row per id in
 * supplier.branches, while the list insert writes suppliers only. GetUnsync reads suppliers with
 * dirty=1 and rebuilds their branches arrays from the link table. HasUnsync checks for such rows
 * with a one-row probe.
 */
using RalriVio.DataAccess;
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
	public class PurchaseSupplier
	{
		public static async Task<List<Models.PurchaseSupplier>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.PurchaseSupplier>().ToListAsync();
		}

		public static async Task<Models.PurchaseSupplier> GetAsync(Guid supplierid)
		{
			var data = await Variables.SQLiteConn.QueryAsync<Models.PurchaseSupplier>($"SELECT * FROM {nameof(Models.PurchaseSupplier)} WHERE supplierid=?", supplierid);
			return data?.FirstOrDefault();
		}

		public static async Task<Models.PurchaseSupplier> GetByNaturalId(string supplier_ref_id)
		{
			var data = await Variables.SQLiteConn.QueryAsync<Models.PurchaseSupplier>($"SELECT * FROM {nameof(Models.PurchaseSupplier)} WHERE supplier_ref_id=?", supplier_ref_id);
			return data?.FirstOrDefault();
		}

		public static async Task InsertAsync(Models.PurchaseSupplier supplier)
		{
			await Variables.SQLiteConn.InsertAsync(supplier);

			if (supplier.branches != null && supplier.branches.Length > 0)
			{
				// Each branch id becomes a link row carrying this supplier's id; a null or empty
				// branches array writes no links.
				await PurchaseSupplierBranch.InsertAsync(supplier.branches.Select(d => new Models.PurchaseSupplierBranch { branchid = d, supplierid = supplier.supplierid }));
			}
		}

		public static async Task InsertAsync(IEnumerable<Models.PurchaseSupplier> purchaseSuppliers)
		{
			await Variables.SQLiteConn.InsertAllAsync(purchaseSuppliers);
		}


		public static async Task UpdateAsync(Models.PurchaseSupplier purchaseSupplier)
		{
			await Variables.SQLiteConn.UpdateAsync(purchaseSupplier);
		}

		public static async Task<bool> HasUnsync()
		{
			var res = await Variables.SQLiteConn.ExecuteScalarAsync<string>($"SELECT 1 FROM {nameof(Models.PurchaseSupplier)} WHERE dirty=1 LIMIT 1");
			// The probe selects at most one row, and no matching row yields null here, so a single
			// dirty supplier is enough to return true.
			return res != null;
		}

		public static async Task<List<Models.PurchaseSupplier>> GetUnsync()
		{
			var suppliers = await Variables.SQLiteConn.QueryAsync<Models.PurchaseSupplier>($"SELECT * FROM {nameof(Models.PurchaseSupplier)} WHERE dirty=1");

			// All links are loaded once and grouped by supplier, e.g. links (S1,B1), (S1,B2),
			// (S2,B3) give S1 → [B1,B2] and S2 → [B3].
			var supplier_branches = await PurchaseSupplierBranch.GetAsync();
			var supplier_branch_dict = supplier_branches
				?.GroupBy(d => d.supplierid)
				.ToDictionary(d => d.Key, d => d.Select(res => res.branchid).ToArray())
				?? new Dictionary<Guid, Guid[]>();

			foreach (var supplier in suppliers)
			{
				// Suppliers with no link rows get no branches assigned here.
				if (supplier_branch_dict.ContainsKey(supplier.supplierid))
				{
					supplier.branches = supplier_branch_dict[supplier.supplierid];
				}
			}

			return suppliers;
		}
	}
}
