/*
 * Static client for the warehouse service. Each method builds a route under "warehouse/" and
 * passes it to HttpClientService, which sends the request and turns the reply into the declared
 * return type. Reads by id and the full list each have a blocking form that uses GetSync and an
 * awaitable form on the same route.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;



namespace APIAccess
{
    public class warehouse
	{
		public static Model.warehouse Get(Guid warehouseid)
		{
			return HttpClientService.GetSync<Model.warehouse>($"warehouse/Get/{warehouseid}");
		}

		public static async Task<Model.warehouse> GetAsync(Guid warehouseid)
		{
			return await HttpClientService.Get<Model.warehouse>($"warehouse/Get/{warehouseid}");
		}

		public static IEnumerable<Model.warehouse> Get()
		{
			return HttpClientService.GetSync<IEnumerable<Model.warehouse>>($"warehouse/Get");
		}

		public static async Task<IEnumerable<Model.warehouse>> GetAsync()
		{
			return await HttpClientService.Get<IEnumerable<Model.warehouse>>($"warehouse/Get");
		}
		public static async Task<IEnumerable<Model.warehouse>> GetByBranch(Guid branchid)
		{
			return await HttpClientService.Get<IEnumerable<Model.warehouse>>($"warehouse/GetByBranch/{branchid}");
		}
		/// <summary>
		/// Both ids become path segments, branch id first and then rowid.
		/// </summary>
		public static async Task<IEnumerable<Model.warehouse>> GetByBranchAndUser(Guid branchid, Guid rowid)
		{
			return await HttpClientService.Get<IEnumerable<Model.warehouse>>($"warehouse/GetByBranchAndUser/{branchid}/{rowid}");
		}
		/// <summary>
		/// The timestamp goes in a Query1DateParameter body sent with PATCH, not in the URL as the
		/// ids do in the reads above.
		/// </summary>
		public static async Task<IEnumerable<Model.warehouse>> GetByDirtyAt(DateTime dirtyat)
		{
			var q = new Model.Query1DateParameter() { date = dirtyat };
			return await HttpClientService.Patch<IEnumerable<Model.warehouse>>($"warehouse/GetByDirtyAt", q);
		}

		/// <summary>
		/// Save, MultiSave, Insert, Update and Delete POST the entity as the body (MultiSave posts
		/// the whole collection) and return the int the service sends back.
		/// </summary>
		public static async Task<int> Save(Model.warehouse param)
		{
			return await HttpClientService.Post<int>($"warehouse/Save", param);
		}

        public static async Task<int> MultiSave(IEnumerable<Model.warehouse> param)
        {
            return await HttpClientService.Post<int>($"warehouse/MultiSave", param);
        }

        public static async Task<int> Insert(Model.warehouse param)
		{
			return await HttpClientService.Post<int>($"warehouse/Insert", param);
		}

		public static async Task<int> Update(Model.warehouse param)
		{
			return await HttpClientService.Post<int>($"warehouse/Update", param);
		}

		public static async Task<int> Delete(Model.warehouse param)
		{
			return await HttpClientService.Post<int>($"warehouse/Delete", param);
		}
	}

	
}
