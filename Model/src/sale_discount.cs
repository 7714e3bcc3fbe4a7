/*
 * A named discount scheme with a brand string and a creditnote flag, keyed by discountid.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_discount: common_field
    {
        [PrimaryKey]
        public virtual System.Guid discountid { get; set; }
        public string name { get; set; }
        public string brand { get; set; }
        public bool creditnote { get; set; }
    }
}
