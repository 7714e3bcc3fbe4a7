/*
 * Extends a sale voucher row with working amounts: current_discount, current_receive and
 * current_balance, plus a selection flag and row colour, each raising PropertyChanged when set.
 * The f_ properties turn amounts into text using the decimal places of the voucher's own currid.
 */
using RalriVio.Globals;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RalriVio.Models
{
    public class CreditVoucher : Model.sale_voucher, INotifyPropertyChanged
    {
        private decimal _current_discount;
        public decimal current_discount
        {
            get => _current_discount;
            set
            {
                _current_discount = value;
                OnPropertyChanged();
            }
        }
        private decimal _current_receive;
        public decimal current_receive
        {
            get => _current_receive;
            set
            {
                _current_receive = value;
                OnPropertyChanged();
            }
        }

        private decimal _current_balance;
        public decimal current_balance
        {
            get => _current_balance;
            set
            {
                _current_balance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection and colour sit on each voucher, so every row carries its own state for
        /// binding.
        /// </summary>
        private bool _isselectedrow;
        public bool isselectedrow
        {
            get => _isselectedrow;
            set
            {
                _isselectedrow = value;
                OnPropertyChanged();
            }
        }

        private Color _backgroundColor;
        public Color backgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each getter reads the amount and currid at call time, e.g. current_discount 12.5 with a
        /// currency of 2 decimal places is passed as (12.5, 2); the empty setter drops any value a
        /// binding writes.
        /// </summary>
        public string f_current_discount { get => Functions.GetNumberFormattedString(current_discount, Functions.GetDecimalPlace(base.currid)); set { } }
        public string f_current_receive { get => Functions.GetNumberFormattedString(current_receive, Functions.GetDecimalPlace(base.currid)); set { } }
        public string f_current_balance { get => Functions.GetNumberFormattedString(current_balance, Functions.GetDecimalPlace(base.currid)); set { } }
        public string f_total { get => Functions.GetNumberFormattedString(total, Functions.GetDecimalPlace(base.currid)); set { } }
        public string f_total_payment { get => Functions.GetNumberFormattedString(base.total_payment, Functions.GetDecimalPlace(base.currid)); set { } }
        public string f_total_balance { get => Functions.GetNumberFormattedString(base.total_balance, Functions.GetDecimalPlace(base.currid)); set { } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local so a handler unsubscribed on another thread between check
        /// and call cannot leave a null to invoke.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
