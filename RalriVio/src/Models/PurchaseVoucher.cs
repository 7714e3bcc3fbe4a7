/*
 * Purchase voucher row, keyed on voucherid, that bound views observe through PropertyChanged. Its
 * money fields, note and signature URL keep their values in this class's own fields and raise a
 * notification when set. The f_ properties turn each amount into a display string on every read,
 * using the decimal places for currid. The detail, cash-receive, attachment and tag arrays, the
 * supplier, the warehouse and the currency are marked Ignore, so sqlite-net stores none of them in
 * this row; CreditPurchaseVoucher extends this type and uses its OnPropertyChanged.
 */
using System;
using SQLite;
using RalriVio.Globals;
using Model;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class PurchaseVoucher : Model.purchase_voucher, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the overrides below; because the overrides are virtual, assignments
        /// made through a purchase_voucher reference still land in these fields.
        /// </summary>
        private Currency _currency;
        private decimal _discount_amount;
        private decimal _tax_amount;
        private decimal _transport_fee;
        private decimal _total;
        private decimal _total_balance;
        private decimal _curr_rate;
        private string _note;
        private string _url_sign;

        [PrimaryKey]
        public override Guid voucherid { get => base.voucherid; set => base.voucherid = value; }
        [SQLite.Ignore]
        public override purchase_voucher_detail[] purchase_vouchers_details { get => base.purchase_vouchers_details; set => base.purchase_vouchers_details = value; }
        [SQLite.Ignore]
        public override purchase_voucher_cashreceive[] purchase_vouchers_cashreceives { get => base.purchase_vouchers_cashreceives; set => base.purchase_vouchers_cashreceives = value; }
        [SQLite.Ignore]
        public override purchase_attachment[] purchase_attachments { get => base.purchase_attachments; set => base.purchase_attachments = value; }
        [SQLite.Ignore]
        public override Guid[] tags { get => base.tags; set => base.tags = value; }
        [SQLite.Ignore]
        public PurchaseSupplier purchase_supplier { get; set; }
        [SQLite.Ignore]
        public Warehouse warehouse { get; set; }
        [SQLite.Ignore]
        public Currency currency {
            get => _currency;
            set { _currency = value; OnPropertyChanged(); }
        }
        
        public string supplier_name { get; set; }
        public string voucher_no { get; set; }
        public bool is_serverdata { get; set; }
        public override decimal discount_amount { 
            get => _discount_amount; 
            set 
            {
                _discount_amount = value;
                OnPropertyChanged();
            } 
        }
        public override decimal tax_amount { 
            get => _tax_amount; 
            set 
            {
                _tax_amount= value;
                OnPropertyChanged();
            } 
        }
        public override decimal transport_fee { 
            get => _transport_fee; 
            set 
            {
                _transport_fee = value;
                OnPropertyChanged();
            } 
        }
        /// <summary>
        /// Declared here rather than overriding a base member; callers set it, and nothing in this
        /// class derives it from the other amounts.
        /// </summary>
        public decimal total { 
            get => _total; 
            set 
            {
                _total= value;
                OnPropertyChanged();
            } 
        }
        public override decimal total_balance { 
            get => _total_balance; 
            set 
            {
                _total_balance= value;
                OnPropertyChanged();
            } 
        }
        /// <summary>
        /// Also raises f_curr_rate, so a label bound to the formatted rate rereads it when the rate
        /// changes.
        /// </summary>
        public override decimal curr_rate { 
            get => _curr_rate; 
            set 
            {
                _curr_rate= value;
                OnPropertyChanged();
                OnPropertyChanged("f_curr_rate");
            } 
        }
        public override string note { 
            get => _note; 
            set 
            {
                _note= value;
                OnPropertyChanged();
            } 
        }
        public override string url_sign {
            get => _url_sign;
            set
            {
                _url_sign = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// This setter stores nothing and only raises PropertyChanged for f_curr_rate; the other f_
        /// setters discard assignments silently.
        /// </summary>
        public string f_curr_rate { get => Functions.GetNumberFormattedString(this.curr_rate, Functions.GetDecimalPlace(this.currid)); set { OnPropertyChanged(); } }
        public string f_discount_amount { get => Functions.GetNumberFormattedString(this.discount_amount, Functions.GetDecimalPlace(this.currid)); set { } }
        public string f_tax_amount { get => Functions.GetNumberFormattedString(this.tax_amount, Functions.GetDecimalPlace(this.currid)); set { } }
        public string f_transport_fee { get => Functions.GetNumberFormattedString(this.transport_fee, Functions.GetDecimalPlace(this.currid)); set { } }
        public string f_total { get => Functions.GetNumberFormattedString(this.total, Functions.GetDecimalPlace(this.currid)); set { } }
        /// <summary>
        /// Formats total_payment, which is inherited from purchase_voucher and has no backing field
        /// in this class.
        /// </summary>
        public string f_total_payment { get => Functions.GetNumberFormattedString(this.total_payment, Functions.GetDecimalPlace(this.currid)); set { } }
        public string f_total_balance { get => Functions.GetNumberFormattedString(this.total_balance, Functions.GetDecimalPlace(this.currid)); set { } }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged itself, bindings going through that
        /// interface subscribe to this event; CreditPurchaseVoucher's setters raise it too.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
