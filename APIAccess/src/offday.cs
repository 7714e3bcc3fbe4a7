/*
 * Wraps the offday routes. All rows come through a GetSync-backed Get and an async twin, and
 * changes since a date come through Patch. Save, MultiSave and Delete go through Post and return
 * an int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess {
	public class offday {
		public static IEnumerable<Model.offday> Get() {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.offday>>("offday/Get");
		}
		public async static Task<IEnumerable<Model.offday>> GetAsync() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.offday>>("offday/Get");
		}
		/// <summary>
		/// dirtyat goes in the body as Query1DateParameter.date rather than in the route.
		/// </summary>
		public async static Task<IEnumerable<Model.offday>> GetByDirtyAt(DateTime dirtyat) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.offday>>("offday/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
		}
		public async static Task<int> Save(Model.offday param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("offday/Save", param);
		}
		/// <summary>
		/// The whole collection is posted in one request.
		/// </summary>
		public async static Task<int> MultiSave(IEnumerable<Model.offday> param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("offday/MultiSave", param);
		}
		public async static Task<int> Delete(Model.offday param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("offday/Delete", param);
		}
	}
}
