/*
 * Wraps a voucher cash-receipt row so that changes to its voucherno and linked account are
 * announced to bound views; Ignore keeps the account object out of the table.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace RalriVio.Models
{
    public class SaleVoucherCashReceive : Model.sale_voucher_cashreceive, INotifyPropertyChanged
    {
        private string _voucherno;
        private Account _account;

        /// <summary>
        /// Declared only in this class; each set notifies, even when the value is unchanged.
        /// </summary>
        public string voucherno
        {
            get => _voucherno;
            set
            {
                _voucherno = value;
                OnPropertyChanged("voucherno");
            }
        }

        [Ignore]
        public Models.Account account
        {
            get => _account;
            set
            {
                _account = value;
                OnPropertyChanged("account");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler before the null check, so removing the last subscriber mid-call can't
        /// throw.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
