/*
 * Reads and writes warranty detail rows on the shared SQLite connection in Variables, together
 * with their product code and expiry child rows. Readers query parent rows first, then fetch the
 * children of all those ids with one query per child table and group them by warrantydetailid to
 * attach them in memory. GetWithChildAsync also attaches item, item group, subgroup and warehouse
 * records from DataManager dictionaries. Single inserts write the parent before its children,
 * updates replace children by deleting and reinserting them, and single deletes remove children
 * before the parent.
 */
using Model;
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class WarrantyDetail
    {
        public static async Task<List<Models.WarrantyDetail>> GetAsync()
        {
            // Returns every row without filling the child arrays or lookups.
            var warrantydetails = await Variables.SQLiteConn.Table<Models.WarrantyDetail>().ToListAsync();

            return warrantydetails;
        }

        public static async Task<List<Models.WarrantyDetail>> GetAsync(Guid warrantyid)
        {
            // Returns the details of one warranty without children or lookups; an unknown id gives
            // an empty list.
            var warrantydetails = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetail>("SELECT * FROM WarrantyDetail WHERE warrantyid=?", warrantyid);

            return warrantydetails;
        }

        public static async Task<Models.WarrantyDetail> GetDetailAsync(Guid warrantydetailid)
        {
            var warrantydetailslist = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetail>("SELECT * FROM WarrantyDetail WHERE warrantydetailid=?", warrantydetailid);

            // Null when no row has that id.
            var warrantydetail = warrantydetailslist?.FirstOrDefault();

            return warrantydetail;
        }

        public static async Task<List<Models.WarrantyDetail>> GetWithChildAsync(Guid warrantyid)
        {
            var warrantyDetails = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetail>("SELECT * FROM WarrantyDetail WHERE warrantyid=?", warrantyid);

            // Each lookup dictionary is fetched once per call, so every detail is resolved by key
            // rather than by a query per row.
            var item_dict = await DataManager.GetItemDictionary();
            var item_group_dict = await DataManager.GetItemGroupDictionary();
            var item_subgroup_dict = await DataManager.GetItemSubGroupDictionary();
            var warehouse_dict = await DataManager.GetWarehouseDictionary();

            // This deferred query is enumerated again by each of the two child fetches below.
            var warrantydetailids = warrantyDetails.Select(v => v.warrantydetailid);

            var procodes = await WarrantyDetailProductCode.GetByStockAdjustmentIdAsync(warrantydetailids);
            // Groups child rows by parent id, so three codes for detail A and one for B become an
            // entry for A holding three and one for B holding one; a null result falls back to an
            // empty dictionary so the lookups below still work.
            var procode_dict = procodes?.GroupBy(d => d.warrantydetailid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.WarrantyDetailProductCode[]>();

            var expires = await WarrantyDetailExpire.GetByStockAdjustmentIdAsync(warrantydetailids);
            var expire_dict = expires?.GroupBy(d => d.warrantydetailid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.WarrantyDetailExpire[]>();

            foreach (var i in warrantyDetails)
            {
                // A warehouse id without a dictionary entry leaves warehouse unset.
                if (i.warehouseid != null)
                    if (warehouse_dict.ContainsKey(i.warehouseid.Value))
                        i.warehouse = warehouse_dict[i.warehouseid.Value];

                if (i.itemid != null)
                {
                    // A detail whose item id is missing from the dictionary skips the rest of the
                    // loop, so it gets no item, product codes or expiries; details with no item id
                    // also get no children, since attaching them happens inside this block.
                    if (!item_dict.ContainsKey(i.itemid.Value))
                        continue;

                    i.item = item_dict[i.itemid.Value];

                    if (i.item != null)
                    {
                        if (i.item.groupid != null)
                            if (item_group_dict.ContainsKey(i.item.groupid.Value))
                                i.item.item_group = item_group_dict[i.item.groupid.Value];

                        if (i.item.subgroupid != null)
                            if (item_subgroup_dict.ContainsKey(i.item.subgroupid.Value))
                                i.item.item_subgroup = item_subgroup_dict[i.item.subgroupid.Value];
                    }

                    {
                        var productcodes = i.warrantydetailid;
                        if (procode_dict.ContainsKey(productcodes))
                            i.warranty_detail_product_codes = procode_dict[productcodes].ToBased().ToArray();
                    }

                    {
                        var productexpire = i.warrantydetailid;
                        if (expire_dict.ContainsKey(productexpire))
                            i.warranty_detail_expires = expire_dict[productexpire].ToBased().ToArray();
                    }
                }
            }

            return warrantyDetails;
        }

        public static async Task<bool> HasUnsync()
        {
            // Stops at the first dirty row; a null scalar means no detail is waiting to sync.
            var row = await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM WarrantyDetail WHERE dirty=1 LIMIT 1");

            return row != null;
        }

        public static async Task<List<Models.WarrantyDetail>> GetUnsync()
        {
            // Dirty rows get their product codes and expiries attached, but no item, warehouse or
            // group lookups.
            var warrantyDetails = await Variables.SQLiteConn.QueryAsync<Models.WarrantyDetail>("SELECT * FROM WarrantyDetail WHERE dirty=1");
            var warrantydetailids = warrantyDetails.Select(v => v.warrantydetailid);
            var procodes = await WarrantyDetailProductCode.GetByStockAdjustmentIdAsync(warrantydetailids);
            var procode_dict = procodes?.GroupBy(d => d.warrantydetailid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.WarrantyDetailProductCode[]>();

            var expires = await WarrantyDetailExpire.GetByStockAdjustmentIdAsync(warrantydetailids);
            var expire_dict = expires?.GroupBy(d => d.warrantydetailid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.WarrantyDetailExpire[]>();

            foreach (var i in warrantyDetails)
            {
                {
                    var productcodes = i.warrantydetailid;
                    if (procode_dict.ContainsKey(productcodes))
                        i.warranty_detail_product_codes = procode_dict[productcodes];
                }
                {
                    var sadids = i.warrantydetailid;
                    if (expire_dict.ContainsKey(sadids))
                        i.warranty_detail_expires = expire_dict[sadids];
                }
            }
            return warrantyDetails;
        }

        public static async Task InsertAsync(Models.WarrantyDetail warrantyDetail)
        {
            // The parent row is written before its children; a null or empty child array inserts
            // nothing.
            await Variables.SQLiteConn.InsertAsync(warrantyDetail);

            if (warrantyDetail.warranty_detail_product_codes != null && warrantyDetail.warranty_detail_product_codes.Length > 0)
                await WarrantyDetailProductCode.Insert(warrantyDetail.warranty_detail_product_codes.ToDerived());

            if (warrantyDetail.warranty_detail_expires != null && warrantyDetail.warranty_detail_expires.Length > 0)
                await WarrantyDetailExpire.Insert(warrantyDetail.warranty_detail_expires.ToDerived());
        }

        public static async Task InsertAsync(IEnumerable<Models.WarrantyDetail> warrantyDetails)
        {
            // Inserts the parent rows in one transaction; the child arrays on these objects are
            // not written.
            await Variables.SQLiteConn.InsertAllAsync(warrantyDetails, runInTransaction: true);
        }

        public static async Task UpdateAsync(Models.WarrantyDetail warrantyDetail)
        {
            await Variables.SQLiteConn.UpdateAsync(warrantyDetail);

            // Children are replaced only when the new array has items, so a null or empty array
            // leaves the existing child rows in the table.
            if (warrantyDetail.warranty_detail_product_codes != null && warrantyDetail.warranty_detail_product_codes.Length > 0)
            {
                await WarrantyDetailProductCode.Delete(warrantyDetail.warrantydetailid);
                await WarrantyDetailProductCode.Insert(warrantyDetail.warranty_detail_product_codes.ToDerived());
            }

            if (warrantyDetail.warranty_detail_expires != null && warrantyDetail.warranty_detail_expires.Length > 0)
            {
                await WarrantyDetailExpire.Delete(warrantyDetail.warrantydetailid);
                await WarrantyDetailExpire.Insert(warrantyDetail.warranty_detail_expires.ToDerived());
            }
        }

        public static async Task DeleteAsync(Guid warrantydetailid)
        {
            // Child rows are removed before the parent row.
            await WarrantyDetailProductCode.Delete(warrantydetailid);

            await WarrantyDetailExpire.Delete(warrantydetailid);

            await Variables.SQLiteConn.DeleteAsync<Models.WarrantyDetail>(warrantydetailid);
        }


        public static async Task Delete(Guid warrantyid)
        {
            // Removes every detail of a warranty but leaves their product code and expiry rows in
            // place.
            await Variables.SQLiteConn.QueryAsync<SaleVoucherDetail>("DELETE FROM WarrantyDetail WHERE warrantyid=?", warrantyid);
        }

        public static async Task DeleteSyncWarrantyDetail()
        {
            // Clears the details of warranties whose dirty flag is 0, and keeps the details of
            // dirty warranties; child rows are not touched.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM WarrantyDetail WHERE warrantyid in (SELECT warrantyid FROM Warranty WHERE dirty=0);");
        }
    }
}
