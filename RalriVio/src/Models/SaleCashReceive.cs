/*
 * Represents a cash receipt from a sale customer as a SQLite row and a bindable object, and groups
 * receipts by currency for lists. The reference id, amount, rate, credit-note reference and
 * receipt-number properties store their values in this class and announce each change. The linked
 * customer, account and currency objects are kept out of the table. The group class carries a
 * currency id, a sort key and a total supplied by the caller.
 */
using RalriVio.Globals;
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class SaleCashReceive :Model.sale_cash_receive, INotifyPropertyChanged
    {
        private Models.Account _account;
        private Models.Currency _currency;
        private string _cash_receive_ref_id;
        private decimal _receive_amount;
        private decimal _curr_rate;
        private string _cnote_ref_id;
        private string _cash_receive_no;

        /// <summary>
        /// Primary key of the receipt table; as an auto-property it keeps its own backing value and
        /// raises no notice.
        /// </summary>
        [PrimaryKey]
        public override Guid cash_receive_id { get; set; }

        /// <summary>
        /// Linked customer, ignored by SQLite and set without a change notice, unlike account and
        /// currency below.
        /// </summary>
        [Ignore]
        public Models.SaleCustomer sale_customer { get; set; }

        [Ignore]
        public Models.Account account { 
            get => _account;
            set
            {
                _account = value;
                OnPropertyChanged("account");
            }
        }

        [Ignore]
        public Models.Currency currency
        {
            get => _currency;
            set
            {
                _currency = value;
                OnPropertyChanged("currency");
            }
        }

        public override string cash_receive_ref_id
        {
            get => _cash_receive_ref_id; 
            set {
                _cash_receive_ref_id = value;
                OnPropertyChanged("cash_receive_ref_id");
            }
        }
        public override decimal receive_amount
        {
            get => _receive_amount; 
            set{
                _receive_amount = value;
                OnPropertyChanged("receive_amount");
            }
        }

        public override decimal curr_rate
        {
            get => _curr_rate;
            set
            {
                _curr_rate = value;
                OnPropertyChanged("curr_rate");
            }
        }

        /// <summary>
        /// cnote_ref_id and cash_receive_no are declared only in this class, unlike the overrides
        /// above, but notify the same way.
        /// </summary>
        public string cnote_ref_id {
            get => _cnote_ref_id;
            set
            {
                _cnote_ref_id = value;
                OnPropertyChanged("cnote_ref_id");
            }
        }

        public string cash_receive_no {
            get => _cash_receive_no;
            set
            {
                _cash_receive_no = value;
                OnPropertyChanged("cash_receive_no");
            }
        }
        /// <summary>
        /// is_serverdata and customer_name are plain auto-properties with no change notice.
        /// </summary>
        public bool is_serverdata { get; set; }

        public string customer_name { get; set; }
        /// <summary>
        /// Formats receive_amount on each read with the decimal places for currid, a base member;
        /// the setter ignores input.
        /// </summary>
        public string f_receive_amount { get { return Functions.GetNumberFormattedString(receive_amount, Functions.GetDecimalPlace(currid)); } set { } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SaleCashReceiveGroupByCurrency : List<SaleCashReceive>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_receive_amount { get; set; }
        public string f_total_receive_amount { get { return Functions.GetNumberFormattedString(total_receive_amount, Functions.GetDecimalPlace(currid)); } set { } }

        /// <summary>
        /// Copies saleCashReceives into the list and stores receives as the group total without
        /// checking it against the rows.
        /// </summary>
        public SaleCashReceiveGroupByCurrency(string cid, int sort, decimal receives, IEnumerable<SaleCashReceive> saleCashReceives) : base(saleCashReceives)
        {
            currid = cid;
            sorting = sort;
            total_receive_amount = receives;
        }
    }
}
