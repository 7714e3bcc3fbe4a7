/*
 * Maps the stock_adjustment table. Each adjustment has an id and reference, a date, an optional
 * item, quantity, cost, warehouse, branch, adjust_type and an optional stocktransferid. Two child
 * arrays hang off each adjustment. The product-code and expiry child classes repeat
 * stock_adjust_id as both key and parent key, paired with a second key column, so each child row
 * belongs to one adjustment. The constructor sets both arrays to empty, so a fresh object reads
 * them as empty rather than null.
 */
using System;
using System.Text.Json.Serialization;

namespace Model
{
    #region table 'stock_adjustment'
    public class stock_adjustment : common_field
    {
        public stock_adjustment()
        {
            stock_adjustment_product_codes = new stock_adjustment_product_code[] { };
            stock_adjustment_expires = new stock_adjustment_expire[] { };
        }
        [PrimaryKey]
        public virtual Guid stock_adjust_id { get; set; }
        public virtual string stock_adjust_ref_id { get; set; }
        public DateTime stock_adjust_date { get; set; }
        [ForeignKey]
        public Guid? itemid { get; set; }
        public decimal qty { get; set; }
        public string note { get; set; }
        public decimal cost { get; set; }
        public Guid warehouseid { get; set; }
        [ForeignKey]
        public Guid branchid { get; set; }
        [Ignore]
        public virtual stock_adjustment_product_code[] stock_adjustment_product_codes { get; set; }
        [Ignore]
        public virtual stock_adjustment_expire[] stock_adjustment_expires { get; set; }
        public string adjust_type { get; set; }
        public Guid? stocktransferid { get; set; }
    }

    public class stock_adjustment_product_code
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid stock_adjust_id { get; set; }
        [PrimaryKey]
        public virtual string product_code { get; set; }
    }

    public class stock_adjustment_expire
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid stock_adjust_id { get; set; }
        [PrimaryKey]
        public virtual int expireline { get; set; }
        public decimal qty { get; set; }
        public DateTime? expire { get; set; }
    }
    #endregion
}
