using System;

namespace Model
{
    #region table 'warehouse_transfer'
    /// <summary>
    /// Stock moved from one warehouse to another (sttype "A" branch transfer, "B" sale delivery
    /// order, "D" sales delivery return order). The scheck_i/scheck_r fields record who checked
    /// the goods out (issue) and in (receive), when, and the signature image.
    /// </summary>
    public class warehouse_transfer : common_field
    {
        /// <summary>
        /// Starts the detail array empty, like stock_adjustment's child arrays.
        /// </summary>
        public warehouse_transfer()
        {
            detail = new warehouse_transfer_detail[] { };
        }
        [PrimaryKey]
        public virtual Guid stocktransferid { get; set; }
        public virtual string stocktransfer_ref_id { get; set; }
        public DateTime stocktransferdate { get; set; }
        public string sttype { get; set; }
        [ForeignKey]
        public Guid from_warehouseid { get; set; }
        [ForeignKey]
        public Guid to_warehouseid { get; set; }
        [ForeignKey]
        public Guid branchid { get; set; }
        public string refid { get; set; }
        public string remark { get; set; }
        public string url_attach { get; set; }
        public string carno { get; set; }
        public string containerno { get; set; }
        public int scheck_i { get; set; }
        public virtual string scheck_i_by { get; set; }
        public virtual string scheck_i_url { get; set; }
        public virtual DateTime? scheck_i_dt { get; set; }
        public int scheck_r { get; set; }
        public virtual string scheck_r_by { get; set; }
        public virtual string scheck_r_url { get; set; }
        public virtual DateTime? scheck_r_dt { get; set; }
        public virtual DateTime? receiveddate { get; set; }
        /// <summary>
        /// Not mapped here; rows live in warehouse_transfer_detail keyed by stocktransferid.
        /// </summary>
        [Ignore]
        public virtual warehouse_transfer_detail[] detail { get; set; }
    }

    public class warehouse_transfer_detail
    {
        public warehouse_transfer_detail()
        {
            expires = new warehouse_transfer_detail_expire[] { };
            product_codes = new warehouse_transfer_detail_product_code[] { };
        }
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid stocktransferid { get; set; }
        [PrimaryKey]
        public virtual int detailno { get; set; }
        [ForeignKey]
        public Guid? itemid { get; set; }
        public string item_code { get; set; }
        public string item_name { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public decimal qty { get; set; }
        public string remark { get; set; }
        public string voucher_ref_id { get; set; }
        public Guid? prdid { get; set; }
        [Ignore]
        public virtual warehouse_transfer_detail_expire[] expires { get; set; }
        [Ignore]
        public virtual warehouse_transfer_detail_product_code[] product_codes { get; set; }
    }

    public class warehouse_transfer_detail_product_code
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid stocktransferid { get; set; }
        [PrimaryKey]
        [ParentKey]
        public virtual int detailno { get; set; }
        [PrimaryKey]
        public virtual string product_code { get; set; }
    }

    public class warehouse_transfer_detail_expire
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual Guid stocktransferid { get; set; }
        [PrimaryKey]
        [ParentKey]
        public virtual int detailno { get; set; }
        /// <summary>
        /// Numbers the expiry rows within one line.
        /// </summary>
        [PrimaryKey]
        public virtual int expireline { get; set; }
        public decimal qty { get; set; }
        public DateTime? expire { get; set; }
    }
    #endregion
}
