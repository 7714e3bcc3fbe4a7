/*
 * Client-side access to the server's "sale_voucher" routes. Each method builds a relative route
 * from its arguments and hands it to Shared.HttpClientService, returning the typed result it gets
 * back. Ids, flags, counts and codes travel as path segments. Dates and composite filters travel
 * in a body object through Patch. Saves, updates and deletes go through Post with the whole
 * voucher. Most methods are async, but those calling GetSync or PatchSync return plain values and
 * so finish only once the call completes. Calculate_ServiceFoc is the one method with local logic:
 * it combines a service_foc lookup and GetServiceFocQty to decide whether a line becomes free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// The class has no fields and every member is static, so calls share no client-side state and
    /// can be made in any order.
    /// </summary>
    public class sale_voucher
    {
        /// <summary>
        /// A Guid formatted by string.Format uses its default hyphenated form, e.g.
        /// 1b4e28ba-2fa1-11d2-883f-0016d3cca427, giving
        /// "sale_voucher/GetOrderDashboard/1b4e28ba-2fa1-11d2-883f-0016d3cca427".
        /// </summary>
        public async static Task<Model.sale_order_dashboard> GetOrderDashboard(Guid branchid)
        {
            return await Shared.HttpClientService.Get<Model.sale_order_dashboard>(string.Format("sale_voucher/GetOrderDashboard/{0}", branchid));
        }

        /// <summary>
        /// Uses the same branch segment as GetOrderDashboard but returns the voucher list rather
        /// than the summary object.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderDashboardVoucher(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderDashboardVoucher/{0}", branchid));
        }

        /// <summary>
        /// Segment order is branch first, then item; swapping the two arguments still produces a
        /// valid-looking route but asks for a different pair.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderDashboardVoucherByItem(Guid branchid, Guid itemid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderDashboardVoucherByItem/{0}/{1}", branchid, itemid));
        }

        /// <summary>
        /// Returns item_quantity rows for the branch dashboard, not vouchers.
        /// </summary>
        public async static Task<IEnumerable<Model.item_quantity>> GetOrderDashboardItem(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.item_quantity>>(string.Format("sale_voucher/GetOrderDashboardItem/{0}", branchid));
        }


        /// <summary>
        /// Single voucher by id; compare the parameterless Get overload, whose route has no id
        /// segment.
        /// </summary>
        public async static Task<Model.sale_voucher> Get(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher>(string.Format("sale_voucher/Get/{0}", voucherid));
        }

        /// <summary>
        /// Synchronous: the return is a plain DateTime?, so the caller waits until the call
        /// completes. A fresh Guid is added as a last segment, so no two calls ever produce the
        /// same route string and a response cached by URL is never reused.
        /// </summary>
        public static DateTime? GetDirtyAt(Guid voucherid)
        {
            return Shared.HttpClientService.GetSync<DateTime?>(string.Format("sale_voucher/GetDirtyAt/{0}/{1}", voucherid, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// The ref id is concatenated as is, without escaping, so it must form a single path
        /// segment; a null ref id leaves the route ending in "GetByRefId/".
        /// </summary>
        public async static Task<Model.sale_voucher> GetByRefId(string voucher_ref_id)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher>("sale_voucher/GetByRefId/" + voucher_ref_id);
        }

        /// <summary>
        /// Blocking twin of GetVoucherRefIDAsync; both build the identical route and differ only in
        /// GetSync versus Get.
        /// </summary>
        public static string GetVoucherRefID(Guid voucherid)
        {
            return Shared.HttpClientService.GetSync<string>(string.Format("sale_voucher/GetVoucherRefID/{0}", voucherid));
        }

        /// <summary>
        /// Awaitable form of GetVoucherRefID for callers that must not block.
        /// </summary>
        public async static Task<string> GetVoucherRefIDAsync(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<string>(string.Format("sale_voucher/GetVoucherRefID/{0}", voucherid));
        }

        /// <summary>
        /// Blocking twin of GetVoucherTypeAsync, same route.
        /// </summary>
        public static string GetVoucherType(Guid voucherid)
        {
            return Shared.HttpClientService.GetSync<string>(string.Format("sale_voucher/GetVoucherType/{0}", voucherid));
        }

        /// <summary>
        /// Awaitable form of GetVoucherType.
        /// </summary>
        public async static Task<string> GetVoucherTypeAsync(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<string>(string.Format("sale_voucher/GetVoucherType/{0}", voucherid));
        }

        /// <summary>
        /// The route segment is "GetVoucherInfo" without the "Async" suffix the method name
        /// carries.
        /// </summary>
        public async static Task<Model.sale_voucher_info> GetVoucherInfoAsync(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher_info>(string.Format("sale_voucher/GetVoucherInfo/{0}", voucherid));
        }

        /// <summary>
        /// No argument, so the route is just "sale_voucher/Get"; the Guid overload adds one id
        /// segment to the same route name.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> Get()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>("sale_voucher/Get");
        }

        /// <summary>
        /// delid.ToString() gives the same hyphenated form string.Format would, so concatenation
        /// and formatting yield identical routes.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetByDeliveryId(Guid delid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>("sale_voucher/GetByDeliveryId/" + delid.ToString());
        }

        /// <summary>
        /// One-segment overload: customer only, across all branches the server returns.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderVouchersOfCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderVouchersOfCustomer/{0}", customerid));
        }

        /// <summary>
        /// Two-segment overload narrowing to one branch; customer comes first, branch second.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderVouchersOfCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderVouchersOfCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// scheck is an int written as plain digits, e.g. 0 gives
        /// ".../GetOrderByWarehouseScheck/{warehouse}/0".
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderByWarehouseScheck(Guid warehouseid, int scheck)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderByWarehouseScheck/{0}/{1}", warehouseid, scheck));
        }

        /// <summary>
        /// Same scheck encoding as the warehouse variant, keyed by branch instead.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderByBranchScheck(Guid branchid, int scheck)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderByBranchScheck/{0}/{1}", branchid, scheck));
        }

        /// <summary>
        /// Customer id is the only filter carried in the route.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetExchangeVoucherNotExchanged(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetExchangeVoucherNotExchanged/{0}", customerid));
        }

        /// <summary>
        /// Blocking call returning a decimal directly.
        /// </summary>
        public static decimal GetTotalBalanceOfVouchers(Guid customerid)
        {
            return Shared.HttpClientService.GetSync<decimal>(string.Format("sale_voucher/GetTotalBalanceOfVouchers/{0}", customerid));
        }


        /// <summary>
        /// Blocking call; the promotion id is the only route argument.
        /// </summary>
        public static IEnumerable<Model.sale_voucher> GetPercentPromotionVouchers(Guid promotionid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetPercentPromotionVouchers/{0}", promotionid));
        }


        /// <summary>
        /// Blocking, same shape as GetPercentPromotionVouchers but a different route.
        /// </summary>
        public static IEnumerable<Model.sale_voucher> GetAmountPromotionVouchers(Guid promotionid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetAmountPromotionVouchers/{0}", promotionid));
        }

        /// <summary>
        /// Blocking, and unlike the percent and amount variants it returns sale_voucher_foc rows.
        /// </summary>
        public static IEnumerable<Model.sale_voucher_foc> GetFocPromotionVouchers(Guid promotionid)
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.sale_voucher_foc>>(string.Format("sale_voucher/GetFocPromotionVouchers/{0}", promotionid));
        }

        /// <summary>
        /// Five segments in fixed order. A bool formats as "True" or "False", and the strings go in
        /// unescaped. A null string becomes an empty segment, e.g. a null counterid gives
        /// ".../ref//invtype". The DateTime overload below shares the route name but sends four
        /// segments plus a date body.
        /// </summary>
        public async static Task<Model.sale_voucher> GetPreviousVoucher(Guid branchid, bool show_creditvoucher_only, string voucher_ref_id, string counterid, string invtype)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher>(string.Format("sale_voucher/GetPreviousVoucher/{0}/{1}/{2}/{3}/{4}", branchid, show_creditvoucher_only, voucher_ref_id, counterid, invtype));
        }
        /// <summary>
        /// Mirror of the ref-id GetPreviousVoucher with the same five-segment layout.
        /// </summary>
        public async static Task<Model.sale_voucher> GetNextVoucher(Guid branchid, bool show_creditvoucher_only, string voucher_ref_id, string counterid, string invtype)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher>(string.Format("sale_voucher/GetNextVoucher/{0}/{1}/{2}/{3}/{4}", branchid, show_creditvoucher_only, voucher_ref_id, counterid, invtype));
        }
        /// <summary>
        /// Despite the parameter name, the id is placed in the "GetByCashPaymentID" route.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetByCashPaymentID(Guid cash_receive_id)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetByCashPaymentID/{0}", cash_receive_id));
        }

        /// <summary>
        /// All vouchers for one branch.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetByBranch(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetByBranch/{0}", branchid));
        }

        /// <summary>
        /// One-segment overload; the two-Guid overload adds a second id segment after the branch.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetSaleCreditVoucherByBranch(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetSaleCreditVoucherByBranch/{0}", branchid));
        }

        /// <summary>
        /// Second segment delcid follows the branch id; the route name matches the one-segment
        /// overload.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetSaleCreditVoucherByBranch(Guid branchid,Guid delcid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetSaleCreditVoucherByBranch/{0}/{1}", branchid, delcid));
        }

        /// <summary>
        /// Returns detail lines rather than voucher headers for the same branch filter.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_detail>> GetSaleCreditVoucherDetailByBranch(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher_detail>>(string.Format("sale_voucher/GetSaleCreditVoucherDetailByBranch/{0}", branchid));
        }

        /// <summary>
        /// Returns only a bool for the customer.
        /// </summary>
        public async static Task<bool> IsExistsBadDebtOfCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<bool>(string.Format("sale_voucher/IsExistsBadDebtOfCustomer/{0}", customerid));
        }

        /// <summary>
        /// Full voucher list behind the IsExistsBadDebtOfCustomer flag.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetBadDebtVouchersOfCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetBadDebtVouchersOfCustomer/{0}", customerid));
        }

        /// <summary>
        /// With a null branch the route has no trailing segment
        /// ("sale_voucher/GetBadDebtVoucherByBranch"); with a value, "/{branch}" is appended.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetBadDebtVoucherByBranch(Guid? branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>("sale_voucher/GetBadDebtVoucherByBranch" + (branchid.HasValue ? string.Format("/{0}", branchid) : ""));
        }

        /// <summary>
        /// One-segment overload, customer only.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetCreditVouchersOfCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetCreditVouchersOfCustomer/{0}", customerid));
        }

        /// <summary>
        /// Two-segment overload, customer then branch.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetCreditVouchersOfCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetCreditVouchersOfCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// Customer then branch, same order as the other per-customer two-segment routes.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetCreditAndDebitVouchersOfCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetCreditAndDebitVouchersOfCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// Customer then branch; any date cutoff is applied on the server, since no date is sent.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOverdueCreditSaleVoucherByCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOverdueCreditSaleVoucherByCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// Same route shape as the overdue query, with a different route name.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetTomorrowOverdueCreditSaleVoucherByCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetTomorrowOverdueCreditSaleVoucherByCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// Two-segment overload: customer, then branch.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOpeningVouchersOfCustomer(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOpeningVouchersOfCustomer/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// One-segment overload of GetOpeningVouchersOfCustomer without a branch.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOpeningVouchersOfCustomer(Guid customerid)

        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOpeningVouchersOfCustomer/{0}", customerid));
        }

        /// <summary>
        /// Returns one cash-receive row selected by voucher and detail number; the Guid-only
        /// overload returns a list instead.
        /// </summary>
        public async static Task<Model.sale_voucher_cashreceive> GetSaleVoucherCashPayment(Guid voucherid, int detailno)
        {
            return await Shared.HttpClientService.Get<Model.sale_voucher_cashreceive>(string.Format("sale_voucher/GetSaleVoucherCashPayment/{0}/{1}", voucherid, detailno));
        }

        /// <summary>
        /// currid and invtype are inserted unescaped, so each must be a single path segment.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetCreditVouchers(Guid customerid, string currid, string invtype)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetCreditVouchers/{0}/{1}/{2}", customerid, currid, invtype));
        }
        /// <summary>
        /// One-segment overload keyed by cash-receive id, returning every matching row.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_cashreceive>> GetSaleVoucherCashPayment(Guid cash_receive_id)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher_cashreceive>>(string.Format("sale_voucher/GetSaleVoucherCashPayment/{0}", cash_receive_id));
        }

        /// <summary>
        /// Same return type as the overloads above, keyed by voucher id under its own route name.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_cashreceive>> GetSaleVoucherCashPaymentByVoucherId(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher_cashreceive>>(string.Format("sale_voucher/GetSaleVoucherCashPaymentByVoucherId/{0}", voucherid));
        }

        /// <summary>
        /// The ref id is concatenated without escaping, like GetByRefId.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_cashreceive>> GetSaleVoucherCashPaymentByCashReceiveRefId(string cash_receive_ref_id)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher_cashreceive>>("sale_voucher/GetSaleVoucherCashPaymentByCashReceiveRefId/" + cash_receive_ref_id);
        }

        /// <summary>
        /// The format string has no slash before {3}; the inner format supplies "/{route}" only
        /// when routeid has a value. With a null route it ends ".../{branch}/False/{user}", with
        /// one it gains a fourth segment.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetCreditVoucherDetail(Guid branchid, bool by_user_route, Guid user_rowid, Guid? routeid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetCreditVoucherDetail/{0}/{1}/{2}{3}", branchid, by_user_route, user_rowid, routeid.HasValue ? string.Format("/{0}", routeid) : ""));
        }

        /// <summary>
        /// The optional route id is appended the same way as in GetCreditVoucherDetail, so a null
        /// routeid leaves only the branch segment.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetOrderVoucherDetail(Guid branchid, Guid? routeid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetOrderVoucherDetail/{0}{1}", branchid, routeid.HasValue ? string.Format("/{0}", routeid) : ""));
        }

        /// <summary>
        /// Returns a single decimal for the cash-receive id.
        /// </summary>
        public async static Task<decimal> GetCashReceiveDiscount(Guid cash_receive_id)
        {
            return await Shared.HttpClientService.Get<decimal>(string.Format("sale_voucher/GetCashReceiveDiscount/{0}", cash_receive_id));
        }

        /// <summary>
        /// Keyed by item alone, returning last_voucher rows.
        /// </summary>
        public async static Task<IEnumerable<Model.last_voucher>> GetLastSaleVoucherByItem(Guid itemid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.last_voucher>>(string.Format("sale_voucher/GetLastSaleVoucherByItem/{0}", itemid));
        }
        
        /// <summary>
        /// Customer then item; returns a single voucher_info, not a list.
        /// </summary>
        public async static Task<Model.voucher_info> GetLastSaleVoucherByCustomerItem(Guid customerid, Guid itemid)
        {
            return await Shared.HttpClientService.Get<Model.voucher_info>(string.Format("sale_voucher/GetLastSaleVoucherByCustomerItem/{0}/{1}", customerid, itemid));
        }

        /// <summary>
        /// Customer-only counterpart of the item queries above, returning last_voucher rows.
        /// </summary>
        public async static Task<IEnumerable<Model.last_voucher>> GetLastSaleVoucherByCustomer(Guid customerid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.last_voucher>>(string.Format("sale_voucher/GetLastSaleVoucherByCustomer/{0}", customerid));
        }

        /// <summary>
        /// Customer then branch, returning one history object.
        /// </summary>
        public async static Task<Model.customer_purchased_history> GetCustomerPurchasedHistory(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Get<Model.customer_purchased_history>(string.Format("sale_voucher/GetCustomerPurchasedHistory/{0}/{1}", customerid, branchid));
        }

        /// <summary>
        /// Date overload: the date goes in a Query1DateParameter body through Patch instead of the
        /// route, which has four segments rather than the ref-id overload's five.
        /// </summary>
        public async static Task<Model.sale_voucher> GetPreviousVoucher(Guid branchid, bool show_creditvoucher_only, DateTime invdate, string counterid, string invtype)
        {
            return await Shared.HttpClientService.Patch<Model.sale_voucher>(string.Format("sale_voucher/GetPreviousVoucher/{0}/{1}/{2}/{3}", branchid, show_creditvoucher_only, counterid, invtype), new Model.Query1DateParameter() { date = invdate });
        }

        /// <summary>
        /// Mirror of the date overload of GetPreviousVoucher, with the same body and segment
        /// layout.
        /// </summary>
        public async static Task<Model.sale_voucher> GetNextVoucher(Guid branchid, bool show_creditvoucher_only, DateTime invdate, string counterid, string invtype)
        {
            return await Shared.HttpClientService.Patch<Model.sale_voucher>(string.Format("sale_voucher/GetNextVoucher/{0}/{1}/{2}/{3}", branchid, show_creditvoucher_only, counterid, invtype), new Model.Query1DateParameter() { date = invdate });
        }


        /// <summary>
        /// Blocking: PatchSync's value is returned directly. Five ids go in the route in fixed
        /// order, and the invoice date goes in the body. Calculate_ServiceFoc calls this while
        /// deciding a line, passing the voucher's own id as current_voucherid.
        /// </summary>
        public static decimal GetServiceFocQty(Guid itemid, Guid branchid, Guid customerid, Guid servicefocid, Guid current_voucherid, DateTime current_invdate)
        {
            return Shared.HttpClientService.PatchSync<decimal>(string.Format("sale_voucher/GetServiceFocQty/{0}/{1}/{2}/{3}/{4}", itemid, branchid, customerid, servicefocid, current_voucherid), new Model.Query1DateParameter() { date = current_invdate });
        }

        /// <summary>
        /// Three route ids, with the date in the body; returns an int count.
        /// </summary>
        public async static Task<int> GetOrderQty(Guid itemid, Guid warehouseid, Guid branchid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<int>(string.Format("sale_voucher/GetOrderQty/{0}/{1}/{2}", itemid, warehouseid, branchid), new Model.Query1DateParameter() { date = date });
        }

        /// <summary>
        /// The caller builds the inv-types filter; it is forwarded as the body unchanged.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetSaleCreditVoucherWithDetailByBranch(Guid branchid, Model.QueryInvTypesParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetSaleCreditVoucherWithDetailByBranch/{0}", branchid), param);
        }

        /// <summary>
        /// Ids go in the body as an array rather than in the route, so the request has no segment
        /// per id.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> Gets(Guid[] voucherids)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>("sale_voucher/Gets", voucherids);
        }

        /// <summary>
        /// The branch id goes in the body's id field, not the route, so a null branch needs no
        /// separate route; customer and currency stay in the path.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetByCustomerCurrencyDate(Guid customerid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetByCustomerCurrencyDate/{0}/{1}", customerid, currid), new Model.Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid });
        }

        /// <summary>
        /// Both dates are sent in a Query2DateParameter body; only the branch is in the path.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetByBranchDate/{0}", branchid), new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Same inputs as GetByBranchDate, returning detail lines instead.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_detail>> GetSaleVoucherDetailByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher_detail>>(string.Format("sale_voucher/GetSaleVoucherDetailByBranchDate/{0}", branchid), new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// A null branch drops the id segment, so the route is the bare name; the caller's param
        /// becomes the body.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetSaleVoucherWithDetailByBranchDate(Guid? branchid, Model.Query2DateTypesParameter param)
        {
            string route = branchid.HasValue ? string.Format("sale_voucher/GetSaleVoucherWithDetailByBranchDate/{0}", branchid) : "sale_voucher/GetSaleVoucherWithDetailByBranchDate";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(route, param);
        }

        /// <summary>
        /// No path arguments; every filter comes from the caller's param.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_item_price>> GetSaleItemPriceByBranchDate(Model.QueryItem2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_item_price>>("sale_voucher/GetSaleItemPriceByBranchDate", param);
        }

        /// <summary>
        /// Same param and route style as GetSaleItemPriceByBranchDate, returning groups.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_item_group>> GetSaleItemGroupByBranchDate(Model.QueryItem2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_item_group>>("sale_voucher/GetSaleItemGroupByBranchDate", param);
        }
        /// <summary>
        /// Branch in the path, date range in the body.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher_cashreceive>> GetSaleVoucherCashReceiveByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher_cashreceive>>(string.Format("sale_voucher/GetSaleVoucherCashReceiveByBranchDate/{0}", branchid), new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Only endDate is set in the body; startDate stays at its default.
        /// </summary>
        public async static Task<decimal> GetClosingBalance(Guid customerid, string currid, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<decimal>(string.Format("sale_voucher/GetClosingBalance/{0}/{1}", customerid, currid), new Model.Query2DateParameter() { endDate = endDate  });
        }

        /// <summary>
        /// The branch is required here and goes in the body's id field along with the date.
        /// </summary>
        public async static Task<decimal> GetClosingBalanceByBranch(Guid customerid, string currid, DateTime date, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<decimal>(string.Format("sale_voucher/GetClosingBalanceByBranch/{0}/{1}", customerid, currid), new Model.Query1DateIdParameter() { date = date , id = branchid });
        }

        /// <summary>
        /// Like GetClosingBalanceByBranch but the branch may be null, leaving id unset in the body.
        /// </summary>
        public async static Task<decimal> GetClosingBalanceByGivenDate(Guid customerid, string currid, DateTime endDate, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<decimal>(string.Format("sale_voucher/GetClosingBalanceByGivenDate/{0}/{1}", customerid, currid), new Model.Query1DateIdParameter() { date = endDate, id = branchid });
        }

        /// <summary>
        /// The caller's date range is sent unchanged as the body.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetDueSaleCreditVoucherByBranchDueDate(Guid branchid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetDueSaleCreditVoucherByBranchDueDate/{0}", branchid), param);
        }

        /// <summary>
        /// Same route shape as the due-date query, with a different route name.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetDueSaleCreditVoucherByBranchInvoiceDate(Guid branchid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetDueSaleCreditVoucherByBranchInvoiceDate/{0}", branchid), param);
        }

        /// <summary>
        /// Body carries the date range and optional branch; customer and currency form the path.
        /// </summary>
        public async static Task<Model.report.person_payment_summary> GetPaymentSummary(Guid customerid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await Shared.HttpClientService.Patch<Model.report.person_payment_summary>(string.Format("sale_voucher/GetPaymentSummary/{0}/{1}", customerid, currid), new Model.Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid });
        }

        /// <summary>
        /// No path arguments; all filters are in the caller's param.
        /// </summary>
        public async static Task<Model.sale_voucher_mobile_dashboard> GetMobileDashboardAsync(Model.Query2DateBranchParameter2 param)
        {
            return await Shared.HttpClientService.Patch<Model.sale_voucher_mobile_dashboard>("sale_voucher/GetMobileDashboard", param);
        }

        /// <summary>
        /// The body argument is null, so only the two path ids identify the request.
        /// </summary>
        public async static Task<Model.customer_dashboard> GetCustomerDashboardAsync(Guid customerid, Guid branchid)
        {
            return await Shared.HttpClientService.Patch<Model.customer_dashboard>(string.Format("sale_voucher/GetCustomerDashboard/{0}/{1}", customerid, branchid), null);
        }

        /// <summary>
        /// invtype is concatenated without escaping and must be a single segment.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetNumberOfVoucherDetail(string invtype, Model.Query2DateBranchParameter2 param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>("sale_voucher/GetNumberOfVoucherDetail/" + invtype, param);
        }

        /// <summary>
        /// A null branch leaves the route bare. In the body, id1 carries the salesperson, id2 the
        /// warehouse and value the brand, and any of them may be null.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetDailySaleByBranchDate(DateTime startDate, DateTime endDate, Guid? branchid, Guid? salepersonid, Guid? warehouseid, string brand)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>("sale_voucher/GetDailySaleByBranchDate" + (branchid.HasValue ? string.Format("/{0}", branchid) : ""), new Model.Query2IdStringParameter() { startDate = startDate, endDate = endDate, id1 = salepersonid, id2 = warehouseid, value = brand });
        }

        /// <summary>
        /// Optional branch segment added only when branchid has a value.
        /// </summary>
        public async static Task<IEnumerable<Model.daily_sales_gross_profit>> GetDailySaleAndGrossProfitByBranchDate(Guid? branchid, Model.Query2DateParameter param)
        {
            string route = branchid.HasValue ? string.Format("sale_voucher/GetDailySaleAndGrossProfitByBranchDate/{0}", branchid) : "sale_voucher/GetDailySaleAndGrossProfitByBranchDate";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.daily_sales_gross_profit>>(route, param);
        }

        /// <summary>
        /// Same optional-branch pattern, returning vouchers instead of daily rows.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetSaleVoucherGrossProfitByBranchDate(Guid? branchid,Model.Query2DateParameter param)
        {
            string route = branchid.HasValue ? string.Format("sale_voucher/GetSaleVoucherGrossProfitByBranchDate/{0}", branchid) : "sale_voucher/GetSaleVoucherGrossProfitByBranchDate";
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(route, param);
        }

        /// <summary>
        /// Segment order here is branch, customer, currency, unlike GetClosingBalance, which starts
        /// with the customer.
        /// </summary>
        public async static Task<decimal> GetPreviousBalance(Guid branchid, Guid customerid, string currid, DateTime date)
        {
            return await Shared.HttpClientService.Patch<decimal>(string.Format("sale_voucher/GetPreviousBalance/{0}/{1}/{2}", branchid, customerid, currid), new Model.Query1DateParameter() { date = date });
        }

        /// <summary>
        /// Customer then branch in the path, and the caller's date range as the body.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetPaidSaleVoucher(Guid customerid, Guid branchid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetPaidSaleVoucher/{0}/{1}", customerid, branchid), param);
        }

        /// <summary>
        /// Only the customer is in the path; the param supplies dates and any id.
        /// </summary>
        public async static Task<Model.sale_voucher_row_count> GetPaidSaleVoucherRowsCount(Guid customerid, Model.Query2DateGuidParameter param)
        {
            return await Shared.HttpClientService.Patch<Model.sale_voucher_row_count>(string.Format("sale_voucher/GetPaidSaleVoucherRowsCount/{0}", customerid), param);
        }

        /// <summary>
        /// The whole search is described by the caller's param.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetVoucherListByParam(Model.QueryVoucherSearchParameter param)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.sale_voucher>>("sale_voucher/GetVoucherListByParam", param);
        }

        /// <summary>
        /// The caller's param is dereferenced, so it must not be null. Its dates are copied into a
        /// new body with the branch id added, and sent through Post rather than Patch.
        /// </summary>
        public async static Task<IEnumerable<int>> Calculate_Sale_Voucher_Detail_Line_Cost(Guid branchid, Model.Query2DateParameter param)
        {
            return await Shared.HttpClientService.Post<IEnumerable<int>>("sale_voucher/Calculate_Sale_Voucher_Detail_Line_Cost", new Model.Query2DateGuidParameter() { id = branchid, startDate = param.startDate, endDate = param.endDate });
        }

        /// <summary>
        /// Turns one candidate line into a free service line or annotates it with a running count.
        /// It mutates current_detail in place and returns that same object.
        /// </summary>
        public static Model.sale_voucher_detail Calculate_ServiceFoc(Model.sale_voucher voucher, Model.sale_voucher_detail current_detail)
        {
            // Returns the line untouched when there is no item or customer, when it is already
            // free, or when its qty is not exactly 1. These checks run first, so ineligible lines
            // make no network calls.
            if ((current_detail.itemid.HasValue == false) || (voucher.customerid.HasValue == false) || current_detail.foc || (current_detail.qty != 1)) return current_detail;

            // can_foc is false if any existing line has a servicefocid or the same item. A detail
            // already present in the list matches its own item and blocks this. Any throws if
            // sale_vouchers_details is null.
            var can_foc = !voucher.sale_vouchers_details.Any(d => (d.servicefocid != null || d.itemid == current_detail.itemid));

            var itemid = current_detail.itemid.Value;
            // Looks up a service offer for the item at this branch on the invoice date; with none,
            // the line is returned unchanged.
            var result = APIAccess.service_foc.GetByItemBranch(itemid, voucher.branchid, voucher.invdate);
            if (result == null) return current_detail;

            // Server count for this customer and offer, passing the current voucher and date; this
            // blocks the caller.
            var qty = GetServiceFocQty(itemid, voucher.branchid, voucher.customerid.Value, result.servicefocid, voucher.voucherid, voucher.invdate);
            // Example: limit 5, server count 5, no other qualifying lines, so the line becomes
            // free. With a count of 3, or another line for the item, the else branch runs.
            if(can_foc && qty >= result.limit)
            {
                // Every money field is cleared together so that no leftover price, tax or discount
                // remains on a free line.
                current_detail.tax = 0;
                current_detail.price = 0;
                current_detail.discount = 0;
                current_detail.dis_plus = 0;
                current_detail.lineamount = 0;
                current_detail.pro_type = "";
                current_detail.foc = true;
                current_detail.servicefocid = result.servicefocid;
            }
            else
            {
                // Adds the qtys of this voucher's paid lines for the item that already carry a
                // servicefocid. Example: server 2 plus one such line of qty 1 gives 3.
                var sum_qty = qty + voucher.sale_vouchers_details.Where(d => d.itemid == itemid && d.foc == false && d.servicefocid != null).Sum(d => d.qty);
                // Counts the current line too; continuing the example, 3 + 1 = 4.
                var _qty = sum_qty + current_detail.qty;

                // The count is truncated before AddOrdinal, e.g. 4.0 gives AddOrdinal(4) and 3.5
                // would give AddOrdinal(3).
                current_detail.remark = "[" + Model.functions.AddOrdinal((int)Math.Truncate(_qty)) + "] time";
                // The offer id is set even on a paid line, which later makes can_foc false for
                // other lines on this voucher.
                current_detail.servicefocid = result.servicefocid;
            }

            return current_detail;
        }

        /// <summary>
        /// Posts the whole voucher and returns the int the server gives back.
        /// </summary>
        public async static Task<int> SaveFromCustomerApp(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/SaveFromCustomerApp", param);
        }

        /// <summary>
        /// Same body and return shape as SaveFromCustomerApp, on the "Save" route.
        /// </summary>
        public async static Task<int> Save(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/Save", param);
        }

        /// <summary>
        /// Same shape, on the "SaveFromDesktop" route.
        /// </summary>
        public async static Task<int> SaveFromDesktop(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/SaveFromDesktop", param);
        }

     

        /// <summary>
        /// Sends the whole voucher even though the route is named for one field.
        /// </summary>
        public async static Task<int> UpdateUrlPdf(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/UpdateUrlPdf", param);
        }
        /// <summary>
        /// Same whole-object Post, on the "UpdateUrlAttach" route.
        /// </summary>
        public async static Task<int> UpdateUrlAttach(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/UpdateUrlAttach", param);
        }

        /// <summary>
        /// Whole-object Post, on the "UpdateDelivery" route.
        /// </summary>
        public async static Task<int> UpdateDelivery(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/UpdateDelivery", param);
        }


        /// <summary>
        /// Posts the full voucher and returns the server's int.
        /// </summary>
        public async static Task<int> Insert(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/Insert", param);
        }

        /// <summary>
        /// Same full-object Post, on the "Update" route.
        /// </summary>
        public async static Task<int> Update(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/Update", param);
        }

        /// <summary>
        /// Delete sends the whole voucher object, not just its id.
        /// </summary>
        public async static Task<int> Delete(Model.sale_voucher param)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/Delete", param);
        }

        /// <summary>
        /// A fresh Guid is added as the last segment, as in GetDirtyAt, so no two calls share a
        /// route string.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetTemporaryVouchers(Guid branchid, Guid createrid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetTemporaryVouchers/{0}/{1}/{2}", branchid, createrid, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Here the random Guid sits in the second segment, where createrid sits in the other
        /// overload, so the two are told apart only by segment count.
        /// </summary>
        public async static Task<IEnumerable<Model.sale_voucher>> GetTemporaryVouchers(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.sale_voucher>>(string.Format("sale_voucher/GetTemporaryVouchers/{0}/{1}", branchid, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// The single id is wrapped in a one-element array. The lock flag and the caller's
        /// timestamp travel together in one QueryLockUnlock body.
        /// </summary>
        public async static Task<int> UpdateLock(Guid voucherid, bool @lock, DateTime dirtyat)
        {
            return await Shared.HttpClientService.Post<int>("sale_voucher/UpdateLock", new Model.QueryLockUnlock() { ids = new Guid[] { voucherid }, @lock = @lock, date = dirtyat });
        }
    }
}
