/*
 * Wraps the customer-activity endpoints under "sale_customer_activity/" as static calls on
 * HttpClientService. Lookups by id or by customer use GET, date-ranged queries send a
 * Query2DateParameter body with PATCH, and writes post the activity and return an int. The
 * activity-type query has blocking and async forms that share one path and the same blank-type
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;


namespace APIAccess
{
    public class sale_customer_activity
    {
/// <summary>
/// Blocking read of one activity; GetAsync uses the same path.
/// </summary>
public static Model.sale_customer_activity Get(Guid aid)
        { 
            return HttpClientService.GetSync<Model.sale_customer_activity>(string.Format("sale_customer_activity/Get/{0}",aid)); 
        }

        public static async Task<Model.sale_customer_activity> GetAsync(Guid aid)
        { 
            return await HttpClientService.Get<Model.sale_customer_activity>(string.Format("sale_customer_activity/Get/{0}",aid)); 
        }
/// <summary>
/// Customer id goes in the path and the start and end dates in the body; GetByBranchDate follows
/// the same shape for a branch.
/// </summary>
public static async Task<IEnumerable<Model.sale_customer_activity>> GetByCustomerDate(Guid customerid, DateTime startDate, DateTime endDate)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_customer_activity>>(string.Format("sale_customer_activity/GetByCustomerDate/{0}",customerid), new Model.Query2DateParameter {startDate = startDate, endDate = endDate}); 
}

public static async Task<IEnumerable<Model.sale_customer_activity>> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
{ 
    return await HttpClientService.Patch<IEnumerable<Model.sale_customer_activity>>(string.Format("sale_customer_activity/GetByBranchDate/{0}",branchid), new Model.Query2DateParameter {startDate = startDate, endDate = endDate}); 
}

        public static IEnumerable<Model.sale_customer_activity> GetByBranchActivityTypeDate(Guid branchid, string atype, DateTime startDate, DateTime endDate)
        {
            // A null or empty atype becomes a single space so the path keeps its segment; without
            // it the path would contain an empty segment,
            // "GetByBranchActivityTypeDate//{branchid}".
            if ( string.IsNullOrEmpty(atype)) atype = " ";
                // atype is the first path segment and branchid the second, the reverse of the
                // parameter list; for example atype "visit" gives
                // ".../GetByBranchActivityTypeDate/visit/{branchid}".
                return HttpClientService.PatchSync<IEnumerable<Model.sale_customer_activity>>(string.Format("sale_customer_activity/GetByBranchActivityTypeDate/{0}/{1}",atype, branchid), new Model.Query2DateParameter {startDate = startDate, endDate = endDate}); 
        }


        public static async Task<IEnumerable<Model.sale_customer_activity>> GetByBranchActivityTypeDateAsync(Guid branchid, string atype, DateTime startDate, DateTime endDate) 
        {
            // Same blank-type rule as the blocking form, so both reach the identical path for the
            // same arguments.
            if ( string.IsNullOrEmpty(atype)) atype = " ";
                return await HttpClientService.Patch<IEnumerable<Model.sale_customer_activity>>(string.Format("sale_customer_activity/GetByBranchActivityTypeDate/{0}/{1}",atype, branchid), new Model.Query2DateParameter {startDate = startDate, endDate = endDate}); 
        }

public static async Task<IEnumerable<Model.sale_customer_activity>> GetByCustomer(Guid customerid)
{ 
    return await HttpClientService.Get<IEnumerable<Model.sale_customer_activity>>(string.Format("sale_customer_activity/GetByCustomer/{0}",customerid)); 
}


        public static async Task<int> Save(Model.sale_customer_activity param)
        {
            return await HttpClientService.Post<int>("sale_customer_activity/Save", param);
        }
        public static async Task<int> Insert(Model.sale_customer_activity param)
        {
            return await HttpClientService.Post<int>("sale_customer_activity/Insert", param);
        }
        public static async Task<int> Update(Model.sale_customer_activity param)
        {
            return await HttpClientService.Post<int>("sale_customer_activity/Update", param);
        }
        public static async Task<int> Delete(Model.sale_customer_activity param)
        {
            return await HttpClientService.Post<int>("sale_customer_activity/Delete", param);
        }

    }
}
