/*
 * Groups read-side shapes for invoices, stock adjustments and stock balances as classes nested in
 * one static class, so callers refer to them as meltero.inv, meltero.sale_inv and so on. inv holds
 * the header fields that purchase and sale invoices share. purchase_inv and sale_inv add the party
 * on their side and an inv_details sequence. Each detail line repeats the voucher key and flattens
 * item, brand, unit, barcode, colour and size into strings. stock_adjust and inventory_balance are
 * flat per-item rows that carry branch, warehouse and supplier names beside their ids.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// The static class declares no members of its own, only the nested types, which are ordinary
    /// instantiable classes.
    /// </summary>
    public static class meltero
    {
        #region
        /// <summary>
        /// Shared invoice header. voucherid identifies the invoice and voucher_ref_id is its
        /// readable reference. Branch and warehouse each come as an id plus a name.
        /// total_lineamount is stored as given, not summed from detail lines here.
        /// </summary>
        public class inv
        {
            public Guid voucherid { get; set; }
            public DateTime invdate { get; set; }
            public string voucher_ref_id { get; set; }
            public string invtype { get; set; }
            public string currid { get; set; }
            public Guid branchid { get; set; }
            public string branch_name { get; set; }
            public Guid warehouseid { get; set; }
            public string warehouse_name { get; set; }
            public decimal total_lineamount { get; set; }
            public string note { get; set; }
            public string userid { get; set; }
        }

        public class purchase_inv : inv
        {
            public Guid? supplierid { get; set; }
            public string supplier_ref_id { get; set; }
            public string supplier_name { get; set; }
            /// <summary>
            /// The property is typed IEnumerable, so a lazily built sequence can be assigned. It is
            /// null on a new instance because no constructor sets it.
            /// </summary>
            public IEnumerable<inv_detail> inv_details { get; set; }
        }

        /// <summary>
        /// One invoice line, linked back by voucherid and numbered within the voucher by detailno.
        /// lineamount and discount_amount are stored values and are not computed here from qty,
        /// price, discount or tax.
        /// </summary>
        public class inv_detail
        {
            public Guid voucherid { get; set; }
            public string voucher_ref_id { get; set; }
            public int detailno { get; set; }
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }
            public string currid { get; set; }
            public decimal qty { get; set; }
            public decimal price { get; set; }
            public decimal discount { get; set; }
            public decimal dis_plus { get; set; }
            public decimal tax { get; set; }
            public decimal lineamount { get; set; }
            /// <summary>
            /// Nullable, so a line can leave foc unset rather than false.
            /// </summary>
            public bool? foc { get; set; }
            public string pro_type { get; set; }
            public decimal discount_amount { get; set; }
            /// <summary>
            /// expire is a string here, unlike the DateTime in expireqty and
            /// stock_adjustment_expire, so a reader must parse it if it needs a date.
            /// </summary>
            public string expire { get; set; }
            public string remark { get; set; }
            public string supplier_ref_id { get; set; }
            public string supplier_name { get; set; }
        }

        /// <summary>
        /// Sale invoice header. It adds an optional sale person and customer, payment and balance
        /// totals, and a dirtyat timestamp.
        /// </summary>
        public class sale_inv : inv
        {
            public Guid? salepersonid { get; set; }
            public string sale_person_name { get; set; }
            public Guid? customerid { get; set; }
            public string customer_ref_id { get; set; }
            public string customer_name { get; set; }
            public string custype { get; set; }
            public string bustype { get; set; }
            /// <summary>
            /// A plain int that starts at 0 on a new instance.
            /// </summary>
            public int printed_count { get; set; }
            public decimal discount_amount { get; set; }
            public decimal tax_amount { get; set; }
            public decimal total_payment { get; set; }
            public decimal total_balance { get; set; }
            public decimal total { get; set; }
            public decimal ichange_amount { get; set; }
            public DateTime dirtyat { get; set; }
            public IEnumerable<inv_detail> inv_details { get; set; }
        }

        /// <summary>
        /// One flat row per adjusted item. It repeats the item, branch, warehouse and supplier
        /// descriptions as text beside their ids, and expire is again a string.
        /// </summary>
        public class stock_adjust
        {
            public Guid stock_adjust_id { get; set; }
            public string stock_adjust_ref_id { get; set; }
            public DateTime stock_adjust_date { get; set; }
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }
            public decimal qty { get; set; }
            public Guid branchid { get; set; }
            public string branch_name { get; set; }
            public Guid warehouseid { get; set; }
            public string warehouse_name { get; set; }
            public string supplier_ref_id { get; set; }
            public string supplier_name { get; set; }
            public string note { get; set; }
            public string expire { get; set; }
            public string userid { get; set; }
            public DateTime dirtyat { get; set; }
        }

        /// <summary>
        /// Balance per item, branch and warehouse. balance is a stored decimal and is not derived
        /// from any other field in the class.
        /// </summary>
        public class inventory_balance
        {
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }
            public Guid branchid { get; set; }
            public string branch_name { get; set; }
            public Guid warehouseid { get; set; }
            public string warehouse_name { get; set; }
            public string supplier_ref_id { get; set; }
            public string supplier_name { get; set; }
            public decimal balance { get; set; }
        }
        #endregion
    }
}
