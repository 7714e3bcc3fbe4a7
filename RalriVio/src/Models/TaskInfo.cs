/*
 * Wraps a task for sqlite-net storage keyed by taskid and for data binding. options, assign_user
 * and sale_customer carry [SQLite.Ignore], so other code loads and saves them. manualid,
 * assign_user, sale_customer, ref_typename and ref_no raise PropertyChanged, while status_name and
 * the properties after it are plain, so views bound to those do not see later changes.
 * TaskInfoGroupBy copies tasks into a list labelled by date_type, TaskInfoStatus is a selectable
 * entry whose isselected notifies, and TaskOption adds nothing.
 */
using RalriVio.Globals;
using Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class TaskInfo : task, INotifyPropertyChanged
    {
        private string _manualid;
        private UserSync _assign_user;
        private SaleCustomerSync _sale_customer;
        private string _ref_typename;
        private string _ref_no;


        [SQLite.PrimaryKey]
        public override Guid taskid { get => base.taskid; set => base.taskid = value; }
        [SQLite.Ignore]
        public override Guid[] options { get => base.options; set => base.options = value; }
        /// <summary>
        /// Kept in this class's own field; this setter never writes base.manualid.
        /// </summary>
        public override string manualid { get => _manualid; set { _manualid = value; OnPropertyChanged(nameof(manualid)); } }
        

        public string status_name { get; set; }

        [SQLite.Ignore]
        public UserSync assign_user { get => _assign_user; set { _assign_user = value; OnPropertyChanged(nameof(assign_user)); } }

        [SQLite.Ignore]
        public SaleCustomerSync sale_customer { get => _sale_customer; set { _sale_customer = value; OnPropertyChanged(nameof(sale_customer)); } }

        public bool is_serverdata { get; set; }
        public string assign_to { get; set; }
        public string create_by { get; set; }
        public string status_image { get; set; }
        /// <summary>
        /// Each task carries its own date_type, and TaskInfoGroupBy carries one as its label;
        /// nothing here requires the two to match.
        /// </summary>
        public string date_type { get; set; }

        public string ref_typename { get => _ref_typename; set { _ref_typename = value; OnPropertyChanged(nameof(ref_typename)); } }
        public string ref_no { get => _ref_no; set { _ref_no = value; OnPropertyChanged(nameof(ref_no)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class TaskInfoGroupBy : List<TaskInfo>
    {
        public string date_type { get; private set; }

        /// <summary>
        /// The base List constructor copies the tasks, and date_type is fixed once constructed
        /// because its setter is private. A null sequence throws ArgumentNullException.
        /// </summary>
        public TaskInfoGroupBy(string type, IEnumerable<TaskInfo> taskInfos) : base(taskInfos)
        {
            date_type = type;
        }
    }

    public class TaskInfoStatus : INotifyPropertyChanged
    {
        public string id { get; set; }
        public string name { get; set; }
        private bool _isselected;
        public bool isselected { get => _isselected; set { _isselected = value; OnPropertyChanged(nameof(isselected)); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class TaskOption : Model.task_option
    {

    }
}
