/*
 * Stores and reads sale cash receipts in the shared SQLite connection, can fill in their customer,
 * account and currency, and issues new reference numbers. A receipt counts as unsynced while its
 * dirty column is 1. HasUnsync and GetUnsync look for those rows, and DeleteSyncSaleCashReceive
 * clears the rows whose dirty is 0.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using RalriVio.Models;
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class SaleCashReceive
    {
        public static async Task<List<Models.SaleCashReceive>> GetAsync() =>
            await Variables.SQLiteConn.Table<Models.SaleCashReceive>().ToListAsync();
        
        public static async Task<Models.SaleCashReceive> GetAsync(Guid? cash_receive_id) =>
            (await Variables
                .SQLiteConn
                .QueryAsync<Models.SaleCashReceive>
                ("SELECT * FROM SaleCashReceive " +
                "WHERE cash_receive_id=?",
                cash_receive_id))
                ?.FirstOrDefault();

        public static async Task<Models.SaleCashReceive> GetWithChildAsync(Guid cash_receive_id)
        {
            var saleCashReceive = await GetAsync(cash_receive_id);
            // A missing receipt returns null before any related lookup is made.
            if (saleCashReceive is null) return null;

            var customerid = saleCashReceive.customerid;
            // The customer is always looked up, while account and currency are looked up only when
            // their ids are set.
            saleCashReceive.sale_customer = await ObjectDataManager.GetSaleCustomer(saleCashReceive.customerid);

            if (saleCashReceive.accid != null)
                saleCashReceive.account = await ObjectDataManager.GetAccount(saleCashReceive.accid.Value);

            if (saleCashReceive.currid != null)
                saleCashReceive.currency = await ObjectDataManager.GetCurrency(saleCashReceive.currid);

            return saleCashReceive;
        }

        /// <summary>
        /// This bulk version loads all receipts and the three lookup dictionaries once, then fills
        /// each receipt's related objects from the dictionaries. An id that is absent from its
        /// dictionary leaves that property unset.
        /// </summary>
        public static async Task<List<Models.SaleCashReceive>> GetWithChildAsync()
        {
            var saleCashReceives = await GetAsync();
            var salecustomer_dict = await DataManager.GetSaleCustomerDictionary();
            var account_dict = await DataManager.GetAccountDictionary();
            var currency_dict = await DataManager.GetCurrencyDictionary();

            // The dictionaries are already loaded at this point, so an empty table still costs
            // those three reads.
            if (saleCashReceives.Count < 1) return new List<Models.SaleCashReceive>();

            foreach (var sc in saleCashReceives)
            {
                var customerid = sc.customerid;
                if (salecustomer_dict.ContainsKey(customerid))
                {
                    sc.sale_customer = salecustomer_dict[customerid];
                }

                if (sc.accid != null)
                {
                    if (account_dict.ContainsKey(sc.accid.Value)) sc.account = account_dict[sc.accid.Value];
                }

                if (sc.currid != null)
                {
                    if (currency_dict.ContainsKey(sc.currid)) sc.currency = currency_dict[sc.currid];
                }
            }

            return saleCashReceives;
        }

        /// <summary>
        /// Builds the next reference number for invtype from a prefix, the counter id and today's
        /// date as yyMMdd, followed by a five-digit sequence.
        /// </summary>
        public static async Task<string> GetCashReceiveRefId(string invtype)
        {
            var cashReceiveNo = Functions.GetCashReceivePrefixByInvtype(invtype) + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // This finds the highest existing reference that starts with the base, ignoring a
            // leading '@' on stored values. ExecuteScalarAsync returns the first column of the
            // first row in this descending text order, or null when nothing matches.
            var counter_exist = await Variables.SQLiteConn.ExecuteScalarAsync<string>(
                            "SELECT t.cash_receive_ref_id\r\n                        " +
                            "FROM\r\n" +
                            "(" +
                            "   SELECT \r\n" +
                            "   (" +
                                   "CASE " +
                                   "    WHEN cash_receive_ref_id LIKE '@%' THEN SUBSTR(cash_receive_ref_id,2)" +
                                   "    ELSE cash_receive_ref_id " +
                               "END" +
                               ") AS cash_receive_ref_id" +
                               "   FROM SaleCashReceive" +
                               ")t\r\n" +
                               "WHERE t.cash_receive_ref_id LIKE ? ORDER BY cash_receive_ref_id DESC",
                               cashReceiveNo + "%");

            if (!string.IsNullOrWhiteSpace(counter_exist))
            {
                // With base B and highest match B00042, the remainder 00042 parses to 42 and the
                // result is B00043.
                var counter_num_str = counter_exist.Substring(cashReceiveNo.Length);
                int counter_num;
                if (int.TryParse(counter_num_str, out counter_num))
                {
                    counter_num++;
                    cashReceiveNo += counter_num.ToString("00000");
                }
                else
                {
                    // A non-numeric remainder gives the literal suffix xxxxx instead of a sequence
                    // number.
                    cashReceiveNo += "xxxxx";
                }
            }
            else
            {
                // When no reference exists yet for this base, the sequence starts at 00001.
                cashReceiveNo += "00001";
            }

            return cashReceiveNo;
        }

        public static async Task InsertAsync(Models.SaleCashReceive saleCashReceive) =>
            await Variables.SQLiteConn.InsertAsync(saleCashReceive);

        public static async Task InsertAsync(IEnumerable<Models.SaleCashReceive> saleCashReceives) =>
            await Variables.SQLiteConn.InsertAllAsync(saleCashReceives, true);

        public static async Task UpdateAsync(Models.SaleCashReceive saleCashReceive) =>
            await Variables.SQLiteConn.UpdateAsync(saleCashReceive);

        /// <summary>
        /// The id is passed as the primary-key value to sqlite-net's DeleteAsync.
        /// </summary>
        public static async Task DeleteAsync(Guid cash_receive_id) =>
            await Variables.SQLiteConn.DeleteAsync<Models.SaleCashReceive>(cash_receive_id);

        public static async Task<bool> HasUnsync()
        {
            // SELECT 1 with LIMIT 1 stops at the first dirty row. ExecuteScalarAsync returns null
            // when there is none, and the check relies on that.
            var scr = await Variables.SQLiteConn.ExecuteScalarAsync<string>
                                ($@"SELECT 1 FROM SaleCashReceive WHERE dirty=1 LIMIT 1");
            return scr != null;
        }

        public static async Task<List<Models.SaleCashReceive>> GetUnsync()
        {
            var scrs = await Variables.SQLiteConn.QueryAsync<Models.SaleCashReceive>
                            ($@"SELECT * FROM SaleCashReceive WHERE dirty=1");
            return scrs;
        }

        /// <summary>
        /// Rows with dirty=1 are left in place.
        /// </summary>
        public static async Task DeleteSyncSaleCashReceive() =>
            await Variables.SQLiteConn.ExecuteAsync(@"DELETE FROM SaleCashReceive WHERE cash_receive_id in (SELECT cash_receive_id FROM SaleCashReceive WHERE dirty=0);");
    }
}
