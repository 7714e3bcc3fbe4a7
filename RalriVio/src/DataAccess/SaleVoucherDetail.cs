/*
 * Loads and stores sale voucher detail lines and attaches each line's item, product codes and
 * expiry entries. Both read paths fetch the children for all requested vouchers up front, then
 * match them to lines in memory by voucherid and detailno, so each table is queried once rather
 * than once per line. Insert writes the lines, then replaces the product codes and expiries stored
 * for the voucher of the first line.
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
    public class SaleVoucherDetail
    {
        public static async Task<List<Models.SaleVoucherDetail>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.SaleVoucherDetail>().ToListAsync();
        }
        public static async Task<List<Models.SaleVoucherDetail>> GetAsync(Guid voucherid)
        {
            var details = await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>("SELECT * FROM SaleVoucherDetail WHERE voucherid=?", voucherid);
            // For a single voucher, items come from Item.GetByVoucherIdAsync, unlike the batch
            // overload which uses the item dictionary.
            var items = await Item.GetByVoucherIdAsync(new[] { voucherid });
            var proCodes = await SaleVoucherDetailProductCode.GetByVoucherIdAsync(new[] { voucherid });
            var expires = await SaleVoucherDetailExpire.GetByVoucherIdAsync(new[] { voucherid });
            foreach (var detail in details)
            {
                // Lines without an itemid get no item, product codes or expiries.
                if (detail.itemid.HasValue)
                {
                    detail.item = items.Find(i => i.itemid == detail.itemid);
                    // A child belongs to a line only when both voucherid and detailno match;
                    // detailno 2 of voucher V collects only codes stored as (V, 2).
                    detail.sale_vouchers_detail_product_codess = proCodes.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
                    detail.sale_vouchers_detail_expires = expires.FindAll(d => d.voucherid == detail.voucherid && d.detailno == detail.detailno).ToArray();
                }
            }
            return details;
        }
        public static async Task<List<Models.SaleVoucherDetail>> GetByVoucherIdAsync(IEnumerable<Guid> voucherids)
        {
            var query = $"SELECT * FROM SaleVoucherDetail WHERE voucherid IN ({string.Join(",", voucherids.Select(i => "'" + i + "'"))})";
            var details = await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>(query);
            // Items are looked up in the dictionary from DataManager, keyed by itemid and shared
            // by every voucher in the batch.
            var item_dict = await DataManager.GetItemDictionary();
            var proCodes = await SaleVoucherDetailProductCode.GetByVoucherIdAsync(voucherids);
            var expires = await SaleVoucherDetailExpire.GetByVoucherIdAsync(voucherids);
            foreach (var detail in details)
            {
                if (detail.itemid.HasValue)
                {
                    // A line whose itemid is absent from the dictionary is left without its item
                    // and also without product codes and expiries.
                    if (item_dict.ContainsKey(detail.itemid.Value))
                    {
                        detail.item = item_dict[detail.itemid.Value];
                        detail.sale_vouchers_detail_product_codess = proCodes.FindAll(i => i.voucherid == detail.voucherid && i.detailno == detail.detailno).ToArray();
                        detail.sale_vouchers_detail_expires = expires.FindAll(d => d.voucherid == detail.voucherid && d.detailno == detail.detailno).ToArray();
                    }
                }
            }
            return details;
        }

        public static async Task Insert(IEnumerable<Models.SaleVoucherDetail> details)
        {
            try
            {
                // Empty input returns before any write, which also keeps FirstOrDefault below from
                // giving null.
                if (!details.Any()) return;

                await Variables.SQLiteConn.InsertAllAsync(details, true);
                // Only the first line's voucherid is used, and the child deletes below clear that
                // one voucher, so all lines are expected to share it.
                Guid? voucherid = details.FirstOrDefault()?.voucherid;
                // Each line's codes are converted with CastObj to the model type, and lines with a
                // null array add nothing; the sequence is lazy, so Any and Insert each enumerate
                // it again.
                var product_codess = details.SelectMany(d => d.sale_vouchers_detail_product_codess?.Select(p => p.CastObj<Models.SaleVoucherDetailProductCode>()) ?? Enumerable.Empty<Models.SaleVoucherDetailProductCode>());
                // Stored codes for the voucher are deleted before inserting so a rewritten voucher
                // does not keep its old codes; if no line has codes, the stored ones stay
                // untouched.
                if (product_codess.Any())
                {
                    await SaleVoucherDetailProductCode.Delete(voucherid.Value);
                    await SaleVoucherDetailProductCode.Insert(product_codess);
                }
                // Expiries go through the same convert, clear and insert steps as product codes.
                var expires = details.SelectMany(d => d.sale_vouchers_detail_expires?.Select(p => p.CastObj<Models.SaleVoucherDetailExpire>()) ?? Enumerable.Empty<Models.SaleVoucherDetailExpire>());
                if (expires.Any())
                {
                    await SaleVoucherDetailExpire.Delete(voucherid.Value);
                    await SaleVoucherDetailExpire.Insert(expires);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes only detail rows; product codes and expiries are cleared through their own
        /// classes.
        /// </summary>
        public static async Task Delete(Guid voucherid)
        {
            await Variables.SQLiteConn.QueryAsync<Models.SaleVoucherDetail>("DELETE FROM SaleVoucherDetail WHERE voucherid=?", voucherid);
        }
    }
}
