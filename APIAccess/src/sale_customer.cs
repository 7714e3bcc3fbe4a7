/*
 * Provides the customer calls of the client: lookups, credit and discount queries, a mobile-number
 * login flow and writes, each forwarded to "sale_customer/" endpoints through HttpClientService.
 * Get has blocking and async forms, and the rest are async. GetByMobile is the only method with
 * logic of its own, falling back to cyderio when the service yields null. The login methods post
 * small anonymous objects carrying the mobile number and, where needed, an OTP or password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;


namespace APIAccess
{
    public class sale_customer
    {
/// <summary>
/// Blocking read of one customer; GetAsync below uses the same path.
/// </summary>
public static Model.sale_customer Get(Guid customerid)
        { 
            return HttpClientService.GetSync<Model.sale_customer>(string.Format("sale_customer/Get/{0}",customerid)); 
        }

        public static async Task<Model.sale_customer> GetAsync(Guid customerid)
        { 
            return await HttpClientService.Get<Model.sale_customer>(string.Format("sale_customer/Get/{0}",customerid)); 
        }
        public static IEnumerable<Model.sale_customer> Get() 
        {
                return HttpClientService.GetSync<IEnumerable<Model.sale_customer>>("sale_customer/Get"); 
        }

        public static async Task<IEnumerable<Model.sale_customer>> GetAsync() 
        {
                return await HttpClientService.Get<IEnumerable<Model.sale_customer>>("sale_customer/Get"); 
        }

/// <summary>
/// The natural id is appended unchanged, so a null yields the path "sale_customer/GetByNaturalID/".
/// </summary>
public static async Task<Model.sale_customer> GetByNaturalID(string customer_ref_id)
{ 
    return await HttpClientService.Get<Model.sale_customer>("sale_customer/GetByNaturalID/" + customer_ref_id); 
}

public static async Task<IEnumerable<Model.sale_customer>> GetByBranch(Guid branchid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer>>(string.Format("sale_customer/GetByBranch/{0}",branchid)); 
}

public static async Task<IEnumerable<Model.sale_customer>> GetByRoute(Guid routeid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer>>(string.Format("sale_customer/getbyroute/{0}",routeid)); 
}

/// <summary>
/// On a null result the lookup falls back to cyderio.GetCustomerInfo. An empty list is not null,
/// so it is returned without the fallback.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer>> GetByMobile(string mobile)
{ 
    // String concatenation turns a null mobile into an empty segment, so the request path then
    // ends in "getbymobile/".
    var result = await HttpClientService.Get<IEnumerable<Model.sale_customer>>("sale_customer/getbymobile/" + mobile); 
    if (result == null)
    {
        var customer = await cyderio.GetCustomerInfo(mobile);
        // The fallback always yields a one-element array, even if GetCustomerInfo returns null, so
        // callers may see a list holding a single null.
        result = new Model.sale_customer[] { customer };
    }

    return result;
}

/// <summary>
/// Unscoped form; the overload taking a branch id narrows the same query.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer_balance>> GetCustomersCreditInfo()
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_balance>>("sale_customer/GetCustomersCreditInfo"); 
}

public static async Task<Model.sale_customer_balance> GetCustomerCreditInfo(Guid customerid)
{ 
    return await HttpClientService.Get<Model.sale_customer_balance>(string.Format("sale_customer/GetCustomerCreditInfo/{0}",customerid)); 
}

/// <summary>
/// Overload that adds a branch as a second path segment, as in
/// "GetCustomerCreditInfo/{customerid}/{branchid}".
/// </summary>
public static async Task<Model.sale_customer_balance> GetCustomerCreditInfo(Guid customerid, Guid branchid)
{ 
    return await HttpClientService.Get<Model.sale_customer_balance>(string.Format("sale_customer/GetCustomerCreditInfo/{0}/{1}",customerid,branchid)); 
}

/// <summary>
/// The result is read as Guid?, so a null from the service can come back as null.
/// </summary>
public static async Task<Guid?> FindSalePerson(Guid customerid)
{ 
    return await HttpClientService.Get<Guid?>(string.Format("sale_customer/FindSalePerson/{0}",customerid)); 
}

public static async Task<IEnumerable<Model.report.sale_customer_location>> GetCustomerLocation()
{ 
    return await HttpClientService.Get<IEnumerable<Model.report.sale_customer_location>>("sale_customer/GetCustomerLocation"); 
}

/// <summary>
/// CheckCustomerExist and GetAuthInfo both put the mobile number straight into the path and return
/// a ResponseData wrapper instead of a customer.
/// </summary>
public static async Task<Model.ResponseData> CheckCustomerExist(string mobile)
{ 
    return await HttpClientService.Get<Model.ResponseData>("sale_customer/CheckCustomerExist/" + mobile); 
}

public static async Task<IEnumerable<Model.sale_customer_discount>> GetSaleCustomerDiscount()
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_discount>>("sale_customer/GetSaleCustomerDiscount"); 
}

/// <summary>
/// Returns only discount ids, not the discount records GetSaleCustomerDiscount yields.
/// </summary>
public static async Task<IEnumerable<Guid>> GetDiscountId(Guid customerid)
{ 
    return await HttpClientService.Get<IEnumerable<Guid>>(string.Format("sale_customer/GetDiscountId/{0}",customerid)); 
}

public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetSaleCustomerItemDiscount(Guid customerid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>(string.Format("sale_customer/GetSaleCustomerItemDiscount/{0}",customerid)); 
}

public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetSaleCustomerItemDiscount()
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>("sale_customer/GetSaleCustomerItemDiscount"); 
}

public static async Task<IEnumerable<Model.customer_item_discount>> GetSaleCustomerItemDiscountByCustomer(Guid customerid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.customer_item_discount>>(string.Format("sale_customer/GetSaleCustomerItemDiscountByCustomer/{0}",customerid)); 
}

/// <summary>
/// Branch-scoped overload of GetCustomersCreditInfo; the branch id is the only path segment after
/// the action.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer_balance>> GetCustomersCreditInfo(Guid branchid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_balance>>(string.Format("sale_customer/GetCustomersCreditInfo/{0}",branchid)); 
}

public static async Task<Model.ResponseData> GetAuthInfo(string mobile)
{ 
    return await HttpClientService.Get<Model.ResponseData>("sale_customer/getauthinfo/" + mobile); 
}

public static async Task<IEnumerable<Model.sale_customer>> GetByDirtyAt(DateTime dirtyat)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_customer>>("sale_customer/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat}); 
}

/// <summary>
/// ToArray materialises the ids before sending; a null sequence throws ArgumentNullException before
/// any request is made.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer>> GetByCustomerIds(IEnumerable<Guid> customerids)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_customer>>("sale_customer/GetByCustomerIds", new Model.QueryGuidsParameter { ids = customerids.ToArray()}); 
}

/// <summary>
/// skip is sent as page_no and take as rows_in_page, and branchid travels as id1; is_online and
/// search_text may be null and are passed as given.
/// </summary>
public static async Task<sale_customer_result> GetPaging(int skip, int take, Guid? branchid, bool? is_online, string search_text)
{ 
    return await HttpClientService.Patch<sale_customer_result>("sale_customer/GetPaging", new Model.QueryPagingParameter { page_no = skip, rows_in_page = take, is_online = is_online, id1 = branchid, search_text = search_text }); 
}

/// <summary>
/// The mobile number goes in a QueryPhoneParameter body under PhoneNumber, so it stays out of the
/// path, unlike the other mobile lookups.
/// </summary>
public static async Task<IEnumerable<Model.branch>> GetCustomerBranch(string mobile)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.branch>>("sale_customer/GetCustomerBranch", new Model.QueryPhoneParameter {PhoneNumber = mobile}); 
}

/// <summary>
/// Posts the raw id sequence as the body, whereas GetByCustomerIds wraps ids in a
/// QueryGuidsParameter and uses PATCH.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer>> GetByIdArray(IEnumerable<Guid> ids)
{ 
    return await HttpClientService.Post<IEnumerable<Model.sale_customer>>("sale_customer/GetByIdArray", ids); 
}

/// <summary>
/// RequestLogin, VerifyCustomer, SavePassword and Login each post an anonymous object whose
/// property names, such as mobile, otp and pwd, give the body its fields, each to its own lowercase
/// path.
/// </summary>
public static async Task<Model.ResponseData> RequestLogin(string mobile)
{ 
    return await HttpClientService.Post<Model.ResponseData>("sale_customer/requestlogin", new { mobile = mobile }); 
}
public static async Task<Model.ResponseData> VerifyCustomer(string mobile, string otp)
{ 
    return await HttpClientService.Post<Model.ResponseData>("sale_customer/verify", new { mobile = mobile , otp = otp }); 
}
public static async Task<Model.ResponseData> SavePassword(string mobile, string pwd)
{ 
    return await HttpClientService.Post<Model.ResponseData>("sale_customer/savepwd", new { mobile = mobile , pwd = pwd }); 
}
public static async Task<Model.ResponseData> Login(string mobile)
{ 
    return await HttpClientService.Post<Model.ResponseData>("sale_customer/login", new { mobile = mobile }); 
}


        public static async Task<int> Save(Model.sale_customer param)
        {
            return await HttpClientService.Post<int>("sale_customer/Save", param);
        }

        /// <summary>
        /// Posts the whole sequence in a single request rather than calling Save once per customer.
        /// </summary>
        public static async Task<int> MultiSave(IEnumerable<Model.sale_customer> param)
        {
            return await HttpClientService.Post<int>("sale_customer/MultiSave", param);
        }
        public static async Task<int> Insert(Model.sale_customer param)
        {
            return await HttpClientService.Post<int>("sale_customer/Insert", param);
        }
        public static async Task<int> Update(Model.sale_customer param)
        {
            return await HttpClientService.Post<int>("sale_customer/Update", param);
        }
        public static async Task<int> UpdateLatLng(Model.sale_customer param)
        {
            return await HttpClientService.Post<int>("sale_customer/UpdateLatLng", param);
        }
        /// <summary>
        /// UpdateCity, UpdatePriceId and UpdateAllowCredit post arrays of their CustomerId models,
        /// so one call carries many entries.
        /// </summary>
        public static async Task<int> UpdateCity(Model.CustomerIdCity[] param)
        {
            return await HttpClientService.Post<int>("sale_customer/UpdateCity", param);
        }
        public static async Task<int> UpdatePriceId(Model.CustomerIdPricId[] param)
        {
            return await HttpClientService.Post<int>("sale_customer/UpdatePriceId", param);
        }
        public static async Task<int> UpdateAllowCredit(Model.CustomerIdAllowCredit[] param)
        {
            return await HttpClientService.Post<int>("sale_customer/UpdateAllowCredit", param);
        }
        /// <summary>
        /// The flag becomes a path segment through string.Format, so true gives
        /// "sale_customer/UpdateDirty/True"; the ids are the body.
        /// </summary>
        public static async Task<int> UpdateDirty(IEnumerable<Guid> param, bool dirty)
        {
            return await HttpClientService.Post<int>(string.Format("sale_customer/UpdateDirty/{0}",dirty), param);
        }
        public static async Task<int> Delete(Model.sale_customer param)
        {
            return await HttpClientService.Post<int>("sale_customer/Delete", param);
        }

    }
}
