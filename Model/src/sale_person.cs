/*
 * A salesperson with a natural reference id, name, phone and branch. The commissions array mirrors
 * sale_person_commission rows.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_person: common_field
    {
        public sale_person()
        {
            // A new salesperson starts with an empty commissions array, not null.
            commissions = new Guid[] { };
        }

        [PrimaryKey]
        public virtual System.Guid salepersonid { get; set; }
        [NaturalKey]
        public virtual string saleperson_ref_id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        [ForeignKey]
        public System.Guid branchid { get; set; }

        [Ignore]
        public virtual Guid[] commissions { get; set; }
    }
    
}
