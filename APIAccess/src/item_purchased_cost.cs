/*
 * Wraps the item_purchased_cost routes. Reads by item id or for all rows come as a GetSync-backed
 * call and an Async twin on the same route. A dirty-date query goes through Patch, and Save,
 * MultiSave and Delete go through Post and return an int.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess {
	public class item_purchased_cost {
		/// <summary>
		/// The item id is the only key in the route, and a single object comes back.
		/// </summary>
		public static Model.item_purchased_cost Get(Guid itemid) {
			return APIAccess.Shared.HttpClientService.GetSync<Model.item_purchased_cost>(string.Format("item_purchased_cost/get/{0}", itemid));
		}
		public async static Task<Model.item_purchased_cost> GetAsync(Guid itemid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.item_purchased_cost>(string.Format("item_purchased_cost/get/{0}", itemid));
		}

		public static IEnumerable<Model.item_purchased_cost> Get() {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_purchased_cost>>("item_purchased_cost/get");
		}
		public async static Task<IEnumerable<Model.item_purchased_cost>> GetAsync() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_purchased_cost>>("item_purchased_cost/get");
		}

		/// <summary>
		/// The date is wrapped in a Query1DateParameter body, the same shape the other tables use
		/// for their GetByDirtyAt calls.
		/// </summary>
		public async static Task<IEnumerable<Model.item_purchased_cost>> GetByDirtyAt(DateTime dirtyat) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.item_purchased_cost>>("item_purchased_cost/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
		}
		public async static Task<int> Save(Model.item_purchased_cost param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_purchased_cost/Save", param);
		}
		/// <summary>
		/// MultiSave sends the whole collection in one Post.
		/// </summary>
		public async static Task<int> MultiSave(IEnumerable<Model.item_purchased_cost> param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_purchased_cost/MultiSave", param);
		}
		public async static Task<int> Delete(Model.item_purchased_cost param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_purchased_cost/Delete", param);
		}
	}
}
