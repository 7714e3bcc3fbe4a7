/*
 * Reads and bulk-inserts the rows that link suppliers to branches, either all of them or those of
 * one supplier. PurchaseSupplier uses the bulk insert when saving a supplier and the full read
 * when rebuilding each supplier's branch list.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
	public class PurchaseSupplierBranch
	{
		public static async Task<List<Models.PurchaseSupplierBranch>> GetAsync()
		{
			return await Variables.SQLiteConn.Table<Models.PurchaseSupplierBranch>().ToListAsync();
		}

		public static async Task<List<Models.PurchaseSupplierBranch>> GetAsync(Guid supplierid)
		{
			// Returns the links of one supplier; an empty list means it has none.
			return await Variables.SQLiteConn.QueryAsync<Models.PurchaseSupplierBranch>($"SELECT * FROM {nameof(Models.PurchaseSupplierBranch)} WHERE supplierid=?", supplierid);
		}

		public static async Task InsertAsync(IEnumerable<Models.PurchaseSupplierBranch> purchaseSupplierBranches)
		{
			await Variables.SQLiteConn.InsertAllAsync(purchaseSupplierBranches);
		}
	}
}
