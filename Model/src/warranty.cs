using System;

namespace Model
{
    #region table 'warranty'
    /// <summary>
    /// Warranty claim of a customer; the claimed items are warranty_detail rows under warrantyid.
    /// </summary>
    public class warranty : common_field
    {
        [PrimaryKey]
        public virtual Guid warrantyid { get; set; }
        public virtual string warranty_ref_id { get; set; }
        public DateTime wdate { get; set; }
        [ForeignKey]
        public Guid? customerid { get; set; }
        [ForeignKey]
        public Guid? salepersonid { get; set; }
        [ForeignKey]
        public Guid? routeid { get; set; }
        [ForeignKey]
        public Guid branchid { get; set; }
        public string remark { get; set; }
        public string url_w_pdf { get; set; }
    }

    public class warranty_detail : common_field
    {
        public warranty_detail()
        {
            warranty_detail_product_codes = new warranty_detail_product_code[] { };
            warranty_detail_expires = new warranty_detail_expire[] { };
        }
        [PrimaryKey]
        public virtual Guid warrantydetailid { get; set; }
        [ForeignKey]
        [ParentKey]
        public Guid warrantyid { get; set; }
        [ForeignKey]
        public Guid? itemid { get; set; }
        public string item_code { get; set; }
        public string item_name { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public decimal qty { get; set; }
        public decimal item_price { get; set; }
        public decimal linecost { get; set; }
        [ForeignKey]
        public string currid { get; set; }
        public decimal curr_rate { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// Set when the item has gone back to the customer, on returned_cus_date.
        /// </summary>
        public bool returned_cus { get; set; }
        public DateTime? returned_cus_date { get; set; }
        [ForeignKey]
        public Guid? warehouseid { get; set; }
        [Ignore]
        public virtual warranty_detail_product_code[] warranty_detail_product_codes { get; set; }
        [Ignore]
        public virtual warranty_detail_expire[] warranty_detail_expires { get; set; }
    }

    public class warranty_detail_product_code
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid warrantydetailid { get; set; }
        [PrimaryKey]
        public virtual string product_code { get; set; }
    }

    public class warranty_detail_expire
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid warrantydetailid { get; set; }
        [PrimaryKey]
        public virtual int expireline { get; set; }
        public decimal qty { get; set; }
        public DateTime? expire { get; set; }
    }
    #endregion
}
