/*
 * Loads purchase-voucher lines and attaches to each its item, warehouse, product codes and expiry
 * entries, and saves lines together with those child records. Both read methods query the lines,
 * take the item and warehouse dictionaries from DataManager, and fetch child rows for the same
 * voucher ids. They then join everything in memory by voucher id and line number. Insert writes
 * the lines first, then flattens their child collections and replaces the voucher's stored
 * children of each kind only when the batch carries some of that kind.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class PurchaseVoucherDetail
    {
        public static async Task<List<Models.PurchaseVoucherDetail>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseVoucherDetail>().ToListAsync();
        }

        public static async Task<List<Models.PurchaseVoucherDetail>> GetAsync(Guid voucherid)
        {
            var details = await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetail>("SELECT * FROM PurchaseVoucherDetail WHERE voucherid=?", voucherid);

            var item_dict = await DataManager.GetItemDictionary();
            var warehouse_dict = await DataManager.GetWarehouseDictionary();
            // The single id is wrapped in an array so each child loader runs one IN query for this
            // voucher.
            var proCodes = await PurchaseVoucherDetailProductCode.GetByVoucherIdAsync(new Guid[] { voucherid });
            var expires = await PurchaseVoucherDetailExpire.GetByVoucherIdAsync(new Guid[] { voucherid });
            foreach (var detail in details)
            {
                // A line whose itemid is null, or is not a key in the item dictionary, is returned
                // without item, warehouse, product codes or expiry entries being set here.
                if (detail.itemid != null)
                {
                    if (item_dict.ContainsKey(detail.itemid.Value))
                    {
                        detail.item = item_dict[detail.itemid.Value];
                        // The warehouse is set only for a line whose item was found and whose
                        // warehouseid is a dictionary key.
                        if (detail.warehouseid != null)
                        {
                            if (warehouse_dict.ContainsKey(detail.warehouseid))
                            {
                                detail.warehouse = warehouse_dict[detail.warehouseid];
                            }
                        }

                        // Children are matched on both voucherid and detailno, so a line with
                        // voucher V and detailno 2 gets only codes whose voucherid is V and
                        // detailno is 2. When nothing matches, the result is an empty array rather
                        // than null.
                        detail.purchase_vouchers_detail_product_codess =
                            proCodes.FindAll(
                                i => i.voucherid == detail.voucherid &&
                                     i.detailno == detail.detailno)
                                .ToArray();

                        detail.purchase_vouchers_detail_expires =
                            expires.FindAll(
                                d => d.voucherid == detail.voucherid &&
                                     d.detailno == detail.detailno)
                                .ToArray();
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// This does the same join as the single-voucher GetAsync but for many vouchers at once.
        /// Lines, product codes and expiry entries are each fetched with one IN query over
        /// voucherids.
        /// </summary>
        public static async Task<List<Models.PurchaseVoucherDetail>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {


            var cmd = string.Format("SELECT * FROM PurchaseVoucherDetail WHERE voucherid IN ({0})", string.Join(",", voucherids.Select(i => "'" + i.ToString() + "'")));
            var details = await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetail>(cmd);

            var item_dict = await DataManager.GetItemDictionary();
            var warehouse_dict = await DataManager.GetWarehouseDictionary(); 
            var proCodes = await PurchaseVoucherDetailProductCode.GetByVoucherIdAsync(voucherids);
            var expires = await PurchaseVoucherDetailExpire.GetByVoucherIdAsync(voucherids);
            foreach (var detail in details)
            {
                if (detail.itemid != null)
                {
                    if (item_dict.ContainsKey(detail.itemid.Value))
                    {
                        detail.item = item_dict[detail.itemid.Value];
                        if (detail.warehouseid != null)
                        {
                            if (warehouse_dict.ContainsKey(detail.warehouseid))
                            {
                                detail.warehouse = warehouse_dict[detail.warehouseid];
                            }
                        }

                        detail.purchase_vouchers_detail_product_codess =
                            proCodes.FindAll(
                                i => i.voucherid == detail.voucherid &&
                                     i.detailno == detail.detailno)
                                .ToArray();

                        detail.purchase_vouchers_detail_expires =
                            expires.FindAll(
                                d => d.voucherid == detail.voucherid &&
                                     d.detailno == detail.detailno)
                                .ToArray();
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// Saves voucher lines, then replaces the voucher's product codes and expiry entries. Any
        /// exception is passed on to the caller.
        /// </summary>
        public static async Task Insert(IEnumerable<Models.PurchaseVoucherDetail> details)
        {
            try
            {
                // A null or empty batch returns before any write, so nothing is inserted or
                // deleted.
                if (!(details?.Any()??false))
                {
                    return;
                }
                await Variables.SQLiteConn.InsertAllAsync(details,true);
                // The voucher id for the child deletes comes from the first line only, so the
                // batch is treated as belonging to one voucher.
                var voucherid = details.FirstOrDefault()?.voucherid;

                // Lines whose product-code array is null add nothing, and the rest are converted
                // with CastObj. The result is a deferred query, so both Any and Insert below run
                // it.
                var product_codess =
                    details.SelectMany(d =>
                        d.purchase_vouchers_detail_product_codess?
                        .Select(p=>p.CastObj<Models.PurchaseVoucherDetailProductCode>())
                        ?? Enumerable.Empty<Models.PurchaseVoucherDetailProductCode>());
                if (product_codess.Any())
                {
                    // Stored codes for the voucher are deleted before the new ones go in. When the
                    // batch has no codes at all, the stored ones are kept.
                    await PurchaseVoucherDetailProductCode.Delete(voucherid.Value);
                    await PurchaseVoucherDetailProductCode.Insert(product_codess);
                }

                var expires =
                    details.SelectMany(d =>
                        d.purchase_vouchers_detail_expires?
                        .Select(p => p.CastObj<Models.PurchaseVoucherDetailExpire>())
                        ?? Enumerable.Empty<Models.PurchaseVoucherDetailExpire>());
                // Expiry entries follow the same rule: they are replaced for the whole voucher
                // only if the batch supplies at least one.
                if (expires.Any())
                {
                    await PurchaseVoucherDetailExpire.Delete(voucherid.Value);
                    await PurchaseVoucherDetailExpire.Insert(expires);
                }
            }
            catch
            {
                throw;
            }
        }

        public static async Task Delete(Guid voucherid)
        {
            // This removes only the lines. Product codes and expiry entries for the voucher are
            // deleted through their own classes.
            await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucherDetail>("DELETE FROM PurchaseVoucherDetail WHERE voucherid=?", voucherid); ;
        }
    }

    
}
