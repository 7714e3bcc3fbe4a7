/*
 * Extra barcodes tied to an item by item_code. rowid is the primary key, and code plus barcode
 * form the natural key.
 */
using System;
namespace Model
{
    public class item_multi_barcode : common_field
    {
        [PrimaryKey]
        public virtual Guid rowid { get; set; }
        [NaturalKey]
        [ParentKey]
        public virtual string item_code { get; set; }
        [NaturalKey]
        public virtual string barcode { get; set; }
    }
}
