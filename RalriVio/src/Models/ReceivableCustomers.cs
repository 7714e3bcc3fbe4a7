/*
 * Models rows of the receivable-customers report for display and groups them by currency. Each row
 * formats its overdue and total balance amounts with the decimal places for its currid, and it
 * announces changes to customeridname. The group class wraps a copied list of rows with a currency
 * id, a sort key and totals that the caller passes in rather than sums it computes.
 */
using RalriVio.Globals;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class ReceivableCustomers : Model.report.receivable_customers, INotifyPropertyChanged
    {
        private string _customeridname;
        /// <summary>
        /// Linked customer and validity flag set by callers; neither raises a change notice.
        /// </summary>
        public Models.SaleCustomerSync customer { get; set; }
        public bool isvalidcustomer { get; set; }
        public string customeridname
        {
            get => _customeridname;
            set
            {
                _customeridname = value;
                OnPropertyChanged("customeridname");
            }
        }
        public string f_overdue_amount { get { return Functions.GetNumberFormattedString(overdue_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_total_balance { get { return Functions.GetNumberFormattedString(total_balance, Functions.GetDecimalPlace(currid)); } set { } }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Serves as one group of a grouped list: the list holds the rows, and the extra properties
    /// describe the group header.
    /// </summary>
    public class ReceivableCustomersGroupByCurrency : List<ReceivableCustomers>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_overdue_amount { get; set; }
        public string f_total_overdue_amount { get { return Functions.GetNumberFormattedString(total_overdue_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public decimal total_total_balance { get; set; }
        public string f_total_total_balance { get { return Functions.GetNumberFormattedString(total_total_balance, Functions.GetDecimalPlace(currid)); } set { } }

        /// <summary>
        /// Copies receivableCustomers into the list; a null sequence makes List&lt;T&gt; throw
        /// ArgumentNullException. total and balances are stored as given, so they match the rows
        /// only if the caller summed them.
        /// </summary>
        public ReceivableCustomersGroupByCurrency(string cid, int sort, decimal total, decimal balances, IEnumerable<ReceivableCustomers> receivableCustomers) : base(receivableCustomers)
        {
            currid = cid;
            sorting = sort;
            total_overdue_amount = total;
            total_total_balance = balances;
        }
    }
}
