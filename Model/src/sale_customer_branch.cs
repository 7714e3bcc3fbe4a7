/*
 * Links one customer to one branch; both Guids form the key, with customerid as parent.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_customer_branch
    {
        [PrimaryKey]
        [ParentKey]
        public virtual System.Guid customerid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public virtual System.Guid branchid { get; set; }
    }
}
