/*
 * Reads and writes sale vouchers in the shared local SQLite connection, along with their detail
 * lines, cash receipts and tag links. Loading methods fetch the voucher rows first and then attach
 * the child rows, customer and sale person to each voucher object. Either the whole table is
 * matched in memory through dictionaries keyed by voucher id, or each child set is queried per
 * voucher. The dirty flag separates rows still waiting to sync from synced ones: several queries
 * filter on it, and the lock and print updates set it back to 1. Writes and deletes touch the
 * voucher row and each child table in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;

namespace RalriVio.DataAccess
{
    public class SaleVoucher
    {
        public static async Task<List<SaleVoucherSync>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<SaleVoucherSync>().ToListAsync();
        }

        /// <summary>
        /// Looks up a voucher by primary key. The catch turns any failure, including a key with no
        /// row, into null, so callers test for null instead of catching.
        /// </summary>
        public static async Task<SaleVoucherSync> GetAsync(Guid voucherid)
        {
            try
            {
                return await Variables.SQLiteConn.GetAsync<SaleVoucherSync>(voucherid);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// True only when GetAsync found a row; any exception in the lookup also reads as false.
        /// </summary>
        public static async Task<bool> IsExistLocalSaleVoucher(Guid voucherid)
        {
            var voucher = await GetAsync(voucherid);
            return (voucher != null);
        }

        public static async Task<List<SaleVoucherSync>> GetSaleVoucherAsync() 
        {
            // Returns only rows with dirty=1 and invtype 's'. Child collections are not attached.
            return await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>("SELECT * FROM SaleVoucherSync WHERE dirty=1 AND invtype='s'");
        }

        public static async Task<List<SaleVoucherSync>> GetTempVoucherAsync()
        {
            // Returns every invtype 't' row, whatever its dirty flag. These are the same rows
            // DeleteTempVoucherAsync is limited to.
            return await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>("SELECT * FROM SaleVoucherSync WHERE invtype='t'");
        }

        public static async Task<List<SaleVoucherSync>> GetWithChildAsync()
        {
            //detail
            var vouchers = await GetAsync();
            // Customer, sale person, detail, cash and tag lookups are all loaded before the empty
            // check below, so they run even when the table has no vouchers.
            var salecustomer_dict = await DataManager.GetSaleCustomerDictionary();
            var saleperson_dict = await DataManager.GetSalePersonDictionary();
            // Groups every detail row in the table by voucher id into one dictionary, so the loop
            // does a key lookup instead of a query per voucher. A null result becomes an empty
            // dictionary.
            var detail_dict = (await SaleVoucherDetail.GetAsync())?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.SaleVoucherDetail[]>();
            
            //cash
            var salevoucher_cashreceive_dict = (await SaleVoucherCashReceive.GetAsync())?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.SaleVoucherCashReceive[]>();

            //tag
            var tag_dict = (await TagData.GetAsync())?.GroupBy(d => d.objectid).ToDictionary(d => d.Key, d => d.Select(t => t.tagid).ToArray()) ?? new Dictionary<Guid, Guid[]>();

            // Returns a new empty list when there are no vouchers.
            if (!vouchers.Any()) return new List<SaleVoucherSync>();

            // Attaches children by key. A voucher with no matching entry keeps whatever value the
            // property already had. Child rows whose voucher id matches no voucher are dropped.
            foreach (var v in vouchers)
            {
                //customer
                if (v.customerid.HasValue) { if (salecustomer_dict.ContainsKey(v.customerid.Value)) { v.sale_customer = salecustomer_dict[v.customerid.Value]; } }

                //sale person
                if (v.salepersonid.HasValue) { if (saleperson_dict.ContainsKey(v.salepersonid.Value)) { v.sale_person = saleperson_dict[v.salepersonid.Value]; } }

                //detail
                if (detail_dict.ContainsKey(v.voucherid)) { v.sale_vouchers_details = detail_dict[v.voucherid]; }

                //cashreceive
                if (salevoucher_cashreceive_dict.ContainsKey(v.voucherid)) { v.sale_vouchers_cashreceives = salevoucher_cashreceive_dict[v.voucherid]; }

                //tag
                if (tag_dict.ContainsKey(v.voucherid)) { v.tags = tag_dict[v.voucherid]; }
            }

            return vouchers;
        }

        /// <summary>
        /// Same result as the bulk overload, but for one voucher, using separate queries per child
        /// table. Returns null when the voucher lookup fails.
        /// </summary>
        public static async Task<SaleVoucherSync> GetWithChildAsync(Guid voucherid)
        {
            var voucher = await GetAsync(voucherid);
            if (voucher == null) return null;

            if (voucher.customerid.HasValue) voucher.sale_customer = await ObjectDataManager.GetSaleCustomer(voucher.customerid.Value);
            if (voucher.salepersonid.HasValue) voucher.sale_person = await ObjectDataManager.GetSalePerson(voucher.salepersonid.Value);
            
            var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
            voucher.sale_vouchers_details = details.ToArray();

            var cashreceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
            voucher.sale_vouchers_cashreceives = cashreceives.ToArray();

            var tags = await TagData.GetAsync(voucher.voucherid);
            voucher.tags = tags.Select(d => d.tagid).ToArray();

            return voucher;
        }

        /// <summary>
        /// Builds the next voucher number for this counter and day. The stem is the type prefix,
        /// then CounterId, a dash and the date as yyMMdd, followed by a five-digit sequence.
        /// </summary>
        public static async Task<string> GetNewVoucherId(string vtype, bool is_remainingstock)
        {
            var voucherNo = SaleManager.GetVoucherPrefixByType(vtype, is_remainingstock);
            // The stem is built from the local clock, so the sequence starts again at 00001 on
            // each new day and for each counter.
            voucherNo += Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");

            // Strips one leading '@' from stored ids so marked and unmarked ids share one
            // sequence. It then takes the greatest id starting with the stem, compared as text,
            // which works because the suffix is zero-padded to a fixed width.
            var maxVoucher = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.voucher_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                        ELSE voucher_ref_id 
		                        END
	                        ) AS voucher_ref_id
	                        FROM SaleVoucherSync
                        )t
                        WHERE t.voucher_ref_id LIKE ? ORDER BY voucher_ref_id DESC", voucherNo + "%");

            if (!string.IsNullOrWhiteSpace(maxVoucher))
            {
                // The text after the stem is parsed as the last sequence number. For example, if
                // the greatest match is stem + "00041", the suffix "00041" parses to 41 and the
                // new id is stem + "00042".
                var stringnumber = maxVoucher.Substring(voucherNo.Length);
                var number = 0;
                if (int.TryParse(stringnumber, out number))
                {
                    number++;
                    voucherNo += number.ToString("00000");
                }
                else
                {
                    // A suffix that is not an integer, such as extra characters after the digits,
                    // yields the literal suffix "xxxxx" instead of a number.
                    voucherNo += "xxxxx";
                }
            }
            else
            {
                // No id for this stem exists yet, so the sequence starts at 00001.
                voucherNo += "00001";
            }

            return voucherNo;
        }

        /// <summary>
        /// Finds the voucher whose id, with its leading '@' removed, sorts immediately before the
        /// given id as text, and loads its customer, sale person and children. A null id passes a
        /// NULL parameter, which matches no row, so the result is null.
        /// </summary>
        public static async Task<SaleVoucherSync> GetPrevious(string voucher_ref_id)
        {
            // Ordering is on the computed vid column rather than the stored id, so a '@' prefix
            // does not move a voucher out of sequence.
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(@"SELECT * 
                FROM 
                (
                    SELECT *,
	                (
		                CASE 
			                WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                ELSE voucher_ref_id 
		                END
	                ) AS vid
	                FROM SaleVoucherSync
                )t
                WHERE t.vid<? ORDER BY t.vid DESC LIMIT 1", voucher_ref_id?.Trim('@'));

            var voucher = vouchers.FirstOrDefault();
            if (voucher != null)
            {
                if (voucher.customerid.HasValue) voucher.sale_customer = await ObjectDataManager.GetSaleCustomer(voucher.customerid.Value);
                if (voucher.salepersonid.HasValue) voucher.sale_person = await ObjectDataManager.GetSalePerson(voucher.salepersonid.Value);
                
                var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
                voucher.sale_vouchers_details = details.ToArray();

                var cashreceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.sale_vouchers_cashreceives = cashreceives.ToArray();

                var tags = await TagData.GetAsync(voucher.voucherid);
                voucher.tags = tags.Select(d=>d.tagid).ToArray();
            }
    
            return voucher;
        }

        /// <summary>
        /// Mirror of GetPrevious: the nearest stripped id greater than the given one, in ascending
        /// order. Returns null when the given voucher is the last one or when no row matches.
        /// </summary>
        public static async Task<SaleVoucherSync> GetNext(string voucher_ref_id)
        {
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(@"SELECT * 
                FROM 
                (
                    SELECT *,
	                (
		                CASE 
			                WHEN voucher_ref_id LIKE '@%' THEN SUBSTR(voucher_ref_id,2)
			                ELSE voucher_ref_id 
		                END
	                ) AS vid
	                FROM SaleVoucherSync
                )t
                WHERE t.vid>? ORDER BY t.vid ASC LIMIT 1", voucher_ref_id?.Trim('@'));

            var voucher = vouchers.FirstOrDefault();
            if (voucher != null)
            {
                if (voucher.customerid.HasValue) voucher.sale_customer = await ObjectDataManager.GetSaleCustomer(voucher.customerid.Value);
                if (voucher.salepersonid.HasValue) voucher.sale_person = await ObjectDataManager.GetSalePerson(voucher.salepersonid.Value);
                
                var details = await SaleVoucherDetail.GetAsync(voucher.voucherid);
                voucher.sale_vouchers_details = details.ToArray();

                var cashreceives = await SaleVoucherCashReceive.GetAsync(voucher.voucherid);
                voucher.sale_vouchers_cashreceives = cashreceives.ToArray();

                var tags = await TagData.GetAsync(voucher.voucherid);
                voucher.tags = tags.Select(d=>d.tagid).ToArray();
            }
            return voucher;
        }

        /// <summary>
        /// SELECT 1 yields "1" when at least one dirty voucher other than an invtype 't' row
        /// exists. With no row, the scalar is null, which gives false.
        /// </summary>
        public static async Task<bool> HasUnsync()
        {
            var retval = await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM SaleVoucherSync WHERE dirty=1 AND invtype!='t' LIMIT 1");
            return retval != null;
        }

        /// <summary>
        /// Loads the vouchers waiting to sync (dirty=1, invtype other than 't') with their details,
        /// cash receipts and tags. Unlike GetWithChildAsync, it does not attach the customer or
        /// sale person.
        /// </summary>
        public static async Task<List<SaleVoucherSync>> GetUnsync()
        {
            //Voucher
            var vouchers = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>("SELECT * FROM SaleVoucherSync WHERE dirty=1 AND invtype!='t'");
            // A lazy projection over the list that was already loaded. Each of the three child
            // queries enumerates it again and gets the same ids.
            var voucherids = vouchers.Select(v => v.voucherid);

            //Detail
            var detail_dict = (await SaleVoucherDetail.GetByVoucherIdAsync(voucherids))?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.SaleVoucherDetail[]>();
            var salevoucher_cashreceive_dict = (await SaleVoucherCashReceive.GetByVoucherIdAsync(voucherids))?.GroupBy(d => d.voucherid).ToDictionary(d => d.Key, d => d.ToArray()) ?? new Dictionary<Guid, Models.SaleVoucherCashReceive[]>();

            //tag
            var tag_dict = (await TagData.GetByVoucherIdAsync(voucherids))?.GroupBy(d => d.objectid).ToDictionary(d => d.Key, d => d.Select(t => t.tagid).ToArray()) ?? new Dictionary<Guid, Guid[]>();

            foreach (var v in vouchers)
            {
                //detail
                if (detail_dict.ContainsKey(v.voucherid)) { v.sale_vouchers_details = detail_dict[v.voucherid]; }

                //cashreceive
                if (salevoucher_cashreceive_dict.ContainsKey(v.voucherid)) { v.sale_vouchers_cashreceives = salevoucher_cashreceive_dict[v.voucherid]; }

                //tag
                if (tag_dict.ContainsKey(v.voucherid)) { v.tags = tag_dict[v.voucherid]; }
            }

            return vouchers;
        }

        public static async Task<decimal> GetStockBalanceOfUnSyncVoucher(Guid itemid)
        {
            // Sums detail quantities for one item across every dirty voucher, with no invtype
            // filter, so invtype 't' vouchers are counted too.
            var stockList = await Variables.SQLiteConn.QueryAsync<VoucherBalance>(@"SELECT IFNULL(SUM(d.qty),0) AS balance
                    FROM SaleVoucherDetail AS d
                    INNER JOIN SaleVoucherSync AS v ON d.voucherid=v.voucherid
                    WHERE d.itemid=? AND v.dirty=1", itemid);
            var stock = stockList.FirstOrDefault();
            // IFNULL makes the sum 0 when nothing matches. The null check also covers an empty
            // result list.
            return stock?.balance ?? 0;
        }

        /// <summary>
        /// Removes synced vouchers (dirty=0) and their child rows. Each child delete selects its
        /// rows through a subquery on SaleVoucherSync, so the voucher rows must be deleted last.
        /// Deleting them first would leave the children with no matching parent and unreachable by
        /// these statements.
        /// </summary>
        public static async Task DeleteSyncVoucher() 
        {
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM SaleVoucherDetail WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE dirty=0);");
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM SaleVoucherCashReceive WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE dirty=0);");
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM SaleVoucherDetailProductCode WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE dirty=0);");
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM TagData WHERE objectid in (SELECT voucherid FROM SaleVoucherSync WHERE dirty=0);");
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM SaleVoucherSync WHERE voucherid in (SELECT voucherid FROM SaleVoucherSync WHERE dirty=0);");
        }

        /// <summary>
        /// Inserts the voucher row and then each non-empty child set. Returns false on any
        /// exception, but rows written before the failure stay in the database.
        /// </summary>
        public static async Task<bool> InsertAsync(SaleVoucherSync voucher)
        {
            try
            {
                // Stamps the creator as the current user's rowid in lower-case string form,
                // overwriting any value the caller set.
                voucher.create_by = Variables.CurrentUser.rowid.ToString().ToLower();
                await Variables.SQLiteConn.InsertAsync(voucher);
                
                if (voucher.sale_vouchers_details != null && voucher.sale_vouchers_details.Any())
                {
                    await SaleVoucherDetail.Insert(voucher.sale_vouchers_details.Select(detail => detail.CastObj<Models.SaleVoucherDetail>()));
                }

                if (voucher.sale_vouchers_cashreceives != null && voucher.sale_vouchers_cashreceives.Any())
                {
                    await SaleVoucherCashReceive.Insert(voucher.sale_vouchers_cashreceives.Select(cash => cash.CastObj<Models.SaleVoucherCashReceive>()));
                }

                if(voucher.tags != null && voucher.tags.Any())
                {
                    // Tags are stored as TagData rows linking the voucher id to each tag id.
                    await TagData.Insert(voucher.tags.Select(b => new Models.TagData { objectid = voucher.voucherid, tagid = b }));
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the voucher row, then replaces each child set by deleting all of its rows and
        /// inserting the new ones. A null or empty child array leaves the stored rows unchanged, so
        /// this method cannot clear a set to nothing.
        /// </summary>
        public static async Task<bool> UpdateAsync(SaleVoucherSync voucher)
        {
            try
            {
                await Variables.SQLiteConn.UpdateAsync(voucher);

                if (voucher.sale_vouchers_details != null && voucher.sale_vouchers_details.Any())
                {
                    await SaleVoucherDetail.Delete(voucher.voucherid);
                    await SaleVoucherDetail.Insert(voucher.sale_vouchers_details.Select(detail => detail.CastObj<Models.SaleVoucherDetail>()));
                }

                if (voucher.sale_vouchers_cashreceives != null && voucher.sale_vouchers_cashreceives.Any())
                {
                    await SaleVoucherCashReceive.Delete(voucher.voucherid);
                    await SaleVoucherCashReceive.Insert(voucher.sale_vouchers_cashreceives.Select(cash => cash.CastObj<Models.SaleVoucherCashReceive>()));
                }

                if(voucher.tags != null && voucher.tags.Any())
                {
                    await TagData.Delete(voucher.voucherid);
                    await TagData.Insert(voucher.tags.Select(b => new Models.TagData { objectid = voucher.voucherid, tagid = b }));
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes only url_attach and dirtyat. The dirty flag is left as it was.
        /// </summary>
        public static async Task UpdateAttachUrlDirtyAtAsync(SaleVoucherSync voucher)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET url_attach=?,dirtyat=? WHERE voucherid=?", voucher.url_attach, voucher.dirtyat, voucher.voucherid);
        }

        public static async Task UpdateLockUnLockAndPrintCount(SaleVoucherSync voucher)
        {
            // Setting dirty=1 puts the voucher back among the rows that HasUnsync and GetUnsync
            // return.
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET lock=?,printed_count=?,dirty=1 WHERE voucherid=?", voucher.@lock, voucher.printed_count, voucher.voucherid);
        }

        public static async Task LockUnlockAsync(SaleVoucherSync voucher)
        {
            await Variables.SQLiteConn.ExecuteAsync("UPDATE SaleVoucherSync SET lock=?,dirty=1 WHERE voucherid=?", voucher.@lock, voucher.voucherid);
        }

        /// <summary>
        /// Deletes the cash, product-code, expiry, detail and tag rows before the voucher row
        /// itself, which is deleted by primary key.
        /// </summary>
        public static async Task DeleteAsync(Guid voucherid)
        {
            await SaleVoucherCashReceive.Delete(voucherid);
            await SaleVoucherDetailProductCode.Delete(voucherid);
            await SaleVoucherDetailExpire.Delete(voucherid);
            await SaleVoucherDetail.Delete(voucherid);
            await TagData.Delete(voucherid);
            await Variables.SQLiteConn.DeleteAsync<SaleVoucherSync>(voucherid);
        }

        /// <summary>
        /// The voucher row is deleted first, and only when invtype is 't'. Its child rows are
        /// removed only if a row was actually deleted, so passing a non-temp id changes nothing.
        /// </summary>
        public static async Task DeleteTempVoucherAsync(Guid voucherid)
        {
            var sql = "DELETE FROM SaleVoucherSync WHERE voucherid=? AND invtype='t'";
            var i = await Variables.SQLiteConn.ExecuteAsync(sql, voucherid);

            if (i > 0)
            {
                await SaleVoucherCashReceive.Delete(voucherid);
                await SaleVoucherDetailProductCode.Delete(voucherid);
                await SaleVoucherDetailExpire.Delete(voucherid);
                await SaleVoucherDetail.Delete(voucherid);
                await TagData.Delete(voucherid);
            }
        }

        /// <summary>
        /// Sums total_balance over dirty vouchers for one customer and branch. A null customerid
        /// compares as NULL in SQL, matches nothing and gives 0.
        /// </summary>
        public static async Task<decimal> GetCreditVoucherBalanceByCustomerBranch(Guid? customerid, Guid branchid)
        {
            var sql = "SELECT IFNULL(SUM(total_balance),0) FROM SaleVoucherSync WHERE customerid=? AND branchid=? AND dirty=1";
            return await Variables.SQLiteConn.ExecuteScalarAsync<decimal>(sql, customerid, branchid);
        }

        /// <summary>
        /// Counts dirty vouchers with a positive total_balance by loading the full rows and
        /// returning the list's Count as a decimal.
        /// </summary>
        public static async Task<decimal> GetCreditVoucherCountByCustomerBranch(Guid? customerid, Guid branchid)
        {
            var sql = "SELECT * FROM SaleVoucherSync WHERE customerid=? AND branchid=? AND total_balance>0 AND dirty=1";
            var result = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(sql, customerid, branchid);
            return result.Count;
        }

        /// <summary>
        /// Same filter as the count above, returning the rows themselves.
        /// </summary>
        public static async Task<List<SaleVoucherSync>> GetCreditVoucherByCustomerBranch(Guid? customerid, Guid branchid)
        {
            string sql = "SELECT * FROM SaleVoucherSync WHERE customerid=? AND branchid=? AND total_balance>0 AND dirty=1";
            var result = await Variables.SQLiteConn.QueryAsync<SaleVoucherSync>(sql, customerid, branchid);
            return result;
        }

        /// <summary>
        /// Sums point_amount over the customer's dirty vouchers across all branches. Returns 0 when
        /// nothing matches or when customerid is null.
        /// </summary>
        public static async Task<decimal> GetPointsByCustomer(Guid? customerid)
        {
            var sql = "SELECT IFNULL(SUM(point_amount),0) FROM SaleVoucherSync WHERE customerid=? AND dirty=1";
            return await Variables.SQLiteConn.ExecuteScalarAsync<decimal>(sql, customerid);
        }
    }
}
