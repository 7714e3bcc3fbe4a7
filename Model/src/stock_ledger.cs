/*
 * Report rows for item stock movement. stock_ledger keeps per-item movement counts as settable
 * decimals and derives totals through a chain of read-only properties: stock_in, stock_out,
 * closing, balance, then calculation. Changing any count therefore shifts every later total.
 * stock_ledger_item adds item descriptions, grouping, cost and amount. The remaining classes are
 * flat rows for history, consignment, per-customer and per-supplier remainders, and drill-down
 * details.
 */
using System;


namespace Model
{
    public class stock_ledger
    {
        public Guid itemid { get; set; }
        public decimal opening { get; set; }
        /// <summary>
        /// Recomputed on every read from the eight inbound counts. It has no setter, so it cannot
        /// drift from them.
        /// </summary>
        public decimal stock_in => purchase + do_purchase + dr_sale + sale_return + assembly_in + transfer_in + adjustment_in + warranty_in;
        public decimal purchase { get; set; }
        public decimal do_purchase { get; set; }
        public decimal dr_sale { get; set; }
        public decimal sale_return { get; set; }
        public decimal assembly_in { get; set; }
        public decimal transfer_in { get; set; }
        public decimal adjustment_in { get; set; }
        public decimal warranty_in { get; set; }

        /// <summary>
        /// Mirrors stock_in over the eight outbound counts. A count stored as negative would lower
        /// this total.
        /// </summary>
        public decimal stock_out => sale + do_sale + dr_purchase + purchase_return + assembly_out + transfer_out + adjustment_out + warranty_out;
        public decimal sale { get; set; }
        public decimal do_sale { get; set; }
        public decimal dr_purchase { get; set; }
        public decimal purchase_return { get; set; }
        public decimal assembly_out { get; set; }
        public decimal transfer_out { get; set; }
        public decimal adjustment_out { get; set; }
        public decimal warranty_out { get; set; }
        /// <summary>
        /// Example: opening 10, purchase 5 and transfer_in 2 give stock_in 7; sale 3 gives
        /// stock_out 3; closing is therefore 14.
        /// </summary>
        public decimal closing => opening + stock_in - stock_out;

        public decimal transfer_in_progress { get; set; }
        public decimal receivable { get; set; }
        public decimal payable { get; set; }
        /// <summary>
        /// Continuing the example: closing 14 plus transfer_in_progress 1 plus receivable 2, minus
        /// payable 4, gives a balance of 13.
        /// </summary>
        public decimal balance => closing + transfer_in_progress + receivable - payable;

        public decimal purchase_order { get; set; }
        public decimal sale_order { get; set; }
        /// <summary>
        /// Last link of the chain: balance 13 plus purchase_order 6 minus sale_order 5 gives 14.
        /// </summary>
        public decimal calculation => balance + purchase_order - sale_order;
    }

    /// <summary>
    /// Inherits every count and derived total. cost and amount are stored values, not computed from
    /// closing here.
    /// </summary>
    public class stock_ledger_item : stock_ledger
    {
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string brand { get; set; }
        public string unit { get; set; }
        public string barcode { get; set; }
        public string color { get; set; }
        public string size { get; set; }
        public Guid? groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public string group_name { get; set; }
        public string subgroupname { get; set; }
        public string safetylevel { get; set; }
        public decimal cost { get; set; }
        public decimal amount { get; set; }
    }

    /// <summary>
    /// One inbound line identified by vid and detailno. price, discount and total are stored as
    /// given.
    /// </summary>
    public class stockin_history
    {
        public Guid vid { get; set; }
        public int detailno { get; set; }
        public string ref_vid { get; set; }
        public string ref_vtype { get; set; }
        public DateTime date { get; set; }
        public string note { get; set; }
        public Guid pid { get; set; }
        public string ref_pid { get; set; }
        public string pname { get; set; }
        public decimal qty { get; set; }
        public string unit { get; set; }
        public string remark { get; set; }
        public decimal price { get; set; }
        public string currid { get; set; }
        public decimal discount { get; set; }
        public decimal total { get; set; }
    }

    public class sale_consign_ledger
    {
        public Guid itemid { get; set; }
        public decimal opening { get; set; }
        public decimal consign { get; set; }
        public decimal sale { get; set; }
        public decimal consign_return { get; set; }
        /// <summary>
        /// Example: opening 4 plus consign 6, minus sale 3 and consign_return 1, gives a closing of
        /// 6.
        /// </summary>
        public decimal closing => opening + consign - sale - consign_return;
    }

    public class remaining_stock_customer_ledger
    {
        public Guid itemid { get; set; }
        public Guid? customerid { get; set; }
        public string voucher_ref_id { get; set; }
        public decimal opening { get; set; }
        public decimal sale { get; set; }
        public decimal do_sale { get; set; }
        public decimal sale_return { get; set; }
        public decimal dr_sale { get; set; }
        /// <summary>
        /// Unlike stock_ledger, closing here is settable, so nothing in this class keeps it
        /// consistent with opening and the movement columns.
        /// </summary>
        public decimal closing { get; set; }
    }

    public class remaining_stock_supplier_ledger
    {
        public Guid itemid { get; set; }
        public Guid? supplierid { get; set; }
        public string voucher_ref_id { get; set; }
        public decimal opening { get; set; }
        public decimal purchase { get; set; }
        public decimal do_purchase { get; set; }
        public decimal purchase_return { get; set; }
        public decimal dr_purchase { get; set; }
        public decimal closing { get; set; }
    }

    public class stock_ledger_detail
    {
        public virtual Guid voucherid { get; set; }
        public string voucher_ref_id { get; set; }
        public DateTime invdate { get; set; }
        public string invtype { get; set; }
        public Guid itemid { get; set; }
        public string note { get; set; }
        public string person_name { get; set; }
        public decimal qty { get; set; }
    }

    /// <summary>
    /// Generic drill-down row in which tbl_name names the source table. person_id is nullable, so a
    /// row may carry no person.
    /// </summary>
    public class stock_ledger_column_detail
    {
        public Guid id { get; set; }
        public string ref_id { get; set; }
        public DateTime date { get; set; }
        public string currid { get; set; }
        public Guid? person_id { get; set; }
        public string person_ref_id { get; set; }
        public string person_name { get; set; }
        public decimal qty { get; set; }
        public decimal price { get; set; }
        public string tbl_name { get; set; }
        public string description { get; set; }
    }
}
