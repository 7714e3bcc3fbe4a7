/*
 * Maps cash-receipt operations on sale records onto the "sale_cash_receive/" endpoints through
 * HttpClientService. Single ids go into the path, while date ranges, branch filters and id arrays
 * go into PATCH bodies built from the Query parameter models. Writes post the record and return an
 * int. Gets has a blocking and an async form sharing one path, and every other method is async.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;


namespace APIAccess
{
    public class sale_cash_receive
    {
public static async Task<IEnumerable<Model.sale_cash_receive>> Get()
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_cash_receive>>("sale_cash_receive/Get"); 
}

public static async Task<IEnumerable<Model.sale_payment_trace>> GetSalePaymentTrace()
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_payment_trace>>("sale_cash_receive/GetSalePaymentTrace"); 
}

public static async Task<Model.sale_cash_receive> Get(Guid cash_receive_id)
{ 
    return await HttpClientService.Get<Model.sale_cash_receive>(string.Format("sale_cash_receive/Get/{0}",cash_receive_id)); 
}

/// <summary>
/// Returns a single decimal for the given id rather than a record; GetTotalPayment works the same
/// way with its oid.
/// </summary>
public static async Task<decimal> Get_sale_prepaid_balance(Guid cash_receive_id)
{ 
    return await HttpClientService.Get<decimal>(string.Format("sale_cash_receive/Get_sale_prepaid_balance/{0}",cash_receive_id)); 
}

public static async Task<IEnumerable<Model.sale_cash_receive>> GetPaymentInAdvanceByCustomerID(Guid customerid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_cash_receive>>(string.Format("sale_cash_receive/GetPaymentInAdvanceByCustomerID/{0}",customerid)); 
}

/// <summary>
/// The reference id is appended unchanged, so a null gives "sale_cash_receive/GetByRefId/" and any
/// slash in it adds further path segments.
/// </summary>
public static async Task<IEnumerable<Model.sale_cash_receive>> GetByRefId(string cash_receive_ref_id)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_cash_receive>>("sale_cash_receive/GetByRefId/" + cash_receive_ref_id); 
}

public static async Task<decimal> GetTotalPayment(Guid oid)
{ 
    return await HttpClientService.Get<decimal>(string.Format("sale_cash_receive/GetTotalPayment/{0}",oid)); 
}

/// <summary>
/// The id array itself, nulls included, is the PATCH body; GetsAsync sends the same body to the
/// same path.
/// </summary>
public static IEnumerable<Model.sale_cash_receive> Gets(Guid?[] cash_receive_ids)
{ 
    return HttpClientService.PatchSync<IEnumerable<Model.sale_cash_receive>>("sale_cash_receive/Gets", cash_receive_ids); 
}

public static async Task<IEnumerable<Model.sale_cash_receive>> GetsAsync(Guid?[] cash_receive_ids)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_cash_receive>>("sale_cash_receive/Gets", cash_receive_ids); 
}

/// <summary>
/// Customer and currency id form the path as {customerid}/{currid}, while the two dates go in the
/// body; for example customer g and currency "USD" give
/// "sale_cash_receive/GetByCustomerDate/g/USD".
/// </summary>
public static async Task<IEnumerable<Model.sale_cash_receive>> GetByCustomerDate(Guid customerid, string currid, DateTime startDate, DateTime endDate)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_cash_receive>>(string.Format("sale_cash_receive/GetByCustomerDate/{0}/{1}",customerid, currid), new Model.Query2DateParameter {startDate = startDate, endDate = endDate}); 
}

/// <summary>
/// Same path shape as GetByCustomerDate with its own action name; the optional branch travels as
/// the id field of the body and may be null.
/// </summary>
public static async Task<IEnumerable<Model.sale_cash_receive>> GetByCustomerCurrencyDate(Guid customerid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_cash_receive>>(string.Format("sale_cash_receive/GetByCustomerCurrencyDate/{0}/{1}",customerid, currid), new Model.Query2DateGuidParameter {startDate = startDate, endDate = endDate , id = branchid}); 
}

/// <summary>
/// Shares the path shape and body of GetByCustomerCurrencyDate but reads cash_transaction rows.
/// </summary>
public static async Task<IEnumerable<Model.cash_transaction>> GetAllTransaction(Guid customerid, string currid, DateTime startDate, DateTime endDate, Guid? branchid)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.cash_transaction>>(string.Format("sale_cash_receive/GetAllTransaction/{0}/{1}",customerid, currid), new Model.Query2DateGuidParameter {startDate = startDate, endDate = endDate , id = branchid}); 
}

/// <summary>
/// A new parameter object is built from param, so only startDate, endDate and invtypes reach the
/// service, and a null param throws before any request is made.
/// </summary>
public static async Task<IEnumerable<Model.sale_cash_receive>> GetByBranchDate(Guid branchid, Model.Query2DateInvTypesParameter param)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_cash_receive>>(string.Format("sale_cash_receive/GetByBranchDate/{0}",branchid), new Model.Query2DateInvTypesParameter { startDate = param.startDate, endDate = param.endDate, invtypes = param.invtypes}); 
}


        public static async Task<int> Save(Model.sale_cash_receive param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/Save", param);
        }

        /// <summary>
        /// Posts a post_sale_payment rather than a sale_cash_receive, to the lowercase savemobile
        /// path.
        /// </summary>
        public static async Task<int> SaveMobile(Model.post_sale_payment param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/savemobile", param);
        }
        public static async Task<int> SaveVoucherAndPayment(Model.post_sale_voucher_payment param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/SaveVoucherAndPayment", param);
        }
        public static async Task<int> UpdateUrlAttach(Model.sale_cash_receive param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/UpdateUrlAttach", param);
        }
        public static async Task<int> Insert(Model.sale_cash_receive param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/Insert", param);
        }
        public static async Task<int> Update(Model.sale_cash_receive param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/Update", param);
        }
        public static async Task<int> Delete(Model.sale_cash_receive param)
        {
            return await HttpClientService.Post<int>("sale_cash_receive/Delete", param);
        }

    }
}
