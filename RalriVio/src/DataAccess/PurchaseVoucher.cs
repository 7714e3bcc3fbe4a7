/*
 * Reads and writes purchase vouchers and their child rows (details, cash receives, attachments and
 * tags) in the shared SQLite connection held in Variables.SQLiteConn. Read methods load the
 * voucher rows, then attach children fetched through the sibling data classes, either batched into
 * dictionaries keyed by voucher id or looked up one voucher at a time. Write methods store the
 * parent row first and then the children, so children always carry the parent's voucherid. The
 * same SQL expression drops a leading '@' from voucher_ref_id wherever references are compared, so
 * marked and unmarked references share one ordering. Rows with dirty=1 form the unsynced set that
 * HasUnsync and GetUnsync read.
 */
using RalriVio.Globals;
using RalriVio.Models;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.DataAccess
{
    public class PurchaseVoucher
    {
        #region GET

        /// <summary>
        /// Returns every stored voucher with only its own columns; child collections are left as
        /// the model initialises them.
        /// </summary>
        public async static Task<List<Models.PurchaseVoucher>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseVoucher>().ToListAsync();
        }
        /// <summary>
        /// The connection's GetAsync throws when no row has this key, so the catch turns "not
        /// found" into null. Any other failure also becomes null.
        /// </summary>
        public async static Task<Models.PurchaseVoucher> GetAsync(Guid voucherid)
        {
            try
            {
                return await Variables.SQLiteConn.GetAsync<Models.PurchaseVoucher>(voucherid);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Because GetAsync maps every exception to null, a database error also reports false here.
        /// </summary>
        public async static Task<bool> IsExistLocalPurchaseVoucher(Guid voucherid)
        {
            return (await GetAsync(voucherid)) != null;
        }
        /// <summary>
        /// Loads whole tables once and joins them in memory rather than querying per voucher.
        /// Lookups that miss leave the voucher's navigation fields untouched.
        /// </summary>
        public async static Task<List<Models.PurchaseVoucher>> GetWithChildAsync()
        {
            var vouchers = await GetAsync();

            // The supplier, warehouse and currency dictionaries come from DataManager and are
            // keyed by the ids stored on the voucher.
            var purchasesupplier_dict = await DataManager.GetPurchaseSupplierDictionary();
            var warehoust_dict = await DataManager.GetWarehouseDictionary();
            var curr_dict = await DataManager.GetCurrencyDictionary();

            var details = await PurchaseVoucherDetail.GetAsync();


            // The ?. and ?? pair gives an empty dictionary when the loader returns null, so the
            // ContainsKey checks below never run on a null dictionary.
            var detail_dict = details?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseVoucherDetail[]>();
          
            var cashreceives = await PurchaseVoucherCashReceive.GetAsync();
        

            var cashreceive_dict = cashreceives?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseVoucherCashReceive[]>();
            var attachments = await PurchaseAttachment.GetAsync();

            var attachment_dict = attachments?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseAttachment[]>();
            var taglist = await TagData.GetAsync();
        
            // Tags are grouped by objectid and reduced to their tagid values. Voucher tags are
            // stored with objectid set to the voucherid (see InsertAsync), so this dictionary is
            // matched against voucherid below.
            var tags_dict = taglist?.GroupBy(d => d.objectid).ToDictionary(d => d.Key, d => d.Select(t => t.tagid).ToArray()) ?? new Dictionary<Guid, Guid[]>();
            // This check runs only after all child tables have been read, so an empty voucher
            // table still costs those reads.
            if (!vouchers.Any()) return new List<Models.PurchaseVoucher>();

            foreach (var voucher in vouchers)
            {
                if (voucher.supplierid.HasValue)
                {
                    if (purchasesupplier_dict.ContainsKey(voucher.supplierid.Value))
                    {
                        voucher.purchase_supplier = purchasesupplier_dict[voucher.supplierid.Value];
                    }
                }
                if (warehoust_dict.ContainsKey(voucher.warehouseid))
                {
                    voucher.warehouse = warehoust_dict[voucher.warehouseid];
                }
                // The null check keeps a null currency id out of the dictionary lookup.
                if (voucher.currid != null)
                {
                    if (curr_dict.ContainsKey(voucher.currid))
                    {
                        voucher.currency = curr_dict[voucher.currid];
                    }
                }

                if (detail_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_vouchers_details = detail_dict[voucher.voucherid];
                }

                if (cashreceive_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_vouchers_cashreceives = cashreceive_dict[voucher.voucherid];
                }

                if (attachment_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_attachments = attachment_dict[voucher.voucherid];
                }

                if (tags_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.tags = tags_dict[voucher.voucherid];
                }
            }

            return vouchers;
        }
        /// <summary>
        /// Unlike the batch overload, each related object is fetched individually, and the child
        /// arrays are always overwritten with the query results, possibly empty. Returns null when
        /// the voucher does not exist or the lookup fails.
        /// </summary>
        public async static Task<Models.PurchaseVoucher> GetWithChildAsync(Guid voucherid)
        {
            var voucher = await GetAsync(voucherid);
            if (voucher == null) return null;
            if (voucher.supplierid.HasValue)
            {
                voucher.purchase_supplier = await ObjectDataManager.GetPurchaseSupplier(voucher.supplierid.Value);
            }
            voucher.warehouse = await ObjectDataManager.GetWarehouse(voucher.warehouseid);
            if (voucher.currid != null)
            {
                voucher.currency = await ObjectDataManager.GetCurrency(voucher.currid);
            }

            var details = await PurchaseVoucherDetail.GetAsync(voucher.voucherid);
            voucher.purchase_vouchers_details = details.ToArray();

            var cashreceives = await PurchaseVoucherCashReceive.GetAsync(voucher.voucherid);
            voucher.purchase_vouchers_cashreceives = cashreceives.ToArray();

            var attachments = await PurchaseAttachment.GetAsync(voucher.voucherid);
            voucher.purchase_attachments = attachments.ToArray();

            var tags = await TagData.GetAsync(voucher.voucherid);
            voucher.tags = tags.Select(d => d.tagid).ToArray();
            return voucher;
        }
        /// <summary>
        /// Builds the next reference as prefix + CounterId + "-" + yyMMdd + a five-digit sequence.
        /// For example, if the highest stored reference starting with that stem ends in 00042, the
        /// result ends in 00043.
        /// </summary>
        public async static Task<string> GetNewVoucherId(string vtype, bool is_remainingstock)
        {

            // The stem depends on the voucher type, the remaining-stock flag, this device's
            // counter id and today's local date, so numbering restarts at 00001 for each new day
            // and counter.
            var voucherNo = PurchaseManager.GetVoucherPrefixByType(vtype, is_remainingstock) + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // The inner query strips a leading '@' so marked references compete in the same
            // sequence. The rows are sorted as text in descending order and ExecuteScalarAsync
            // takes the first one. Zero-padding keeps text order equal to numeric order while
            // suffixes stay at five digits.
            string lastVoucher = await Variables.SQLiteConn.ExecuteScalarAsync<string>(
                      @"SELECT t.voucher_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                        ELSE voucher_ref_id 
		                        END
	                        ) AS voucher_ref_id
	                        FROM PurchaseVoucher
                        )t
                        WHERE t.voucher_ref_id LIKE ? ORDER BY voucher_ref_id DESC", voucherNo + "%");
            if (!string.IsNullOrWhiteSpace(lastVoucher))
            {
                int x;
                // Everything after the stem is taken as the counter; a stored reference that
                // equals the stem exactly yields an empty string, which fails to parse.
                var count = lastVoucher.Substring(voucherNo.Length);
                if (int.TryParse(count, out x))
                {
                    x++;
                    voucherNo += x.ToString("00000");
                }
                else
                {
                    // A suffix that is not an integer produces a literal "xxxxx" suffix instead of
                    // a number.
                    voucherNo += "xxxxx";
                }
            }
            else
            {
                voucherNo += "00001";
            }

            return voucherNo;
        }
        /// <summary>
        /// Returns the voucher whose normalised reference sorts just before the given one, using
        /// text comparison, or null when none is earlier. Supplier and child rows are attached, but
        /// warehouse and currency are not.
        /// </summary>
        public async static Task<Models.PurchaseVoucher> GetPrevious(string voucher_ref_id)
        {
            var pv = await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucher>(
            @"SELECT * 
                FROM 
                (
                    SELECT *,
	                (
		                CASE 
			                WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                ELSE voucher_ref_id 
		                END
	                ) AS vid
	                FROM PurchaseVoucher
                )t
                WHERE t.vid<? ORDER BY t.vid DESC LIMIT 1", voucher_ref_id?.Trim('@'));
            var voucher = pv.FirstOrDefault();
            if (voucher != null)
            {

                if (voucher.supplierid.HasValue)
                {
                    voucher.purchase_supplier = await ObjectDataManager.GetPurchaseSupplier(voucher.supplierid.Value);
                }
                var details = await PurchaseVoucherDetail.GetAsync(voucher.voucherid);
                voucher.purchase_vouchers_details = details.ToArray();

                var cashreceives = await PurchaseVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.purchase_vouchers_cashreceives = cashreceives.ToArray();

                var attachments = await PurchaseAttachment.GetAsync(voucher.voucherid);
                voucher.purchase_attachments = attachments.ToArray();

                var tags = await TagData.GetAsync(voucher.voucherid);
                voucher.tags = tags.Select(d => d.tagid).ToArray();
            }
            return voucher;
        }
        /// <summary>
        /// Mirror of GetPrevious: the nearest reference sorting after the given one, in ascending
        /// order with LIMIT 1, with the same partial loading of related data.
        /// </summary>
        public async static Task<Models.PurchaseVoucher> GetNext(string voucher_ref_id)
        {
            var pv = await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucher>(
            @"SELECT * 
                FROM 
                (
                    SELECT *,
	                (
		                CASE 
			                WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                ELSE voucher_ref_id 
		                END
	                ) AS vid
	                FROM PurchaseVoucher
                )t
                WHERE t.vid>? ORDER BY t.vid ASC LIMIT 1", voucher_ref_id?.Trim('@'));
            var voucher = pv.FirstOrDefault();
            if (voucher != null)
            {

                if (voucher.supplierid.HasValue)
                {
                    voucher.purchase_supplier = await ObjectDataManager.GetPurchaseSupplier(voucher.supplierid.Value);
                }
                var details = await PurchaseVoucherDetail.GetAsync(voucher.voucherid);
                voucher.purchase_vouchers_details = details.ToArray();

                var cashreceives = await PurchaseVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.purchase_vouchers_cashreceives = cashreceives.ToArray();

                var attachments = await PurchaseAttachment.GetAsync(voucher.voucherid);
                voucher.purchase_attachments = attachments.ToArray();

                var tags = await TagData.GetAsync(voucher.voucherid);
                voucher.tags = tags.Select(d => d.tagid).ToArray();
            }
            return voucher;
        }
        /// <summary>
        /// ExecuteScalarAsync yields null when the query returns no row, so any dirty voucher makes
        /// this true without loading rows.
        /// </summary>
        public async static Task<bool> HasUnsync()
        {
            return await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM PurchaseVoucher WHERE dirty=1 LIMIT 1") != null;
        }
        /// <summary>
        /// Returns every voucher flagged dirty with its details, cash receives, attachments and
        /// tags attached. Supplier, warehouse and currency objects are not loaded here.
        /// </summary>
        public async static Task<List<Models.PurchaseVoucher>> GetUnsync()
        {

            var vouchers = await Variables.SQLiteConn.QueryAsync<Models.PurchaseVoucher>("SELECT * FROM PurchaseVoucher WHERE dirty=1");

            // This is a deferred LINQ query, so it is re-evaluated over the loaded list each time
            // it is passed to a loader below.
            var voucherids = vouchers.Select(v => v.voucherid);

            var details = await PurchaseVoucherDetail.GetByVoucherIdAsync(voucherids);
            var detail_dict = details?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseVoucherDetail[]>();

            var cashreceives = await PurchaseVoucherCashReceive.GetByVoucherIdAsync(voucherids);
            var cashreceive_dict = cashreceives?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseVoucherCashReceive[]>();

            // Attachments are read for the whole table, not filtered by the dirty ids; the
            // dictionary lookup below still keeps only matching vouchers.
            var attachments = await PurchaseAttachment.GetAsync();
            var attachment_dict = attachments?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.PurchaseAttachment[]>();

            var alltags = await TagData.GetByVoucherIdAsync(voucherids);
            var tags_dict = alltags?.GroupBy(d => d.objectid).ToDictionary(d => d.Key, d => d.Select(t => t.tagid).ToArray()) ?? new Dictionary<Guid, Guid[]>();

            foreach (var voucher in vouchers)
            {
                if (detail_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_vouchers_details = detail_dict[voucher.voucherid];
                }
                if (cashreceive_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_vouchers_cashreceives = cashreceive_dict[voucher.voucherid];
                }
                if (attachment_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.purchase_attachments = attachment_dict[voucher.voucherid];
                }
                if (tags_dict.ContainsKey(voucher.voucherid))
                {
                    voucher.tags = tags_dict[voucher.voucherid];
                }
            }

            return vouchers;
        }
        /// <summary>
        /// Writes only the lock flag and print count and also sets dirty=1, so the change is
        /// included in the next GetUnsync result.
        /// </summary>
        public async static Task UpdateLockUnLockAndPrintCount(Models.PurchaseVoucher voucher)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE PurchaseVoucher SET lock=?,printed_count=?,dirty=1 WHERE voucherid=?"
                , voucher.@lock, voucher.printed_count, voucher.voucherid);
        }
        /// <summary>
        /// Updates only dirtyat and leaves the dirty flag as it is.
        /// </summary>
        public async static Task UpdateAttachUrlDirtyAtAsync(Models.PurchaseVoucher voucher)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE PurchaseVoucher SET dirtyat=? WHERE voucherid=?"
                , voucher.dirtyat, voucher.voucherid);
        }
        #endregion


        #region SET

        /// <summary>
        /// The parent rows are inserted in one transaction (the true argument), but the child
        /// inserts run afterwards, outside it. If a child insert throws, the method returns false
        /// while the vouchers remain stored. Tags are not written by this overload.
        /// </summary>
        public async static Task<bool> InsertAsync(IEnumerable<Models.PurchaseVoucher> purchaseVouchers)
        {
            try
            {
                await Variables.SQLiteConn.InsertAllAsync(purchaseVouchers, true);
                // SelectMany reads each voucher's child array directly; a null array throws here
                // and ends in the false result.
                await PurchaseVoucherDetail.Insert(purchaseVouchers.SelectMany(u => u.purchase_vouchers_details).Select(up => up.CastObj<Models.PurchaseVoucherDetail>()));
                await PurchaseVoucherCashReceive.Insert(purchaseVouchers.SelectMany(u => u.purchase_vouchers_cashreceives).Select(up => up.CastObj<Models.PurchaseVoucherCashReceive>()));
                await PurchaseAttachment.Insert(purchaseVouchers.SelectMany(u => u.purchase_attachments).Select(up => up.CastObj<Models.PurchaseAttachment>()));
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Inserts the voucher and then each non-empty child collection, with no enclosing
        /// transaction. An exception at any step returns false and leaves the rows already inserted
        /// in place.
        /// </summary>
        public async static Task<bool> InsertAsync(Models.PurchaseVoucher voucher)
        {
            try
            {

                await Variables.SQLiteConn.InsertAsync(voucher);

                if (voucher.purchase_vouchers_details != null && voucher.purchase_vouchers_details.Any())
                {
                    await PurchaseVoucherDetail.Insert(voucher.purchase_vouchers_details.Select(detail => detail.CastObj<Models.PurchaseVoucherDetail>()));
                }

                if (voucher.purchase_vouchers_cashreceives != null && voucher.purchase_vouchers_cashreceives.Any())
                {
                    await PurchaseVoucherCashReceive.Insert(voucher.purchase_vouchers_cashreceives.Select(cash => cash.CastObj<Models.PurchaseVoucherCashReceive>()));
                }

                if (voucher.purchase_attachments != null && voucher.purchase_attachments.Any())
                {
                    await PurchaseAttachment.Insert(voucher.purchase_attachments.Select(cash => cash.CastObj<Models.PurchaseAttachment>()));
                }

                if (voucher.tags != null && voucher.tags.Any())
                {
                    // Each tag id becomes a TagData row whose objectid is this voucher's id; this
                    // is the link the readers group on.
                    await TagData.Insert(voucher.tags.Select(d => new Models.TagData()
                    {
                        objectid = voucher.voucherid,
                        tagid = d
                    }));
                }

                return true;




            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Child collections are replaced, delete then insert, only when the voucher carries a
        /// non-empty collection. Null or empty collections leave the stored children as they are,
        /// so this method cannot clear a voucher's children.
        /// </summary>
        public async static Task<bool> UpdateAsync(Models.PurchaseVoucher voucher)
        {
            try
            {
                await Variables.SQLiteConn.UpdateAsync(voucher);

                if (voucher.purchase_vouchers_details != null && voucher.purchase_vouchers_details.Any())
                {
                    // The delete must come first because the new rows are inserted without
                    // checking for existing ones for this voucher.
                    await PurchaseVoucherDetail.Delete(voucher.voucherid);
                    await PurchaseVoucherDetail.Insert(voucher.purchase_vouchers_details.Select(detail => detail.CastObj<Models.PurchaseVoucherDetail>()));
                }

                if (voucher.purchase_vouchers_cashreceives != null && voucher.purchase_vouchers_cashreceives.Any())
                {
                    await PurchaseVoucherCashReceive.Delete(voucher.voucherid);
                    await PurchaseVoucherCashReceive.Insert(voucher.purchase_vouchers_cashreceives.Select(cash => cash.CastObj<Models.PurchaseVoucherCashReceive>()));
                }

                if (voucher.purchase_attachments != null && voucher.purchase_attachments.Any())
                {
                    await PurchaseAttachment.Delete(voucher.voucherid);
                    await PurchaseAttachment.Insert(voucher.purchase_attachments.Select(cash => cash.CastObj<Models.PurchaseAttachment>()));
                }

                if (voucher.tags != null && voucher.tags.Any())
                {
                    await TagData.Delete(voucher.voucherid);
                    await TagData.Insert(voucher.tags.Select(d => new Models.TagData()
                    {
                        objectid = voucher.voucherid,
                        tagid = d
                    }));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the voucher's dependent rows before the voucher itself, including the
        /// product-code and expiry rows under the details. There is no try/catch, so an exception
        /// reaches the caller and the deletes already done remain.
        /// </summary>
        public async static Task DeleteAsync(Guid voucherid)
        {
            await PurchaseVoucherCashReceive.Delete(voucherid);
            await PurchaseAttachment.Delete(voucherid);
            await PurchaseVoucherDetailProductCode.Delete(voucherid);
            await PurchaseVoucherDetailExpire.Delete(voucherid);
            await PurchaseVoucherDetail.Delete(voucherid);
            await TagData.Delete(voucherid);
            // The parent row is removed last, so no child table is left pointing at a missing
            // voucher while the earlier deletes run.
            await Variables.SQLiteConn.DeleteAsync<Models.PurchaseVoucher>(voucherid);
        }

        #endregion
    }
}
