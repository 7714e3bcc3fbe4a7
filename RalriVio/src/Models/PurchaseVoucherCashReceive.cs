/*
 * Cash-receive row for purchase vouchers whose receive, change_given, discount, voucherno and
 * account raise PropertyChanged when set. The three amount overrides keep their values in this
 * class's own fields, so the base implementations are bypassed. account is marked Ignore, so
 * sqlite-net leaves the Account object out of the row, while voucherno is an ordinary mapped
 * column.
 */
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class PurchaseVoucherCashReceive: Model.purchase_voucher_cashreceive, INotifyPropertyChanged
    {
        private decimal _receive;
        private decimal _change_given;
        private decimal _discount;
        private string _voucherno;
        private Account _account;

        public override decimal receive { 
            get => _receive; 
            set 
            {
                _receive= value;
                OnPropertyChanged();
            } 
        }
        public override decimal change_given { 
            get => _change_given; 
            set 
            {
                _change_given= value;
                OnPropertyChanged();
            } 
        }
        public override decimal discount { 
            get => _discount; 
            set 
            {
                _discount= value;
                OnPropertyChanged();
            } 
        }
        public string voucherno { 
            get => _voucherno; 
            set 
            {
                _voucherno= value;
                OnPropertyChanged();
            } 
        }
        [Ignore]
        public Account account { 
            get => _account; 
            set 
            {
                _account= value;
                OnPropertyChanged();
            } 
        }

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
