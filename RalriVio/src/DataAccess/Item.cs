/*
 * Static helpers read and write ItemSync rows through the shared SQLite connection in
 * Variables.SQLiteConn. Single lookups return the first match or null. List lookups pick items by
 * the itemid values found in the detail tables of sales, purchases, warranties and purchase
 * requests. GetWithChildrenAsync builds on GetAsync and the group, subgroup and price helpers to
 * fill related objects. GetItemBalancesAsync works out per-item stock for one warehouse from local
 * rows dated before a given date.
 */
using RalriVio.Globals;
using RalriVio.Models;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.DataAccess
{
    public class Item
    {
        public static async Task<ItemSync> GetAsync(Guid itemid)
        {
            // The id is bound as a parameter. An unknown id yields an empty list, so
            // FirstOrDefault returns null.
            var item = await Variables.SQLiteConn.QueryAsync<ItemSync>("SELECT * FROM ItemSync WHERE itemid=?", itemid);
            return item?.FirstOrDefault();
        }

        public static async Task<List<ItemSync>> GetAsync()
        { 
            return await Variables.SQLiteConn.Table<ItemSync>().ToListAsync();
        }

        /// <summary>
        /// Related lookups run one after another, and each is skipped when its foreign key is null.
        /// Parent and costing items come from the plain GetAsync, so their own related objects stay
        /// unset. item_prices is always assigned, and it is an empty array when the item has no
        /// prices.
        /// </summary>
        public static async Task<ItemSync> GetWithChildrenAsync(Guid itemid)
        {
            var item = await GetAsync(itemid);
            if (item == null)
                return null;

            item.item_group = item.groupid == null ? null : (await ItemGroup.GetAsync(item.groupid.Value));
            item.item_subgroup = item.subgroupid == null ? null : (await ItemSubGroup.GetAsync(item.subgroupid.Value));
            item.parent_item = item.parent_itemid == null ? null : (await GetAsync(item.parent_itemid.Value));
            item.costing_item = item.costing_itemid == null ? null : (await GetAsync(item.costing_itemid.Value));
            var itemPrices = await ItemPrice.GetByItemAsync(item.itemid);
            item.item_prices = itemPrices.ToArray();

            return item;
        }

        public static async Task<List<ItemSync>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            // Each id is written into the SQL as quoted text, so two ids give IN ('a','b'). An
            // empty sequence gives IN (), which SQLite accepts and which matches no rows.
            string sql = $"SELECT * FROM ItemSync WHERE itemid IN (SELECT itemid FROM SaleVoucherDetail WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i.ToString() + "'"))}))";

            return await Variables.SQLiteConn.QueryAsync<ItemSync>(sql);
        }

        public static async Task<List<ItemSync>> GetByPurchaseVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            string sql = $"SELECT * FROM ItemSync WHERE itemid IN (SELECT itemid FROM PurchaseVoucherDetail WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i.ToString() + "'"))}))";

            return await Variables.SQLiteConn.QueryAsync<ItemSync>(sql);
        }

        /// <summary>
        /// Uses the same IN-list pattern, here matching warrantyid in WarrantyDetail.
        /// </summary>
        public static async Task<List<ItemSync>> GetByWdDetailIdAsync(IEnumerable<Guid> warrantyids)
        {
            string sql = $"SELECT * FROM ItemSync WHERE itemid IN (SELECT itemid FROM WarrantyDetail WHERE warrantyid IN ({string.Join(",", warrantyids.Select(i => "'" + i.ToString() + "'"))}))";

            return await Variables.SQLiteConn.QueryAsync<ItemSync>(sql);
        }

        public static async Task<List<ItemSync>> GetByPrDetailIdAsync(IEnumerable<Guid> prids)
        {
            string sql = $"SELECT * FROM ItemSync WHERE itemid IN (SELECT itemid FROM PurchaseRequestDetail WHERE prid IN ({string.Join(",", prids.Select(i => "'" + i.ToString() + "'"))}))";

            return await Variables.SQLiteConn.QueryAsync<ItemSync>(sql);
        }

        /// <summary>
        /// Stock is the sum of signed quantities from four sources, each limited to local rows
        /// (is_serverdata = 0) in this warehouse. Sales lines add qty when invtype is 'r' and
        /// subtract it when it is 's', and vouchers with is_remainingstock set are left out. Stock
        /// adjustments add their qty as stored. Warranty lines not yet returned to the customer add
        /// qty by wdate, and returned lines subtract it by returned_cus_date. Every date test is
        /// strictly before date, and the four ? markers all take date. Example: r 5, s 3 and an
        /// adjustment of -1 give 1. Items with no qualifying rows are not returned.
        /// </summary>
        public static async Task<List<item_balance>> GetItemBalancesAsync(Guid warehouseid, DateTime date)
        {
            return await Variables.SQLiteConn.QueryAsync<item_balance>($@"SELECT itemid, SUM(qty) AS stock_balance
                FROM
                (
	                SELECT itemid, (CASE WHEN sv.invtype='r' THEN sd.qty ELSE -sd.qty END) AS qty
	                FROM SaleVoucherSync AS sv
	                INNER JOIN SaleVoucherDetail AS sd ON sv.voucherid = sd.voucherid 
	                WHERE (sv.invtype = 'r' OR sv.invtype='s') 
                    AND (sv.is_serverdata = 0)
	                AND (sv.is_remainingstock = 0)
	                AND (sd.warehouseid = '{warehouseid}') 
	                AND (sv.invdate < ?)
	                UNION ALL
	                SELECT itemid, qty
	                FROM StockAdjustment 
	                WHERE is_serverdata = 0
                    AND warehouseid = '{warehouseid}' 
	                AND (StockAdjustment.stock_adjust_date < ?)
	                UNION ALL
	                SELECT wd.itemid, wd.qty
	                FROM WarrantyDetail AS wd
	                INNER JOIN Warranty AS wt ON wd.warrantyid=wt.warrantyid
	                WHERE wt.is_serverdata = 0
                    AND (wd.warehouseid = '{warehouseid}') 
	                AND (wd.returned_cus = 0)
	                AND (wt.wdate < ?)
	                UNION ALL
	                SELECT wd.itemid, -wd.qty
	                FROM WarrantyDetail AS wd
                    INNER JOIN Warranty AS wt ON wd.warrantyid=wt.warrantyid
	                WHERE wt.is_serverdata = 0
                    AND (wd.warehouseid = '{warehouseid}') 
	                AND (wd.returned_cus = 1)
	                AND (wd.returned_cus_date < ?)
                ) t
                GROUP BY itemid", date, date, date, date);
        }

        /// <summary>
        /// Passing true runs the inserts in one transaction, so a failing row leaves none of the
        /// batch inserted.
        /// </summary>
        public static async Task InsertAsync(IEnumerable<ItemSync> items)
        {
            await Variables.SQLiteConn.InsertAllAsync(items, true);
        }

        public static async Task UpdateAsync(ItemSync item)
        {
            await Variables.SQLiteConn.UpdateAsync(item);
        }

        /// <summary>
        /// Removes the ItemSync row whose primary key equals itemid.
        /// </summary>
        public static async Task DeleteAsync(Guid itemid)
        {
            await Variables.SQLiteConn.DeleteAsync<ItemSync>(itemid);
        }
    }
}
