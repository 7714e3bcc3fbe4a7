/*
 * Exposes purchase voucher queries and writes as static calls that each turn their arguments into
 * a relative route under purchase_voucher/ and pass it to the shared HttpClientService. Single
 * ids, reference ids, currency ids and invoice types are written into the route. Date ranges,
 * branch or warehouse filters and search objects are wrapped in Model query parameter objects and
 * passed to Patch. Saves, deletes, attachments and locking go through Post and return an int. An
 * optional Guid? branch either adds a route segment only when it has a value or rides in a
 * parameter object's id field. The class keeps no state; GetLastPurchaseVoucherDetail and
 * GetDirtyAt block through GetSync, and the rest are awaited.
 */
using Model;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using static Model.report;

namespace APIAccess
{
    public class purchase_voucher
    {
        /// <summary>
        /// The reference id is appended by plain concatenation rather than string.Format. A null
        /// p_refid concatenates as an empty string, giving purchase_voucher/GetSaleVouchers/ with
        /// nothing after the slash. The call returns sale_voucher records even though the route
        /// sits under purchase_voucher.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.sale_voucher>> GetSaleVouchers(string p_refid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.sale_voucher>>("purchase_voucher/GetSaleVouchers/" + p_refid);
        }

        /// <summary>
        /// Blocking counterpart of GetLastPurchaseVoucherDetailAsync. Both build the identical
        /// route from the item id, so a change to the route must be made in both.
        /// </summary>
        public static Model.purchase_voucher_detail GetLastPurchaseVoucherDetail(Guid itemid)
        {
            return APIAccess.Shared.HttpClientService.GetSync<Model.purchase_voucher_detail>(string.Format("purchase_voucher/GetLastPurchaseVoucherDetail/{0}", itemid));
        }

        public static async Task<Model.purchase_voucher_detail> GetLastPurchaseVoucherDetailAsync(Guid itemid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher_detail>(string.Format("purchase_voucher/GetLastPurchaseVoucherDetail/{0}", itemid));
        }

        /// <summary>
        /// A fresh Guid.NewGuid() is added as a second route segment on every call, so two calls
        /// for the same voucherid never produce the same route string. The result is nullable, so
        /// callers must handle a null time. This call blocks the caller through GetSync.
        /// </summary>
        public static DateTime? GetDirtyAt(Guid voucherid)
        {
            return APIAccess.Shared.HttpClientService.GetSync<DateTime?>(string.Format("purchase_voucher/GetDirtyAt/{0}/{1}", voucherid,Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// The two overloads of GetCreditVouchersOfSupplier, and likewise of
        /// GetOpeningVouchersOfSupplier and GetOrderVouchersOfSupplier, differ only by an extra
        /// branch segment. With a branch the route is .../{supplierid}/{branchid}; without one it
        /// is just .../{supplierid}.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetCreditVouchersOfSupplier(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetCreditVouchersOfSupplier/{0}", supplierid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetCreditVouchersOfSupplier(Guid supplierid, Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetCreditVouchersOfSupplier/{0}/{1}", supplierid, branchid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetOpeningVouchersOfSupplier(Guid supplierid, Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetOpeningVouchersOfSupplier/{0}/{1}", supplierid, branchid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetOpeningVouchersOfSupplier(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetOpeningVouchersOfSupplier/{0}", supplierid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetOrderVouchersOfSupplier(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetOrderVouchersOfSupplier/{0}", supplierid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetOrderVouchersOfSupplier(Guid supplierid, Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetOrderVouchersOfSupplier/{0}/{1}", supplierid, branchid));
        }

        /// <summary>
        /// This is the only voucher query with neither a route segment nor a parameter object.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> Get()
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>("purchase_voucher/get");
        }

        public static async Task<Model.purchase_voucher> Get(Guid voucherid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher>(string.Format("purchase_voucher/get/{0}", voucherid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetPurchaseOrderBySupplier(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetPurchaseOrderBySupplier/{0}", supplierid));
        }


        public static async Task<string> GetVoucherRefId(Guid voucherid)
        {
            return await APIAccess.Shared.HttpClientService.Get<string>(string.Format("purchase_voucher/GetVoucherRefId/{0}", voucherid));
        }

        /// <summary>
        /// Despite its name, voucherid here is a reference string appended as given, unlike
        /// Get(Guid), which formats a Guid.
        /// </summary>
        public static async Task<Model.purchase_voucher> GetByRefId(string voucherid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher>("purchase_voucher/GetByRefId/"+voucherid);
        }

        /// <summary>
        /// Resolves a prdid to the owning voucher's Guid. GetVoucherRefIdOfPrdid below asks for the
        /// same voucher but returns its reference string instead.
        /// </summary>
        public static async Task<Guid> GetVoucherIdOfPrdid(Guid prdid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Guid>(string.Format("purchase_voucher/GetVoucherIdOfPrdid/{0}", prdid));
        }

        public static async Task<string> GetVoucherRefIdOfPrdid(Guid prdid)
        {
            return await APIAccess.Shared.HttpClientService.Get<string>(string.Format("purchase_voucher/GetVoucherRefIdOfPrdid/{0}", prdid));
        }

        /// <summary>
        /// branchid goes into the route, while the invoice-type filter travels in param, which is
        /// passed to Patch exactly as the caller built it.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetPurchaseCreditVoucherWithDetailByBranch(Guid branchid, Model.QueryInvTypesParameter param)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetPurchaseCreditVoucherWithDetailByBranch/{0}", branchid), param, null);
        }

        /// <summary>
        /// The date range is wrapped in a Query2DateParameter instead of being put in the route.
        /// GetPurchaseVoucherDetailByBranchDate and GetPurchaseVoucherCashReceiveByBranchDate
        /// repeat this wrapping and differ only in route and element type.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetByBranchDate/{0}", branchid), new Model.Query2DateParameter
            {
                startDate = startDate,
                endDate = endDate
            }, null);
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_detail>> GetPurchaseVoucherDetailByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher_detail>>(string.Format("purchase_voucher/GetPurchaseVoucherDetailByBranchDate/{0}", branchid), new Model.Query2DateParameter
            {
                startDate = startDate,
                endDate = endDate
            }, null);
        }

        /// <summary>
        /// The branch segment is added only when branchid has a value. With a value the route ends
        /// in /{branchid}; with null it ends at GetPurchaseVoucherWithDetailByBranchDate. The date
        /// and invoice-type filters stay in param either way.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetPurchaseVoucherWithDetailByBranchDate(Guid? branchid, Model.Query2DateInvTypesParameter param)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>("purchase_voucher/GetPurchaseVoucherWithDetailByBranchDate" + (branchid.HasValue ? string.Format("/{0}", branchid) : ""), param, null);
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>> GetPurchaseVoucherCashReceiveByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>>(string.Format("purchase_voucher/GetPurchaseVoucherCashReceiveByBranchDate/{0}", branchid), new Model.Query2DateParameter
            {
                startDate = startDate,
                endDate = endDate
            }, null);
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetPurchaseCreditVoucherByBranch(Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetPurchaseCreditVoucherByBranch/{0}", branchid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_detail>> GetPurchaseCreditVoucherDetailByBranch(Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher_detail>>(string.Format("purchase_voucher/GetPurchaseCreditVoucherDetailByBranch/{0}", branchid));
        }

        /// <summary>
        /// supplierid and currid go in the route, and the dates and optional branch go in a
        /// Query2DateGuidParameter whose id holds branchid. A null currid formats as an empty
        /// string and leaves a trailing slash, as in purchase_voucher/Get/{supplierid}/.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> Get(Guid supplierid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/Get/{0}/{1}", supplierid, currid), new Model.Query2DateGuidParameter
            {
                startDate = startDate,
                endDate = endDate,
                id = branchid
            }, null);
        }

        /// <summary>
        /// The id array itself is handed to Patch as the payload, with no wrapper object of the
        /// kind the other Patch calls build.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> Gets(Guid[] voucherids)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>("purchase_voucher/Gets", voucherids, null);
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetByCashPaymentID(Guid cash_paid_id)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetByCashPaymentID/{0}", cash_paid_id));
        }

        public static async Task<Model.purchased_supplier_lastcost_currency> GetLastCostAndCurrency(Guid itemid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchased_supplier_lastcost_currency>(string.Format("purchase_voucher/GetLastCostAndCurrency/{0}", itemid));
        }


        /// <summary>
        /// Both strings are concatenated into the route. For voucher_ref_id PV001 and invtype P the
        /// route is purchase_voucher/GetPreviousVoucher/PV001/P, and GetNextVoucher below builds
        /// the same shape.
        /// </summary>
        public static async Task<Model.purchase_voucher> GetPreviousVoucher(string voucher_ref_id, string invtype)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher>("purchase_voucher/GetPreviousVoucher/"+ voucher_ref_id + "/" + invtype);
        }

        public static async Task<Model.purchase_voucher> GetNextVoucher(string voucher_ref_id, string invtype)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher>("purchase_voucher/GetNextVoucher/" + voucher_ref_id + "/" + invtype);
        }

        /// <summary>
        /// Three route segments in the order supplier, currency, invoice type. string.Format writes
        /// a null currid or invtype as empty, which leaves an empty segment.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetCreditVouchers(Guid supplierid, string currid, string invtype)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>(string.Format("purchase_voucher/GetCreditVouchers/{0}/{1}/{2}", supplierid, currid, invtype));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>> GetPurchaseVoucherCashPayment(Guid cash_paid_id)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>>(string.Format("purchase_voucher/GetPurchaseVoucherCashPayment/{0}", cash_paid_id));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>> GetPurchaseVoucherCashPaymentByVoucherId(Guid voucherid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>>(string.Format("purchase_voucher/GetPurchaseVoucherCashPaymentByVoucherId/{0}", voucherid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>> GetPurchaseVoucherCashPaymentByCashPaidRefId(string cash_paid_ref_id)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_voucher_cashreceive>>("purchase_voucher/GetPurchaseVoucherCashPaymentByCashPaidRefId/" + cash_paid_ref_id);
        }

        /// <summary>
        /// The extra detailno narrows the result to a single purchase_voucher_cashreceive for one
        /// voucher. The overload above takes a cash payment id and returns a collection.
        /// </summary>
        public static async Task<Model.purchase_voucher_cashreceive> GetPurchaseVoucherCashPayment(Guid voucherid, int detailno)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_voucher_cashreceive>(string.Format("purchase_voucher/GetPurchaseVoucherCashPayment/{0}/{1}", voucherid, detailno));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.last_voucher>> GetLastPurchaseVoucherByItem(Guid itemid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.last_voucher>>(string.Format("purchase_voucher/GetLastPurchaseVoucherByItem/{0}", itemid));
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.last_voucher>> GetLastPurchaseVoucherBySupplier(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.last_voucher>>(string.Format("purchase_voucher/GetLastPurchaseVoucherBySupplier/{0}", supplierid));
        }

        /// <summary>
        /// The result is declared nullable, so callers must handle a null date for an item.
        /// </summary>
        public static async Task<DateTime?> GetEtaDateByItem(Guid itemid)
        {
            return await APIAccess.Shared.HttpClientService.Get<DateTime?>(string.Format("purchase_voucher/GetEtaDateByItem/{0}", itemid));
        }

        public static async Task<decimal> GetCashReceiveDiscount(Guid cash_paid_id)
        {
            return await APIAccess.Shared.HttpClientService.Get<decimal>(string.Format("purchase_voucher/GetCashReceiveDiscount/{0}", cash_paid_id));
        }

        public static async Task<Model.supplier_dashboard> GetSupplierDashboard(Guid supplierid, Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.supplier_dashboard>(string.Format("purchase_voucher/GetSupplierDashboard/{0}/{1}", supplierid, branchid));
        }

        /// <summary>
        /// In this date-based overload, invtype stays in the route but invdate moves into a
        /// Query1DateParameter passed to Patch. The route therefore has one segment fewer than the
        /// string overload of the same name; GetNextVoucher below mirrors this.
        /// </summary>
        public static async Task<Model.purchase_voucher> GetPreviousVoucher(DateTime invdate, string invtype)
        {
            return await APIAccess.Shared.HttpClientService.Patch<Model.purchase_voucher>("purchase_voucher/GetPreviousVoucher/" + invtype, new Model.Query1DateParameter
            {
                date = invdate
            }, null);
        }

        public static async Task<Model.purchase_voucher> GetNextVoucher(DateTime invdate, string invtype)
        {
            return await APIAccess.Shared.HttpClientService.Patch<Model.purchase_voucher>("purchase_voucher/GetNextVoucher/" + invtype, new Model.Query1DateParameter
            {
                date = invdate
            }, null);
        }

        /// <summary>
        /// Only endDate is set in the Query2DateParameter. startDate keeps whatever default the
        /// parameter type gives it, so only the end of the range is supplied and no branch is
        /// passed.
        /// </summary>
        public static async Task<decimal> GetClosingBalance(Guid supplierid, string currid, DateTime endDate)
        {
            return await APIAccess.Shared.HttpClientService.Patch<decimal>(string.Format("purchase_voucher/GetClosingBalance/{0}/{1}", supplierid, currid), new Model.Query2DateParameter
            {
                endDate = endDate
            }, null);
        }

        /// <summary>
        /// Takes a single date plus an optional branch in a Query1DateIdParameter. A null branchid
        /// is passed through as a null id, not dropped from the route.
        /// </summary>
        public static async Task<decimal> GetClosingBalanceByGivenDate(Guid supplierid, string currid, DateTime date, Guid? branchid)
        {
            return await APIAccess.Shared.HttpClientService.Patch<decimal>(string.Format("purchase_voucher/GetClosingBalanceByGivenDate/{0}/{1}", supplierid, currid), new Model.Query1DateIdParameter
            {
                date = date,
                id = branchid
            }, null);
        }

        /// <summary>
        /// Uses the same route shape and Query2DateGuidParameter as the five-argument Get, with
        /// branchid in id. It returns a single summary object instead of a voucher list.
        /// </summary>
        public static async Task<person_payment_summary> GetPaymentSummary(Guid supplierid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
        {
            return await APIAccess.Shared.HttpClientService.Patch<person_payment_summary>(string.Format("purchase_voucher/GetPaymentSummary/{0}/{1}", supplierid, currid), new Model.Query2DateGuidParameter
            {
                startDate = startDate,
                endDate = endDate,
                id = branchid
            }, null);
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetVoucherListByParam(Model.QueryVoucherSearchParameter param)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>("purchase_voucher/GetVoucherListByParam", param, null);
        }

        /// <summary>
        /// The optional branch becomes a route segment only when it has a value. The id field of
        /// Query2DateGuidParameter carries warehouseid here, not branchid as in GetPaymentSummary,
        /// so the two filters travel by different means.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_voucher>> GetDailyPurchaseByBranchDate(DateTime startDate, DateTime endDate, Guid? branchid, Guid? warehouseid)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_voucher>>("purchase_voucher/GetDailyPurchaseByBranchDate" + (branchid.HasValue ? string.Format("/{0}", branchid) : ""), new Model.Query2DateGuidParameter
            {
                startDate = startDate,
                endDate = endDate,
                id = warehouseid
            }, null);
        }

        /// <summary>
        /// Save, SaveFromDesktop, Insert, Update and Delete post the voucher object unchanged and
        /// return the int result; they differ only in route.
        /// </summary>
        public static async Task<int> Save(Model.purchase_voucher param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/Save", param);
        }

        public static async Task<int> SaveFromDesktop(Model.purchase_voucher param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/SaveFromDesktop", param);
        }

        public static async Task<int> SavePurchaseAttachment(Model.purchase_attachment param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/SavePurchaseAttachment", param);
        }

        /// <summary>
        /// The voucher id goes in the route, and the whole attachment array is posted as one
        /// payload.
        /// </summary>
        public static async Task<int> SaveAllAttachments(Guid voucherid, Model.purchase_attachment[] param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>(string.Format("purchase_voucher/SaveAllAttachments/{0}", voucherid), param);
        }

        public static async Task<int> Insert(Model.purchase_voucher param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/Insert", param);
        }

        public static async Task<int> Update(Model.purchase_voucher param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/Update", param);
        }

        public static async Task<int> Delete(Model.purchase_voucher param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/Delete", param);
        }

        public static async Task<int> DeletePurchaseAttachment(Model.purchase_attachment param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/DeletePurchaseAttachment", param);
        }

        public static async Task<int> UpdateLock(Guid voucherid, bool @lock, DateTime dirtyat)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_voucher/UpdateLock", new Model.QueryLockUnlock
            {
                ids = new Guid[] { voucherid },
                @lock = @lock,
                date = dirtyat
            });
        }

    }
}
