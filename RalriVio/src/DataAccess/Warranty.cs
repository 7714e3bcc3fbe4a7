/*
 * Reads and writes Warranty rows through the shared SQLite connection in Variables. Its reads can
 * attach the sale customer, sale person and route found by each row's nullable Guid ids.
 * GetNewWarrantyId builds today's next WD reference number from the highest stored one. The dirty
 * flag drives HasUnsync, GetUnsync and DeleteSyncWarranty. DeleteAsync also removes the warranty's
 * details through WarrantyDetail.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace RalriVio.DataAccess
{
    public class Warranty
    {
        public static async Task<List<Models.Warranty>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.Warranty>().ToListAsync();
        }
        public static async Task<Models.Warranty> GetAsync(Guid warrantyid)
        {
            // An unknown id yields an empty list, which FirstOrDefault turns into null.
            var data = await Variables.SQLiteConn.QueryAsync<Models.Warranty>("SELECT * FROM Warranty WHERE warrantyid=?", warrantyid);
            return data?.FirstOrDefault();
        }
        public static async Task<List<Models.Warranty>> GetWithChildAsync()
        {
            var warranties =  await GetAsync();
            // The early return skips loading three lookup dictionaries when there are no
            // warranties.
            if (!warranties.Any()) return new List<Models.Warranty>();
            // The three dictionaries are loaded once for all rows and keyed by Guid. Each nullable
            // id is cast to Guid only after its null check, and an id that is not found leaves its
            // property unset.
            var salecustomer_dict = await DataManager.GetSaleCustomerDictionary();
            var saleperson_dict = await DataManager.GetSalePersonDictionary();
            var route_dict = await DataManager.GetRouteDictionary();
            foreach (var item in warranties)
            {
                if (item.customerid != null)
                {
                    if (salecustomer_dict.ContainsKey((Guid)item.customerid))
                    {
                        item.sale_customer = salecustomer_dict[(Guid)item.customerid];
                    }
                }
                if (item.salepersonid != null)
                {
                    if (saleperson_dict.ContainsKey((Guid)item.salepersonid))
                    {
                        item.sale_person = saleperson_dict[(Guid)item.salepersonid];
                    }
                }
                if (item.routeid != null)
                {
                    if (route_dict.ContainsKey((Guid)item.routeid))
                    {
                        item.route = route_dict[(Guid)item.routeid];
                    }
                }
            }
            return warranties;
        }
        public static async Task<Models.Warranty> GetWithChildAsync(Guid warrantyid)
        {
            var warranty = await GetAsync(warrantyid);
            // Returns null for an unknown id. Each non-null foreign id is then resolved with its
            // own ObjectDataManager call, one after another.
            if (warranty == null) return null;
            if (warranty.customerid != null)
            {
                warranty.sale_customer = await ObjectDataManager.GetSaleCustomer((Guid)warranty.customerid);
            }
            if (warranty.salepersonid != null)
            {
                warranty.sale_person = await ObjectDataManager.GetSalePerson((Guid)warranty.salepersonid);
            }
            if (warranty.routeid != null)
            {
                warranty.route = await ObjectDataManager.GetRoute((Guid)warranty.routeid);
            }
            return warranty;
        }
        public static async Task<string> GetNewWarrantyId()
        {
            // The prefix is WD, the counter id, a dash and today's yyMMdd, so numbering starts
            // again each day for each counter.
            string warrantyNo = "WD" + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // Stored refs lose a leading @ before matching. The highest text value that shares the
            // prefix comes first, and only that value is read.
            string lastWarrantyId = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.warranty_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN warranty_ref_id LIKE '@%' THEN SUBSTR(warranty_ref_id,2)
			                        ELSE warranty_ref_id 
		                        END
	                        ) AS warranty_ref_id
	                        FROM Warranty
                        )t
                        WHERE t.warranty_ref_id LIKE ? ORDER BY warranty_ref_id DESC", warrantyNo + "%");
            if (!string.IsNullOrWhiteSpace(lastWarrantyId))
            {
                // Example: a stored ref of the prefix plus 00041 has tail 00041, which parses as
                // 41, so the new ref ends in 00042. A tail that is not an integer gives xxxxx
                // instead.
                if (int.TryParse(lastWarrantyId.Substring(warrantyNo.Length), out int number))
                {
                    number += 1;
                    warrantyNo = warrantyNo + number.ToString("00000");
                }
                else
                {
                    warrantyNo = warrantyNo + "xxxxx";
                }
            }
            else
            {
                // No warranty ref exists yet today for this counter, so numbering begins at 00001.
                warrantyNo = warrantyNo + "00001";
            }
            return warrantyNo;
        }
        public static async Task<bool> HasUnsync()
        {

            // The scalar is null when no dirty row exists, so the result is true only if at least
            // one row with dirty=1 is present.
            return (await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM Warranty WHERE dirty=1 LIMIT 1")) != null;
        }
        public static async Task<List<Models.Warranty>> GetUnsync()
        {
            return await Variables.SQLiteConn.QueryAsync<Models.Warranty>("SELECT * FROM Warranty WHERE dirty=1");
        }

        public static async Task InsertAsync(Models.Warranty warranty)
        {
            await Variables.SQLiteConn.InsertAsync(warranty);
        }
        public static async Task InsertAsync(IEnumerable<Models.Warranty> warranties)
        {
            await Variables.SQLiteConn.InsertAllAsync(warranties);
        }

        public static async Task UpdateAsync(Models.Warranty warranty)
        {
            await Variables.SQLiteConn.UpdateAsync(warranty);
        }

        public static async Task DeleteAsync(Guid warrantyid)
        {
            // Calls WarrantyDetail.Delete with the same id before the warranty row itself is
            // deleted.
            await WarrantyDetail.Delete(warrantyid);
            await Variables.SQLiteConn.DeleteAsync<Models.Warranty>(warrantyid);
        }
        public static async Task DeleteSyncWarranty()
        {
            // Deletes only rows with dirty=0. Rows with dirty=1 remain and are still returned by
            // GetUnsync.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM Warranty WHERE warrantyid in (SELECT warrantyid FROM Warranty WHERE dirty=0);");
        }
    }
}
