/*
 * Turns each item operation into a request on the shared client. Ids, counts and some strings are
 * formatted into the route, which HttpClientService prefixes with AbsoluteUrl and "/api/". Dates,
 * codes and optional ids mostly travel in a small parameter object serialized as the JSON body. An
 * optional id is handled in one of two ways: it lengthens the route only when present, or it rides
 * in the body as null. Replies are read back into Model types; a failing status surfaces as
 * HttpRequestException, and an empty reply yields the type's default, so decimal, bool and int
 * results read as 0 or false. A 401 is retried once after a token refresh inside the client, so it
 * reaches these wrappers only when the refresh fails or the retried request is refused again.
 */
using Model;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using APIAccess.Shared;

namespace APIAccess
{
    /// <summary>
    /// Static wrappers over the item routes; each method builds a route and forwards to
    /// HttpClientService, so errors and empty responses are handled there, not in this class. Sync
    /// variants block the caller; most reads that carry filters use PATCH with a body rather than
    /// GET.
    /// </summary>
    public class item
    {
        public static Model.item Get(Guid itemid)
        {
            // A Guid in string.Format renders in its default hyphenated 36-character form, so the
            // route is item/get/ followed by that text. GetSync waits on a pool thread and
            // GetResult rethrows the HttpRequestException itself, not an AggregateException.
            return HttpClientService.GetSync<Model.item>(string.Format("item/get/{0}", itemid));
        }

        public async static Task<Model.item> GetAsync(Guid itemid)
        {
            // Same route as Get(Guid), awaited instead of blocking. If the server answers with an
            // empty body, the result is null rather than an exception.
            return await HttpClientService.Get<Model.item>(string.Format("item/get/{0}", itemid));
        }

        public static IEnumerable<Model.item> Get()
        {
            // Uses the bare item/get route, which differs from item/GetAll used by GetAll. An
            // empty reply gives null, not an empty sequence, so callers iterating the result need
            // a null check.
            return HttpClientService.GetSync<IEnumerable<Model.item>>("item/get");
        }

        public async static Task<IEnumerable<Model.item>> GetAsync()
        {
            // Awaitable twin of Get(), with the same route and the same null on an empty reply.
            return await HttpClientService.Get<IEnumerable<Model.item>>("item/get");
        }

        public async static Task<IEnumerable<Model.item>> GetAll()
        {
            // Only an awaitable form exists for this route.
            return await HttpClientService.Get<IEnumerable<Model.item>>("item/GetAll");
        }

        public static IDictionary<Guid, IEnumerable<string>> GetBrandWithBranch()
        {
            // The reply is a JSON object whose property names System.Text.Json parses into Guid
            // keys; each value is read as a list of strings.
            return HttpClientService.GetSync<IDictionary<Guid, IEnumerable<string>>>("item/GetBrandWithBranch");
        }

        public async static Task<IDictionary<Guid, IEnumerable<string>>> GetBrandWithBranchAsync()
        {
            return await HttpClientService.Get<IDictionary<Guid, IEnumerable<string>>>("item/GetBrandWithBranch");
        }

        /// <summary>
        /// An empty reply turns into 0 through default(decimal), so a zero price here cannot be
        /// told apart from no answer.
        /// </summary>
        public static decimal GetLastPurchasePrice(Guid itemid, string currid)
        {
            // The currency id goes into the path unescaped, so it must not contain characters that
            // change the route.
            return HttpClientService.GetSync<decimal>(string.Format("item/GetLastPurchasePrice/{0}/{1}", itemid, currid));
        }

        public async static Task<decimal> GetLastPurchasePriceAsync(Guid itemid, string currid)
        {
            // Awaitable form of GetLastPurchasePrice, with the same route shape and the same zero
            // on an empty reply.
            return await HttpClientService.Get<decimal>(string.Format("item/GetLastPurchasePrice/{0}/{1}", itemid, currid));
        }

        public static IEnumerable<Model.item> GetByBranch(Guid branchid)
        {
            // The branch id is the only filter and is a path segment, so each branch needs its own
            // request.
            return HttpClientService.GetSync<IEnumerable<Model.item>>(string.Format("item/GetByBranch/{0}", branchid));
        }

        public async static Task<IEnumerable<Model.item>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item>>(string.Format("item/GetByBranch/{0}", branchid));
        }

        public static IEnumerable<Model.item> GetMarketplaceItemsByBranch(Guid branchid)
        {
            // Marketplace list for a branch; it has its own action, separate from GetByBranch.
            return HttpClientService.GetSync<IEnumerable<Model.item>>(string.Format("item/GetMarketplaceItemsByBranch/{0}", branchid));
        }

        public async static Task<IEnumerable<Model.item>> GetMarketplaceItemsByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item>>(string.Format("item/GetMarketplaceItemsByBranch/{0}", branchid));
        }

        public static IEnumerable<Model.item> GetByCostingItem(Guid costing_itemid)
        {
            // The costing item id is the last path segment, formatted like every other Guid here.
            return HttpClientService.GetSync<IEnumerable<Model.item>>(string.Format("item/GetByCostingItem/{0}", costing_itemid));
        }

        public async static Task<IEnumerable<Model.item>> GetByCostingItemAsync(Guid costing_itemid)
        {
            return await HttpClientService.Get<IEnumerable<Model.item>>(string.Format("item/GetByCostingItem/{0}", costing_itemid));
        }

        public async static Task<IEnumerable<Model.item>> GetInActive()
        {
            // Despite lacking an Async suffix, this is the awaitable form; GetInActiveSync below
            // is the blocking one for the same route.
            return await HttpClientService.Get<IEnumerable<Model.item>>("item/GetInActive");
        }

        public static IEnumerable<Model.item> GetInActiveSync()
        {
            return HttpClientService.GetSync<IEnumerable<Model.item>>("item/GetInActive");
        }

        public async static Task<group_with_item_result> GetMarketplaceGroupWithItem(int skip, int take, int group_count, Guid? branchid = null)
        {
            // Without a branch the route has three segments and the server is expected to apply no
            // branch filter; with one, the branch id becomes a fourth path segment.
            string route = branchid == null ? string.Format("item/GetMarketplaceGroupWithItem/{0}/{1}/{2}", skip, take, group_count) :
                string.Format("item/GetMarketplaceGroupWithItem/{0}/{1}/{2}/{3}", skip, take, group_count, branchid);
            // Example: skip 20, take 10, group_count 5 and no branch give
            // item/GetMarketplaceGroupWithItem/20/10/5. This GET overload returns
            // group_with_item_result, while the five-argument overload sends the same route prefix
            // by PATCH and gets group_item_result.
            return await HttpClientService.Get<group_with_item_result>(route);
        }

        public async static Task<decimal> GetClosingQtyByBranch(Guid itemid, Guid branchid, DateTime endDate)
        {
            // The start of the range is fixed to today at midnight, local time, and is not taken
            // from the caller; only endDate is the caller's.
            return await HttpClientService.Patch<decimal>(string.Format("item/GetClosingQtyByBranch/{0}/{1}", itemid, branchid),
                new Query2DateParameter { startDate = DateTime.Now.Date, endDate = endDate });
        }

        public async static Task<IEnumerable<Model.item>> GetByDirtyAt(DateTime dirtyat)
        {
            // The whole timestamp is sent in the body, including its time of day, not only the
            // date part.
            return await HttpClientService.Patch<IEnumerable<Model.item>>("item/GetByDirtyAt", new Query1DateParameter { date = dirtyat });
        }

        public static decimal GetClosingQtyByBranchSync(Guid itemid, Guid branchid, DateTime endDate)
        {
            // Blocking form of GetClosingQtyByBranch, with the same today-at-midnight start date.
            return HttpClientService.PatchSync<decimal>(string.Format("item/GetClosingQtyByBranch/{0}/{1}", itemid, branchid),
                new Query2DateParameter { startDate = DateTime.Now.Date, endDate = endDate });
        }

        public async static Task<item_balance> GetItemBalanceByWarehouse(Guid itemid, Guid wid, DateTime? d = null)
        {
            // A missing date means the balance as of now, including the current time of day, not
            // the start of today.
            if (d == null) d = DateTime.Now;
            // Only endDate is set on the parameter object; startDate is left unset and is
            // serialized with whatever default its type has.
            return await HttpClientService.Patch<item_balance>(string.Format("item/GetItemBalanceByWarehouse/{0}/{1}", itemid, wid), new Query2DateParameter { endDate = d.Value });
        }

        public static item_balance GetItemBalanceByWarehouseSync(Guid itemid, Guid wid, DateTime? d = null)
        {
            // Same defaulting as the async form; d.Value cannot throw after this line because d
            // has been filled.
            if (d == null) d = DateTime.Now;
            // Blocks the caller until the server replies, on the same route and with the same body
            // as GetItemBalanceByWarehouse.
            return HttpClientService.PatchSync<item_balance>(string.Format("item/GetItemBalanceByWarehouse/{0}/{1}", itemid, wid), new Query2DateParameter { endDate = d.Value });
        }

        public async static Task<IEnumerable<item_balance>> GetItemBalanceByWarehouses(Guid itemid, IEnumerable<Guid> warehouseids, DateTime? d = null)
        {
            if (d == null) d = DateTime.Now;
            // Warehouse ids travel as a list in the body, so any number of warehouses fit in one
            // request; a null list is serialized as a JSON null.
            return await HttpClientService.Patch<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByWarehouses/{0}", itemid),
                new Query1DateIdsParameter { date = d.Value, ids = warehouseids });
        }

        public static IEnumerable<item_balance> GetItemBalanceByWarehousesSync(Guid itemid, IEnumerable<Guid> warehouseids, DateTime? d = null)
        {
            // Same now-by-default rule as the async form.
            if (d == null) d = DateTime.Now;
            // Blocking twin of GetItemBalanceByWarehouses, with an identical route and body.
            return HttpClientService.PatchSync<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByWarehouses/{0}", itemid),
                new Query1DateIdsParameter { date = d.Value, ids = warehouseids });
        }

        /// <summary>
        /// Issues a GET while also passing a date parameter object; the other balance-by-date calls
        /// send their dates with PATCH.
        /// </summary>
        public async static Task<IEnumerable<item_balance>> GetItemBalanceByWarehouse(Guid wid, DateTime? d = null)
        {
            if (d == null) d = DateTime.Now;
            // Overload resolution: a call with two Guids picks GetItemBalanceByWarehouse(itemid,
            // wid), while one Guid alone, or a Guid and a date, lands here and returns a list for
            // the whole warehouse.
            return await HttpClientService.Get<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByWarehouse/{0}", wid), new Query2DateParameter { endDate = d.Value });
        }

        public async static Task<IEnumerable<item_balance>> GetItemBalanceByWarehouseAndGroup(Guid wid, Guid? groupid)
        {
            // A null group leaves the route at the warehouse id alone; otherwise the group id is
            // appended as an extra segment.
            string param = groupid == null ? "" : "/" + groupid;
            // Example: with a group id, the route becomes
            // item/GetItemBalanceByWarehouseAndGroup/{wid}/{groupid}, both in hyphenated Guid
            // form. No date is sent with this call at all.
            return await HttpClientService.Get<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByWarehouseAndGroup/{0}{1}", wid, param));
        }

        /// <summary>
        /// Returns item_warehouse_balance rows for the item within the branch; the caller's
        /// warehouse id is optional and is not part of the route.
        /// </summary>
        public async static Task<IEnumerable<item_warehouse_balance>> GetItemWarehouseBalanceByBranch(Guid itemid, Guid branchid, Guid? user_wid, DateTime? d = null)
        {
            if (d == null) d = DateTime.Now;
            // The user's warehouse id is optional and sent as a nullable id in the body alongside
            // the date, defaulting to now.
            return await HttpClientService.Patch<IEnumerable<item_warehouse_balance>>(string.Format("item/GetItemWarehouseBalanceByBranch/{0}/{1}", itemid, branchid),
                new Query1DateIdParameter { id = user_wid, date = d.Value });
        }

        public static IEnumerable<item_warehouse_balance> GetItemWarehouseBalanceByBranchSync(Guid itemid, Guid branchid, Guid? user_wid, DateTime? d = null)
        {
            // Same defaulting to now as the awaitable form.
            if (d == null) d = DateTime.Now;
            // Blocking twin of GetItemWarehouseBalanceByBranch, with an identical route and body.
            return HttpClientService.PatchSync<IEnumerable<item_warehouse_balance>>(string.Format("item/GetItemWarehouseBalanceByBranch/{0}/{1}", itemid, branchid),
                new Query1DateIdParameter { id = user_wid, date = d.Value });
        }

        /// <summary>
        /// Mirrors GetItemWarehouseBalanceByBranch on its own action and returns the payable row
        /// type; the body and the date default are identical.
        /// </summary>
        public async static Task<IEnumerable<item_warehouse_balance_payable>> GetItemWarehouseBalancePayableByBranch(Guid itemid, Guid branchid, Guid? user_wid, DateTime? d = null)
        {
            if (d == null) d = DateTime.Now;
            return await HttpClientService.Patch<IEnumerable<item_warehouse_balance_payable>>(string.Format("item/GetItemWarehouseBalancePayableByBranch/{0}/{1}", itemid, branchid),
                new Query1DateIdParameter { id = user_wid, date = d.Value });
        }

        public static IEnumerable<item_warehouse_balance_payable> GetItemWarehouseBalancePayableByBranchSync(Guid itemid, Guid branchid, Guid? user_wid, DateTime? d = null)
        {
            if (d == null) d = DateTime.Now;
            // Blocking twin of GetItemWarehouseBalancePayableByBranch, with the same body.
            return HttpClientService.PatchSync<IEnumerable<item_warehouse_balance_payable>>(string.Format("item/GetItemWarehouseBalancePayableByBranch/{0}/{1}", itemid, branchid),
                new Query1DateIdParameter { id = user_wid, date = d.Value });
        }

        /// <summary>
        /// Blocks like the Sync-suffixed methods even though its name has no suffix; its awaitable
        /// twin is GetItemsBalanceByWarehouseAsync.
        /// </summary>
        public static IEnumerable<item_balance> GetItemsBalanceByWarehouse(IEnumerable<Guid> itemids, Guid wid, DateTime? d = null)
        {
            // A null date means now; the item ids travel in the body so the route only carries the
            // warehouse.
            return HttpClientService.PatchSync<IEnumerable<item_balance>>(string.Format("item/GetItemsBalanceByWarehouse/{0}", wid),
                new Query1DateIdsParameter { date = d == null ? DateTime.Now : d.Value, ids = itemids });
        }

        /// <summary>
        /// Here many items are asked about one warehouse, whereas GetItemBalanceByWarehouses asks
        /// about one item across many warehouses; the same Query1DateIdsParameter carries the ids
        /// in both.
        /// </summary>
        public async static Task<IEnumerable<item_balance>> GetItemsBalanceByWarehouseAsync(IEnumerable<Guid> itemids, Guid wid, DateTime? d = null)
        {
            return await HttpClientService.Patch<IEnumerable<item_balance>>(string.Format("item/GetItemsBalanceByWarehouse/{0}", wid),
                new Query1DateIdsParameter { date = d == null ? DateTime.Now : d.Value, ids = itemids });
        }

        public static async Task<item_balance> GetItemBalanceByBranchWarehouse(Guid itemid, Guid branchid, DateTime date)
        {
            // This overload needs a date and returns one balance. The two-argument overload below
            // shares the route prefix but takes the branch alone and returns a list.
            return await HttpClientService.Patch<item_balance>(string.Format("item/GetItemBalanceByBranchWarehouse/{0}/{1}", itemid, branchid), new Query1DateParameter { date = date });
        }

        public static async Task<IEnumerable<item_balance>> GetItemBalanceByBranchWarehouse(Guid branchid, Query1DateIdsParameter param)
        {
            // The caller builds the whole parameter object, so no date default is applied here,
            // and a null param sends the PATCH with no body.
            return await HttpClientService.Patch<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByBranchWarehouse/{0}", branchid), param);
        }

        /// <summary>
        /// This branch overload posts to the branch balance route with an end date, defaulting to
        /// now, like the overload taking Query2DateParameter.
        /// </summary>
        public static item_balance GetItemBalanceByBranch(Guid itemid, Guid branchid, DateTime? d = null)
        {
            // A missing date becomes the current local time, including the time of day.
            if (d == null) d = DateTime.Now;
            return HttpClientService.PatchSync<item_balance>(string.Format("item/GetItemBalanceByBranch/{0}/{1}", itemid, branchid), new Query2DateParameter { endDate = d.Value });
        }

        /// <summary>
        /// Asynchronous counterpart that also posts the branch id to the branch balance route.
        /// </summary>
        public async static Task<item_balance> GetItemBalanceByBranchAsync(Guid itemid, Guid branchid, DateTime? d = null)
        {
            // Same default as the blocking overload above.
            if (d == null) d = DateTime.Now;
            return await HttpClientService.Patch<item_balance>(string.Format("item/GetItemBalanceByBranch/{0}/{1}", itemid, branchid), new Query2DateParameter { endDate = d.Value });
        }

        /// <summary>
        /// Posts the caller's own date range unchanged to the branch balance route.
        /// </summary>
        public static item_balance GetItemBalanceByBranch(Guid itemid, Guid branchid, Query2DateParameter param)
        {
            // Unlike the date overloads, nothing is defaulted: the caller's startDate and endDate
            // go as given, and a null param sends the request without a body, because the client
            // adds content only for non-null parameters.
            return HttpClientService.PatchSync<item_balance>(string.Format("item/GetItemBalanceByBranch/{0}/{1}", itemid, branchid), param);
        }

        public async static Task<item_balance> GetItemBalanceByBranchAsync(Guid itemid, Guid branchid, Query2DateParameter param)
        {
            // Awaitable twin of the overload above, with the caller's range passed through
            // untouched.
            return await HttpClientService.Patch<item_balance>(string.Format("item/GetItemBalanceByBranch/{0}/{1}", itemid, branchid), param);
        }


        /// <summary>
        /// The precision is a path segment, so each precision asked for is a separate request.
        /// </summary>
        public static async Task<IEnumerable<item_purchased_cost>> GetItemPurchaseCost(int decimalPlaces)
        {
            // The number of decimal places is sent as a path segment in its invariant integer
            // form; negative values are passed through unchecked.
            return await HttpClientService.Get<IEnumerable<item_purchased_cost>>("item/GetItemPurchaseCost/" + decimalPlaces.ToString());
        }

        public static async Task<IEnumerable<item_purchased_cost>> GetItemPurchaseCostWithoutDiscount(int decimalPlaces)
        {
            // Same route shape as GetItemPurchaseCost, under a different action name.
            return await HttpClientService.Get<IEnumerable<item_purchased_cost>>("item/GetItemPurchaseCostWithoutDiscount/" + decimalPlaces.ToString());
        }

        public static async Task<IEnumerable<item_last_unit_cost>> GetItemPurchaseMMKCostPerQty()
        {
            // Takes no argument; the whole list comes from one GET.
            return await HttpClientService.Get<IEnumerable<item_last_unit_cost>>("item/GetItemPurchaseMMKCostPerQty");
        }

        public static IEnumerable<string> GetBrand()
        {
            // Brand names come back as plain strings; an empty reply gives null.
            return HttpClientService.GetSync<IEnumerable<string>>("item/GetBrand");
        }

        public async static Task<IEnumerable<string>> GetBrandAsync()
        {
            return await HttpClientService.Get<IEnumerable<string>>("item/GetBrand");
        }

        public static IEnumerable<string> GetBrandByBranch(Guid branchid)
        {
            // The branch id is appended by string concatenation, which formats a Guid the same way
            // string.Format does.
            return HttpClientService.GetSync<IEnumerable<string>>("item/GetBrandByBranch/" + branchid);
        }

        public async static Task<IEnumerable<string>> GetBrandByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<string>>("item/GetBrandByBranch/" + branchid);
        }

        public static IEnumerable<string> GetItemCategory()
        {
            // Category names, read the same way as the brand list.
            return HttpClientService.GetSync<IEnumerable<string>>("item/GetItemCategory");
        }

        public async static Task<IEnumerable<string>> GetItemCategoryAsync()
        {
            return await HttpClientService.Get<IEnumerable<string>>("item/GetItemCategory");
        }

        public static IEnumerable<string> GetItemCategoryByBranch(Guid branchid)
        {
            // Branch-filtered category names, with the branch as the last segment.
            return HttpClientService.GetSync<IEnumerable<string>>("item/GetItemCategoryByBranch/" + branchid);
        }

        public async static Task<IEnumerable<string>> GetItemCategoryByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<string>>("item/GetItemCategoryByBranch/" + branchid);
        }

        public async static Task<IEnumerable<string>> GetMarketplaceBrandByBranch(Guid branchid)
        {
            // Marketplace brands for a branch; only an awaitable form exists.
            return await HttpClientService.Get<IEnumerable<string>>("item/GetMarketplaceBrandByBranch/" + branchid);
        }
        public async static Task<IEnumerable<string>> GetBrandBySupplier(Guid supplierid)
        {
            // Brands for the supplier given as the last segment.
            return await HttpClientService.Get<IEnumerable<string>>("item/GetBrandBySupplier/" + supplierid);
        }

        public async static Task<IEnumerable<Model.sale_voucher>> GetStockPayableVouchers(Guid branchid)
        {
            // The payable list is typed as sale vouchers, while the receivable list below is typed
            // as purchase vouchers.
            return await HttpClientService.Get<IEnumerable<Model.sale_voucher>>("item/GetStockPayableVouchers/" + branchid);
        }

        public async static Task<IEnumerable<Model.purchase_voucher>> GetStockReceivableVouchers(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.purchase_voucher>>("item/GetStockReceivableVouchers/" + branchid);
        }

        /// <summary>
        /// Delegates to GetRemainingStockCustomerByBranch, so the request is a PATCH to
        /// item/GetRemainingStockCustomerByBranch/{customerid} with a body whose date and id are
        /// both null.
        /// </summary>
        public async static Task<IEnumerable<item_balance_remaining>> GetRemainingStockCustomer(Guid customerid)
        {
            // Passing null branch and date delegates the choice of scope and date to the server.
            return await GetRemainingStockCustomerByBranch(customerid, null, null);
        }

        /// <summary>
        /// Becomes a PATCH to item/GetRemainingStockSupplierByBranch/{supplierid} with null date
        /// and branch in the body.
        /// </summary>
        public async static Task<IEnumerable<item_balance_remaining>> GetRemainingStockSupplier(Guid supplierid)
        {
            // Same delegation as the customer version, with null branch and date.
            return await GetRemainingStockSupplierByBranch(supplierid, null, null);
        }

        public async static Task<IEnumerable<remaining_stock_customer>> GetStockPayableCustomers()
        {
            // Takes no filter, so the whole customer list comes from one GET.
            return await HttpClientService.Get<IEnumerable<remaining_stock_customer>>("item/GetStockPayableCustomers");
        }

        public async static Task<IEnumerable<remaining_stock_customer>> GetStockReceivableCustomers()
        {
            // Receivable counterpart of GetStockPayableCustomers, on its own action.
            return await HttpClientService.Get<IEnumerable<remaining_stock_customer>>("item/GetStockReceivableCustomers");
        }

        public async static Task<IEnumerable<Guid>> GetTopTrendingItem(Guid? branchid = null)
        {
            // Without a branch the route ends at the action name; with one, the branch id follows
            // as a single segment.
            string route = (branchid == null) ? "item/GetTopTrendingItem" :
                string.Format("item/GetTopTrendingItem/{0}", branchid);
            // Returns item ids only; callers must look up the items separately.
            return await HttpClientService.Get<IEnumerable<Guid>>(route);
        }

        public async static Task<IEnumerable<remaining_balance_item>> GetStockPayableByDate(Guid? branchid, DateTime? date)
        {
            // Both branch and date may be null and are sent as is; no default date is filled in
            // here, unlike the balance calls.
            return await HttpClientService.Patch<IEnumerable<remaining_balance_item>>("item/GetStockPayableByDate", new Query1DateGuidParameter
            {
                date = date,
                id = branchid
            });
        }

        /// <summary>
        /// Receivable counterpart of GetStockPayableByDate: the same body shape, with nulls passed
        /// as they are.
        /// </summary>
        public async static Task<IEnumerable<remaining_balance_item>> GetStockReceivableByDate(Guid? branchid, DateTime? date)
        {
            return await HttpClientService.Patch<IEnumerable<remaining_balance_item>>("item/GetStockReceivableByDate", new Query1DateGuidParameter
            {
                date = date,
                id = branchid
            });
        }

        public async static Task<IEnumerable<remaining_balance_customer>> GetStockPayableByItem(Guid itemid, Guid? branchid, DateTime? date)
        {
            // The item id is in the route, while the branch and date are in the body; rows come
            // back as remaining_balance_customer.
            return await HttpClientService.Patch<IEnumerable<remaining_balance_customer>>("item/GetStockPayableByItem/" + itemid, new Query1DateGuidParameter
            {
                date = date,
                id = branchid
            });
        }

        public async static Task<IEnumerable<item_balance_remaining>> GetRemainingStockCustomerByBranch(Guid customerid, Guid? branchid, DateTime? date)
        {
            // Also reached from GetRemainingStockCustomer, with both optional values null.
            return await HttpClientService.Patch<IEnumerable<item_balance_remaining>>("item/GetRemainingStockCustomerByBranch/" + customerid,
                new Query1DateGuidParameter
                {
                    date = date,
                    id = branchid
                });
        }

        public async static Task<IEnumerable<remaining_balance_supplier>> GetStockReceivableByItem(Guid itemid, Guid? branchid, DateTime? date)
        {
            // Supplier-side counterpart of GetStockPayableByItem, returning
            // remaining_balance_supplier rows.
            return await HttpClientService.Patch<IEnumerable<remaining_balance_supplier>>("item/GetStockReceivableByItem/" + itemid, new Query1DateGuidParameter
            {
                date = date,
                id = branchid
            });
        }

        public async static Task<IEnumerable<item_balance_remaining>> GetRemainingStockSupplierByBranch(Guid supplierid, Guid? branchid, DateTime? date)
        {
            // Also reached from GetRemainingStockSupplier, with both optional values null.
            return await HttpClientService.Patch<IEnumerable<item_balance_remaining>>("item/GetRemainingStockSupplierByBranch/" + supplierid,
                new Query1DateGuidParameter
                {
                    date = date,
                    id = branchid
                });
        }

        public static ItemChild GetDataForItemFormLoad(Guid itemid, string item_code)
        {
            // An empty or null item code is replaced by a single space, so the request body always
            // carries a non-empty value; callers that compare codes on the server side should
            // expect " " rather than an empty string.
            if (string.IsNullOrEmpty(item_code)) item_code = " ";
            // Example: a null or "" code is sent as value " ". A code of only spaces is not null
            // or empty, so it is sent unchanged.
            return HttpClientService.PatchSync<ItemChild>(string.Format("item/GetDataForItemFormLoad/{0}", itemid),
                new QueryStringParameter { value = item_code });
        }

        public async static Task<ItemChild> GetDataForItemFormLoadAsync(Guid itemid, string item_code)
        {
            // Same substitution as the synchronous version: null or empty becomes a single space
            // before sending.
            if (string.IsNullOrEmpty(item_code)) item_code = " ";
            return await HttpClientService.Patch<ItemChild>(string.Format("item/GetDataForItemFormLoad/{0}", itemid),
                new QueryStringParameter { value = item_code });
        }

        public async static Task<IEnumerable<Model.item_unit_conversion>> GetItemUnitConversion(Guid itemid)
        {
            // Reads the unit conversions of one item; SaveItemUnitConversion writes them back
            // through a POST on the same item id.
            return await HttpClientService.Get<IEnumerable<Model.item_unit_conversion>>(string.Format("item/GetItemUnitConversion/{0}", itemid));
        }

        public async static Task<bool> IsItemCodeAlreadyExist(Guid itemid, string item_code)
        {
            // Unlike GetDataForItemFormLoad, the code is not replaced: a null code goes as a JSON
            // null. An empty reply reads as false.
            return await HttpClientService.Patch<bool>(string.Format("item/IsItemCodeAlreadyExist/{0}", itemid),
                new QueryStringParameter { value = item_code });
        }

        public async static Task<IEnumerable<Model.Category>> GetCategory()
        {
            // Lists every category; sub-categories and their groups have their own calls below.
            return await HttpClientService.Get<IEnumerable<Model.Category>>("item/GetCategory");
        }

        public async static Task<IEnumerable<Model.SubCategory>> GetSubCategory()
        {
            return await HttpClientService.Get<IEnumerable<Model.SubCategory>>("item/GetSubCategory");
        }

        public async static Task<IEnumerable<Model.SubCategory>> GetSubCategory(Guid categoryId)
        {
            // The route shape differs here: the by-category lookup sits under
            // item/SubCategory/GetByCategory, not item/GetSubCategory/{id}.
            return await HttpClientService.Get<IEnumerable<Model.SubCategory>>("item/SubCategory/GetByCategory/" + categoryId);
        }

        public async static Task<IEnumerable<Model.SubCategoryGroup>> GetSubCategoryGroup()
        {
            return await HttpClientService.Get<IEnumerable<Model.SubCategoryGroup>>("item/GetSubCategoryGroup");
        }

        public async static Task<IEnumerable<Model.SubCategoryGroup>> GetSubCategoryGroup(Guid subCategoryId)
        {
            // Likewise nested under item/SubCategoryGroup/GetBySubCategory rather than under the
            // parameterless action.
            return await HttpClientService.Get<IEnumerable<Model.SubCategoryGroup>>("item/SubCategoryGroup/GetBySubCategory/" + subCategoryId);
        }

        /// <summary>
        /// The reply is read as an array of row arrays, filling the simple-typed properties of
        /// Model.item by position. Adding, removing or reordering such a property shifts every
        /// later value unless the server's columns change with it.
        /// </summary>
        public async static Task<List<Model.item>> GetOptimizedAsync(Guid branchid)
        {
            // Uses a custom converter for Model.item and passes false as the second argument,
            // unlike every other call here, which rely on the default deserialization.
            return await HttpClientService.Get<List<Model.item>>(string.Format("item/GetOptimized/{0}", branchid),
                false, new MyJsonConverter<Model.item>());
        }

        public async static Task<purchased_group_item> GetPurchasedGroupsAndItems(Guid customerid, int group_count, int item_count, Guid? branchid)
        {
            // The branch segment is appended only when a branch is given, so the route has either
            // three or four segments after the action name.
            return await HttpClientService.Get<purchased_group_item>(string.Format("item/GetPurchasedGroupsAndItems/{0}/{1}/{2}{3}",
                customerid, group_count, item_count, branchid == null ? "" : "/" + branchid));
        }

        public async static Task<bool> IsTranDataExist(Guid itemid)
        {
            // Gives false both when the server answers false and when the reply body is empty.
            return await HttpClientService.Get<bool>(string.Format("item/IsTranDataExist/{0}", itemid));
        }

        public async static Task<IEnumerable<item_color>> GetItemColorsAsync(string item_code, string unit, Guid branchid)
        {
            // Item code and unit go in the body rather than the path, so codes with route-breaking
            // characters are carried intact.
            return await HttpClientService.Patch<IEnumerable<item_color>>("item/GetItemColors/" + branchid,new Query2StringParameter
                { value1 = item_code, value2= unit});
        }

        /// <summary>
        /// Only the code goes in the body; the branch id is the route segment.
        /// </summary>
        public async static Task<IEnumerable<item_unit>> GetItemUnits(string item_code, Guid branchid)
        {
            return await HttpClientService.Patch<IEnumerable<item_unit>>("item/GetItemUnits/" + branchid, new QueryStringParameter { value = item_code });
        }

        public async static Task<IEnumerable<item_size>> GetItemSizesAsync(string item_code, string color, Guid branchid)
        {
            // The second string slot carries the color here, where GetItemColorsAsync puts the
            // unit in the same slot.
            return await HttpClientService.Patch<IEnumerable<item_size>>("item/GetItemSizes/" + branchid,  new Query2StringParameter
                { value1 = item_code, value2 = color });
        }

        public async static Task<IEnumerable<item_spec>> GetItemSpecifications(string item_code, Guid branchid)
        {
            // Same body shape as GetItemUnits, on the specifications action.
            return await HttpClientService.Patch<IEnumerable<item_spec>>("item/GetItemSpecifications/" + branchid, new QueryStringParameter { value = item_code });
        }

        public async static Task<item_data_qty_result> GetItemBySupplier(QueryItemBySupplier param)
        {
            // The caller's query object is the whole body, sent as built.
            return await HttpClientService.Patch<item_data_qty_result>("item/GetItemBySupplier", param);
        }

        public async static Task<byte[]> GetItemExcelDataBySupplier(string lang, QueryItemBySupplier param)
        {
            // A blank or whitespace language yields an empty byte array without any request, so an
            // empty result here does not mean the server returned no data.
            if (string.IsNullOrWhiteSpace(lang)) return new byte[] { };
            // SaveFile sends a PATCH because param is non-null; a null param turns it into a GET
            // with no body. A failing status throws instead of returning bytes.
            return await HttpClientService.SaveFile("item/GetItemExcelDataBySupplier/" + lang, param);
        }

        public async static Task<IEnumerable<item_balance>> GetItemBalanceByBranchWarehouseAndGroup(Guid branchid, Guid wid, Guid? groupid, DateTime date)
        {
            // A null group id is sent as null in the body, whereas
            // GetItemBalanceByWarehouseAndGroup drops it from the route instead.
            return await HttpClientService.Patch<IEnumerable<item_balance>>(string.Format("item/GetItemBalanceByBranchWarehouseAndGroup/{0}/{1}", branchid, wid),
                new Query1DateIdParameter
                {
                    date = date,
                    id = groupid
                });
        }

        public async static Task<IEnumerable<reorder_item>> GetReorderItems(string brand, Guid? supplierid, Guid? branchid)
        {
            // A blank brand drops the brand segment entirely; the brand is otherwise placed into
            // the path as is, unescaped, so characters such as "/" in a brand name change the
            // route.
            string route = !String.IsNullOrWhiteSpace(brand) ? "item/GetReorderItems/" + brand : "item/GetReorderItems";
            // The supplier and branch both go in the body, and either may be null.
            return await HttpClientService.Patch<IEnumerable<reorder_item>>(route, new Query2IdParameter
            {
                id1 = supplierid,
                id2 = branchid
            });
        }

        public async static Task<item_info> GetMarketplaceItem(Guid itemid, Guid? branchid, Guid? customerid)
        {
            // The item id is required but still travels in the body, beside the optional branch
            // and customer.
            return await HttpClientService.Patch<item_info>("item/GetMarketplaceItem", new Query3IdParameter
            {
                id1 = itemid,
                id2 = branchid,
                id3 = customerid
            });
        }

        public async static Task<IEnumerable<item_info>> GetMarketplaceTopTrendingItem(Guid? branchid, Guid? customerid)
        {
            // Both ids are optional and are sent as they are in the body.
            return await HttpClientService.Patch<IEnumerable<item_info>>("item/GetMarketplaceTopTrendingItem", new Query2IdParameter
            {
                id1 = branchid,
                id2 = customerid
            });
        }

        public async static Task<group_item_result> GetMarketplaceGroupWithItem(int skip, int take, int group_count, Guid? branchid, Guid? customerid)
        {
            // Same route prefix as the four-argument GET overload but sent by PATCH, with branch
            // and customer in the body instead of the path.
            return await HttpClientService.Patch<group_item_result>(string.Format("item/GetMarketplaceGroupWithItem/{0}/{1}/{2}", skip, take, group_count),
                new Query2IdParameter
                {
                    id1 = branchid,
                    id2 = customerid
                });
        }

        public async static Task<IEnumerable<promotion_item_result>> GetMarketplaceItemPromotion(int max_item, Guid? branchid, Guid? customerid)
        {
            // max_item is the only path segment; branch and customer are in the body.
            return await HttpClientService.Patch<IEnumerable<promotion_item_result>>(string.Format("item/GetMarketplaceItemPromotion/{0}", max_item),
                new Query2IdParameter
                {
                    id1 = branchid,
                    id2 = customerid
                });
        }

        public async static Task<item_info_result> GetMarketplaceItemByPromotion(int rows_in_page, int page_no,
            Guid promotionid, Guid? branchid, Guid? customerid, QuerySortInfo sort)
        {
            // The sort argument is dereferenced directly, so a null sort throws before any request
            // is sent.
            QueryPagingParameter p = new QueryPagingParameter
            {
                rows_in_page = rows_in_page,
                page_no = page_no,
                id1 = branchid,
                id2 = customerid,
                order = sort.order,
                orderCol = sort.orderCol
            };
            // Paging values and sort fields are copied into the body as given; this code does no
            // clamping or conversion of rows_in_page or page_no.
            return await HttpClientService.Patch<item_info_result>(string.Format("item/GetMarketplaceItemByPromotion/{0}", promotionid), p);
        }

        /// <summary>
        /// Blocks the calling thread until the server returns the cost for the given quantity as of
        /// the date.
        /// </summary>
        public static decimal CalculateFifoCost(Guid itemid, decimal for_balance, DateTime for_date)
        {
            // The route carries nothing, so the item id travels in the body as id, beside the
            // quantity and date.
            return APIAccess.Shared.HttpClientService.PatchSync<decimal>("item/CalculateFifoCost", new Query1DateDecimalParameter
            {
                id = itemid,
                qty = for_balance,
                date = for_date
            });
        }

        public async static Task<int> SaveItemUnitConversion(Guid itemid, Model.item_unit_conversion[] units)
        {
            // The array is the JSON body; a null array sends the POST with no body, because
            // content is added only for non-null parameters.
            return await HttpClientService.Post<int>(string.Format("item/SaveItemUnitConversion/{0}", itemid), units);
        }

        public async static Task<int> Save(Model.item param)
        {
            // The item is serialized with its runtime type, so a subclass of Model.item also sends
            // its extra properties. An empty reply gives 0.
            return await HttpClientService.Post<int>("item/Save", param);
        }

        public async static Task<int> MultiSave(IEnumerable<Model.item> param)
        {
            // All items go in one body; a null sequence sends the POST without content.
            return await HttpClientService.Post<int>("item/MultiSave", param);
        }

        public async static Task<int> UpdateProductBarcode(ItemIdProductBarcode[] param)
        {
            // Each bulk update posts its array as the body and returns the server's integer, or 0
            // on an empty reply.
            return await HttpClientService.Post<int>("item/UpdateProductBarcode", param);
        }


        public async static Task<int> UpdateGroupSubGroup(ItemIdGroupSubGroup[] param)
        {
            // Same bulk pattern as UpdateProductBarcode, on the group and sub-group action.
            return await HttpClientService.Post<int>("item/UpdateGroupSubGroup", param);
        }

        public async static Task<int> UpdateBrand(ItemIdBrand[] param)
        {
            // Same bulk pattern, on the brand action.
            return await HttpClientService.Post<int>("item/UpdateBrand", param);
        }

        public async static Task<int> UpdateLeadTime(ItemIdLeadTime[] param)
        {
            // Same bulk pattern, on the lead time action.
            return await HttpClientService.Post<int>("item/UpdateLeadTime", param);
        }

        /// <summary>
        /// A null group id is sent as is in the body along with the item ids.
        /// </summary>
        public async static Task<int> UpdateMarketplaceGroup(Guid[] itemids, Guid? mp_item)
        {
            return await HttpClientService.Post<int>("item/UpdateMarketplaceGroup",
                new QueryIdsGroupParameter { ids = itemids, mp_item = mp_item });
        }

        /// <summary>
        /// Sends both ids in one body; the first is the item and the second the one named by
        /// ritemid, so swapping them swaps their roles on the server.
        /// </summary>
        public async static Task<int> UpdateDuplicateItem(Guid itemid, Guid ritemid)
        {
            return await HttpClientService.Post<int>("item/UpdateDuplicateItem",
                new Query2IdParameter { id1 = itemid, id2 = ritemid });
        }

        public async static Task<int> LockUnLock(QueryLockUnlock param)
        {
            // The caller's lock query object is posted as it is.
            return await HttpClientService.Post<int>("item/LockUnLock", param);
        }

        public async static Task<int> Insert(Model.item param)
        {
            // Insert, Update and Delete each post the full item to their own action, separate from
            // Save.
            return await HttpClientService.Post<int>("item/Insert", param);
        }
        public async static Task<int> Update(Model.item param)
        {
            return await HttpClientService.Post<int>("item/Update", param);
        }
        public async static Task<int> Delete(Model.item param)
        {
            // Removal is a POST with the item as its body, not the client's HTTP DELETE helper.
            return await HttpClientService.Post<int>("item/Delete", param);
        }
    }
}
