/*
 * Purchase request row keyed on prid, with the detail array and approving UserSync marked Ignore,
 * so sqlite-net leaves them out of the row. refid, adate, requestby_name and appr_user_by store
 * their values in this class and raise PropertyChanged, so bound views refresh. pr_no and
 * is_serverdata are plain properties that raise no notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class PurchaseRequest : Model.purchase_request, INotifyPropertyChanged
    {
        private string _refid;
        private string _adate;
        private string _requestby_name;
        private UserSync _appr_user_by;

        [SQLite.PrimaryKey]
        public override Guid prid { get => base.prid; set => base.prid = value; }
        [SQLite.Ignore]
        public override Model.purchase_request_detail[] detail { get => base.detail; set => base.detail = value; }

        /// <summary>
        /// The override keeps refid in this class's own field, so the base implementation's storage
        /// is bypassed.
        /// </summary>
        public override string refid
        {
            get => _refid;
            set
            {
                _refid = value;
                OnPropertyChanged();
            }
        }
        public string adate
        {
            get => _adate;
            set
            {
                _adate = value;
                OnPropertyChanged();
            }
        }
        public string requestby_name
        {
            get => _requestby_name;
            set
            {
                _requestby_name = value;
                OnPropertyChanged();
            }
        }
        [SQLite.Ignore]
        public UserSync appr_user_by
        {
            get => _appr_user_by;
            set
            {
                _appr_user_by = value;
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

        public string pr_no { get; set; }
        public bool is_serverdata { get; set; }
    }
}
