/*
 * Links one customer to one sale_discount; both Guids form the key, with customerid as parent.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_customer_discount
    {
        [PrimaryKey]
        [ParentKey]
        public virtual System.Guid customerid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public virtual System.Guid discountid { get; set; }
    }
}
