/*
 * Currency group of cash-paid rows for a grouped list, with a sort key and a total paid amount.
 */
using System.Collections.Generic;
using RalriVio.Globals;


namespace RalriVio.Models
{
    public class PurchaseCashPaidGroupByCurrency : List<PurchaseCashPaid>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_paid_amount { get; set; }
        public string f_total_paid_amount { get => Functions.GetNumberFormattedString(this.total_paid_amount, Functions.GetDecimalPlace(this.currid)); set { } }

        /// <summary>
        /// Copies the rows into the list and takes the total as given instead of summing the rows;
        /// for example, receives 300 gives total_paid_amount 300 whatever the rows hold.
        /// </summary>
        public PurchaseCashPaidGroupByCurrency(string cid, int sort, decimal receives, IEnumerable<PurchaseCashPaid> purchaseCashPaid)
            : base(purchaseCashPaid)
        {
            this.currid = cid;
            this.sorting = sort;
            this.total_paid_amount = receives;
        }
    }
}
