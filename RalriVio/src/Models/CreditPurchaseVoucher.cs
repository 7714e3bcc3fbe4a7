/*
 * Extends a purchase voucher with per-row credit-payment figures and list-row state for a bindable
 * collection. current_discount, current_paid, current_balance, isselectedrow and backgroundColor
 * each store the value they are given and then raise PropertyChanged through the OnPropertyChanged
 * inherited from PurchaseVoucher. The f_ properties build display strings on every read,
 * formatting the matching amount with the decimal places that Functions.GetDecimalPlace returns
 * for the voucher's currid, and their setters discard any value.
 */
using SQLite;
using RalriVio.Globals;
using Model;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RalriVio.Models
{
    public class CreditPurchaseVoucher : Models.PurchaseVoucher
    {
        private decimal _current_discount;
        private decimal _current_paid;
        private decimal _current_balance;
        private bool _isselectedrow;
        private Color _backgroundColor;

        public decimal current_discount { get => _current_discount; set { _current_discount = value; OnPropertyChanged(); } }
        public decimal current_paid { get => _current_paid; set { _current_paid = value; OnPropertyChanged(); } }
        public decimal current_balance { get => _current_balance; set { _current_balance = value; OnPropertyChanged(); } }

        public bool isselectedrow
        {
            get => _isselectedrow;
            set
            {
                _isselectedrow = value;
                OnPropertyChanged();
            }
        }
        public Color backgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                OnPropertyChanged();
            }
        }

        public string f_current_discount { get => Functions.GetNumberFormattedString(this.current_discount, Functions.GetDecimalPlace(this.currid)); set { } }
        /// <summary>
        /// Despite its name, this formats current_paid.
        /// </summary>
        public string f_current_receive { get => Functions.GetNumberFormattedString(this.current_paid, Functions.GetDecimalPlace(this.currid)); set { } }
        public string f_current_balance { get => Functions.GetNumberFormattedString(this.current_balance, Functions.GetDecimalPlace(this.currid)); set { } }
    }
}
