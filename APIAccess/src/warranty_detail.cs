/*
 * Static client for the warranty_detail service routes. Each method builds a route under
 * "warranty_detail/" and awaits HttpClientService, which returns the reply as the declared type.
 * Lookups by one or two keys use GET with the ids in the path, while the id-list query sends a
 * body with PATCH. Writes POST the object and return the service's int reply.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using APIAccess.Shared;



namespace APIAccess
{
    public class warranty_detail
	{
		public static async Task<Model.warranty_detail> Get(Guid warrantydetailid)
		{
			return await HttpClientService.Get<Model.warranty_detail>($"warranty_detail/Get/{warrantydetailid}");
		}
		public static async Task<IEnumerable<Model.warranty_detail>> Get()
		{
			return await HttpClientService.Get<IEnumerable<Model.warranty_detail>>($"warranty_detail/Get");
		}

		/// <summary>
		/// Branch id and then item id go in the path; GetByBranchItemGroup below takes a group id
		/// in the second slot instead.
		/// </summary>
		public static async Task<IEnumerable<Model.warranty_detail>> GetByBranchItem(Guid branchid, Guid itemid)
		{
			return await HttpClientService.Get<IEnumerable<Model.warranty_detail>>($"warranty_detail/GetByBranchItem/{branchid}/{itemid}");
		}

		public static async Task<IEnumerable<Model.warranty_detail>> GetByBranchItemGroup(Guid branchid, Guid groupid)
		{
			return await HttpClientService.Get<IEnumerable<Model.warranty_detail>>($"warranty_detail/GetByBranchItemGroup/{branchid}/{groupid}");
		}

        public static async Task<IEnumerable<Model.warranty_detail>> GetByWarrantyId(Guid warrantyid)
        {
            return await HttpClientService.Get<IEnumerable<Model.warranty_detail>>($"warranty_detail/GetByWarrantyId/{warrantyid}");
        }

        /// <summary>
        /// The ids are copied into an array for the QueryGuidsParameter body, which reads the
        /// sequence once. A null sequence makes ToArray throw ArgumentNullException.
        /// </summary>
        public static async Task<IEnumerable<Model.warranty_detail>> GetByWarrantyIds(IEnumerable<Guid> warrantyIds)
        {
            var q = new Model.QueryGuidsParameter() { ids = warrantyIds.ToArray() };
            return await HttpClientService.Patch<IEnumerable<Model.warranty_detail>>($"warranty_detail/GetByWarrantyIds", q);
        }

		public static async Task<int> Save(Model.warranty_detail param)
		{
			return await HttpClientService.Post<int>($"warranty_detail/Save", param);
		}

		public static async Task<int> Insert(Model.warranty_detail param)
		{
			return await HttpClientService.Post<int>($"warranty_detail/Insert", param);
		}

		public static async Task<int> Update(Model.warranty_detail param)
		{
			return await HttpClientService.Post<int>($"warranty_detail/Update", param);
		}

        /// <summary>
        /// Takes a Model.warranty, not a warranty_detail, and posts it to the UpdateUrlPdf route
        /// under warranty_detail.
        /// </summary>
        public static async Task<int> UpdateUrlPdf(Model.warranty param)
        {
            return await HttpClientService.Post<int>($"warranty_detail/UpdateUrlPdf", param);
        }

        public static async Task<int> Delete(Model.warranty_detail param)
		{
			return await HttpClientService.Post<int>($"warranty_detail/Delete", param);
		}
	}

	
}
