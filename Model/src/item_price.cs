/*
 * One price line per item and priceid, with discount, tax and margin. rowid is a separate Guid
 * outside the key.
 */
using System;

namespace Model
{
    public class item_price : common_field
    {
        [PrimaryKey]
        [ParentKey]
        public virtual Guid itemid { get; set; }

        [PrimaryKey]
        [ForeignKey]
        public int priceid { get; set; }

        public decimal price { get; set; }
        public decimal discount { get; set; }
        public decimal tax { get; set; }
        public virtual Guid rowid { get; set; }

        public decimal margin { get; set; }
    }
}
