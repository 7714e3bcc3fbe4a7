/*
 * Extra-barcode row keyed on rowid; barcode and item_code are overridden only to pass straight
 * through to the base implementation.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class ItemMultiBarcode: Model.item_multi_barcode
    {
        [PrimaryKey]
        public override Guid rowid { get; set; }
        public override string barcode { get => base.barcode; set => base.barcode = value; }
        public override string item_code { get => base.item_code; set => base.item_code = value; }
        
    }
}
