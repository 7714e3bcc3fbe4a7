/*
 * Models a transfer between two accounts, stored under tranid with its from and to Account objects
 * kept out of the table. Setting tran_ref_id or curr_rate raises PropertyChanged so bindings see
 * the new value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class AccountTransfer : Model.account_transfer, INotifyPropertyChanged
    {
        private string _tran_ref_id;
        private decimal _curr_rate;

        [SQLite.PrimaryKeyAttribute]
        public override Guid tranid { get; set; }

        [SQLite.Ignore]
        public Account to_account { get; set; }

        [SQLite.Ignore]
        public Account from_account { get; set; }

        public override string tran_ref_id
        {
            get => _tran_ref_id;
            set
            {
                _tran_ref_id = value;
                OnPropertyChanged();
            }
        }

        public override decimal curr_rate
        {
            get => _curr_rate;
            set
            {
                _curr_rate = value;
                OnPropertyChanged();
            }
        }

        public string acctransfer_no { get; set; }

        public bool is_serverdata { get; set; }
            
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed between the null check and
        /// the call cannot leave a null to invoke; CallerMemberName fills in the setter's property
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
