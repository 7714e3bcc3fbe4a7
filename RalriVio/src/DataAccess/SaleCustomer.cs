/*
 * Reads and writes customer records in the SaleCustomerSync table through the shared SQLite
 * connection in Variables.SQLiteConn. Single-customer reads return null when no row matches.
 * GetWithChildrenAsync fills in the related price type and city through PriceType and City
 * lookups. GetUnsync returns the rows flagged dirty=1 and attaches their branch ids from
 * SaleCustomerBranch. The single-customer insert writes the customer row first and then its branch
 * link rows, with no transaction around the two steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleCustomer
    {
        public static async Task<List<SaleCustomerSync>> GetAsync() =>
            await Variables.SQLiteConn.Table<SaleCustomerSync>().ToListAsync();

        /// <summary>
        /// The query returns a list, so FirstOrDefault yields null when no row has this customerid.
        /// </summary>
        public static async Task<SaleCustomerSync> GetAsync(Guid customerid) =>
            (await Variables.SQLiteConn.QueryAsync<SaleCustomerSync>("SELECT * FROM SaleCustomerSync WHERE customerid=?", customerid))
            ?.FirstOrDefault();

        /// <summary>
        /// Returns null when the customer is missing. The price type and city are looked up only
        /// when their ids are set; otherwise those properties stay as they were read.
        /// </summary>
        public static async Task<SaleCustomerSync> GetWithChildrenAsync(Guid customerid)
        {
            var saleCustomer = await GetAsync(customerid);
            if (saleCustomer == null) return null;

            if (saleCustomer.priceid != null)
                saleCustomer.price_type = await PriceType.GetAsync(saleCustomer.priceid.Value);
            if (saleCustomer.cityid != null)
                saleCustomer.city = await City.GetAsync(saleCustomer.cityid.Value);

            return saleCustomer;
        }

        /// <summary>
        /// Looks up by customer_ref_id instead of the Guid key and returns null when nothing
        /// matches. With several matches, the first row returned is used, and the query has no
        /// ORDER BY.
        /// </summary>
        public static async Task<SaleCustomerSync> GetByNaturalId(string customer_ref_id) =>
            (await Variables.SQLiteConn.QueryAsync<SaleCustomerSync>("SELECT * FROM SaleCustomerSync WHERE customer_ref_id=?",
                customer_ref_id))?.FirstOrDefault();

        /// <summary>
        /// ExecuteScalarAsync gives null when the query yields no row, so the result is true once
        /// at least one dirty row exists. LIMIT 1 stops the scan at the first dirty row.
        /// </summary>
        public static async Task<bool> HasUnsync() => await Variables.SQLiteConn
                                                          .ExecuteScalarAsync<string>(
                                                              "SELECT 1 FROM SaleCustomerSync WHERE dirty=1 LIMIT 1") !=
                                                      null;

        public static async Task<List<SaleCustomerSync>> GetUnsync()
        {
            var customers =
                await Variables.SQLiteConn.QueryAsync<SaleCustomerSync>("SELECT * FROM SaleCustomerSync WHERE dirty=1");
            // Loads every branch link in the table and groups it into a map from customerid to
            // branch ids. For example, rows (C1,B1), (C1,B2) and (C2,B3) become C1→[B1,B2] and
            // C2→[B3]. An empty map is used if the load yields null.
            var allCusBranches = (await SaleCustomerBranch.GetAsync())
                ?.GroupBy(d => d.customerid)
                .ToDictionary(d => d.Key, d => d.Select(res => res.branchid).ToArray()) ??
                                 new Dictionary<Guid, Guid[]>();

            // Customers with no link rows keep the branches value they were read with.
            foreach (var customer in customers)
                if (allCusBranches.ContainsKey(customer.customerid))
                    customer.branches = allCusBranches[customer.customerid];

            return customers;
        }

        public static async Task InsertAsync(SaleCustomerSync customer)
        {
            await Variables.SQLiteConn.InsertAsync(customer);
            // One link row is written per branch id, pairing it with this customer's id. Nothing
            // is written when branches is null or empty.
            if (customer.branches != null && customer.branches.Length > 0)
                await SaleCustomerBranch.InsertAsync(customer.branches.Select(d => new Models.SaleCustomerBranch
                    {branchid = d, customerid = customer.customerid}));
        }

        /// <summary>
        /// This bulk overload inserts only the customer rows; their branches arrays are not written
        /// as link rows.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<SaleCustomerSync> customers) =>
            await Variables.SQLiteConn.InsertAllAsync(customers);

        /// <summary>
        /// Only the customer row is updated; the branch link rows are left as they are.
        /// </summary>
        public static async Task UpdateAsync(SaleCustomerSync customer) => await Variables.SQLiteConn.UpdateAsync(customer);
    }
}
