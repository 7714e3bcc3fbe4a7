/*
 * Typed client calls for sale point transfer records, each mapping to one sale_point_transfer
 * route through HttpClientService. Reads by id come in blocking and awaited forms, while the list,
 * date-range and write calls are async. Writes POST the model and return the server's int reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_point_transfer
    {
		public static Model.sale_point_transfer Get(Guid sptid)
		{
			return HttpClientService.GetSync<Model.sale_point_transfer>($"sale_point_transfer/Get/{sptid}");
		}

		public static async Task<Model.sale_point_transfer> GetAsync(Guid sptid)
		{
			return await HttpClientService.Get<Model.sale_point_transfer>($"sale_point_transfer/Get/{sptid}");
		}

		/// <summary>
		/// Unlike the single-record Get, the full list has only an async form.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_point_transfer>> Get()
        {
			return await HttpClientService.Get<IEnumerable<Model.sale_point_transfer>>("sale_point_transfer/Get");
		}

		/// <summary>
		/// The branch goes in the route, and the start and end dates go in a Query2DateParameter
		/// body through PATCH.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_point_transfer>> GetByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
		{
			return await HttpClientService.Patch<IEnumerable<Model.sale_point_transfer>>($"sale_point_transfer/GetByBranchDate/{branchid}", new Query2DateParameter { startDate = startDate, endDate = endDate });
		}

		public static async Task<int> Save(Model.sale_point_transfer param)
		{
			return await HttpClientService.Post<int>("sale_point_transfer/Save",param);
		}

		public static async Task<int> Insert(Model.sale_point_transfer param)
		{
			return await HttpClientService.Post<int>("sale_point_transfer/Insert",param);
		}

		public static async Task<int> Update(Model.sale_point_transfer param)
		{
			return await HttpClientService.Post<int>("sale_point_transfer/Update", param);
		}

		public static async Task<int> Delete(Model.sale_point_transfer param)
		{
			return await HttpClientService.Post<int>("sale_point_transfer/Delete", param);
		}
	}
}
