/*
 * Extends synced sale vouchers with display text, a Xamarin.Forms Color and layout values, and
 * groups such views by currency with totals handed in by the caller. The group does not sum its
 * vouchers. Total, discount, payment and balance are taken as given, so they match the list only
 * if the caller computed them from the same vouchers.
 */
using RalriVio.Globals;
using Model;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RalriVio.Models
{
    public class VoucherView : SaleVoucherSync
    {
        public string invtype_name { get; set; }
        public string customer_name { get; set; }
        public string saleperson_name { get; set; }
        public Color color { get; set; }
        public decimal list_height { get; set; }
        public string overduedays_timeago { get; set; }
        public bool isvisible_baddebt { get; set; }
    }

    public class VoucherViewGroupByCurrency : List<VoucherView>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_total { get; set; }
        /// <summary>
        /// Each read looks up the decimal places for currid again and formats the total with them.
        /// The group raises no PropertyChanged, so setting total_total later does not refresh bound
        /// text.
        /// </summary>
        public string f_total_total
        {
            get => Functions.GetNumberFormattedString(total_total, Functions.GetDecimalPlace(currid));
            set { }
        }
        public decimal total_total_discount { get; set; }
        public string f_total_total_discount
        {
            get => Functions.GetNumberFormattedString(total_total_discount, Functions.GetDecimalPlace(currid));
            set { }
        }
        public decimal total_total_payment { get; set; }
        public string f_total_total_payment
        {
            get => Functions.GetNumberFormattedString(total_total_payment, Functions.GetDecimalPlace(currid));
            set { }
        }
        public decimal total_total_balance { get; set; }
        public string f_total_total_balance
        {
            get => Functions.GetNumberFormattedString(total_total_balance, Functions.GetDecimalPlace(currid));
            set { }
        }
        /// <summary>
        /// Copies voucherViews into the list through the base constructor, where a null sequence
        /// throws ArgumentNullException. currid and sorting can be set only here.
        /// </summary>
        public VoucherViewGroupByCurrency(string cid, int sort, decimal total, decimal total_discount,
            decimal payments, decimal balances, IEnumerable<VoucherView> voucherViews) : base(voucherViews)
        {
            currid = cid;
            sorting = sort;
            total_total = total;
            total_total_discount = total_discount;
            total_total_payment = payments;
            total_total_balance = balances;
        }
    }
}
