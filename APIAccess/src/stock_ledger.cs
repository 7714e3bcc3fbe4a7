/*
 * Wraps the stock-ledger remote routes as static async calls. Each method turns its arguments into
 * a route under "stock_ledger/" plus a query object, passes both to HttpClientService.Patch, and
 * awaits the typed result. No state is kept between calls, so the methods may be called in any
 * order. Guids are joined into routes by string concatenation, which uses their default hyphenated
 * 36-character form. Dates always travel in the body object, never in the route. Optional ids
 * become either an extra route segment or the body's id field, depending on the method.
 */
using Model;
using static Model.report;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess
{
    /// <summary>
    /// This class has the same name as Model.stock_ledger, so inside it the bare name means this
    /// class. That is why the model type is written with its Model prefix in the return types
    /// below.
    /// </summary>
    public class stock_ledger
    {
        /// <summary>
        /// Branch, item and invtype become three route segments. The body's startDate and endDate
        /// come from fromdate and todate, and its id holds the optional warehouse, so a null
        /// warehouseid is sent as a null id rather than dropping a segment. A null invtype
        /// concatenates as an empty string, leaving the route ending in a slash.
        /// </summary>
        public async static Task<IEnumerable<stock_ledger_detail>> GetStockInDetail(Guid branchid, Guid itemid, string invtype, DateTime fromdate, DateTime todate, Guid? warehouseid)
        {
            return await HttpClientService.Patch<IEnumerable<stock_ledger_detail>>("stock_ledger/GetStockInDetail/" + branchid + "/" + itemid + "/" + invtype, new Query2DateGuidParameter() { endDate = todate, startDate = fromdate, id = warehouseid });
        }

        /// <summary>
        /// Unlike the detail calls, the caller builds the Query2DateGuidParameter and it is
        /// forwarded unchanged. The result is only a list of item Guids, not ledger rows.
        /// </summary>
        public async static Task<IEnumerable<Guid>> GetMovementItemIds(Query2DateGuidParameter p)
        {
            return await HttpClientService.Patch<IEnumerable<Guid>>("stock_ledger/GetMovementItemIds", p);
        }

        /// <summary>
        /// Route shape and body are the same as GetStockInDetail; only the route name differs. Both
        /// can therefore be called with identical arguments for the in and out sides of one item.
        /// </summary>
        public async static Task<IEnumerable<stock_ledger_detail>> GetStockOutDetail(Guid branchid, Guid itemid, string invtype, DateTime fromdate, DateTime todate, Guid? warehouseid)
        {
            return await HttpClientService.Patch<IEnumerable<stock_ledger_detail>>("stock_ledger/GetStockOutDetail/" + branchid + "/" + itemid + "/" + invtype, new Query2DateGuidParameter() { endDate = todate, startDate = fromdate, id = warehouseid });
        }

        /// <summary>
        /// Item and warehouse both go in the route, and only the date pair goes in a
        /// Query2DateParameter body. Returns a single Model.stock_ledger rather than a list.
        /// </summary>
        public async static Task<Model.stock_ledger> calculate(Guid itemid, Guid warehouseid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<Model.stock_ledger>("stock_ledger/calculate/" + itemid + "/" + warehouseid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Same as calculate, but the second route segment is a branch id and the route name is
        /// calculate_branch.
        /// </summary>
        public async static Task<Model.stock_ledger> calculate_branch(Guid itemid, Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<Model.stock_ledger>("stock_ledger/calculate_branch/" + itemid + "/" + branchid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Reuses the calculate_branch route with the branch segment left off. The route becomes
        /// "stock_ledger/calculate_branch/{itemid}", with one Guid where calculate_branch sends
        /// two.
        /// </summary>
        public async static Task<Model.stock_ledger> calculate_without_branch(Guid itemid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<Model.stock_ledger>("stock_ledger/calculate_branch/" + itemid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// The branch id goes in the route, while the dates and Guid list come from the caller's
        /// Query2DateGuidsParameter, passed through as is.
        /// </summary>
        public async static Task<IEnumerable<Model.stock_ledger>> calculate_items_by_branch(Guid branchid, Query2DateGuidsParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.stock_ledger>>("stock_ledger/calculate_items_by_branch/" + branchid, param);
        }
        /// <summary>
        /// Same body as calculate_items_by_branch, but with no id in the route at all.
        /// </summary>
        public async static Task<IEnumerable<Model.stock_ledger>> calculate_items_without_branch(Query2DateGuidsParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.stock_ledger>>("stock_ledger/calculate_items_without_branch", param);
        }

        /// <summary>
        /// Item id goes in the route and the filter object is passed through unchanged. The result
        /// type is item_history_summary rather than Model.stock_ledger.
        /// </summary>
        public async static Task<IEnumerable<item_history_summary>> Get_Stock_Ledger_By_Item(Guid itemid, QueryStockLedgerParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<item_history_summary>>("stock_ledger/Get_Stock_Ledger_By_Item/" + itemid, param);
        }

        /// <summary>
        /// Branch and warehouse are both required route segments here, and the whole range comes
        /// from the Query2DateParameter body.
        /// </summary>
        public async static Task<IEnumerable<Model.stock_ledger>> calculate_all_item_of_abranch(Guid branchid, Guid warehouseid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.stock_ledger>>("stock_ledger/calculate_all_item_of_abranch/" + branchid + "/" + warehouseid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// Takes the warehouse in the route and the caller's Guid-list body, with no branch
        /// segment, unlike calculate_all_item_of_abranch.
        /// </summary>
        public async static Task<IEnumerable<Model.stock_ledger>> calculate_all_item_of_abranch_items(Guid warehouseid, Query2DateGuidsParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.stock_ledger>>("stock_ledger/calculate_all_item_of_abranch_items/" + warehouseid, param);
        }


        /// <summary>
        /// All four inputs go into a QueryStockInHistory body and nothing into the route. enddate
        /// maps to endDate, closingqty is sent as the given decimal, and a null warehouseid stays
        /// null.
        /// </summary>
        public async static Task<IEnumerable<Model.stockin_history>> stockin_history(Guid itemid, Guid? warehouseid, DateTime enddate, decimal closingqty)
        {
            return await HttpClientService.Patch<IEnumerable<Model.stockin_history>>("stock_ledger/stockin_history", new QueryStockInHistory() { itemid = itemid, warehouseid = warehouseid, endDate = enddate, closingqty = closingqty });
        }

        /// <summary>
        /// GetStockReceivable, GetStockPayable, GetStockPurchaseOrder and GetStockSaleOrder share
        /// one body shape: QueryStockBranch with item, branch and a single date. They differ only
        /// in route name, and each returns one decimal.
        /// </summary>
        public async static Task<decimal> GetStockReceivable(Guid itemid, Guid branchid, DateTime date)
        {
            return await HttpClientService.Patch<decimal>("stock_ledger/GetStockReceivable", new QueryStockBranch() { itemid = itemid, branchid = branchid, date = date });

        }

        public async static Task<decimal> GetStockPayable(Guid itemid, Guid branchid, DateTime date)
        {
            return await HttpClientService.Patch<decimal>("stock_ledger/GetStockPayable", new QueryStockBranch() { itemid = itemid, branchid = branchid, date = date });
        }

        public async static Task<decimal> GetStockPurchaseOrder(Guid itemid, Guid branchid, DateTime date)
        {
            return await HttpClientService.Patch<decimal>("stock_ledger/GetStockPurchaseOrder", new QueryStockBranch() { itemid = itemid, branchid = branchid, date = date });
        }

        public async static Task<decimal> GetStockSaleOrder(Guid itemid, Guid branchid, DateTime date)
        {
            return await HttpClientService.Patch<decimal>("stock_ledger/GetStockSaleOrder", new QueryStockBranch() { itemid = itemid, branchid = branchid, date = date });
        }

        /// <summary>
        /// Branch form of the column-detail call. Only branchid is set in the new
        /// QueryStockLedgerParameter, warehouseid is left at its default, and the dates are copied
        /// out of param.
        /// </summary>
        public async static Task<IEnumerable<stock_ledger_column_detail>> GetStock_Detail_By_Branch(Guid itemid, Guid? branchid, string columnName, Query2DateParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<stock_ledger_column_detail>>("stock_ledger/GetStockLedgerColumnDetail/" + itemid, new QueryStockLedgerParameter() { branchid = branchid, column = columnName, startDate = param.startDate, endDate = param.endDate });
        }

        /// <summary>
        /// Warehouse counterpart of GetStock_Detail_By_Branch on the same route. Here branchid
        /// stays unset, so the body differs only in which id is filled.
        /// </summary>
        public async static Task<IEnumerable<stock_ledger_column_detail>> GetStock_Detail_By_Warehouse(Guid itemid, Guid warehouseid, string columnName, Query2DateParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<stock_ledger_column_detail>>("stock_ledger/GetStockLedgerColumnDetail/" + itemid, new QueryStockLedgerParameter() { warehouseid = warehouseid, column = columnName, startDate = param.startDate, endDate = param.endDate });
        }

        /// <summary>
        /// Builds a fresh QueryStockLedgerParameter instead of forwarding param. Only branchid,
        /// warehouseid, column, startDate and endDate reach the call; anything else set on param is
        /// dropped.
        /// </summary>
        public async static Task<IEnumerable<stock_ledger_column_detail>> GetStockLedgerColumnDetail(Guid itemid, QueryStockLedgerParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<stock_ledger_column_detail>>("stock_ledger/GetStockLedgerColumnDetail/" + itemid, new QueryStockLedgerParameter()
            {
                branchid = param.branchid,
                warehouseid = param.warehouseid,
                column = param.column,
                startDate = param.startDate,
                endDate = param.endDate
            });
        }

        /// <summary>
        /// A present branch is appended as another route segment. With a value the route is
        /// ".../{customerid}/{branchid}"; with null it stops at the customer id.
        /// </summary>
        public async static Task<IEnumerable<sale_consign_ledger>> GetSaleConsignLedgerByCustomer(Guid customerid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await HttpClientService.Patch<IEnumerable<sale_consign_ledger>>("stock_ledger/GetSaleConsignLedgerByCustomer/" + customerid + (branchid.HasValue ? "/" + branchid : ""), new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Unlike GetSaleConsignLedgerByCustomer, the optional branch goes in the body's id field.
        /// The route always has exactly the item and customer segments.
        /// </summary>
        public async static Task<IEnumerable<item_history>> GetSaleConsignLedgerDetailByCustomer(Guid itemid, Guid customerid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await HttpClientService.Patch<IEnumerable<item_history>>("stock_ledger/GetSaleConsignLedgerDetailByCustomer/" + itemid + "/" + customerid, new Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid });
        }

        /// <summary>
        /// Same optional-branch rule as the by-customer call. A null branchid gives just
        /// "stock_ledger/GetSaleConsignLedger"; otherwise a slash and the Guid follow the route
        /// name directly.
        /// </summary>
        public async static Task<IEnumerable<sale_consign_ledger>> GetSaleConsignLedger(DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await HttpClientService.Patch<IEnumerable<sale_consign_ledger>>("stock_ledger/GetSaleConsignLedger" + (branchid.HasValue ? "/" + branchid : ""), new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Item-level detail with the branch passed as the body id, like
        /// GetSaleConsignLedgerDetailByCustomer but without a customer segment.
        /// </summary>
        public async static Task<IEnumerable<item_history>> GetSaleConsignLedgerDetail(Guid itemid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await HttpClientService.Patch<IEnumerable<item_history>>("stock_ledger/GetSaleConsignLedgerDetail/" + itemid, new Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid });
        }

        /// <summary>
        /// Branch is required and goes in the route. The customer is optional and sent as the body
        /// id, so a null customerid arrives as a null id.
        /// </summary>
        public async static Task<IEnumerable<remaining_stock_customer_ledger>> GetRemainingStockCustomerLedger(DateTime startDate, DateTime endDate, Guid branchid, Guid? customerid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_customer_ledger>>("stock_ledger/GetRemainingStockCustomerLedger/" + branchid, new Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = customerid });
        }

        /// <summary>
        /// The by-item and detail variants put both ids in the route and send only the dates in the
        /// body.
        /// </summary>
        public async static Task<IEnumerable<remaining_stock_customer_ledger>> GetRemainingStockCustomerLedgerByItem(DateTime startDate, DateTime endDate, Guid branchid, Guid itemid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_customer_ledger>>("stock_ledger/GetRemainingStockCustomerLedgerByItem/" + branchid + "/" + itemid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public async static Task<IEnumerable<remaining_stock_customer_ledger>> GetRemainingStockCustomerLedgerDetail(DateTime startDate, DateTime endDate, Guid branchid, Guid customerid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_customer_ledger>>("stock_ledger/GetRemainingStockCustomerLedgerDetail/" + branchid + "/" + customerid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// The supplier calls mirror the customer ones: an optional supplier goes in the body id
        /// here, while the ByItem and Detail forms take a required second route segment.
        /// </summary>
        public async static Task<IEnumerable<remaining_stock_supplier_ledger>> GetRemainingStockSupplierLedger(DateTime startDate, DateTime endDate, Guid branchid, Guid? supplierid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_supplier_ledger>>("stock_ledger/GetRemainingStockSupplierLedger/" + branchid, new Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = supplierid });
        }

        public async static Task<IEnumerable<remaining_stock_supplier_ledger>> GetRemainingStockSupplierLedgerByItem(DateTime startDate, DateTime endDate, Guid branchid, Guid itemid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_supplier_ledger>>("stock_ledger/GetRemainingStockSupplierLedgerByItem/" + branchid + "/" + itemid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// In this form the supplier id is required and goes in the route, unlike the optional one
        /// in GetRemainingStockSupplierLedger.
        /// </summary>
        public async static Task<IEnumerable<remaining_stock_supplier_ledger>> GetRemainingStockSupplierLedgerDetail(DateTime startDate, DateTime endDate, Guid branchid, Guid supplierid)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_stock_supplier_ledger>>("stock_ledger/GetRemainingStockSupplierLedgerDetail/" + branchid + "/" + supplierid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
    }
}
