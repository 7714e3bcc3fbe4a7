/*
 * Currency group of purchase vouchers for a grouped list, carrying four totals and their display
 * strings. The constructor copies the vouchers into the list and stores the totals exactly as
 * passed, without summing the vouchers. currid sets the decimal places that every f_ property
 * uses, and sorting is kept for callers.
 */
using System.Collections.Generic;
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class PurchaseVoucherGroupByCurrency: List<PurchaseVoucher>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_total { get; set; }
        public string f_total_total { get => Functions.GetNumberFormattedString(this.total_total, Functions.GetDecimalPlace(this.currid)); set { } }
        public decimal total_total_discount { get; set; }
        public string f_total_total_discount { get => Functions.GetNumberFormattedString(this.total_total_discount, Functions.GetDecimalPlace(this.currid)); set { } }
        public decimal total_total_payment { get; set; }
        public string f_total_total_payment { get => Functions.GetNumberFormattedString(this.total_total_payment, Functions.GetDecimalPlace(this.currid)); set { } }
        public decimal total_total_balance { get; set; }
        public string f_total_total_balance { get => Functions.GetNumberFormattedString(this.total_total_balance, Functions.GetDecimalPlace(this.currid)); set { } }


        /// <summary>
        /// For example, total 1000, total_discount 50, payments 600 and balances 350 are stored
        /// unchanged, even if the vouchers add up to other sums; the f_ strings format them on each
        /// read.
        /// </summary>
        public PurchaseVoucherGroupByCurrency(string cid, int sort, decimal total, decimal total_discount, decimal payments, decimal balances, IEnumerable<PurchaseVoucher> purchaseVouchers)
            : base(purchaseVouchers)
        {
            this.currid = cid;
            this.sorting = sort;
            this.total_total = total;
            this.total_total_discount = total_discount;
            this.total_total_payment = payments;
            this.total_total_balance = balances;
        }
    }
}
