/*
 * Purchase cash-paid row, keyed on cash_paid_id, that notifies bound views when its reference,
 * amount, rate, account, currency or number is set. The overridden cash_paid_ref_id, paid_amount
 * and curr_rate keep their values in this class's own fields, so the base implementations are not
 * called for them. supplier, account and currency are object references marked Ignore, so
 * sqlite-net leaves them out of the row, while cash_paid_no, supplier_name and is_serverdata are
 * ordinary mapped columns.
 */
using System;
using SQLite;
using RalriVio.Globals;
using Model;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class PurchaseCashPaid : Model.purchase_cash_paid, INotifyPropertyChanged
    {
        private string _cash_paid_ref_id;
        private decimal _paid_amount;
        private decimal _curr_rate;
        private Account _account;
        private Currency _currency;
        private string _cash_paid_no;

        [PrimaryKey]
        public override Guid cash_paid_id { get => base.cash_paid_id; set => base.cash_paid_id = value; }

        public override string cash_paid_ref_id
        {
            get => _cash_paid_ref_id;
            set
            {
                _cash_paid_ref_id = value;
                OnPropertyChanged();
            }
        }
        public override decimal paid_amount { 
            get => _paid_amount; 
            set 
            {
                _paid_amount= value;
                OnPropertyChanged();
            } 
        }
        public override decimal curr_rate { 
            get => _curr_rate; 
            set 
            {
                _curr_rate= value;
                OnPropertyChanged();
            } 
        }
        [Ignore]
        public PurchaseSupplier supplier { get; set; }
        [Ignore]
        public Account account { 
            get => _account; 
            set 
            {
                _account= value;
                OnPropertyChanged();
            } 
        }
        [Ignore]
        public Currency currency { 
            get => _currency; 
            set 
            {
                _currency= value;
                OnPropertyChanged();
            } 
        }
        public string cash_paid_no { 
            get => _cash_paid_no; 
            set 
            {
                _cash_paid_no= value;
                OnPropertyChanged();
            } 
        }
        
        public bool is_serverdata { get; set; }
        public string supplier_name { get; set; }

        /// <summary>
        /// Formats paid_amount on each read with the decimal places for currid; the empty setter
        /// discards assignments.
        /// </summary>
        public string f_paid_amount { get => Functions.GetNumberFormattedString(this.paid_amount, Functions.GetDecimalPlace(this.currid)); set { } }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged itself, bindings going through that
        /// interface subscribe to this event; new keeps it apart from any inherited
        /// PropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
