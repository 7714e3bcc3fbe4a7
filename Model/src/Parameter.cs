/*
 * Plain request and filter shapes, each holding its values in public auto-properties with no
 * validation, defaults or links between fields, apart from relation, whose constructor fills its
 * four properties. Classes are reused through inheritance, so a derived class carries every
 * property of its base. For example, Query2DatePhoneParameter holds PaymentType, FromDate and
 * ToDate, plus PhoneNumber from QueryPhoneParameter and TimeStamp and SecurityValue from
 * QueryTimeStampParameter. Unset DateTime, Guid, bool, int and decimal properties keep their type
 * defaults, while unset arrays, strings, object and nullable properties stay null, so code reading
 * these objects must tell "not sent" apart from a real value itself.
 */
using System;

namespace Model
{
    public class Query2DateGuidsParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        /// <summary>
        /// Stays null unless assigned, so iterate only after a null check; hidezero and
        /// stockMovement are independent flags that default to false.
        /// </summary>
        public Guid[] ids { get; set; }
        public bool hidezero { get; set; }
        public bool stockMovement { get; set; }
    }
    public class Query2DateItemsParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public item[] items { get; set; }
        public bool hidezero { get; set; }
    }
    public class Query2DateBranchParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        /// <summary>
        /// branchid and user_rowid are plain Guids and always hold some value, while routeid is
        /// nullable, so the route is the only one of the three that can be left out as null.
        /// </summary>
        public Guid branchid { get; set; }
        public Guid user_rowid { get; set; }
        public Guid? routeid { get; set; }
    }

    /// <summary>
    /// Carries every Query2DateBranchParameter field plus by_user_route, and can be passed anywhere
    /// the base type is expected.
    /// </summary>
    public class Query2DateBranchParameter2 : Query2DateBranchParameter
    {
        public bool by_user_route { get; set; }
    }
    public class QueryStockInHistory
    {
        public Guid itemid { get; set; }
        /// <summary>
        /// Nullable, so a query can leave the warehouse out, while itemid must always hold a Guid.
        /// </summary>
        public Guid? warehouseid { get; set; }
        public DateTime endDate { get; set; }
        public decimal closingqty { get; set; }
    }
    public class QueryLog
    {
        public DateTime logdate { get; set; }
        public string tblname { get; set; }
        public string action { get; set; }
        public string userid { get; set; }
    }

    /// <summary>
    /// Same tblname, action and userid text filters as QueryLog, but with a startDate to endDate
    /// range in place of the single logdate.
    /// </summary>
    public class QueryLogDate
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public string tblname { get; set; }
        public string action { get; set; }
        public string userid { get; set; }
    }

    public class QueryLogPartition
    {
        public DateTime logdate { get; set; }
        /// <summary>
        /// Both counts default to 0 when not set; nothing here checks that they are non-negative.
        /// </summary>
        public int skip_count { get; set; }
        public int take_count { get; set; }
    }

    public class Query1DateParameter
    {
        public DateTime date { get; set; }
    }
    public class Query1DateIdsParameter
    {
        public DateTime date { get; set; }
        /// <summary>
        /// Any sequence type can be assigned here, including a deferred LINQ query that reruns its
        /// work each time it is enumerated, so enumerate it once when that matters.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Guid> ids { get; set; }
    }
    public class Query1DateIdParameter
    {
        public DateTime date { get; set; }
        public Guid? id { get; set; }
    }
    public class Query1DateGuidParameter
    {
        /// <summary>
        /// Unlike Query1DateIdParameter, the date here is nullable too, so both the date and the id
        /// can be absent.
        /// </summary>
        public DateTime? date { get; set; }
        public Guid? id { get; set; }
    }
    public class QueryRouteParameter
    {
        public Guid? routeid { get; set; }
        public string region { get; set; }
    }
    /// <summary>
    /// Base of QueryItemBySupplier and QueryPagingParameter, giving both a sort column name and a
    /// SortOrder.
    /// </summary>
    public class QuerySortInfo
    {
        public string orderCol { get; set; }
        public SortOrder order { get; set; }
    }

    public class QueryCustomerAndDiscount
    {
        public Guid[] customerids { get; set; }
        public Guid[] discountids { get; set; }
    }

    public class QueryStockBranch
    {
        public Guid itemid { get; set; }
        public Guid branchid { get; set; }
        public DateTime date { get; set; }
    }
    public class Query1DateDecimalParameter
    {
        public DateTime date { get; set; }
        public Guid id { get; set; }
        public decimal qty { get; set; }


    }
    public class QueryInvTypesParameter
    {
        public string[] invtypes { get; set; }
    }

    public class QueryTypesParameter
    {
        public string[] types { get; set; }
    }
    /// <summary>
    /// Inherits the invtypes array from QueryInvTypesParameter and adds a date range; the array is
    /// still null until assigned.
    /// </summary>
    public class Query2DateInvTypesParameter : QueryInvTypesParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }

    public class Query2DateTypesParameter : QueryTypesParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }

    /// <summary>
    /// Adds a nullable id to the types array and date range; the dates themselves are non-nullable.
    /// </summary>
    public class Query2DateGuidTypesParameter : QueryTypesParameter
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public Guid? id { get; set; }
    }
    public class QueryObjectParameter
    {
        /// <summary>
        /// Typed as object, so a value type arrives boxed and the reader must check or cast it
        /// before use.
        /// </summary>
        public object value { get; set; }
    }

    /// <summary>
    /// Adds two untyped values to whatever Query2DateParameter holds; each needs a type check or
    /// cast before use.
    /// </summary>
    public class Query2DateObjectParameter : Query2DateParameter
    {
        public object value1 { get; set; }
        public object value2 { get; set; }
    }
    public class QueryIdsGroupParameter
    {
        public Guid[] ids { get; set; }
        public Guid? mp_item { get; set; }
    }

    public class QueryIdsMarketplaceParameter
    {
        public Guid[] ids { get; set; }
        public bool? marketplace { get; set; }
    }
    public class QueryLockUnlock
    {
        public Guid[] ids { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword lock be used as the property name; the property itself
        /// is named lock.
        /// </summary>
        public bool @lock { get; set; }
        /// <summary>
        /// Nullable, so a lock or unlock request may carry no date at all.
        /// </summary>
        public DateTime? date { get; set; }
    }

    public class SupplierLoginParameter
    {
        public string login_name { get; set; }
        public string pwd { get; set; }
        public string lang { get; set; }
    }

    public class order_payment_request
    {
        public Guid voucherid { get; set; }
        public string customer_phone { get; set; }
        /// <summary>
        /// decimal keeps base-10 amounts exact, so 0.1 plus 0.2 equals 0.3 with no rounding drift.
        /// </summary>
        public decimal amount { get; set; }
        public string paytype { get; set; }
    }

    public class claim_payment_request
    {
        public Guid cash_receive_id { get; set; }
        /// <summary>
        /// Holds any sequence of reference strings and may be null when not set.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> voucher_ref_ids { get; set; }
        public string customer_phone { get; set; }
        public decimal amount { get; set; }
        public string paytype { get; set; }
    }

    public class distributor_type
    {
        /// <summary>
        /// Two independent flags: both can be true, or both false, since nothing ties them
        /// together.
        /// </summary>
        public bool Retail { get; set; }
        public bool Wholesale { get; set; }
    }

    public class QueryDistributorTypeParameter : distributor_type
    {
        public string SellerCode { get; set; }
    }
    /// <summary>
    /// Base for many request types below, so each of them also carries TimeStamp and SecurityValue.
    /// </summary>
    public class QueryTimeStampParameter
    {
        public long TimeStamp { get; set; }
        public string SecurityValue { get; set; }
    }
    public class QueryPhoneParameter : QueryTimeStampParameter
    {
        public string PhoneNumber { get; set; }
    }
    public class Query2DatePhoneParameter : QueryPhoneParameter
    {
        public int? PaymentType { get; set; }
        /// <summary>
        /// Dates arrive as strings; no format is defined or checked in this class.
        /// </summary>
        public string FromDate { get; set; }
        public string ToDate { get; set; }
    }
    public class QueryInvoiceNumberParameter : QueryTimeStampParameter
    {
        public string InvoiceNumber { get; set; }
    }
    public class QueryStockBalanceParameter : QueryTimeStampParameter
    {
        public string ItemCode { get; set; }
    }

    /// <summary>
    /// Declares its own PhoneNumber rather than deriving from QueryPhoneParameter, so it is not
    /// assignable to that type.
    /// </summary>
    public class QueryOrderParameter : QueryTimeStampParameter
    {
        public string OrderNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string PaymentMethod { get; set; }
        public decimal ItemCost { get; set; }
        public decimal DeliveryFee { get; set; }
        /// <summary>
        /// Set independently of ItemCost and DeliveryFee: an order with ItemCost 10 and DeliveryFee
        /// 2 keeps whatever TotalCost was assigned, because nothing here adds the two.
        /// </summary>
        public decimal TotalCost { get; set; }
        public string DeliveryAddress { get; set; }
        public OrderItem[] OrderItems { get; set; }

    }
    /// <summary>
    /// UnitPrice, Qty and TotalCost are all plain settable values; with UnitPrice 2.50 and Qty 4,
    /// TotalCost is not computed as 10.00 here.
    /// </summary>
    public class OrderItem
    {
        public string ItemCode { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Qty { get; set; }
        public decimal TotalCost { get; set; }
    }
    public class IdAndQty
    {
        public Guid id { get; set; }
        public decimal qty { get; set; }
    }
    public class QueryCancelOrderParameter : QueryTimeStampParameter
    {
        public string OrderNumber { get; set; }
        public string PhoneNumber { get; set; }
    }
    public class QueryCancelVoucherParameter : QueryTimeStampParameter
    {
        public string VoucherNumber { get; set; }
        public string PhoneNumber { get; set; }
    }
    public class QueryCustomerParameter : QueryTimeStampParameter
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfileImageUrl { get; set; }
        public string Nrc { get; set; }
        public string Dob { get; set; }
        public string CompanyName { get; set; }
        public string RegistrationDate { get; set; }
        public string Address { get; set; }
        public string AddressTownship { get; set; }
        public string AddressCity { get; set; }
    }
    public class QueryItemCodeParameter : QueryTimeStampParameter
    {
        public string ItemCode { get; set; }
    }

    public class QueryVoucherIdParameter : QueryTimeStampParameter
    {
        /// <summary>
        /// Non-nullable Guid, so a value is always present even when the sender leaves it out.
        /// </summary>
        public Guid InvoiceId { get; set; }
    }
    public class QueryItemDateParameter
    {
        public DateTime date { get; set; }
        public Guid? from_groupid { get; set; }
        public Guid? to_groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public string brand { get; set; }
        public bool hidezero { get; set; }
        public bool show_last_cost { get; set; }
        public bool inactive { get; set; }
        /// <summary>
        /// Both filter arrays stay null unless assigned, separate from the nullable group and
        /// subgroup ids above.
        /// </summary>
        public int[] priceids { get; set; }
        public Guid[] warehouseids { get; set; }
    }
    public class QueryItem2DateParameter : Query2DateParameter
    {
        public Guid? branchid { get; set; }
        public Guid? from_groupid { get; set; }
        public Guid? to_groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public Guid? warehouseid { get; set; }
        public string brand { get; set; }
    }
    public class QueryAccountDateParameter : Query2DateParameter
    {
        public Guid? from_accid { get; set; }
        public Guid? to_accid { get; set; }
    }
    public class QueryStockLedgerParameter : Query2DateParameter
    {
        public Guid? branchid { get; set; }
        public Guid? warehouseid { get; set; }
        public string column { get; set; }
    }

    public class Query1IdParameter
    {
        public Guid? id1 { get; set; }
    }
    public class Query2IdParameter
    {
        public Guid? id1 { get; set; }
        public Guid? id2 { get; set; }
    }
    public class Query3IdParameter
    {
        public Guid? id1 { get; set; }
        public Guid? id2 { get; set; }
        public Guid? id3 { get; set; }
    }

    public class Query2IdDateParameter : Query2DateParameter
    {
        public Guid? id1 { get; set; }
        public Guid? id2 { get; set; }
    }
    /// <summary>
    /// Gets id1 and id2 from Query2IdDateParameter plus everything in Query2DateParameter, then
    /// adds one string value.
    /// </summary>
    public class Query2IdStringParameter : Query2IdDateParameter
    {
        public string value { get; set; }
    }
    public class QueryItemWarehouseDate
    {
        public Guid itemid { get; set; }
        public Guid? warehouseid { get; set; }
        /// <summary>
        /// The date is optional, while itemid must always hold a Guid.
        /// </summary>
        public DateTime? _date { get; set; }
    }
    public class QueryGuidsParameter
    {
        public Guid[] ids { get; set; }
    }
    public class QueryCustomerSignupParameter
    {
        public string Mobile { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Shares id1 and id2 with Query2IdStringParameter through the same base, adding a flag in
    /// place of a string.
    /// </summary>
    public class Query2DateBooleanParameter : Query2IdDateParameter
    {
        public bool enabled { get; set; }
    }

    public class QuerySaleTargetAwardParameter
    {
        public Guid customerid { get; set; }
        public Guid branchid { get; set; }
        public bool sale_target { get; set; }
        public Guid? targetlimitid { get; set; }
    }
    public class QueryItemBySupplier : QuerySortInfo
    {
        public Guid supplierid { get; set; }
        public BalanceOption option { get; set; }
        public string brand { get; set; }
        public Guid? groupid { get; set; }
        public Guid? subgroupid { get; set; }
        public bool show_total_sale { get; set; }
        public Period period { get; set; }
        /// <summary>
        /// Both paging numbers default to 0 when not set; this class does not fix whether page
        /// numbers start at 0 or 1.
        /// </summary>
        public int rows_in_page { get; set; }
        public int page_no { get; set; }
    }

    public class QueryStringParameter
    {
        public string value { get; set; }
    }

    public class Query2StringParameter
    {
        public string value1 { get; set; }
        public string value2 { get; set; }
    }

    public class QueryWarehouseTransferParameter : Query2DateParameter
    {
        public string sttype { get; set; }
        public Guid? itemid { get; set; }
        public Guid? customerid { get; set; }
        public Guid? supplierid { get; set; }
        /// <summary>
        /// Defaults to false when not set, so only an explicit true marks the transfer-in
        /// direction.
        /// </summary>
        public bool is_transfer_in { get; set; }
    }
    public class QueryVoucherSearchParameter : QueryTypesParameter
    {
        public Guid? branchid { get; set; }
        public Guid? customerid { get; set; }
        public Guid? salepersonid { get; set; }
        public Guid? supplierid { get; set; }
        public Guid? routeid { get; set; }
        public Guid? delcid { get; set; }
        public string currid { get; set; }
        public bool is_credit { get; set; }
        public bool is_proforma { get; set; }
        public string search_text { get; set; }
        /// <summary>
        /// Unlike Query2DateTypesParameter, both range ends are nullable, so a search can be
        /// open-ended on either side.
        /// </summary>
        public DateTime? startDate { get; set; }
        public DateTime? endDate { get; set; }
    }

    public class QueryPagingParameter : QuerySortInfo
    {
        public Guid? id1 { get; set; }
        public Guid? id2 { get; set; }
        public Guid? id3 { get; set; }
        /// <summary>
        /// A nullable bool gives three states: true, false, or null when the filter is not applied.
        /// </summary>
        public bool? is_online { get; set; }
        public string search_text { get; set; }
        public int rows_in_page { get; set; }
        public int page_no { get; set; }
    }
    public class QueryIntegerGuiIdParameter : Query2DateParameter
    {
        public Guid? id1 { get; set; }
        public Guid? id2 { get; set; }
        public Guid? id3 { get; set; }
        /// <summary>
        /// Nullable integers, so each can be left out apart from the three nullable ids.
        /// </summary>
        public int? value1 { get; set; }
        public int? value2 { get; set; }
    }
    public class QueryNullable1Date
    {
        public DateTime? date { get; set; }
    }

    public class QueryCashTransactionParam : Query2DateParameter
    {
        public string transaction_type { get; set; }
        public Guid? branchid { get; set; }
        public Guid? accid { get; set; }
    }

    /// <summary>
    /// One text entry keyed by id, with a separate string for each of the en, mm and cn properties.
    /// </summary>
    public class Language
    {
        public string id { get; set; }
        public string en { get; set; }
        public string mm { get; set; }
        public string cn { get; set; }
    }
    public class relation
    {
        /// <summary>
        /// table_name, id_col and ref_id_col are required arguments; any number of foreign key
        /// column names may follow, and when none are passed the compiler supplies an empty array,
        /// not null.
        /// </summary>
        public relation(string table_name, string id_col, string ref_id_col, params string[] foreign_key_cols)
        {
            this.table_name = table_name;
            this.id_col = id_col;
            this.ref_id_col = ref_id_col;
            // Stores the caller's array reference, so later changes to that array by the caller
            // show through this property.
            this.foreign_key_cols = foreign_key_cols;
        }
        public string table_name { get; set; }
        public string id_col { get; set; }
        public string ref_id_col { get; set; }
        public string[] foreign_key_cols { get; set; }
    }

    public class relation_value
    {
        public string table_name { get; set; }
        /// <summary>
        /// Pairs a table name with id and ref_id entries; the array stays null until assigned.
        /// </summary>
        public relation_value_detail[] details { get; set; }
    }

    public class relation_value_detail
    {
        /// <summary>
        /// id and ref_id are strings here, not Guids, so any parsing is left to the reader.
        /// </summary>
        public string id { get; set; }
        public string ref_id { get; set; }
    }


}
