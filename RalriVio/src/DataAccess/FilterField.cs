/*
 * Stores filter settings as FilterField rows and reads back only the first row. GetWithChildAsync
 * takes that row and resolves each id that is set into its object through ObjectDataManager:
 * customer, sales person, warehouse, currency, supplier, sale tag and purchase tag. Insert, update
 * and delete change the stored rows directly. An empty table gives null from both reads.
 */
using System;
using SQLite;
using System.Linq;
using RalriVio.Models;
using System.Threading.Tasks;
using RalriVio.Globals;
using System.Collections.Generic;

namespace RalriVio.DataAccess
{
    public class FilterField
    {
        public static async Task<Models.FilterField> GetAsync()
        {
            // Any extra rows in the table are ignored; only the first is returned.
            List<Models.FilterField> data = await Variables.SQLiteConn.QueryAsync<Models.FilterField>("SELECT * FROM FilterField");
            return data?.FirstOrDefault();
        }

        public static async Task<Models.FilterField> GetWithChildAsync()
        {
            Models.FilterField data = await GetAsync();
            if (data != null)
            {
                // Each id is resolved only when set, so unset filters leave their object
                // untouched.
                if (data.customerid != null) data.customer = await ObjectDataManager.GetSaleCustomer(data.customerid);
                if (data.salepersonid != null) data.sale_person = await ObjectDataManager.GetSalePerson(data.salepersonid);
                if (data.warehouseid != null) data.warehouse = await ObjectDataManager.GetWarehouse(data.warehouseid);
                if (data.currid != null) data.currency = await ObjectDataManager.GetCurrency(data.currid);
                if (data.supplierid != null) data.supplier = await ObjectDataManager.GetPurchaseSupplier(data.supplierid);
                // Sale and purchase tags both resolve through the same GetTag lookup, each from
                // its own id.
                if (data.sale_tagid != null) data.sale_tag = await ObjectDataManager.GetTag(data.sale_tagid);
                if (data.purchase_tagid != null) data.purchase_tag = await ObjectDataManager.GetTag(data.purchase_tagid);
            }

            return data;
        }

        public static async Task InsertAsync(Models.FilterField filterField)
        {
            await Variables.SQLiteConn.InsertAsync(filterField);
        }

        public static async Task InsertAsync(IEnumerable<Models.FilterField> filterFields)
        {
            await Variables.SQLiteConn.InsertAllAsync(filterFields, true);
        }

        public static async Task UpdateAsync(Models.FilterField filterField)
        {
            await Variables.SQLiteConn.UpdateAsync(filterField);
        }

        public static async Task DeleteAsync(Guid accId)
        {
            // Deletes the FilterField row whose primary key equals accId.
            await Variables.SQLiteConn.DeleteAsync<Models.FilterField>(accId);
        }
    }
}
