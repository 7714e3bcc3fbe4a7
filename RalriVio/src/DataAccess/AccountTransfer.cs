/*
 * Stores account transfers in SQLite and tracks pending rows through the dirty column: GetUnsync
 * and HasUnsync read rows with dirty=1, and DeleteSyncAccountTransfer removes those with dirty=0.
 * The GetWithChildAsync overloads load transfers and then attach the from and to account objects,
 * the list form from one account dictionary and the single form by per-id lookups.
 * GetNewAccTransferId derives the next reference number from the highest one already stored for
 * this counter and day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.DataAccess
{
    public class AccountTransfer
    {
        public static async Task<List<Models.AccountTransfer>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.AccountTransfer>().ToListAsync();
        }

        public static async Task<Models.AccountTransfer> GetAsync(Guid? tranid)
        {
            // QueryAsync returns a list, so FirstOrDefault yields null when no transfer has this
            // tranid.
            return (await Variables.SQLiteConn.QueryAsync<Models.AccountTransfer>("SELECT * FROM AccountTransfer WHERE tranid=?", tranid))?.FirstOrDefault();
        }

        public static async Task<List<Models.AccountTransfer>> GetWithChildAsync()
        {
            var accountTransfers = await GetAsync();

            // The dictionary is fetched once for all transfers instead of one query per row; a
            // transfer whose account id is not in the dictionary leaves that account property
            // unchanged.
            var dictAccounts = await DataManager.GetAccountDictionary();
            foreach (var accTran in accountTransfers)
            {
                // from_accid is nullable, so a transfer with no source account skips the lookup;
                // to_accid is read as a plain value.
                if (accTran.from_accid.HasValue)
                    if (dictAccounts.ContainsKey(accTran.from_accid.Value))
                        accTran.from_account = dictAccounts[accTran.from_accid.Value];
                if (dictAccounts.ContainsKey(accTran.to_accid))
                    accTran.to_account = dictAccounts[accTran.to_accid];
            }

            return accountTransfers;
        }

        public static async Task<Models.AccountTransfer> GetWithChildAsync(Guid? tranid)
        {
            var accTransfer = await GetAsync(tranid);

            // Unlike the list overload, a missing from_accid here explicitly sets from_account to
            // null.
            if (accTransfer.from_accid.HasValue)
                accTransfer.from_account = await ObjectDataManager.GetAccount(accTransfer.from_accid.Value);
            else
                accTransfer.from_account = null;

            if (accTransfer.to_accid != null)
                accTransfer.to_account = await ObjectDataManager.GetAccount(accTransfer.to_accid);

            return accTransfer;

        }

        public static async Task<List<Models.AccountTransfer>> GetUnsync()
        {
            // Returns every row with dirty=1, the same set HasUnsync tests for.
            return await Variables.SQLiteConn.QueryAsync<Models.AccountTransfer>("SELECT * FROM AccountTransfer WHERE dirty=1");
        }

        public static async Task<string> GetNewAccTransferId()
        {
            // The prefix is AT, the counter id, a dash and today's date as yyMMdd; a five-digit
            // sequence is appended below.
            var accTransferNo = "AT" + Variables.CounterId + "-" + DateTime.Now.ToString("yyMMdd");
            // A leading @ is stripped before matching, so references stored with and without it
            // share one sequence; sorting descending puts the highest match first, and
            // ExecuteScalarAsync returns only that value, or null when nothing matches.
            var acctranid = await Variables.SQLiteConn.ExecuteScalarAsync<string>(@"SELECT t.tran_ref_id
                        FROM
                        (
	                        SELECT 
	                        (
		                        CASE 
			                        WHEN tran_ref_id LIKE '@%' THEN SUBSTR(tran_ref_id,2)
			                        ELSE tran_ref_id 
		                        END
	                        ) AS tran_ref_id
	                        FROM AccountTransfer
                        )t
                        WHERE t.tran_ref_id LIKE ? ORDER BY tran_ref_id DESC", accTransferNo + "%");
            // With no match for this prefix the day starts at 00001.
            if (!string.IsNullOrWhiteSpace(acctranid))
            {
                int num;
                // The text after the prefix is parsed: if the highest is the prefix plus 00041,
                // num becomes 42 and the result ends in 00042; a tail that is not an integer gives
                // the suffix xxxxx. The zero padding keeps text order equal to numeric order for
                // five-digit tails.
                if (int.TryParse(acctranid.Substring(accTransferNo.Length), out num))
                {
                    num++;
                    accTransferNo += num.ToString("00000");
                }
                else
                    accTransferNo = accTransferNo + "xxxxx";
            }
            else
                accTransferNo = accTransferNo + "00001";

            return accTransferNo;
        }

        public static async Task InsertAsync(Models.AccountTransfer accountTransfer)
        {
            await Variables.SQLiteConn.InsertAsync(accountTransfer);
        }

        public static async Task InsertAsync(IEnumerable<Models.AccountTransfer> accountTransfers)
        {
            await Variables.SQLiteConn.InsertAllAsync(accountTransfers, true);
        }

        public static async Task UpdateAsync(Models.AccountTransfer accountTransfer)
        {
            await Variables.SQLiteConn.UpdateAsync(accountTransfer);
        }

        public static async Task DeleteAsync(Guid expensegroupid)
        {
            // Deletes the row whose primary key equals the given Guid.
            await Variables.SQLiteConn.DeleteAsync<Models.AccountTransfer>(expensegroupid);
        }

        public static async Task<bool> HasUnsync()
        {
            var result = await Variables.SQLiteConn.ExecuteScalarAsync<string>("SELECT 1 FROM AccountTransfer WHERE dirty=1 LIMIT 1");
            // ExecuteScalarAsync gives null when no row matches, so any dirty row makes this true;
            // LIMIT 1 stops the scan at the first one.
            return result != null;
        }

        public static async Task DeleteSyncAccountTransfer()
        {
            // Only rows with dirty=0 are deleted; rows still marked dirty=1 stay.
            await Variables.SQLiteConn.ExecuteAsync("DELETE FROM AccountTransfer WHERE tranid in (SELECT tranid FROM AccountTransfer WHERE dirty=0);");
        }
    }
}
