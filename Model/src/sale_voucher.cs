/*
 * Defines a sale voucher and everything hung off it. A sale_voucher is keyed by voucherid. It owns
 * detail lines keyed by voucherid and detailno, and each line owns expiry rows and product-code
 * rows keyed by the same pair plus a third part. The voucher also owns payment rows keyed by
 * voucherid and detailno. Two read-only properties derive a total and a remainder from the stored
 * amount fields. The remaining classes are request wrappers for posting a voucher with payments,
 * and flat result shapes for dashboards, profit, counts and history.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_voucher: common_field
    {
        public sale_voucher()
        {
            // A new voucher starts with empty detail, payment and tag arrays, not null ones. Code
            // can therefore loop over them before anything is assigned.
            sale_vouchers_details = new sale_voucher_detail [] {  };
            sale_vouchers_cashreceives = new sale_voucher_cashreceive [] {  };
            tags = new Guid[] { };
        }

        [PrimaryKey]
        public virtual System.Guid voucherid { get; set; }
        public string voucher_ref_id { get; set; }
        public System.DateTime invdate { get; set; }
        public string invtype { get; set; }
        public string discounttype { get; set; }
        [ForeignKey]
        public Nullable<System.Guid> customerid { get; set; }
        [ForeignKey]
        public Nullable<System.Guid> salepersonid { get; set; }
        public virtual string note { get; set; }
        [ForeignKey]
        public Nullable<int> priceid { get; set; }

        public decimal total_lineamount { get; set; }
        public decimal discount_percent { get; set; }
        public virtual decimal discount_amount { get; set; }
        public decimal tax_per { get; set; }
        public virtual decimal tax_amount { get; set; }
        public virtual decimal transport_fee { get; set; }
        public decimal total_payment { get; set; }
        /// <summary>
        /// total_payment and total_balance are stored values; total_discount_c below is derived
        /// from them together with the computed total.
        /// </summary>
        public decimal total_balance { get; set; }

        [Ignore]
        [UpdateIgnore]
        public decimal total_amount_c
        {
            get{
                // Deductions are line amount minus discount, point and ichange amounts; additions
                // are tax, transport fee, service and adjustment. For example, 1000 − (50 + 20 +
                // 30) = 900, then 900 + (45 + 10 + 5 + 0) = 960. Adjustment is added as is, so a
                // negative value lowers the total. Most inputs are virtual properties, so an
                // override changes this result. The getter neither reads nor writes the stored
                // total property, so the two can differ.
                return (total_lineamount - (this.discount_amount + this.point_amount + this.ichange_amount)) + (this.tax_amount + this.transport_fee + this.service + this.adjustment);
            }
        }

        [Ignore]
        [UpdateIgnore]
        public decimal total_discount_c
        {
            get {
                // This is the part of the computed total not covered by total_payment or
                // total_balance. With the 960 above, a payment of 900 and a balance of 50, it
                // gives 10. It goes negative when payment plus balance exceed the total. It is
                // recomputed on every read and has no setter.
                return total_amount_c - total_payment - total_balance;
            }
        }
        
        public virtual Nullable<DateTime> duedate { get; set; }
        public int printed_count { get; set; }
        [ForeignKey]
        public String currid { get; set; }
        public decimal curr_rate { get; set; }
        [ForeignKey]
        public System.Guid warehouseid { get; set; }
        [ForeignKey]
        public System.Guid branchid { get; set; }
        [ForeignKey]
        public Nullable<System.Guid> routeid { get; set; }
        public bool isdelivered { get; set; }
        /// <summary>
        /// scheck is an int, with the user and a nullable time of that check stored beside it.
        /// </summary>
        public int scheck { get; set; }
        public string scheck_by { get; set; }
        public Nullable<DateTime> scheck_dt { get; set; }
        public virtual string url_cs_sign { get; set; }
        public string url_v_pdf { get; set; }
        public virtual string url_attach { get; set; }
        public Nullable<System.Guid> zaybanid { get; set; }
        /// <summary>
        /// The ichange amount is one of the deductions in total_amount_c, and ichange_vid
        /// optionally names another voucher.
        /// </summary>
        public bool is_ichange { get; set; }
        public virtual decimal ichange_amount { get; set; }
        public Nullable<System.Guid> ichange_vid { get; set; }
        public virtual decimal point_amount { get; set; }
        public bool is_remainingstock { get; set; }
        public string create_by { get; set; }
        public virtual decimal adjustment { get; set; }
        /// <summary>
        /// A stored total, separate from total_amount_c; nothing in this class keeps them in step.
        /// </summary>
        public virtual decimal total { get; set; }
        public virtual decimal service { get; set; }
        public bool to_deliver { get; set; }
        public Nullable<System.Guid> delid { get; set; }
        public String p_refid { get; set; }
        public bool isdelivered2 { get; set; }
        public Nullable<System.DateTime> baddebt_date { get; set; }
        public virtual String oinfo { get; set; }
        public bool tax_inclusive { get; set; }
        [Ignore]
        public virtual sale_voucher_detail[] sale_vouchers_details { get; set; }
        [Ignore]
        public virtual sale_voucher_cashreceive[] sale_vouchers_cashreceives { get; set; }

        [Ignore]
        public virtual Guid[] tags { get; set; }
    }

    public class sale_voucher_detail
    {
        public sale_voucher_detail()
        {
            // Both child arrays start empty, and qtyx and remark start as empty strings instead of
            // null.
            sale_vouchers_detail_product_codess = new sale_voucher_detail_product_code[] { };
            sale_vouchers_detail_expires = new sale_voucher_detail_expire [] {  };
            qtyx = "";
            remark = "";
        }
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual System.Guid voucherid { get; set; }
        /// <summary>
        /// A line is identified by voucherid plus detailno, and its child rows repeat both parts as
        /// their own key prefix.
        /// </summary>
        [PrimaryKey]
        public virtual int detailno { get; set; }
        /// <summary>
        /// itemid and priceid are nullable, so a line may have no item or price reference.
        /// </summary>
        [ForeignKey]
        public virtual Nullable<System.Guid> itemid { get; set; }
        [ForeignKey]
        public virtual Nullable<int> priceid { get; set; }
        public virtual string item_name { get; set; }
        public virtual string item_code { get; set; }
        public virtual decimal price { get; set; }
        public virtual decimal qty { get; set; }
        public virtual decimal discount { get; set; }
        public virtual decimal dis_plus { get; set; }
        public virtual decimal tax { get; set; }
        public virtual decimal lineamount { get; set; }
        public virtual Nullable<decimal> mmk_costperqty { get; set; }
        [ForeignKey]
        public virtual System.Guid warehouseid { get; set; }
        [Ignore]
        public virtual sale_voucher_detail_product_code[] sale_vouchers_detail_product_codess { get; set; }
        [Ignore]
        public virtual sale_voucher_detail_expire[] sale_vouchers_detail_expires { get; set; }

        public virtual bool foc { get; set; }
        public string pro_type { get; set; }
        public bool pro_calculated { get; set; }
        public virtual string qtyx { get; set; }

        public string remark { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public virtual decimal discount_amount { get; set; }
        /// <summary>
        /// Nullable, with the same name and type as service_foc's key.
        /// </summary>
        public Guid? servicefocid { get; set; }
    }

    public class sale_voucher_detail_expire
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual System.Guid voucherid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public virtual int detailno { get; set; }
        /// <summary>
        /// The third key part lets one detail line hold several expiry rows, each with its own qty
        /// and optional expire date.
        /// </summary>
        [PrimaryKey]
        public virtual int expireline { get; set; }
        public virtual decimal qty { get; set; }
        public virtual Nullable<DateTime> expire { get; set; }
    }

    public class sale_voucher_detail_product_code
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual System.Guid voucherid { get; set; }
        [PrimaryKey]
        [ForeignKey]
        public virtual int detailno { get; set; }
        /// <summary>
        /// The product code string is the third key part, so one line can list many codes but none
        /// twice.
        /// </summary>
        [PrimaryKey]
        public virtual string product_code { get; set; }
    }

    public class sale_voucher_cashreceive
    {
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public virtual System.Guid voucherid { get; set; }
        [PrimaryKey]
        public virtual int detailno { get; set; }
        public System.DateTime date { get; set; }
        public virtual decimal discount { get; set; }
        public virtual decimal receive { get; set; }
        public virtual decimal change_given { get; set; }
        [ForeignKey]
        public virtual Nullable<System.Guid> cash_receive_id { get; set; }

        public string paytype { get; set; }
        public string payref { get; set; }
        [ForeignKey]
        public virtual Nullable<System.Guid> accid { get; set; }
        [ForeignKey]
        public virtual String currid { get; set; }
        public virtual decimal curr_rate { get; set; }
        public decimal bank_charge { get; set; }
        public string payacc { get; set; }       
    }

    public class post_sale_payment
    {
        /// <summary>
        /// Neither array has a default, so both are null unless the sender fills them.
        /// </summary>
        public Model.sale_cash_receive[] payments { get; set; }
        public Model.sale_voucher_cashreceive[] voucher_payments { get; set; }
    }

    public class post_sale_voucher_payment
    {
        /// <summary>
        /// Bundles one voucher with its payments, in the post_sale_payment shape above.
        /// </summary>
        public Model.sale_voucher voucher { get; set; }
        public Model.post_sale_payment payment { get; set; }
    }


    /// <summary>
    /// Counts and amounts for one dashboard view, all plain numbers with no logic.
    /// </summary>
    public class sale_voucher_mobile_dashboard
    {
        public int NumberOfVouchers { get; set; }
        public decimal TotalBalance { get; set; }     
        public int CreditVouchers { get; set; }
        public decimal Receivable { get; set; }

        public int OrderCount { get; set; } 
        public int TotalOrderQty { get; set; }

        public int ReturnCount { get; set; }

        public int WarrantyCount { get; set; }


    }

    /// <summary>
    /// Per-customer summary pairing each count with its amount, including tomorrow-named overdue
    /// figures.
    /// </summary>
    public class customer_dashboard
    {
        public decimal credit_amount { get; set; }

        public int  credit_sale_count { get; set; }
        public decimal credit_sale_amount { get; set; }

        public int credit_sale_return_count { get; set; }
        public decimal credit_sale_return_amount { get; set; }

        public int sale_overdue_count { get; set; }
        public decimal sale_overdue_amount { get; set; }

        public int tmr_sale_overdue_count { get; set; }
        public decimal tmr_sale_overdue_amount { get; set; }

        public int sale_order_count { get; set; }
        public decimal sale_order_qty { get; set; }

        public int credit_note_count { get; set; }
        public decimal credit_note_amount { get; set; }
    }

    /// <summary>
    /// One row per date and currency: voucher count with sale, discount, net, cost and gross profit
    /// amounts, each stored as given rather than computed here.
    /// </summary>
    public class daily_sales_gross_profit
    {
        public int number_of_vouchers { get; set; }
        public DateTime invdate { get; set; }
        public String currid { get; set; }
        public decimal sale_amount { get; set; }
        public decimal discount { get; set; }
        public decimal net_amount { get; set; }
        public decimal cost_amount { get; set; }
        public decimal gross_profit { get; set; }
    }

    public class sale_voucher_row_count
    {
        public int count { get; set; }
        /// <summary>
        /// Nullable, so a count can come back without a payment total.
        /// </summary>
        public decimal? total_payment { get; set; }
    }

    public class previous_balance
    {
        public System.Guid voucherid { get; set; }
        public decimal balance { get; set; }
        public decimal discount { get; set; }
    }
    public class sale_order_dashboard
    {
        public int voucherCount { get; set; }
        public decimal totalAmount { get; set; }
        public int itemCount { get; set; }
        public decimal quantity { get; set; }
    }

    public class sale_voucher_info
    {
        public string invtype { get; set; }
        public bool is_remainingstock { get; set; }
        public DateTime? baddebt_date { get; set; }
    }
    public class voucher_info
    {
        public System.Guid voucherid { get; set; }
        public string voucher_ref_id { get; set; }
        public DateTime invdate { get; set; }
    }

    /// <summary>
    /// last_date is nullable, so a customer with no purchase can still be represented.
    /// </summary>
    public class customer_purchased_history
    {
        public DateTime? last_date { get; set; }
        public decimal amt { get; set; }
        public decimal receivable { get; set; }
        public int orders { get; set; }
        public int credit { get; set; }
        public int over_due { get; set; }
    }
}
