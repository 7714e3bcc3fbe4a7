/*
 * Wraps the server's report endpoints as static methods. Most of them build a route under
 * "report/", append optional ids as extra path segments only when they are non-null, and pass it
 * to Shared.HttpClientService: Get when the path carries every input, Patch when dates, type lists
 * or id arrays go in a Model query object as the body. Those calls return the server's typed rows
 * unchanged. Get_User_Location is different: it fetches raw location samples for users, passes
 * them with customer coordinates and a user lookup to NormalizeLocation, and that method turns
 * long gaps between samples into stops. Each stop is matched to the closest customer found by
 * IsNearest, repeated stops at one customer are merged, and Shared.Variables supplies the time and
 * distance limits.
 */
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Declares no fields, so the only state passed between members is the customer location
    /// objects whose dis value IsNearest writes and NormalizeLocation then reads.
    /// </summary>
    public class report
    {
        /// <summary>
        /// Takes no filter at all, so the result is whatever full item and price list the endpoint
        /// returns.
        /// </summary>
        public static async Task<IEnumerable<Model.report.itemname_and_price>> Get_itemname_and_price()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.itemname_and_price>>("report/Get_itemname_and_price");
        }

        /// <summary>
        /// The branch goes in the path. Brand, the group range and the price ids go in the PATCH
        /// body, and a null group bound or price array is sent as null inside that body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.itemname_and_price>> Get_ItemName_And_Price_By_Branch(Guid branchid, string brand, Guid? from_groupid, Guid? to_groupid, int[] priceIds)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.itemname_and_price>>($"report/Get_ItemName_And_Price_By_Branch/{branchid}",
                new Model.QueryItemDateParameter()
                {
                    brand = brand,
                    from_groupid = from_groupid,
                    to_groupid = to_groupid,
                    priceids = priceIds
                });
        }
        /// <summary>
        /// The statement id alone selects the data, so a plain GET with the id as the only path
        /// segment is enough. The other statement reports below follow the same pattern.
        /// </summary>
        public static async Task<IEnumerable<Model.report.profit_and_loss>> Get_Profit_And_Loss(Guid statementid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.profit_and_loss>>($"report/Get_Profit_And_Loss/{statementid}");
        }
        /// <summary>
        /// Same statement id and the same row type as Get_Profit_And_Loss, but it calls a separate
        /// endpoint, so the two layouts can differ only on the server.
        /// </summary>
        public static async Task<IEnumerable<Model.report.profit_and_loss>> Get_Profit_And_Loss_Form2(Guid statementid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.profit_and_loss>>($"report/Get_Profit_And_Loss_Form2/{statementid}");
        }
        public static async Task<IEnumerable<Model.report.trial_balance>> Get_Trial_Balance(Guid statementid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.trial_balance>>($"report/Get_Trial_Balance/{statementid}");
        }
        public static async Task<IEnumerable<Model.report.balance_sheet>> Get_Balance_Sheet(Guid statementid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.balance_sheet>>($"report/Get_Balance_Sheet/{statementid}");
        }

        /// <summary>
        /// A null branchid leaves the route with no extra segment, which makes it a different route
        /// from any per-branch one.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire_Without_Date(Guid? branchid)
        {
            // For example, null gives "report/Get_Item_Expire_Without_Date", and a value gives
            // that route plus "/" and the Guid in its default hyphenated text form.
            string route = "report/Get_Item_Expire_Without_Date" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.item_expire>>(route);
        }
        public static async Task<IEnumerable<Model.account_transfer>> Get_AccountTransfer_By2Date(Guid? branchid, DateTime start, DateTime end)
        {
            // The branch is an optional path segment, and both dates always go in a
            // Query2DateParameter body.
            string route = branchid is null ? "report/Get_AccountTransfer_By2Date" : $"report/Get_AccountTransfer_By2Date/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.account_transfer>>(route, new Model.Query2DateParameter { startDate = start, endDate = end });
        }
        public static async Task<IEnumerable<Model.report.cashbook>> Get_Deposit_Account_By2Date(Guid? accid, Model.Query2DateGuidParameter param)
        {
            // Unlike most optional-id routes in this class, a null accid keeps the trailing slash.
            // The base route ends in "/", and the caller's param object is forwarded as it is.
            string route = accid is null ? "report/Get_Deposit_Account_By2Date/" : $"report/Get_Deposit_Account_By2Date/{accid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook>>(route, param);
        }
        public static async Task<IEnumerable<Model.report.closing_stock_values_of_item>> Get_Stock_Closing_Balance_With_LastCost(Guid? branchid, DateTime date)
        {
            // Same shape as the FIFO variant below: optional branch segment and a single date
            // body. Only the endpoint name selects how cost is valued.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.closing_stock_values_of_item>>("report/Get_Stock_Closing_Balance_With_LastCost" + (branchid is null ? "" : $"/{branchid}"), new Model.Query1DateParameter { date = date });
        }
        public static async Task<IEnumerable<Model.report.closing_stock_values_of_item>> Get_Stock_Closing_Balance_With_FifoCost(Guid? branchid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.closing_stock_values_of_item>>("report/Get_Stock_Closing_Balance_With_FifoCost" + (branchid is null ? "" : $"/{branchid}"), new Model.Query1DateParameter { date = date });
        }
        public static async Task<IEnumerable<Model.report.cashbook>> Get_Withdraw_Account_By2Date(Guid? accid, Model.Query2DateGuidParameter param)
        {
            // Mirrors Get_Deposit_Account_By2Date, including the trailing slash when accid is
            // null.
            string route = accid is null ? "report/Get_Withdraw_Account_By2Date/" : $"report/Get_Withdraw_Account_By2Date/{accid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook>>(route, param);
        }
        public static async Task<IEnumerable<Model.expense>> Get_Expense_By2Date(DateTime start, DateTime end, Guid branchid, Guid? routeid = null)
        {
            // branchid is always a segment and routeid an optional second one. For example, both
            // set gives "report/Get_Expense_By2Date/{branchid}/{routeid}".
            string route = routeid is null ? $"report/Get_Expense_By2Date/{branchid}" : $"report/Get_Expense_By2Date/{branchid}/{routeid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>(route, new Model.Query2DateParameter { startDate = start, endDate = end });
        }
        public static async Task<IEnumerable<Model.expense>> Get_Expense_By2DateRoute(DateTime start, DateTime end, Guid? routeid = null)
        {
            // Route-only variant with no branch segment. A null routeid asks the base endpoint,
            // with only the date range in the body.
            string route = routeid is null ? "report/Get_Expense_By2DateRoute" : $"report/Get_Expense_By2DateRoute/{routeid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.expense>>(route, new Model.Query2DateParameter { startDate = start, endDate = end });
        }
        public static async Task<IEnumerable<Model.report.expense_otherincome>> Get_Expense_OtherIncomeByType(Guid? branchid, Model.QueryTypesParameter p)
        {
            // The caller's type list object is sent unchanged, and only the branch decides the
            // path.
            string route = branchid is null ? "report/Get_Expense_OtherIncomeByType" : $"report/Get_Expense_OtherIncomeByType/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.expense_otherincome>>(route, p);
        }
        /// <summary>
        /// This overload and the next two narrow the same report by adding path segments: none,
        /// then branch, then branch and route. The date always travels in the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.receivable_customers>> Get_Receivable_Customers(DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.receivable_customers>>("report/Get_Receivable_Customers", new Model.Query1DateParameter { date = date });
        }
        public static async Task<IEnumerable<Model.report.receivable_customers>> Get_Receivable_Customers(Guid branchid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.receivable_customers>>($"report/Get_Receivable_Customers/{branchid}", new Model.Query1DateParameter { date = date });
        }
        public static async Task<IEnumerable<Model.report.receivable_customers>> Get_Receivable_Customers(Guid branchid, Guid routeid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.receivable_customers>>($"report/Get_Receivable_Customers/{branchid}/{routeid}", new Model.Query1DateParameter { date = date });
        }
        /// <summary>
        /// The city id follows the branch as a second segment. Both are required Guids, so this
        /// route always has both.
        /// </summary>
        public static async Task<IEnumerable<Model.report.receivable_customers>> Get_Receivable_Customers_By_City(Guid branchid, Guid cityid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.receivable_customers>>($"report/Get_Receivable_Customers_By_City/{branchid}/{cityid}", new Query1DateParameter { date = date });
        }
        /// <summary>
        /// Same pattern as the city filter, with a sale person id as the second segment.
        /// </summary>
        public static async Task<IEnumerable<Model.report.receivable_customers>> Get_Receivable_Customers_By_SalePerson(Guid branchid, Guid salepersonid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.receivable_customers>>($"report/Get_Receivable_Customers_By_SalePerson/{branchid}/{salepersonid}", new Query1DateParameter { date = date });
        }
        /// <summary>
        /// Mirrors the receivable overloads for suppliers: no segment, or a branch segment, with
        /// the date in the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.payable_suppliers>> Get_Payable_Suppliers(DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.payable_suppliers>>("report/Get_Payable_Suppliers", new Model.Query1DateParameter { date = date });
        }
        public static async Task<IEnumerable<Model.report.payable_suppliers>> Get_Payable_Suppliers(Guid branchid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.payable_suppliers>>($"report/Get_Payable_Suppliers/{branchid}", new Model.Query1DateParameter { date = date });
        }
        /// <summary>
        /// customerid and the currency string form the path, and currid is inserted as written. The
        /// branch goes in the body as id, so a null branch still sends the request, with a null id.
        /// </summary>
        public static async Task<IEnumerable<Model.report.customer_ledger>> Get_Customer_Ledger(Guid customerid, DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.customer_ledger>>($"report/Get_Customer_Ledger/{customerid}/{currid}", new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = branchid });
        }
        /// <summary>
        /// Same inputs and routing as Get_Customer_Ledger for one customer, aimed at the detail
        /// endpoint.
        /// </summary>
        public static async Task<IEnumerable<Model.report.customer_ledger>> Get_Customer_Ledger_Detail(Guid customerid, DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.customer_ledger>>($"report/Get_Customer_Ledger_Detail/{customerid}/{currid}", new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = branchid });
        }
        /// <summary>
        /// This overload covers every customer, so only the currency is in the path. It returns one
        /// result object instead of a list. The branch maps to id1 and isTransaction to the body's
        /// enabled flag.
        /// </summary>
        public static async Task<Model.report.customer_ledger_result> Get_Customer_Ledger(DateTime startDate, DateTime endDate, string currid, Guid? branchid, bool isTransaction = false)
        {
            return await Shared.HttpClientService.Patch<Model.report.customer_ledger_result>($"report/Get_Customer_Ledger/{currid}", new Model.Query2DateBooleanParameter { startDate = startDate, endDate = endDate, id1 = branchid, enabled = isTransaction });
        }
        /// <summary>
        /// Supplier counterpart of the per-customer ledger: supplier and currency in the path,
        /// dates and an optional branch in the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.ledger>> Get_Supplier_Ledger(Guid supplierid, DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.ledger>>($"report/Get_Supplier_Ledger/{supplierid}/{currid}", new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = branchid });
        }
        public static async Task<IEnumerable<Model.report.ledger>> Get_Supplier_Ledger_Detail(Guid supplierid, DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.ledger>>($"report/Get_Supplier_Ledger_Detail/{supplierid}/{currid}", new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = branchid });
        }
        /// <summary>
        /// The currency is always the first segment and the branch an optional second one. For
        /// example, "report/Get_Sale_Ledger/{currid}/{branchid}".
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_ledger>> Get_Sale_Ledger(DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_ledger>>($"report/Get_Sale_Ledger/{currid}" + (branchid is null ? "" : $"/{branchid}"), new Model.Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        public static async Task<IEnumerable<Model.report.purchase_ledger>> Get_Purchase_Ledger(DateTime startDate, DateTime endDate, string currid, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.purchase_ledger>>($"report/Get_Purchase_Ledger/{currid}" + (branchid is null ? "" : $"/{branchid}"), new Model.Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// One account in the path and the date range in the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.cashbook>> Get_CashBook(Guid accid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook>>($"report/Get_CashBook/{accid}", new Model.Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// rowid is the only path segment. The account and date filters come prebuilt in p, which
        /// is forwarded unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.report.cashbook>> Get_CashBook_By2Account(Guid rowid, Model.QueryAccountDateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook>>($"report/Get_CashBook_By2Account/{rowid}", p);
        }
        /// <summary>
        /// Adds the branch as a second segment after rowid. The body is the same kind as in
        /// Get_CashBook_By2Account.
        /// </summary>
        public static async Task<IEnumerable<Model.report.cashbook>> Get_CashBook_ByBranch2Account(Guid rowid, Guid branchid, Model.QueryAccountDateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook>>($"report/Get_CashBook_ByBranch2Account/{rowid}/{branchid}", p);
        }
        public static async Task<IEnumerable<Model.report.cashbook_summary>> Get_CashBook_Summary(Guid rowid, Model.QueryAccountDateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cashbook_summary>>($"report/Get_CashBook_Summary/{rowid}", p);
        }
        /// <summary>
        /// branchid defaults to null, which omits the second segment.
        /// </summary>
        public static async Task<IEnumerable<Model.report.final_cash_account>> Get_Final_Cash_Account(DateTime startDate, DateTime endDate, Guid rowid, Guid? branchid = null)
        {
            string route = branchid is null ? $"report/Get_Final_Cash_Account/{rowid}" : $"report/Get_Final_Cash_Account/{rowid}/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.final_cash_account>>(route, new Model.Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// Every filter travels inside p, so the route never changes.
        /// </summary>
        public static async Task<IEnumerable<Model.report.cash_transaction>> Get_Cash_Transactions(Model.QueryCashTransactionParam p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.cash_transaction>>("report/Get_Cash_Transactions", p);
        }
        /// <summary>
        /// Both ids go in the body rather than the path, so either may be null without changing the
        /// route.
        /// </summary>
        public static async Task<IEnumerable<Model.report.final_cash_account>> GetLiability(DateTime startDate, DateTime endDate, Guid? rowid, Guid? branchid = null)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.final_cash_account>>("report/GetLiability", new Model.Query2IdDateParameter { startDate = startDate, endDate = endDate, id1 = rowid, id2 = branchid });
        }
        /// <summary>
        /// The item is in the path, and the stock ledger filters in p are sent as they are.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_history>> Get_Item_History(Guid itemid, Model.QueryStockLedgerParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_history>>($"report/Get_Item_History/{itemid}", p);
        }
        /// <summary>
        /// Builds a new body from only date, groupid, subgroupid and brand. Any other values the
        /// caller set on p are not sent.
        /// </summary>
        public static async Task<IEnumerable<Model.report.stock_check_limit>> Get_Stock_Check_Limit(Model.QueryItemFilterDate p, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.stock_check_limit>>($"report/Get_Stock_Check_Limit/{branchid}", new Model.QueryItemFilterDate { date = p.date, groupid = p.groupid, subgroupid = p.subgroupid, brand = p.brand });
        }
        /// <summary>
        /// Same four-field copy as Get_Stock_Check_Limit, aimed at the per-branch balance endpoint.
        /// </summary>
        public static async Task<IEnumerable<Model.report.stock_check_limit>> Get_Stock_Balance_By_Branch(Model.QueryItemFilterDate p, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.stock_check_limit>>($"report/Get_Stock_Balance_By_Branch/{branchid}", new Model.QueryItemFilterDate { date = p.date, groupid = p.groupid, subgroupid = p.subgroupid, brand = p.brand });
        }
        /// <summary>
        /// Unlike the methods around it, p is forwarded as it is, and the branch segment is
        /// optional.
        /// </summary>
        public static async Task<IEnumerable<Model.report.stock_check_balance>> Get_Stock_Check_Balance_By_Branch(Model.QueryItemDateParameter p, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.stock_check_balance>>("report/Get_Stock_Check_Balance_By_Branch" + (branchid is null ? "" : $"/{branchid}"), p);
        }
        /// <summary>
        /// Warehouse and branch breakdowns share one body type and one row type. Only the endpoint
        /// name differs.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_and_stock>> Get_Sales_With_Warehouses(Model.QueryItem2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_and_stock>>("report/Get_Sales_With_Warehouses", p);
        }
        public static async Task<IEnumerable<Model.report.sale_and_stock>> Get_Sales_With_Branches(Model.QueryItem2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_and_stock>>("report/Get_Sales_With_Branches", p);
        }
        /// <summary>
        /// Same four-field copy into a new QueryItemFilterDate, keyed by branch in the path.
        /// </summary>
        public static async Task<IEnumerable<Model.report.stock_check_limit>> Get_Stock_Balance_By_BranchOfficeWarehouse(Model.QueryItemFilterDate p, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.stock_check_limit>>($"report/Get_Stock_Balance_By_BranchOfficeWarehouse/{branchid}", new Model.QueryItemFilterDate { date = p.date, groupid = p.groupid, subgroupid = p.subgroupid, brand = p.brand });
        }
        /// <summary>
        /// Same as the branch variants, but the path id is a warehouse.
        /// </summary>
        public static async Task<IEnumerable<Model.report.stock_check_limit>> Get_Stock_Balance_By_Warehouse(Model.QueryItemFilterDate p, Guid warehouseid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.stock_check_limit>>($"report/Get_Stock_Balance_By_Warehouse/{warehouseid}", new Model.QueryItemFilterDate { date = p.date, groupid = p.groupid, subgroupid = p.subgroupid, brand = p.brand });
        }
        /// <summary>
        /// The branch is in the path, and the single date in p is forwarded unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.report.inventory_order_on_previous_month_sale>> Get_Inventory_Order_On_Previous_Month_Sales(Guid branchid, Query1DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.inventory_order_on_previous_month_sale>>($"report/Get_Inventory_Order_On_Previous_Month_Sales/{branchid}", p);
        }
        /// <summary>
        /// Maps the arguments onto a generic body: item_type to value1, rows_count to value2,
        /// branch and the group range to id1 to id3, and the dates copied out of param. param must
        /// not be null because it is read here.
        /// </summary>
        public static async Task<IEnumerable<Model.report.best_selling_item>> Get_Best_Selling_Items(int item_type, int? rows_count, Guid? branchid, Guid? from_groupid, Guid? to_groupid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.best_selling_item>>("report/Get_Best_Selling_Items",
                new QueryIntegerGuiIdParameter { value1 = item_type, value2 = rows_count, id1 = branchid, id2 = from_groupid, id3 = to_groupid, startDate = param.startDate, endDate = param.endDate });
        }
        /// <summary>
        /// Identical mapping to Get_Best_Selling_Items, aimed at the bad-selling endpoint with its
        /// own row type.
        /// </summary>
        public static async Task<IEnumerable<Model.report.bad_selling_item>> Get_Bad_Selling_Items(int item_type, int? rows_count, Guid? branchid, Guid? from_groupid, Guid? to_groupid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.bad_selling_item>>("report/Get_Bad_Selling_Items",
                new QueryIntegerGuiIdParameter { value1 = item_type, value2 = rows_count, id1 = branchid, id2 = from_groupid, id3 = to_groupid, startDate = param.startDate, endDate = param.endDate });
        }
        /// <summary>
        /// Rebuilds the body from the two dates, so only the date range of p is sent. The branch is
        /// an optional segment.
        /// </summary>
        public static async Task<IEnumerable<Model.report.most_profit_item>> Get_Most_Profit_Items(Model.Query2DateParameter p, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.most_profit_item>>("report/Get_Most_Profit_Items" + (branchid is null ? "" : $"/{branchid}"), new Model.Query2DateParameter { startDate = p.startDate, endDate = p.endDate });
        }
        /// <summary>
        /// The branch is a required segment, and only the two dates of p are copied into the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_bonus_summary>> Get_Sale_Bonus_Summary(Model.Query2DateParameter p, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_bonus_summary>>($"report/Get_Sale_Bonus_Summary/{branchid}", new Model.Query2DateParameter { startDate = p.startDate, endDate = p.endDate });
        }
        /// <summary>
        /// Adds the sale person as a second required segment after the branch.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_bonus_detail>> Get_Sale_Bonus_Detail(Model.Query2DateParameter p, Guid branchid, Guid salepersonid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_bonus_detail>>($"report/Get_Sale_Bonus_Detail/{branchid}/{salepersonid}", new Model.Query2DateParameter { startDate = p.startDate, endDate = p.endDate });
        }
        /// <summary>
        /// Branch and warehouse both go in the body as id1 and id2, so each may be null
        /// independently.
        /// </summary>
        public static async Task<IEnumerable<Model.report.gross_profit_of_item>> Get_Gross_Profit_Of_Items(DateTime startDate, DateTime endDate, Guid? branchid, Guid? warehouseid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.gross_profit_of_item>>("report/Get_Gross_Profit_Of_Items", new Model.Query2IdDateParameter { startDate = startDate, endDate = endDate, id1 = branchid, id2 = warehouseid });
        }
        /// <summary>
        /// Item in the path, with a fresh body holding only the dates from p.
        /// </summary>
        public static async Task<IEnumerable<Model.report.gross_profit_of_an_item>> Get_Gross_Profit_For_Item(Guid itemid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.gross_profit_of_an_item>>($"report/Get_Gross_Profit_For_Item/{itemid}", new Model.Query2DateParameter { startDate = p.startDate, endDate = p.endDate });
        }
        /// <summary>
        /// Keyed only by statement, like the statement reports near the top of the class.
        /// </summary>
        public static async Task<IEnumerable<Model.report.closing_stock_values_of_item>> Get_Closing_Stock_Values_Of_Items(Guid statementid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.closing_stock_values_of_item>>($"report/Get_Closing_Stock_Values_Of_Items/{statementid}");
        }
        /// <summary>
        /// A null row_count omits the count segment and leaves the number of rows to the endpoint.
        /// </summary>
        public static async Task<IEnumerable<Model.report.customer_last_day_sale>> Get_CustomerList_By_LastDaySale(Guid branchid, int? row_count)
        {
            string route = row_count is null ? $"report/Get_CustomerList_By_LastDaySale/{branchid}" : $"report/Get_CustomerList_By_LastDaySale/{branchid}/{row_count}";
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.customer_last_day_sale>>(route);
        }
        /// <summary>
        /// Path-only GET overload. The next overload uses the same base route as a PATCH, with
        /// item, warehouse and an optional date in the body.
        /// </summary>
        public static async Task<IEnumerable<string>> Get_Product_Code_By_Item_Warehouse(Guid itemid, Guid? warehouseid)
        {
            string route = warehouseid is null ? $"report/Get_Product_Code_By_Item_Warehouse/{itemid}" : $"report/Get_Product_Code_By_Item_Warehouse/{itemid}/{warehouseid}";
            return await Shared.HttpClientService.Get<IEnumerable<string>>(route);
        }
        /// <summary>
        /// Overload resolution chooses this one whenever a third argument is passed, even a null
        /// date.
        /// </summary>
        public static async Task<IEnumerable<string>> Get_Product_Code_By_Item_Warehouse(Guid itemid, Guid? warehouseid, DateTime? _date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<string>>("report/Get_Product_Code_By_Item_Warehouse", new Model.QueryItemWarehouseDate { itemid = itemid, warehouseid = warehouseid, _date = _date });
        }
        /// <summary>
        /// GET overload with an optional warehouse segment. The two overloads after it send item,
        /// warehouse and date in a PATCH body instead.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire_balance>> Get_Item_Expire_By_Item_Warehouse(Guid itemid, Guid? warehouseid)
        {
            string route = warehouseid is null ? $"report/Get_Item_Expire_By_Item_Warehouse/{itemid}" : $"report/Get_Item_Expire_By_Item_Warehouse/{itemid}/{warehouseid}";
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.item_expire_balance>>(route);
        }
        public static async Task<IEnumerable<Model.report.item_expire_balance>> Get_Item_Expire_By_Item_Warehouse(Guid itemid, Guid? warehouseid, DateTime? _date)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_expire_balance>>("report/Get_Item_Expire_By_Item_Warehouse", new Model.QueryItemWarehouseDate { itemid = itemid, warehouseid = warehouseid, _date = _date });
        }
        /// <summary>
        /// Same route and body as the async date overload above, but it returns the result directly
        /// instead of a Task.
        /// </summary>
        public static IEnumerable<Model.report.item_expire_balance> Get_Item_Expire_By_Item_WarehouseSync(Guid itemid, Guid? warehouseid, DateTime? _date)
        {
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.report.item_expire_balance>>("report/Get_Item_Expire_By_Item_Warehouse", new Model.QueryItemWarehouseDate { itemid = itemid, warehouseid = warehouseid, _date = _date });
        }
        /// <summary>
        /// Optional branch segment and no body. The purchase counterpart below uses the same shape.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_voucher_cash_payment>> Get_Sale_Voucher_Cash_Payment_PreTransfer(Guid? branchid)
        {
            string route = "report/Get_Sale_Voucher_Cash_Payment_PreTransfer" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.sale_voucher_cash_payment>>(route);
        }
        public static async Task<IEnumerable<Model.report.purchase_voucher_cash_payment>> Get_Purchase_Voucher_Cash_Payment_PreTransfer(Guid? branchid)
        {
            string route = "report/Get_Purchase_Voucher_Cash_Payment_PreTransfer" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.purchase_voucher_cash_payment>>(route);
        }
        /// <summary>
        /// A blank or whitespace code returns an empty sequence without any request.
        /// </summary>
        public static async Task<IEnumerable<Model.report.product_code_history>> Get_Product_Code_History(string productCode)
        {
            if (string.IsNullOrWhiteSpace(productCode)) return Array.Empty<Model.report.product_code_history>();
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.product_code_history>>("report/Get_Product_Code_History/" + productCode);
        }
        /// <summary>
        /// The branch is an optional path segment, and the customer goes in the body as id, so a
        /// null customer still sends the request.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_voucher_cash_payment>> Get_Sale_Voucher_Cash_Payment(DateTime startDate, DateTime endDate, Guid? branchid, Guid? customerid)
        {
            string route = "report/Get_Sale_Voucher_Cash_Payment" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_voucher_cash_payment>>(route, new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = customerid });
        }
        /// <summary>
        /// Only the branch is in the path. The sale person and warehouse are id1 and id2 in the
        /// body. Returns one summary object, not a list.
        /// </summary>
        public static async Task<Model.report.daily_sale> GetDailySaleSummaryByBranchDate(DateTime startDate, DateTime endDate, Guid? branchid, Guid? salepersonid, Guid? warehouseid)
        {
            string route = "report/GetDailySaleSummaryByBranchDate" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Patch<Model.report.daily_sale>(route, new Model.Query2IdDateParameter { startDate = startDate, endDate = endDate, id1 = salepersonid, id2 = warehouseid });
        }
        /// <summary>
        /// Same inputs and routing as the summary call, returning the detail object.
        /// </summary>
        public static async Task<Model.report.daily_sale_detail> GetDailySaleDetailByBranchDate(DateTime startDate, DateTime endDate, Guid? branchid, Guid? salepersonid, Guid? warehouseid)
        {
            string route = "report/GetDailySaleDetailByBranchDate" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Patch<Model.report.daily_sale_detail>(route, new Model.Query2IdDateParameter { startDate = startDate, endDate = endDate, id1 = salepersonid, id2 = warehouseid });
        }
        /// <summary>
        /// Supplier counterpart of Get_Sale_Voucher_Cash_Payment, with the supplier as the body id.
        /// </summary>
        public static async Task<IEnumerable<Model.report.purchase_voucher_cash_payment>> Get_Purchase_Voucher_Cash_Payment(DateTime startDate, DateTime endDate, Guid? branchid, Guid? supplierid)
        {
            string route = "report/Get_Purchase_Voucher_Cash_Payment" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.purchase_voucher_cash_payment>>(route, new Model.Query2DateGuidParameter { startDate = startDate, endDate = endDate, id = supplierid });
        }
        /// <summary>
        /// The branch is required in the path, and the date range in p is forwarded unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_summary>> Get_Sale_Summary(Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_summary>>($"report/Get_Sale_Summary/{branchid}", p);
        }
        /// <summary>
        /// The branch and warehouse variants share the row type and differ only in which id the
        /// path carries.
        /// </summary>
        public static async Task<IEnumerable<Model.remaining_balance_item>> Get_Sale_And_Sotck_BalanceByBranch(Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.remaining_balance_item>>($"report/Get_Sale_And_Sotck_BalanceByBranch/{branchid}", p);
        }
        public static async Task<IEnumerable<Model.remaining_balance_item>> Get_Sale_And_Sotck_BalanceByWarehouse(Guid warehouseid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.remaining_balance_item>>($"report/Get_Sale_And_Sotck_BalanceByWarehouse/{warehouseid}", p);
        }
        /// <summary>
        /// The monthly reports below share this shape: a branch segment and the caller's query
        /// object as the body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.monthly_sale>> Get_Monthly_Sales_Customer(Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale>>($"report/Get_Monthly_Sales_Customer/{branchid}", p);
        }
        /// <summary>
        /// Unlike its neighbours, this one takes a Query2DateBooleanParameter, so the caller's flag
        /// travels to the endpoint too.
        /// </summary>
        public static async Task<IEnumerable<Model.report.monthly_sale>> Get_Monthly_Sales_Item(Guid branchid, Model.Query2DateBooleanParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale>>($"report/Get_Monthly_Sales_Item/{branchid}", p);
        }
        public static async Task<IEnumerable<Model.report.monthly_sale>> Get_Monthly_Sales_Item_With_Customer(Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale>>($"report/Get_Monthly_Sales_Item_With_Customer/{branchid}", p);
        }
        public static async Task<IEnumerable<Model.report.monthly_sale>> Get_Monthly_Sales_Item_With_SalePerson(Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale>>($"report/Get_Monthly_Sales_Item_With_SalePerson/{branchid}", p);
        }
        /// <summary>
        /// The only monthly report whose branch is optional, and its body carries two ids as well
        /// as the dates.
        /// </summary>
        public static async Task<IEnumerable<Model.report.monthly_sale_group>> Get_Monthly_Sales_Item_Group(Guid? branchid, Model.Query2IdDateParameter p)
        {
            string route = branchid is null ? "report/Get_Monthly_Sales_Item_Group" : $"report/Get_Monthly_Sales_Item_Group/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale_group>>(route, p);
        }
        /// <summary>
        /// Optional branch segment, with the date range in p unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.report.monthly_sale>> Get_Monthly_Sales_Brand_Customer(Guid? branchid, Model.Query2DateParameter p)
        {
            string route = branchid is null ? "report/Get_Monthly_Sales_Brand_Customer" : $"report/Get_Monthly_Sales_Brand_Customer/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.monthly_sale>>(route, p);
        }
        /// <summary>
        /// All filters, including any id, are inside p, so the route is fixed.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire(Model.Query2DateGuidParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_expire>>("report/Get_Item_Expire", p);
        }
        /// <summary>
        /// A null warehouseid omits the segment.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire_By_Warehouse(Guid? warehouseid)
        {
            string route = "report/Get_Item_Expire_By_Warehouse" + (warehouseid is null ? "" : $"/{warehouseid}");
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.item_expire>>(route);
        }
        /// <summary>
        /// branchid defaults to null, so calling with no argument asks for the unsegmented route.
        /// </summary>
        public static async Task<IEnumerable<Model.report.remaining_stock_amount>> Get_Remaining_Stock_Amount(Guid? branchid = null)
        {
            string route = "report/Get_Remaining_Stock_Amount" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.remaining_stock_amount>>(route);
        }
        /// <summary>
        /// The warehouse is required here, so the segment is always present.
        /// </summary>
        public static async Task<IEnumerable<Model.report.remaining_stock_balance>> Get_Remaining_Stock_BalanceByWarehouse(Guid warehouseid)
        {
            string route = $"report/Get_Remaining_Stock_BalanceByWarehouse/{warehouseid}";
            return await Shared.HttpClientService.Get<IEnumerable<Model.report.remaining_stock_balance>>(route);
        }
        /// <summary>
        /// The whole warehouse array goes in the body, which lets one request cover many
        /// warehouses.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire_By_Warehouses(Guid[] warehouseids)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_expire>>("report/Get_Item_Expire_By_Warehouses", new Model.QueryGuidsParameter { ids = warehouseids });
        }
        /// <summary>
        /// Optional warehouse segment, with the caller's date range forwarded as it is.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire_By_Warehouse_Date(Guid? warehouseid, Model.Query2DateParameter param)
        {
            string route = "report/Get_Item_Expire_By_Warehouse_Date" + (warehouseid is null ? "" : $"/{warehouseid}");
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_expire>>(route, param);
        }
        /// <summary>
        /// ToArray copies the ids into the body and throws ArgumentNullException when warehouseids
        /// is null. Dates are read from param, so param must not be null either.
        /// </summary>
        public static async Task<IEnumerable<Model.report.item_expire>> Get_Item_Expire_By_Warehouses_Date(IEnumerable<Guid> warehouseids, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.item_expire>>("report/Get_Item_Expire_By_Warehouses_Date", new Query2DateGuidsParameter { startDate = param.startDate, endDate = param.endDate, ids = warehouseids.ToArray() });
        }
        /// <summary>
        /// The route is required in the path, and p is forwarded unchanged.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_route>> Get_Sales_By_Route2Date(Guid routeid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_route>>($"report/Get_Sales_By_Route2Date/{routeid}", p);
        }
        /// <summary>
        /// Route in the path. The body carries both a date range and a type list.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_route_and_expense>> Get_Sale_Route_And_Expense(Guid routeid, Model.Query2DateTypesParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_route_and_expense>>($"report/Get_Sale_Route_And_Expense/{routeid}", p);
        }
        /// <summary>
        /// The currency string rides in the body's id field, and the branch is an optional path
        /// segment.
        /// </summary>
        public static async Task<IEnumerable<Model.report.best_selling_customer>> Get_Best_Selling_Customers(DateTime startDate, DateTime endDate, Guid? branchid, string currid)
        {
            string route = $"report/Get_Best_Selling_Customers" + (branchid is null ? "" : $"/{branchid}");
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.best_selling_customer>>(route, new Query2DateStringParameter { startDate = startDate, endDate = endDate, id = currid });
        }
        /// <summary>
        /// Both overloads hit the same route with the row count as a segment. This one sends a
        /// date, and the next one sends a null date.
        /// </summary>
        public static async Task<IEnumerable<Model.report.most_valuable_customer>> Get_Most_Valuable_Customers(int row_count, DateTime startDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.most_valuable_customer>>($"report/Get_Most_Valuable_Customers/{row_count}", new Model.QueryNullable1Date { date = startDate });
        }
        public static async Task<IEnumerable<Model.report.most_valuable_customer>> Get_Most_Valuable_Customers(int row_count)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.most_valuable_customer>>($"report/Get_Most_Valuable_Customers/{row_count}", new Model.QueryNullable1Date { date = null });
        }
        /// <summary>
        /// Item-group and brand variants share the optional branch segment, the row type and a
        /// pass-through body.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_customer_group>> Get_Sale_Customers_By_ItemGroup(Guid? branchid, Model.Query2DateParameter p)
        {
            string route = branchid is null ? "report/Get_Sale_Customers_By_ItemGroup" : $"report/Get_Sale_Customers_By_ItemGroup/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_customer_group>>(route, p);
        }
        public static async Task<IEnumerable<Model.report.sale_customer_group>> Get_Sale_Customers_By_Brand(Guid? branchid, Model.Query2DateParameter p)
        {
            string route = branchid is null ? "report/Get_Sale_Customers_By_Brand" : $"report/Get_Sale_Customers_By_Brand/{branchid}";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_customer_group>>(route, p);
        }
        /// <summary>
        /// type is inserted as written as a third segment after customer and branch.
        /// </summary>
        public static async Task<IEnumerable<Model.report.sale_consign_history>> Get_Sale_Consign_History(Guid customerid, Guid branchid, string type, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.report.sale_consign_history>>($"report/Get_Sale_Consign_History/{customerid}/{branchid}/{type}", p);
        }
        /// <summary>
        /// Same customer and branch segments as the history call, without the type, returning one
        /// count object.
        /// </summary>
        public static async Task<Model.report.sale_consign_history_count> Get_Sale_Consign_History_Count(Guid customerid, Guid branchid, Model.Query2DateParameter p)
        {
            return await Shared.HttpClientService.Patch<Model.report.sale_consign_history_count>($"report/Get_Sale_Consign_History_Count/{customerid}/{branchid}", p);
        }
        /// <summary>
        /// ToArray turns the voucher ids into the body array, and a null sequence throws
        /// ArgumentNullException.
        /// </summary>
        public static async Task<Model.report.picking_item> Get_Picking_Items(IEnumerable<Guid> voucherids)
        {
            return await Shared.HttpClientService.Patch<Model.report.picking_item>("report/Get_Picking_Items", new Model.QueryGuidsParameter { ids = voucherids.ToArray() });
        }
        /// <summary>
        /// Builds a visit list: fetches location samples in the date range, optionally narrowed by
        /// rowid, and passes them to NormalizeLocation with the customers that have coordinates and
        /// a user lookup. It returns an empty array when no samples come back.
        /// </summary>
        public static async Task<IEnumerable<Model.report.user_location>> Get_User_Location(DateTime startDate, DateTime endDate, Guid? rowid, IEnumerable<Model.sale_customer> sale_customers, IEnumerable<Model.user_tbl> user_tbls)
        {
            // Fetches the raw samples through user_tbl_location.GetBy2DateAsync. This is the only
            // network call in the method.
            IEnumerable<Model.user_tbl_location> locations = await user_tbl_location.GetBy2DateAsync(startDate, endDate, rowid);
            // The early return matters because NormalizeLocation throws on an empty sequence.
            if (!locations.Any()) return Array.Empty<Model.report.user_location>();
            // Only customers with both lat and lng can be matched. The Select is lazy, so every
            // enumeration builds new sale_customer_location objects.
            var customer_locations = sale_customers.Where(sc => sc.lat.HasValue && sc.lng.HasValue)
                      .Select(s =>
                      {
                          // The display name puts the reference id first when there is one: a
                          // customer with ref "R1" and name "Shop" becomes "R1 - Shop", otherwise
                          // just "Shop".
                          var d = new Model.report.sale_customer_location
                          {
                              customerid = s.customerid,
                              name = string.IsNullOrEmpty(s.customer_ref_id) ? s.name : s.customer_ref_id + " - " + s.name,
                              lat = (double)s.lat.Value,
                              lng = (double)s.lng.Value,
                              coordinates = $"{s.lat.Value}, {s.lng.Value}"
                          };
                          return d;
                      });
            // OrderBy is a stable sort, so samples are grouped by user and keep their fetched
            // order within each user. ToDictionary throws ArgumentException if two users share a
            // rowid.
            return NormalizeLocation(locations.OrderBy(o => o.rowid), customer_locations, user_tbls.ToDictionary(x => x.rowid, x => x));

        }
        /// <summary>
        /// Walks the samples pairwise within each user. Each gap longer than DistanceTime turns the
        /// earlier sample into a stop lasting that gap. A stop at the same customer as the previous
        /// stop adds its duration to the existing entry.
        /// </summary>
        private static IEnumerable<Model.report.user_location> NormalizeLocation(IEnumerable<Model.user_tbl_location> source, IEnumerable<Model.report.sale_customer_location> customers, IDictionary<Guid, Model.user_tbl> user_dict)
        {
            using var enumerator = source.GetEnumerator();
            // Callers must pass at least one sample. Get_User_Location ensures this with its Any
            // check.
            if (!enumerator.MoveNext()) throw new Exception("Sequence contains no elements.");
            // currentLocation is the anchor that each following sample is measured against.
            var currentLocation = enumerator.Current;
            // previous starts blank with no customer set, so the first stop is compared against an
            // empty customer.
            var previous = new Model.report.nearest_location();
            var results = new List<Model.report.user_location>();
            while (enumerator.MoveNext())
            {
                var nextLocation = enumerator.Current;
                // A change of user starts a new anchor without measuring a gap, so no stop spans
                // two users.
                if (nextLocation.rowid != currentLocation.rowid)
                {
                    currentLocation = nextLocation;
                    continue;
                }
                // The gap is the difference of the two at values, and it also becomes the stop's
                // duration.
                var seconds = nextLocation.at - currentLocation.at;
                // For example, if DistanceTime were 60 and the samples were A(0), B(10), C(20),
                // D(500): A to B is 10, so C becomes the anchor and B is passed over. C to D is
                // 480, which yields a stop at C lasting 480.
                if (seconds <= APIAccess.Shared.Variables.DistanceTime)
                {
                    // This extra MoveNext skips the sample just compared. If it runs past the end,
                    // the loop's own MoveNext then returns false and the walk ends.
                    enumerator.MoveNext();
                    currentLocation = enumerator.Current;
                    continue;
                }
                // The stop uses the earlier sample's position and time, because the user stayed
                // there until the next sample.
                var nearest = new Model.report.nearest_location
                {
                    rowid = currentLocation.rowid,
                    lat = currentLocation.lat,
                    lon = currentLocation.lon,
                    at = currentLocation.at,
                    duration = seconds
                };
                // The later sample becomes the anchor for the next gap.
                currentLocation = nextLocation;
                // Candidates are customers within NearestCustomerMeters metres. Where
                // is lazy, so IsNearest runs again on each enumeration.
                var nearestable = customers.Where(c => IsNearest((double)nearest.lat, (double)nearest.lon, c));
                // MinBy enumerates the filter again and gets new customer objects, but IsNearest
                // writes dis on those same objects, so the dis values it compares are current.
                if (nearestable != null && nearestable.Any())
                    nearest.customer = Shared.Extensions.MinBy(nearestable, c => c.dis);
                // Merging needs the same user, a matched customer and the same customer as the
                // previous stop. Stops without a customer are never merged.
                if (nearest.rowid == previous.rowid && nearest.customer != null && nearest.customer.customerid == previous.customer?.customerid)
                {
                    // FindIndex takes the first entry for this user and customer, which may come
                    // from an earlier visit. If the previous stop was never added, there is no
                    // entry and this duration is not recorded.
                    var index = results.FindIndex(l => l.rowid == nearest.rowid && l.customerid == nearest.customer?.customerid);
                    if (index >= 0)
                        results[index].duration += nearest.duration;
                    // previous moves on even when nothing was merged, so a chain of visits keeps
                    // merging.
                    previous = nearest;
                    continue;
                }
                // Stops for users missing from user_dict are not reported, but they still become
                // previous below.
                if (user_dict.TryGetValue(nearest.rowid, out var user))
                {
                    // The user label joins userid and username with " - ". Customer id and name
                    // stay null when no customer was near.
                    var l = new Model.report.user_location
                    {
                        rowid = nearest.rowid,
                        user = user.userid + " - " + user.username,
                        customerid = nearest.customer?.customerid,
                        name = nearest.customer?.name,
                        at = nearest.at,
                        duration = nearest.duration,
                        coordinates = $"{nearest.lat}, {nearest.lon}"
                    };
                    // A stop is kept if it matched a customer, or if it has no customer but lasted
                    // longer than RemoveUnknownLocationTime.
                    if (!string.IsNullOrWhiteSpace(l.name) || l.duration > APIAccess.Shared.Variables.RemoveUnknownLocationTime)
                        results.Add(l);
                }
                previous = nearest;
            }
            // Results are built user by user, so the final sort by at interleaves all users' stops
            // in time order.
            return results.OrderBy(o => o.at);
        }
        /// <summary>
        /// Returns whether the customer lies within NearestCustomerMeters of the point. When it
        /// does, it also stores the distance in customer.dis for NormalizeLocation to compare.
        /// </summary>
        private static bool IsNearest(double originLatitude, double originLongitude, Model.report.sale_customer_location customer)
        {
            var metres = Model.functions.CalculateDistance(originLatitude, originLongitude, customer.lat, customer.lng, 0);
            // The limit is inclusive. A customer exactly at that distance counts as near.
            if (metres <= APIAccess.Shared.Variables.NearestCustomerMeters)
            {
                // dis is only written on a match, so a customer outside the limit keeps whatever
                // dis it already had.
                customer.dis = metres;
                return true;
            }
            else
                return false;
        }
    }
}
