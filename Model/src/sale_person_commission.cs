/*
 * Links one salesperson to one commission id; both Guids form the key, with salepersonid as
 * parent.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_person_commission
    {
        [PrimaryKey]
        [ParentKey]
        public virtual System.Guid salepersonid { get; set; }        
        [PrimaryKey]
        [ForeignKey]
        public virtual System.Guid commissionid { get; set; }
    }
}
