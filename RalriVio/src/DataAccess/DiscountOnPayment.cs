/*
 * Reads all DiscountOnPayment rows from the shared SQLite connection and bulk-inserts them in a
 * single transaction.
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
    public class DiscountOnPayment
    {
        public static async Task<List<Models.DiscountOnPayment>> GetAsync()
        {
            return await Variables.SQLiteConn.Table<Models.DiscountOnPayment>().ToListAsync();
        }

        public static async Task InsertAsync(IEnumerable<Models.DiscountOnPayment> discountOnPayments)
        {
            await Variables.SQLiteConn.InsertAllAsync(discountOnPayments, true);
        }
    }
}
