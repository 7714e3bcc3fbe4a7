/*
 * Stores and reads purchase cash-paid records on the shared SQLite connection and attaches their
 * supplier, account and currency objects. Loading a single record goes through ObjectDataManager
 * lookups, while the list form fetches three dictionaries from DataManager once and matches each
 * row against them. GetCashPaidRefId issues the next reference number for today's prefix. The
 * dirty flag separates unsynced rows, read by HasUnsync and GetUnsync, from synced ones that
 * DeleteSyncPurchaseCashPaid clears.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace RalriVio.DataAccess
{
    public class PurchaseCashPaid
    {

        public static async Task<List<Models.PurchaseCashPaid>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.PurchaseCashPaid>().ToListAsync();
        }

        public static async Task<Models.PurchaseCashPaid> GetAsync(Guid? cash_paid_id)
        {
            var purchaseCashReceives = await Variables.SQLiteConn.QueryAsync<Models.PurchaseCashPaid>("SELECT * FROM PurchaseCashPaid WHERE cash_paid_id=?", cash_paid_id);
            // Only the first matching row is returned, and no match gives null.
            return purchaseCashReceives?.FirstOrDefault();
        }

        public static async Task<Models.PurchaseCashPaid> GetWithChildAsync(Guid cash_paid_id)
        {
            var result = await GetAsync(cash_paid_id);
            // A missing record returns null before any child lookup is made. Each child is then
            // fetched only when its id is set.
            if (result == null) return null;
            if (result.supplierid != null)
                result.supplier = await ObjectDataManager.GetPurchaseSupplier(result.supplierid);
            if (result.accid != null)
                result.account = await ObjectDataManager.GetAccount(result.accid);
            if (result.currid != null)
                result.currency = await ObjectDataManager.GetCurrency(result.currid);
            return result;
        }

        public static async Task<List<Models.PurchaseCashPaid>> GetWithChildAsync()
        {
            var purchaseCashReceives = await GetAsync();
            var supplier_dict = await DataManager.GetPurchaseSupplierDictionary();
            var account_dict = await DataManager.GetAccountDictionary();
            var currency_dict = await DataManager.GetCurrencyDictionary();
            // The three dictionaries are loaded even when the table is empty; in that case an
            // empty table yields a new empty list.
            if (purchaseCashReceives.Count() < 1) return new List<Models.PurchaseCashPaid>();
            foreach (var i in purchaseCashReceives)
            {
                if (supplier_dict.ContainsKey(i.supplierid))
                    i.supplier = supplier_dict[i.supplierid];
                if (account_dict.ContainsKey(i.accid))
                    i.account = account_dict[i.accid];
                // currid is checked for null before the lookup. Rows whose ids are not dictionary
                // keys keep their child objects unset.
                if (i.currid != null && currency_dict.ContainsKey(i.currid))
                    i.currency = currency_dict[i.currid];
            }
            return purchaseCashReceives;
        }

        /// <summary>
        /// The number is built from the prefix for invtype, then CounterId, a dash and the local
        /// date as yyMMdd, then a five-digit sequence. For example, if the highest stored id with
        /// today's prefix ends in 00041, the result ends in 00042.
        /// </summary>
        public static async Task<string> GetCashPaidRefId(string invtype)   
        {
            string cashReceiveNo = Functions.GetCashPaidPrefixByInvtype(invtype) + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            
            // A leading '@' is stripped before the LIKE match, so ids stored with it still count
            // toward the sequence. Ordering is by text, descending, and only the first value is
            // read.
            var last = await Variables.SQLiteConn.ExecuteScalarAsync<string>(
                @"SELECT t.cash_paid_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN cash_paid_ref_id LIKE '@%' THEN SUBSTR(cash_paid_ref_id,2)
			                        ELSE cash_paid_ref_id 
		                        END
	                        ) AS cash_paid_ref_id
	                        FROM PurchaseCashPaid
                        )t
                        WHERE t.cash_paid_ref_id LIKE ? ORDER BY cash_paid_ref_id DESC", cashReceiveNo + "%");
            // If no id exists for today's prefix, the sequence starts at 00001.
            if (!string.IsNullOrWhiteSpace(last))
            {
                int lastNo;
                // The suffix after the prefix must parse as an int. If it does not, the sequence
                // is written as xxxxx instead of a number.
                if (int.TryParse(last.Substring(cashReceiveNo.Length), out lastNo))
                {
                    lastNo++;
                    cashReceiveNo += lastNo.ToString("00000");
                }
                else
                    cashReceiveNo += "xxxxx";
            }
            else
                cashReceiveNo += "00001";
            return cashReceiveNo;
        }

        public static async Task InsertAsync(Models.PurchaseCashPaid purchaseCashPaid)
        {
            await Variables.SQLiteConn.InsertAsync(purchaseCashPaid);
        }

        public static async Task InsertAsync(IEnumerable<Models.PurchaseCashPaid> purchaseCashPaids)
        {
            await Variables.SQLiteConn.InsertAllAsync(purchaseCashPaids);
        }

        public static async Task UpdateAsync(Models.PurchaseCashPaid purchaseCashPaid)
        {
            await Variables.SQLiteConn.UpdateAsync(purchaseCashPaid);
        }

        public static async Task DeleteAsync(Guid cash_paid_id)
        {
            await Variables.SQLiteConn.DeleteAsync<Models.PurchaseCashPaid>(cash_paid_id);
        }

        public static async Task<bool> HasUnsync()
        {
            // The scalar is the text 1 when at least one dirty row exists, and null otherwise.
            return await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT 1 FROM PurchaseCashPaid WHERE dirty=1 LIMIT 1") != null;
        }

        public static async Task<List<Models.PurchaseCashPaid>> GetUnsync()
        {
            return await Variables.SQLiteConn.QueryAsync<Models.PurchaseCashPaid>(@"SELECT * FROM PurchaseCashPaid WHERE dirty=1");
        }

        public static async Task DeleteSyncPurchaseCashPaid()
        {
            // Targets the rows whose cash_receive_id appears among rows with dirty=0.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM PurchaseCashPaid WHERE cash_receive_id in " +
                "(SELECT cash_receive_id FROM PurchaseCashPaid WHERE dirty=0);");
        }

    }
}
