/*
 * A logged customer activity with date, type, description, media, recipient, sent flag, staff and
 * signature strings, and a branch. It is keyed by aid, and customerid is marked as both foreign
 * and parent key.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_customer_activity: common_field
    {
        [PrimaryKey]
        public virtual System.Guid aid { get; set; }
        public System.DateTime adate { get; set; }
        [ForeignKey][ParentKey]
        public System.Guid customerid { get; set; }
        public string atype { get; set; }
        public string description { get; set; }
        public string usedmedia { get; set; }
        public string sendto { get; set; }
        public bool issent { get; set; }
        public string staffid { get; set; }
        public string staffsign { get; set; }
        public string customersign { get; set; }
        public System.Guid branchid { get; set; }
    }
}
