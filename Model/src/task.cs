using System;
using System.Text.Json.Serialization;

namespace Model
{
    #region table 'task'
    public class task : common_field
    {
        /// <summary>
        /// Starts options empty so callers can enumerate it before any task_option rows are loaded.
        /// </summary>
        public task()
        {
            options = new Guid[] { };
        }

        ///<summary>
        /// *taskid       guid
        ///</summary>
        [PrimaryKey]
        public virtual Guid taskid { get; set; }
        public Guid branchid { get; set; }
        ///<summary>
        /// create_date   datetime
        ///</summary>
        public DateTime create_date { get; set; }

        ///<summary>
        /// schedule_date datetime
        ///</summary>
        public DateTime schedule_date { get; set; }

        ///<summary>
        /// ref_type      ascii         Invoice Type
        ///</summary>
        public string ref_type { get; set; }

        ///<summary>
        /// ref_id        guid Invoice ID
        ///</summary>
        public Guid? ref_id { get; set; }

        ///<summary>
        /// description   ascii         
        ///</summary>
        public string description { get; set; }

        public string assign_userid { get; set; }

        ///<summary>
        /// assign_salepersonid guid    salepersonid of staff 
        ///</summary>
        public Guid? assign_salepersonid { get; set; }

        ///<summary>
        /// status        ascii
        ///</summary>
        public string status { get; set; }

        ///<summary>
        /// status_date   datetime      
        ///</summary>
        public DateTime status_date { get; set; }

        ///<summary>
        /// note          string 
        ///</summary>
        public string note { get; set; }
        public Guid? customerid { get; set; }
        public virtual string manualid { get; set; }

        /// <summary>
        /// Not a column; each element is stored as a task_option row keyed by taskid and oid.
        /// </summary>
        [Ignore]
        public virtual Guid[] options { get; set; }
    }

    /// <summary>
    /// Composite key lets one task carry each option id only once.
    /// </summary>
    public class task_option
    {
        [PrimaryKey]
        [ParentKey]
        public Guid taskid { get; set; }
        [PrimaryKey]
        public Guid oid { get; set; }
    }
    #endregion
}
