/*
 * Declares plain data shapes for report results, all nested inside the static class report, so
 * callers refer to them as report.ledger, report.cashbook and so on. Nearly every member is an
 * auto-property with no logic, so whatever code fills these objects decides their contents. The
 * exceptions are three read-only totals that are recomputed on every read and two constructors
 * that preset strings to empty. Several shapes extend others by inheritance, such as
 * customer_ledger from ledger or stock_balance from item_col. A few act as containers that group
 * lists, sequences or arrays of other shapes into one result. Nothing is shared between instances
 * and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.Json;

namespace Model
{
    /// <summary>
    /// A static class cannot be instantiated, so report only scopes the nested types; the nested
    /// classes themselves are ordinary classes created with, for example, new report.ledger().
    /// </summary>
    public static class report
    {
        /// <summary>
        /// Flat item row carrying one price. priceid is an int while itemid is a Guid, and any
        /// field left unset keeps its default: Guid.Empty for itemid, null for the nullable group
        /// ids and strings, and 0 for numbers.
        /// </summary>
        public class itemname_and_price
        {
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            /// <summary>
            /// groupid and subgroupid are nullable, so an item with no group carries null rather
            /// than Guid.Empty, and readers need a HasValue or null check before using them.
            /// </summary>
            public Guid? groupid { get; set; }
            public string group_name { get; set; }
            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }
            public int priceid { get; set; }
            public string price_name { get; set; }
            /// <summary>
            /// price is a double whereas weight and package are decimal, so arithmetic mixing them
            /// needs an explicit cast; converting a double to decimal throws OverflowException for
            /// NaN, infinity or values outside the decimal range.
            /// </summary>
            public double price { get; set; }
            public string unit { get; set; }
            public decimal weight { get; set; }
            public string promotion { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }
            public string imgurl { get; set; }
            public decimal package { get; set; }
        }
        /// <summary>
        /// Twelve decimal buckets running from opening to closing, all defaulting to 0. Nothing
        /// here computes closing from the other buckets, so any relation between them holds only if
        /// the filler writes it.
        /// </summary>
        public class person_payment_summary
        {
            public decimal opening { get; set; }
            public decimal voucher { get; set; }
            public decimal payment { get; set; }
            public decimal voucher_return { get; set; }
            public decimal payment_return { get; set; }
            public decimal offset { get; set; }
            public decimal discount { get; set; }
            public decimal discount_return { get; set; }
            public decimal pre_payment { get; set; }
            public decimal other_transaction { get; set; }
            public decimal baddebt { get; set; }
            public decimal closing { get; set; }
        }
        /// <summary>
        /// Same member set as payable_suppliers except that customerid replaces supplierid. The two
        /// types share no base class, so one cannot be assigned to the other without copying
        /// fields.
        /// </summary>
        public class receivable_customers
        {
            public Guid branchid { get; set; }
            public Guid customerid { get; set; }
            public string currid { get; set; }
            public decimal total_balance { get; set; }
            public decimal overdue_amount { get; set; }
            public string person_type { get; set; }
        }
        /// <summary>
        /// Supplier-side twin of receivable_customers, with overdue_amount and total_balance stored
        /// as separate values rather than derived one from the other.
        /// </summary>
        public class payable_suppliers
        {
            public Guid branchid { get; set; }
            public Guid supplierid { get; set; }
            public string currid { get; set; }
            public decimal total_balance { get; set; }
            public decimal overdue_amount { get; set; }
            public string person_type { get; set; }
        }

        /// <summary>
        /// Base ledger row that customer_ledger extends with a customer id and a balance. detailno
        /// and sortno are ints defaulting to 0, so rows never given a sortno all tie at 0 when
        /// ordered by it.
        /// </summary>
        public class ledger
        {
            public DateTime date { get; set; }
            public Guid id { get; set; }
            public string refid { get; set; }
            public int detailno { get; set; }
            public string type { get; set; }
            public string description { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
            /// <summary>
            /// curr_rate defaults to 0, so an amount multiplied by an unset rate comes out as 0;
            /// for example, 250 × 0 = 0.
            /// </summary>
            public decimal curr_rate { get; set; }
            public Guid branchid { get; set; }
            public Guid accid { get; set; }
            public int sortno { get; set; }
        }

        /// <summary>
        /// customerid plus twelve decimal buckets. The bucket names differ from
        /// person_payment_summary and there is no inheritance between the two, so code handling
        /// both must map fields by hand.
        /// </summary>
        public class sale_ledger
        {
            public Guid customerid { get; set; }
            public decimal opening { get; set; }
            public decimal sale { get; set; }
            public decimal sale_return { get; set; }
            public decimal sale_refund { get; set; }
            public decimal sale_receive { get; set; }
            public decimal offset { get; set; }
            public decimal discount { get; set; }
            public decimal return_discount { get; set; }
            public decimal prepaid { get; set; }
            public decimal other_transaction { get; set; }
            public decimal baddebt { get; set; }
            public decimal closing { get; set; }
        }

        /// <summary>
        /// Extends sale_ledger with route and city ids plus display strings, so an instance can be
        /// passed wherever a sale_ledger is expected and still carries the extra fields. routeid
        /// and cityid are nullable, so a customer without a route or city holds null.
        /// </summary>
        public class sale_ledger_route : sale_ledger
        {
            public Guid? routeid { get; set; }
            public Guid? cityid { get; set; }

            public string route_name { get; set; }
            public string city_name { get; set; }
            public string customer_name { get; set; }
            public string customer_ref_id { get; set; }
            public string mobile { get; set; }
        }

        /// <summary>
        /// Ten decimal buckets that, unlike sale_ledger, have no offset or baddebt; the two ledger
        /// types are unrelated classes.
        /// </summary>
        public class purchase_ledger
        {
            public Guid supplierid { get; set; }
            public decimal opening { get; set; }
            public decimal purchase { get; set; }
            public decimal purchase_return { get; set; }
            public decimal purchase_refund { get; set; }
            public decimal purchase_paid { get; set; }
            public decimal discount { get; set; }
            public decimal return_discount { get; set; }
            public decimal prepaid { get; set; }
            public decimal other_transaction { get; set; }
            public decimal closing { get; set; }
        }

        /// <summary>
        /// Groups detail rows and summary rows into one result. Both lists are null until assigned,
        /// so consumers must null-check them before iterating. The two lists are linked only by the
        /// customerid that each row type carries.
        /// </summary>
        public class customer_ledger_result
        {
            public List<customer_ledger> ledgers { get; set; }
            public List<customer_ledger_summary> summaries { get; set; }
        }

        /// <summary>
        /// Adds customerid and balance to the ledger row. balance is a stored value and is not
        /// computed from debit and credit, so it reflects only what was written into it.
        /// </summary>
        public class customer_ledger : ledger
        {
            public Guid customerid { get; set; }
            public decimal balance { get; set; }
        }

        /// <summary>
        /// Adds customerid to the twelve payment buckets of person_payment_summary, letting
        /// customer_ledger_result.summaries hold one summary per customer id.
        /// </summary>
        public class customer_ledger_summary : person_payment_summary
        {
            public Guid customerid { get; set; }
        }


        /// <summary>
        /// id is nullable here, unlike ledger.id, so a cashbook row with no source record can hold
        /// null. type and dtype are both free strings.
        /// </summary>
        public class cashbook
        {
            public DateTime date { get; set; }
            /// <summary>
            /// Readers should test HasValue before using id, because reading .Value on a null Guid?
            /// throws InvalidOperationException.
            /// </summary>
            public Guid? id { get; set; }
            public string refid { get; set; }
            public string type { get; set; }
            public string dtype { get; set; }
            public string description { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
            public decimal balance { get; set; }
            public int sortno { get; set; }
            public Guid accid { get; set; }
        }
        /// <summary>
        /// Shares dtype, description, debit, credit, balance, sortno and accid with cashbook but
        /// has no date, id, refid or type.
        /// </summary>
        public class cashbook_summary
        {
            public string dtype { get; set; }
            public string description { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
            public decimal balance { get; set; }
            public int sortno { get; set; }
            public Guid accid { get; set; }
        }
        /// <summary>
        /// opening, cash_in, cash_out and closing are independent stored values, and nothing here
        /// enforces closing = opening + cash_in − cash_out; for example, 100 + 40 − 30 = 110 holds
        /// only if the filler writes 110.
        /// </summary>
        public class final_cash_account
        {
            public Guid accid { get; set; }
            public string acc_name { get; set; }
            public string acc_no { get; set; }
            public string currid { get; set; }
            public decimal opening { get; set; }
            public decimal cash_in { get; set; }
            public decimal cash_out { get; set; }
            public decimal closing { get; set; }
        }

        /// <summary>
        /// transaction_id is an int while refid is a string, so the two identify a transaction in
        /// different forms. qty, price and curr_rate all default to 0 when unset.
        /// </summary>
        public class item_history
        {
            public int transaction_id { get; set; }
            public string transaction_type { get; set; }
            public string refid { get; set; }
            public DateTime date { get; set; }
            public string description { get; set; }
            public decimal qty { get; set; }
            public decimal price { get; set; }
            public string currid { get; set; }
            public decimal curr_rate { get; set; }
        }

        /// <summary>
        /// stock_in, stock_out and balance are all stored values, so a running balance across rows
        /// exists only if the filler computed it. id is nullable, like cashbook.id.
        /// </summary>
        public class item_history_summary
        {
            public DateTime date { get; set; }
            public Guid? id { get; set; }
            public string refid { get; set; }
            public string tbl_name { get; set; }
            public string description { get; set; }
            public decimal stock_in { get; set; }
            public decimal stock_out { get; set; }
            public decimal balance { get; set; }
            public string currid { get; set; }
            public decimal price { get; set; }
            public decimal curr_rate { get; set; }
            public int sortno { get; set; }
        }
        /// <summary>
        /// Holds the min, max and reorder thresholds next to the current balance. No member here
        /// compares them, so any checks against these limits happen outside this type.
        /// </summary>
        public class stock_check_limit
        {
            public Guid itemid { get; set; }
            public decimal minqty { get; set; }
            public decimal maxqty { get; set; }
            public decimal reorder { get; set; }
            public decimal balance { get; set; }
        }
        /// <summary>
        /// Stock figures keyed by both itemid and warehouseid. Both ids are non-nullable, so an
        /// unset value reads as Guid.Empty.
        /// </summary>
        public class stock_check_balance
        {
            public Guid itemid { get; set; }
            public Guid warehouseid { get; set; }
            public decimal last_cost { get; set; }
            public decimal total_cost { get; set; }
            public decimal price_one { get; set; }
            public decimal price_two { get; set; }
            public decimal balance { get; set; }
        }
        /// <summary>
        /// Adds five fixed per-warehouse balance slots to the item_col columns. A sixth warehouse
        /// has no slot here.
        /// </summary>
        public class stock_balance : item_col
        {
            public decimal warehouse_one_balance { get; set; }
            public decimal warehouse_two_balance { get; set; }
            public decimal warehouse_three_balance { get; set; }
            public decimal warehouse_four_balance { get; set; }
            public decimal warehouse_five_balance { get; set; }
            /// <summary>
            /// Read-only and recomputed on every read from the five warehouse fields; for example,
            /// 10 + 0 + 5 + 0 + 2.5 gives 17.5. It excludes the balance inherited from item_col,
            /// which stays a separate stored value. With no setter, a serializer such as
            /// System.Text.Json can write it out but cannot set it when reading. Decimal addition
            /// throws OverflowException if the sum exceeds the decimal range.
            /// </summary>
            public decimal total_balance { get { return warehouse_one_balance + warehouse_two_balance + warehouse_three_balance + warehouse_four_balance + warehouse_five_balance; } }
        }
        /// <summary>
        /// One item row per warehouse: the item_col columns plus the warehouse id and name and two
        /// decimal prices.
        /// </summary>
        public class stock_balance_warehouse : item_col
        {
            public Guid warehouseid { get; set; }
            public string name { get; set; }
            public decimal price_one { get; set; }
            public decimal price_two { get;set;}
        }
        /// <summary>
        /// Sales quantity and amount per item, carried together with currid. The item display
        /// strings repeat item_col names but this class does not inherit from item_col.
        /// </summary>
        public class best_selling_item
        {
            public string currid { get; set; }
            public Guid itemid { get; set; }
            public string item_code { get; set; }
            public string item_name { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }
            public decimal sale_qty { get; set; }
            public decimal amount { get; set; }
        }
        /// <summary>
        /// qty_count is Int32, the same type as int. last_sold_date is a non-nullable DateTime, so
        /// an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public class bad_selling_item
        {
            public Guid itemid { get; set; }
            public Int32 qty_count { get; set; }
            public DateTime last_sold_date { get; set; }
        }
        /// <summary>
        /// Only an item id and a stored gross_profit. Any ordering by profit is done by the code
        /// that produces or consumes these rows.
        /// </summary>
        public class most_profit_item
        {
            public Guid itemid { get; set; }
            public decimal gross_profit { get; set; }
        }

        /// <summary>
        /// Row with separate debit and credit columns, tagged by type and tag strings.
        /// </summary>
        public class profit_and_loss
        {
            public string type { get; set; }
            public string tag { get; set; }
            public string description { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
        }

        /// <summary>
        /// Same tag, description, debit and credit as profit_and_loss but without type. The two are
        /// unrelated types.
        /// </summary>
        public class trial_balance
        {
            public string tag { get; set; }
            public string description { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
        }
        /// <summary>
        /// Row of the balance sheet, with three optional numeric columns next to its type, tag and
        /// description strings.
        /// </summary>
        public class balance_sheet
        {
            public string type { get; set; }
            public string tag { get; set; }
            public string description { get; set; }
            /// <summary>
            /// amount, total and balance are nullable, so a blank cell can be told apart from a
            /// zero. Lifted arithmetic yields null if either side is null; for example, amount 5
            /// plus a null total gives null, not 5, while GetValueOrDefault() turns null into 0.
            /// </summary>
            public decimal? amount { get; set; }
            public decimal? total { get; set; }
            public decimal? balance { get; set; }
        }

        /// <summary>
        /// Per salesperson totals with a stored bonus. total_return_qty is kept apart from
        /// total_qty rather than netted into it.
        /// </summary>
        public class sale_bonus_summary
        {
            public Guid salepersonid { get; set; }
            public decimal total_qty { get; set; }
            public decimal total_return_qty { get; set; }
            public decimal total_sales { get; set; }
            public decimal bonus { get; set; }
        }
        /// <summary>
        /// Mixes sale figures (sold_qty, return_qty, total_amount) with the settings name, limit,
        /// commission and commission2, plus a stored bonus. No member calculates bonus from the
        /// others.
        /// </summary>
        public class sale_bonus_detail
        {
            public Guid commissionid  { get; set; }
            public Guid itemid { get; set; }
            public decimal sold_qty { get; set; }
            public decimal return_qty { get; set; }
            public decimal total_amount { get; set; }

            public string name { get; set; }
            public decimal limit { get; set; }
            public decimal commission { get; set; }
            public decimal commission2 { get; set; }
            public decimal bonus { get; set; }
        }

        /// <summary>
        /// gross_profit and margin are stored alongside sale_amount and cost_amount, and nothing
        /// here ties them together, so they agree only if the filler made them agree.
        /// </summary>
        public class gross_profit_of_item
        {
            public Guid itemid { get; set; }
            public decimal total_qty { get; set; }
            public decimal sale_amount { get; set; }
            public decimal cost_amount { get; set; }
            public decimal last_cost { get; set; }
            public decimal gross_profit { get; set; }
            public decimal margin { get; set; }
        }

        /// <summary>
        /// amount is stored separately from balance and cost and is not computed from them.
        /// </summary>
        public class closing_stock_values_of_item
        {
            public Guid itemid { get; set; }
            public decimal balance { get; set; }
            public decimal cost { get; set; }
            public decimal amount { get; set; }
        }

        /// <summary>
        /// Cash receipt row that carries customer display strings and account name with the
        /// amounts, so it can be shown without further lookup. accid is non-nullable.
        /// </summary>
        public class sale_voucher_cash_payment
        {
            public string ref_id { get; set; }
            public DateTime receive_date { get; set; }
            public string customer_ref_id { get; set; }
            public string customer_name { get; set; }
            public Guid accid { get; set; }
            public string acc_name { get; set; }
            public decimal receive_amount { get; set; }
            public string currid { get; set; }
            public decimal curr_rate { get; set; }
            public string remark { get; set; }
        }

        /// <summary>
        /// Mirror of sale_voucher_cash_payment with supplier and paid_ fields in place of customer
        /// and receive_ fields. There is no common base type, so shared handling must treat the two
        /// separately.
        /// </summary>
        public class purchase_voucher_cash_payment
        {
            public string ref_id { get; set; }
            public DateTime paid_date { get; set; }
            public string supplier_ref_id { get; set; }
            public string supplier_name { get; set; }
            public Guid accid { get; set; }
            public string acc_name { get; set; }
            public decimal paid_amount { get; set; }
            public string currid { get; set; }
            public decimal curr_rate { get; set; }
            public string remark { get; set; }
        }

        /// <summary>
        /// invdate is nullable, so a customer with no sale can carry null instead of
        /// DateTime.MinValue.
        /// </summary>
        public class customer_last_day_sale
        {
            public Guid customerid { get; set; }
            public DateTime? invdate { get; set; }
        }
        /// <summary>
        /// Pairs an item's balance with its sale figure and reorder value. Any order quantity
        /// derived from them is computed outside this type.
        /// </summary>
        public class inventory_order_on_previous_month_sale
        {
            public Guid itemid { get; set; }
            public decimal balance { get; set; }
            public decimal sale { get; set; }
            public decimal reorder { get; set; }
        }

        /// <summary>
        /// Keys a quantity total and an amount total by the combination of customerid, itemid and
        /// currid.
        /// </summary>
        public class sale_summary
        {
            public Guid customerid { get; set; }
            public Guid itemid { get; set; }
            public string currid { get; set; }
            public decimal total_qty { get; set; }
            public decimal total_amount { get; set; }
        }

        /// <summary>
        /// Adds three double prices to itemname_and_price, which already has its own double price.
        /// All four prices are independent and default to 0.
        /// </summary>
        public class item_name_with_priece:itemname_and_price
        {
            public double item_price_one { get; set; }
            public double item_price_two { get; set; }
            public double item_price_three { get; set; }
        }

        /// <summary>
        /// Distinct from cashbook_summary despite the similar name; it holds only a type string and
        /// an amount.
        /// </summary>
        public class cash_book_summary
        {
            public string type { get; set; }
            public decimal amount { get; set; }
        }

        /// <summary>
        /// accid is nullable while expensesubid is not, so a missing account shows as null but a
        /// missing subgroup shows as Guid.Empty.
        /// </summary>
        public class expense_otherincome
        {
            public string expense_ref_id { get; set; }
            public DateTime expensedate { get; set; }
            public string description { get; set; }
            public string journaltype { get; set; }
            public Guid? accid { get; set; }
            public string currid { get; set; }
            public Guid expensesubid { get; set; }
            public decimal payment { get; set; }
            public decimal journal { get; set; }
            public decimal balance { get; set; }
        }

        /// <summary>
        /// Twelve qty and amount pairs, one per month from jan to dec, stored as 24 separate
        /// properties rather than a collection. A yearly total therefore means adding all twelve
        /// amount fields, such as jan_amount + … + dec_amount.
        /// </summary>
        public class monthly_sale
        {
            public Guid id { get; set; }
            /// <summary>
            /// customerid and salepersonid are nullable, so a row grouped by only one of them, or
            /// by neither, leaves the other null. id is always a non-nullable Guid.
            /// </summary>
            public Guid? customerid { get; set; }
            public Guid? salepersonid { get; set; }
            public string brand { get; set; }
            public decimal jan_qty { get; set; }
            public decimal jan_amount { get; set; }
            public decimal feb_qty { get; set; }
            public decimal feb_amount { get; set; }
            public decimal mar_qty { get; set; }
            public decimal mar_amount { get; set; }
            public decimal apr_qty { get; set; }
            public decimal apr_amount { get; set; }
            public decimal may_qty { get; set; }
            public decimal may_amount { get; set; }
            public decimal jun_qty { get; set; }
            public decimal jun_amount { get; set; }
            public decimal jul_qty { get; set; }
            public decimal jul_amount { get; set; }
            public decimal aug_qty { get; set; }
            public decimal aug_amount { get; set; }
            public decimal sep_qty { get; set; }
            public decimal sep_amount { get; set; }
            public decimal oct_qty { get; set; }
            public decimal oct_amount { get; set; }
            public decimal nov_qty { get; set; }
            public decimal nov_amount { get; set; }
            public decimal dec_qty { get; set; }
            public decimal dec_amount { get; set; }
        }

        /// <summary>
        /// Adds item, group and person display columns to the monthly figures. groupid and
        /// subgroupid stay nullable as in item_col.
        /// </summary>
        public class monthly_sale_item : monthly_sale
        {
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string unit { get; set; }

            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }

            public Guid? groupid { get; set; }
            public string group_name { get; set; }
            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }

            public string person_ref_id { get; set; }
            public string person_name { get; set; }
        }
        /// <summary>
        /// Declares its own person_ref_id and person_name with the same names as monthly_sale_item.
        /// The two derived classes are siblings, so these are distinct properties.
        /// </summary>
        public class monthly_sale_person : monthly_sale
        {
            public string person_ref_id { get; set; }
            public string person_name { get; set; }
        }

        /// <summary>
        /// Holds one month_name with a single pair of totals, so each month is a separate row here
        /// instead of twelve columns as in monthly_sale.
        /// </summary>
        public class monthly_sale_group
        {
            public Guid branchid { get; set; }
            public string branchname { get; set; }
            public Guid? groupid { get; set; }
            public string group_name { get; set; }
            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }
            public string brand { get; set; }
            public string month_name { get; set; }
            public decimal total_qty { get; set; }
            public decimal total_sales { get; set; }
        }

        /// <summary>
        /// Two price slots, each with its own name, amount and currency id. A third price has no
        /// slot.
        /// </summary>
        public class tbl_barcodeprint
        {
            public string item_name { get; set; }
            public string product_barcode { get; set; }
            public string price_name1 { get; set; }
            public decimal price1 { get; set; }
            public string currid1 { get; set; }
            public string price_name2 { get; set; }
            public decimal price2 { get; set; }
            public string currid2 { get; set; }
        }

        /// <summary>
        /// warehouseid is nullable here, unlike in item_expire_warehouse, so a total not tied to
        /// one warehouse can carry null.
        /// </summary>
        public class item_expire
        {
            public Guid itemid { get; set; }
            public DateTime expire { get; set; }
            public decimal total { get; set; }
            public Guid? warehouseid { get; set; }
        }
        /// <summary>
        /// left_days is a stored int, not computed from expire, so it reflects the moment the row
        /// was filled and does not count down afterwards.
        /// </summary>
        public class item_expire_warehouse:item_col
        {
            public DateTime expire { get; set; }
            public Guid warehouseid { get; set; }
            public string warehouse_name { get; set; }
            public Guid branchid { get; set; }
            public string branch_name { get; set; }
            public int left_days { get; set; }
        }
        /// <summary>
        /// Balance per expire date, with no item or warehouse key of its own.
        /// </summary>
        public class item_expire_balance
        {
            public DateTime expire { get; set; }
            public decimal balance { get; set; }
        }

        /// <summary>
        /// amount is stored beside qty and price and is not computed as their product.
        /// </summary>
        public class gross_profit_of_an_item
        {
            public DateTime date { get; set; }
            public string type { get; set; }
            public string refid { get; set; }
            public string description { get; set; }
            public decimal qty { get; set; }
            public decimal price { get; set; }
            public decimal amount { get; set; }
            public string dtype { get; set; }
        }
        /// <summary>
        /// Quantity and sales totals keyed by a Guid id together with currid.
        /// </summary>
        public class sale_route
        {
            public string currid { get; set; }
            public Guid id { get; set; }
            public decimal total_qty { get; set; }
            public decimal total_sales { get; set; }
        }

        /// <summary>
        /// Carries both sale columns and expense columns in one row type. date, expensesubid and
        /// expensegroupid are nullable so rows can leave them empty. dtype is a char, which
        /// defaults to '\0' when unset.
        /// </summary>
        public class sale_route_and_expense
        {
            public string currid { get; set; }
            public Guid id { get; set; }
            public decimal qty { get; set; }
            public decimal cost_amount { get; set; }
            public decimal amount { get; set; }
            public string ref_id { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public DateTime? date { get; set; }
            public string description { get; set; }
            public Guid? expensesubid { get; set; }
            public Guid? expensegroupid { get; set; }
            public string acc_name { get; set; }
            public char dtype { get; set; }
        }

        /// <summary>
        /// Container pairing sale rows with expense rows under one currency and decimal-place
        /// setting. Being IEnumerable, either sequence may be lazily evaluated, so each enumeration
        /// can re-run whatever produced it. Both are null until assigned.
        /// </summary>
        public class sale_expense
        {
            public string currid { get; set; }
            public int dec_place { get; set; }
            public IEnumerable<sale> sales { get; set; }
            public IEnumerable<expense_route> expenses { get; set; }
        }

        /// <summary>
        /// Row type held by sale_expense.sales. Within report, the simple name sale refers to this
        /// class; the int property sale in sale_consign_history_count is unrelated.
        /// </summary>
        public class sale
        {
            public Guid customerid { get; set; }
            public string customer_ref_id { get; set; }
            public string name { get; set; }
            public string address { get; set; }
            public decimal total_qty { get; set; }
            public decimal cost_amount { get; set; }
            public decimal total_sales { get; set; }
        }
        
        /// <summary>
        /// Row type held by sale_expense.expenses. expensesubid and expensegroupid are nullable, so
        /// an expense without a subgroup or group carries null.
        /// </summary>
        public class expense_route
        {
            public Guid expenseid { get; set; }
            public string expense_ref_id { get; set; }
            public DateTime expensedate { get; set; }
            public string description { get; set; }
            public decimal payment { get; set; }
            public Guid? expensesubid { get; set; }
            public Guid? expensegroupid { get; set; }
            public string title { get; set; }
            public string category { get; set; }
            public string acc_name { get; set; }
        }

        /// <summary>
        /// inv_count is an int count and total_sales is a decimal amount, keyed by branch, customer
        /// and currency.
        /// </summary>
        public class best_selling_customer
        {
            public string currid { get; set; }
            public Guid branchid { get; set; }
            public Guid customerid { get; set; }
            public int inv_count { get; set; }
            public decimal total_sales { get; set; }
        }

        /// <summary>
        /// Same figures as gross_profit_of_item with total_sales in place of sale_amount, plus
        /// currid. Margin and profit are stored, not derived.
        /// </summary>
        public class item_performance
        {
            public string currid { get; set; }
            public Guid itemid { get; set; }
            public decimal total_qty { get; set; }
            public decimal total_sales { get; set; }
            public decimal cost_amount { get; set; }
            public decimal gross_profit { get; set; }
            public decimal margin { get; set; }
        }

        public class sale_and_stock
        {
            public Guid itemid { get; set; }
            public Guid id { get; set; }
            public decimal qty { get; set; }
        }

        /// <summary>
        /// Customer id, name and quantity only, with no amount column.
        /// </summary>
        public class sale_customer_group
        {
            public Guid customerid { get; set; }
            public string name { get; set; }
            public decimal qty { get; set; }
        }

        /// <summary>
        /// total_balance is a stored value here, unlike daily_voucher, where it is computed from
        /// total and total_payment.
        /// </summary>
        public class sale_consign_history
        {
            public Guid id { get; set; }
            public string ref_id { get; set; }
            public DateTime date { get; set; }
            public string note { get; set; }
            public string carno { get; set; }
            public decimal total_lineamount { get; set; }
            public decimal total_payment { get; set; }
            public decimal total_balance { get; set; }
            public string currid { get; set; }
        }
        /// <summary>
        /// Four int counters, each defaulting to 0.
        /// </summary>
        public class sale_consign_history_count
        {
            public int sale { get; set; }
            public int quotation { get; set; }
            public int consign { get; set; }
            public int consign_return { get; set; }
        }

        /// <summary>
        /// Base item columns reused by stock_balance, stock_balance_warehouse and
        /// item_expire_warehouse through inheritance, so a field added here appears in all three.
        /// The stock and profit figures are plain stored values.
        /// </summary>
        public class item_col
        {
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }

            public Guid? groupid { get; set; }
            public string group_name { get; set; }

            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }


            public decimal last_cost { get; set; }
            public decimal total_cost { get; set; }
            public decimal sale_qty { get; set; }
            public decimal sale_amount { get; set; }
            public decimal balance { get; set; }
            public decimal gross_profit { get; set; }
            public decimal margin { get; set; }
        }

        /// <summary>
        /// Pairs one voucher_ref_id with a sequence of item_quantity entries. The sequence is null
        /// until assigned.
        /// </summary>
        public class picking_item
        {
            public string voucher_ref_id { get; set; }
            public IEnumerable<item_quantity> item_quantities { get; set; }
        }

        /// <summary>
        /// lat, lng and dis are doubles, while nearest_location uses decimal lat and lon, so moving
        /// coordinates between them needs an explicit cast.
        /// </summary>
        public class sale_customer_location
        {
            /// <summary>
            /// Presets name and coordinates to empty strings, so a freshly created instance never
            /// returns null from them; a later assignment, including null, still replaces them.
            /// </summary>
            public sale_customer_location()
            {
                this.name = "";
                this.coordinates = "";
            }
            public Guid customerid { get; set; }
            public string name { get; set; }
            public double lat { get; set; }
            public double lng { get; set; }
            public double dis { get; set; }
            public string coordinates { get; set; }
        }

        /// <summary>
        /// There is no constructor, so customer stays null until assigned. duration defaults to
        /// TimeSpan.Zero and at to DateTime.MinValue.
        /// </summary>
        public class nearest_location
        {
            public Guid rowid { get; set; }
            public decimal lat { get; set; }
            public decimal lon { get; set; }
            public DateTime at { get; set; }
            public TimeSpan duration { get; set; }
            public sale_customer_location customer { get; set; }
        }

        public class user_location
        {
            /// <summary>
            /// Presets user, name and coordinates to empty strings so new instances start non-null.
            /// customerid is left null and rowid is left as Guid.Empty.
            /// </summary>
            public user_location()
            {
                this.user = "";
                this.name = "";
                this.coordinates = "";
            }
            public Guid rowid { get; set; }
            public string user { get; set; }
            public Guid? customerid { get; set; }
            public string name { get; set; }
            public DateTime at { get; set; }
            public TimeSpan duration { get; set; }
            public string coordinates { get; set; }
        }

        /// <summary>
        /// priceid is int? here but a plain int in itemname_and_price, so copying between them
        /// needs null handling. mmk_costperqty is decimal?, so null is distinct from 0. foc
        /// defaults to false.
        /// </summary>
        public class invoice_detail
        {
            public Guid voucherid { get; set; }
            public int detailno { get; set; }
            public int? priceid { get; set; }
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }
            public string barcode { get; set; }
            public string color { get; set; }
            public string size { get; set; }

            public Guid? groupid { get; set; }
            public string group_name { get; set; }

            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }

            public decimal price { get; set; }
            public decimal qty { get; set; }
            public decimal discount { get; set; }
            public decimal dis_plus { get; set; }
            public decimal tax { get; set; }
            public decimal lineamount { get; set; }
            public decimal? mmk_costperqty { get; set; }
            public Guid warehouseid { get; set; }
            public bool foc { get; set; }
            public string pro_type { get; set; }
            public string qtyx { get; set; }
            public string remark { get; set; }
            public decimal discount_amount { get; set; }
        }

        /// <summary>
        /// Extends warehouse_transfer_detail with adjustment and received quantities, item display
        /// columns and two decimal amounts.
        /// </summary>
        public class transfer_detail : warehouse_transfer_detail
        {
            public decimal adjustment { get; set; }
            public decimal received { get; set; }
            public string brand { get; set; }
            public string unit { get; set; }

            public Guid? groupid { get; set; }
            public string group_name { get; set; }

            public Guid? subgroupid { get; set; }
            public string subgroupname { get; set; }

            public decimal price { get; set; }
            public decimal total_amount { get; set; }
        }

        /// <summary>
        /// Adds a nullable branchid to city; null means no branch is set.
        /// </summary>
        public class city_branch:city
        {
            public Guid? branchid { get; set; }
        }

        /// <summary>
        /// Header totals for one invtype and currency, with the vouchers and cash payments as
        /// arrays. Both arrays are null until assigned, so callers must check before reading
        /// Length.
        /// </summary>
        public class daily_sale
        {
            public string invtype { get; set; }
            public string currid { get; set; }
            public int dec_place { get; set; }
            public decimal total { get; set; }
            public daily_voucher[] daily_vouchers { get; set; }
            public daily_cash_payment[] daily_cash_payments { get; set; }
        }

        /// <summary>
        /// Same header as daily_sale but holds per-line voucher detail rows instead of voucher
        /// rows.
        /// </summary>
        public class daily_sale_detail
        {
            public string invtype { get; set; }
            public string currid { get; set; }
            public int dec_place { get; set; }
            public decimal total { get; set; }
            public daily_voucher_detail[] daily_voucher_details { get; set; }
            public daily_cash_payment[] daily_cash_payments { get; set; }
        }

        /// <summary>
        /// Voucher header with customer and salesperson display columns. customerid and
        /// salepersonid are nullable, so a voucher without a customer or salesperson carries null.
        /// </summary>
        public class daily_voucher
        {
            public Guid voucherid { get; set; }
            public string voucher_ref_id { get; set; }
            public string invtype { get; set; }
            public DateTime invdate { get; set; }
            public string currid { get; set; }
            public decimal curr_rate { get; set; }
            public Guid warehouseid { get; set; }
            public Guid branchid { get; set; }
            public Guid? customerid { get; set; }
            public string customer_ref_id { get; set; }
            public string customer_name { get; set; }
            public Guid? salepersonid { get; set; }
            public string saleperson_ref_id { get; set; }
            public string person_name { get; set; }
            public string note { get; set; }
            public decimal total_lineamount { get; set; }
            public decimal discount_amount { get; set; }
            public decimal tax_amount { get; set; }
            public decimal transport_fee { get; set; }
            public decimal total_payment { get; set; }
            /// <summary>
            /// Computed from total minus total_payment on every read, not from total_lineamount;
            /// for example, total 120 with total_payment 100 gives 20, and a payment of 60 against
            /// a total of 50 gives -10. With no setter, it cannot be set by deserialization and
            /// always follows later changes to total or total_payment.
            /// </summary>
            public decimal total_balance { get { return total - total_payment; } }
            public decimal ichange_amount { get; set; }
            public decimal point_amount { get; set; }
            public decimal total { get; set; }
            public decimal service { get; set; }
            public decimal adjustment { get; set; }
        }

        public class daily_voucher_detail
        {
            public Guid voucherid { get; set; }
            public string voucher_ref_id { get; set; }
            public string invtype { get; set; }
            public DateTime? invdate { get; set; }
            public string currid { get; set; }
            public decimal curr_rate { get; set; }
            public Guid warehouseid { get; set; }
            public string warehouse_name { get; set; }
            public Guid branchid { get; set; }
            public Guid? customerid { get; set; }
            public string customer_ref_id { get; set; }
            public string customer_name { get; set; }
            public Guid? salepersonid { get; set; }
            public string saleperson_ref_id { get; set; }
            public string person_name { get; set; }
            public string note { get; set; }
            public decimal total_lineamount { get; set; }
            public decimal discount_amount { get; set; }
            public decimal total_payment { get; set; }
            /// <summary>
            /// Same rule as daily_voucher.total_balance. If several line rows carry the same
            /// voucher's total and total_payment, each yields the same balance, so adding it across
            /// them counts that balance once per row; three rows at 20 sum to 60.
            /// </summary>
            public decimal total_balance { get { return total - total_payment; } }
            public decimal total { get; set; }
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string unit { get; set; }
            public decimal price { get; set; }
            public decimal qty { get; set; }
            public decimal discount { get; set; }
            public decimal dis_plus { get; set; }
            public decimal lineamount { get; set; }
        }

        /// <summary>
        /// Cash receipt row linked to a voucher by voucherid. customerid is nullable while
        /// voucherid is not.
        /// </summary>
        public class daily_cash_payment
        {
            public string invtype { get; set; }
            public string ref_id { get; set; }
            public DateTime date { get; set; }
            public string currid { get; set; }
            public Guid voucherid { get; set; }
            public Guid? customerid { get; set; }
            public string customer_ref_id { get; set; }
            public string customer_name { get; set; }
            public decimal receive { get; set; }
        }
        /// <summary>
        /// Customer id with an int sortno, which defaults to 0 when unset.
        /// </summary>
        public class most_valuable_customer
        {
            public Guid customerid { get; set; }
            public int sortno { get; set; }
        }

        //stock balance report
        public class remaining_stock_amount
        {
            /// <summary>
            /// Stock amount per branch and warehouse, with the branch and warehouse names carried
            /// on the same row.
            /// </summary>
            public Guid branchid { get; set; }
            public Guid warehouseid { get; set; }
            public decimal amount { get; set; }
            public string branchname { get; set; }
            public string warehousename { get; set; }
        }

        /// <summary>
        /// Narrower item columns than item_col, with no inheritance from it.
        /// </summary>
        public class remaining_stock_balance
        {
            public Guid itemid { get; set; }
            public string item_name { get; set; }
            public string item_code { get; set; }
            public string unit { get; set; }
            public decimal last_cost { get; set; }
            public decimal total_cost { get; set; }
            public decimal balance { get; set; }
        }

        /// <summary>
        /// debit and credit are two stored columns and no balance is stored, unlike cashbook, so
        /// any running balance must be computed by the consumer.
        /// </summary>
        public class cash_transaction
        {
            public Guid id { get; set; }
            public string ref_id { get; set; }
            public DateTime date { get; set; }
            public string currid { get; set; }
            public string tbl { get; set; }
            public string description { get; set; }
            public string remark { get; set; }
            public decimal debit { get; set; }
            public decimal credit { get; set; }
        }

        /// <summary>
        /// Pairs a Guid id with its string ref_id.
        /// </summary>
        public class col_info
        {
            public Guid id { get; set; }
            public string ref_id { get; set; }
        }

        /// <summary>
        /// Adds a nullable warehouseid to stock_ledger_column_detail.
        /// </summary>
        public class product_code_history : stock_ledger_column_detail
        {
            public Guid? warehouseid { get; set; }
        }

        /// <summary>
        /// Adds branch and customer display names to best_selling_customer, so it can be used
        /// wherever a best_selling_customer is expected.
        /// </summary>
        public class best_valuable_customer:best_selling_customer
        {
            public string branchname { get; set; }
            public string customer_name { get; set; }
        }
    }
}
