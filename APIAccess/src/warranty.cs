/*
 * Static client for the warranty service routes. Each call goes to HttpClientService, which
 * returns the reply as the declared type. Several queries come in pairs: a blocking form uses
 * GetSync or PatchSync, and an Async form uses the awaitable call with the same route and body, so
 * both return the same data. Date ranges travel as a parameter object in a PATCH body, while the
 * ids that set the scope stay in the URL. Writes POST the whole warranty and return the service's
 * int reply.
 */
using Model;
using static Model.report;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;



namespace APIAccess
{
    public class warranty
	{
		/// <summary>
		/// Blocking read by id; GetAsync below is the awaitable form of the same GET.
		/// </summary>
		public static Model.warranty Get(Guid warrantyid)
		{
			return HttpClientService.GetSync<Model.warranty>($"warranty/Get/{warrantyid}");
		}

		public static async Task<Model.warranty> GetAsync(Guid warrantyid)
		{
			return await HttpClientService.Get<Model.warranty>($"warranty/Get/{warrantyid}");
		}
		public static async Task<IEnumerable<Model.warranty>> Get()
		{
			return await HttpClientService.Get<IEnumerable<Model.warranty>>($"warranty/Get");
		}
		public static async Task<IEnumerable<Model.warranty>> GetByBranch(Guid branchid)
		{
			return await HttpClientService.Get<IEnumerable<Model.warranty>>($"warranty/GetByBranch/{branchid}");
		}
        /// <summary>
        /// Returns quantity rows per item, not warranties. The sale person id and branch id are
        /// path segments in that order, and the date range is in the body.
        /// </summary>
        public static async Task<IEnumerable<Model.item_quantity>> GetQtySummaryBySalePersonBranch(Guid salepersonid, Guid branchid, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.item_quantity>>($"warranty/GetQtySummaryBySalePersonBranch/{salepersonid}/{branchid}", q);
        }
        /// <summary>
        /// Blocks the calling thread until the reply arrives; GetByBranchDateAsync below sends the
        /// same request without blocking.
        /// </summary>
        public static IEnumerable<Model.warranty> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
			var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
			return HttpClientService.PatchSync<IEnumerable<Model.warranty>>($"warranty/GetByBranchDate/{branchid}", q);
		}
        public static async Task<IEnumerable<Model.warranty>> GetByBranchDateAsync(Guid branchid, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warranty>>($"warranty/GetByBranchDate/{branchid}", q);
        }


        /// <summary>
        /// The optional branch id travels in the body as id next to the dates, so the path holds no
        /// id. The reply is one picking_item object, not a list.
        /// </summary>
        public static async Task<picking_item> GetWarrantyItemByDate(DateTime startDate, DateTime endDate, Guid? branchid)
        {
            var q = new Model.Query2DateGuidParameter() { startDate = startDate, endDate = endDate, id = branchid };
            return await HttpClientService.Patch<picking_item>($"warranty/GetWarrantyItemByDate", q);
        }

        /// <summary>
        /// Customer id and then branch id go in the path; this is the blocking form of
        /// GetByCustomerBranchDateAsync.
        /// </summary>
        public static IEnumerable<Model.warranty> GetByCustomerBranchDate(Guid customerid, Guid branchid, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return HttpClientService.PatchSync<IEnumerable<Model.warranty>>($"warranty/GetByCustomerBranchDate/{customerid}/{branchid}", q);
        }
        public static async Task<IEnumerable<Model.warranty>> GetByCustomerBranchDateAsync(Guid customerid, Guid branchid, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warranty>>($"warranty/GetByCustomerBranchDate/{customerid}/{branchid}", q);
        }
		/// <summary>
		/// Every filter, including the optional route id, goes in the Query2DateBranchParameter
		/// body, so the URL holds no ids.
		/// </summary>
		public static IEnumerable<Model.warranty> GetByRouteBranchDate(Guid? routeid, Guid branchid, DateTime startDate, DateTime endDate)
		{
			var q = new Model.Query2DateBranchParameter() { routeid = routeid, branchid = branchid, startDate = startDate, endDate = endDate };
			return HttpClientService.PatchSync<IEnumerable<Model.warranty>>($"warranty/GetByRouteBranchDate", q);
		}
        public static async Task<IEnumerable<Model.warranty>> GetByRouteBranchDateAsync(Guid? routeid, Guid branchid, DateTime startDate, DateTime endDate)
        {
			var q = new Model.Query2DateBranchParameter() { routeid = routeid, branchid = branchid, startDate = startDate, endDate = endDate };
			return await HttpClientService.Patch<IEnumerable<Model.warranty>>($"warranty/GetByRouteBranchDate", q);
		}
        /// <summary>
        /// Unlike GetByRouteDate, this has no date range and uses a plain GET.
        /// </summary>
        public static async Task<IEnumerable<Model.warranty>> GetByRoute(Guid routeid)
        {
            return await HttpClientService.Get<IEnumerable<Model.warranty>>($"warranty/GetByRoute/{routeid}");
        }
        public static async Task<IEnumerable<Model.warranty>> GetByRouteDate(Guid routeid, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warranty>>($"warranty/GetByRouteDate/{routeid}", q);
        }

        public static async Task<int> Save(Model.warranty param)
		{
			return await HttpClientService.Post<int>($"warranty/Save", param);
		}

		public static async Task<int> Insert(Model.warranty param)
		{
			return await HttpClientService.Post<int>($"warranty/Insert", param);
		}

		public static async Task<int> Update(Model.warranty param)
		{
			return await HttpClientService.Post<int>($"warranty/Update", param);
		}


        /// <summary>
        /// Posts the whole warranty to the UpdateUrlPdf route, which is a separate route from
        /// Update.
        /// </summary>
        public static async Task<int> UpdateUrlPdf(Model.warranty param)
        {
            return await HttpClientService.Post<int>($"warranty/UpdateUrlPdf", param);
        }
        public static async Task<int> Delete(Model.warranty param)
		{
			return await HttpClientService.Post<int>($"warranty/Delete", param);
		}
	}

	
}
