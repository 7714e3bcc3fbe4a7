/*
 * Forwards each item_sub_group call to HttpClientService. Reads by sub group id, for all rows and
 * by branch each come as a GetSync-backed method returning the value and an Async twin returning a
 * Task on the same route; the marketplace list exists only as an async call. A dirty-date query
 * goes through Patch, and Save, MultiSave, Insert, Update and Delete post the object or collection
 * and return an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess {
	public class item_sub_group {
		public static Model.item_sub_group Get(Guid subgroupid) {
			return APIAccess.Shared.HttpClientService.GetSync<Model.item_sub_group>(string.Format("item_sub_group/get/{0}", subgroupid));
		}
		public async static Task<Model.item_sub_group> GetAsync(Guid subgroupid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.item_sub_group>(string.Format("item_sub_group/get/{0}", subgroupid));
		}

		public static IEnumerable<Model.item_sub_group> Get() {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_sub_group>>("item_sub_group/get");
		}
		public async static Task<IEnumerable<Model.item_sub_group>> GetAsync() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_sub_group>>("item_sub_group/get");
		}

		/// <summary>
		/// The branch id sits in the route, and no body is sent for this lookup.
		/// </summary>
		public static IEnumerable<Model.item_sub_group> GetByBranch(Guid branchid) {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_sub_group>>(string.Format("item_sub_group/GetByBranch/{0}", branchid));
		}
		public async static Task<IEnumerable<Model.item_sub_group>> GetByBranchAsync(Guid branchid) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_sub_group>>(string.Format("item_sub_group/GetByBranch/{0}", branchid));
		}
		/// <summary>
		/// Takes no parameters and, unlike the other list reads in this class, has no GetSync
		/// counterpart.
		/// </summary>
		public async static Task<IEnumerable<Model.item_sub_group>> GetMarketplaceSubGroup() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_sub_group>>("item_sub_group/GetMarketplaceSubGroup");
		}

		/// <summary>
		/// dirtyat goes in the body as Query1DateParameter.date, not in the route.
		/// </summary>
		public async static Task<IEnumerable<Model.item_sub_group>> GetByDirtyAt(DateTime dirtyat) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.item_sub_group>>("item_sub_group/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
		}
		public async static Task<int> Save(Model.item_sub_group param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_sub_group/Save", param);
		}
		/// <summary>
		/// Posts the full collection at once, while Save, Insert and Update each post a single row
		/// to their own route.
		/// </summary>
		public async static Task<int> MultiSave(IEnumerable<Model.item_sub_group> param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_sub_group/MultiSave", param);
		}
		public async static Task<int> Insert(Model.item_sub_group param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_sub_group/Insert", param);
		}
		public async static Task<int> Update(Model.item_sub_group param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_sub_group/Update", param);
		}
		public async static Task<int> Delete(Model.item_sub_group param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_sub_group/Delete", param);
		}
	}
}
