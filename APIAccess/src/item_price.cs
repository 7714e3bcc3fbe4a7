/*
 * Forwards each item_price call to HttpClientService as a relative route plus, where needed, a
 * request body, and returns the deserialized result. Most lookups come in pairs: a GetSync-backed
 * method that returns the value directly and an Async twin that returns a Task for the same route.
 * Date, id-list and id-pair queries go through Patch with a parameter object, and file exports
 * come back as raw bytes from SaveFile. Writes go through Post and return an int, or a decimal for
 * UpdatePrice.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;

namespace APIAccess {
	public class item_price {
		/// <summary>
		/// Single row by its row id, formatted into the route; GetByItem, by contrast, keys on the
		/// item id and returns a list.
		/// </summary>
		public async static Task<Model.item_price> Get(Guid rowid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.item_price>(string.Format("item_price/get/{0}", rowid));
		}
		public static IEnumerable<Model.item_price> Get() {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_price>>("item_price/get");
		}
		public async static Task<IEnumerable<Model.item_price>> GetAsync() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_price>>("item_price/get");
		}
		/// <summary>
		/// Hits the GetAllPriceByBranch route, which is a different route from GetByBranch below,
		/// though both take a branch id and share the result type.
		/// </summary>
		public static IEnumerable<Model.item_price> GetAllPriceByBranch(Guid branchid) {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_price>>(string.Format("item_price/GetAllPriceByBranch/{0}", branchid));
		}
		public async static Task<IEnumerable<Model.item_price>> GetAllPriceByBranchAsync(Guid branchid) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_price>>(string.Format("item_price/GetAllPriceByBranch/{0}", branchid));
		}
		public static IEnumerable<Model.item_price> GetByItem(Guid itemid) {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_price>>(string.Format("item_price/GetByItem/{0}", itemid));
		}
		public async static Task<IEnumerable<Model.item_price>> GetByItemAsync(Guid itemid) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_price>>(string.Format("item_price/GetByItem/{0}", itemid));
		}
		public async static Task<Model.item_price> GetByItemPriceId0(Guid itemid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.item_price>(string.Format("item_price/GetByItemPriceId0/{0}", itemid));
		}
		public static IEnumerable<Model.item_price> GetByBranch(Guid branchid) {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.item_price>>(string.Format("item_price/GetByBranch/{0}", branchid));
		}
		public async static Task<IEnumerable<Model.item_price>> GetByBranchAsync(Guid branchid) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.item_price>>(string.Format("item_price/GetByBranch/{0}", branchid));
		}
		/// <summary>
		/// With priceid null the route ends at the item id, as
		/// item_price/GetByItemAndPriceType/{itemid}; with priceid 3 it becomes
		/// item_price/GetByItemAndPriceType/{itemid}/3.
		/// </summary>
		public async static Task<Model.item_price> GetByItemAndPriceType(Guid itemid, int? priceid) {
			string routeParam = "";
			if (priceid != null) routeParam = "/" + priceid;
			return await APIAccess.Shared.HttpClientService.Get<Model.item_price>(string.Format("item_price/GetByItemAndPriceType/{0}{1}", itemid, routeParam));
		}
		public async static Task<int> BeSureLastCostPriceExist(Guid itemid) {
			return await APIAccess.Shared.HttpClientService.Get<int>(string.Format("item_price/BeSureLastCostPriceExist/{0}", itemid));
		}
		/// <summary>
		/// This method is not marked async, so the task from Patch is returned as is, with the id
		/// collection as the body.
		/// </summary>
		public static Task<IEnumerable<Model.item_price>> GetByItems(IEnumerable<Guid> itemids) {
			return APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.item_price>>("item_price/GetByItems", itemids);
		}
		public async static Task<IEnumerable<Model.item_price>> GetByDirtyAt(DateTime dirtyat) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.item_price>>("item_price/GetByDirtyAt", new Model.Query1DateParameter { date = dirtyat });
		}
		/// <summary>
		/// branchid and customerid travel as id1 and id2 of a Query2IdParameter, and id2 may be
		/// null. The extra MyJsonConverter is handed to Patch along with them.
		/// </summary>
		public async static Task<List<Model.item_price>> GetOptimizedAsync(Guid branchid, Guid? customerid) {
			return await APIAccess.Shared.HttpClientService.Patch<List<Model.item_price>>("item_price/GetOptimized", new Model.Query2IdParameter { id1 = branchid, id2 = customerid }, new APIAccess.Shared.MyJsonConverter<Model.item_price>());
		}
		public async static Task<List<Model.item_price>> GetForeignPricesAsync(Guid branchid) {
			return await APIAccess.Shared.HttpClientService.Patch<List<Model.item_price>>("item_price/GetForeignPrices", new Model.Query1IdParameter { id1 = branchid }, new APIAccess.Shared.MyJsonConverter<Model.item_price>());
		}
		/// <summary>
		/// GetJsonData and GetExcelData differ only in route; both return the bytes from SaveFile
		/// without parsing them.
		/// </summary>
		public async static Task<byte[]> GetJsonData() {
			return await APIAccess.Shared.HttpClientService.SaveFile("item_price/GetJsonData");
		}
		public async static Task<byte[]> GetExcelData() {
			return await APIAccess.Shared.HttpClientService.SaveFile("item_price/GetExcelData");
		}
		/// <summary>
		/// Unlike the other writes here, the reply is read as a decimal rather than an int.
		/// </summary>
		public async static Task<decimal> UpdatePrice(Model.item_price itemPrice) {
			return await APIAccess.Shared.HttpClientService.Post<decimal>("item_price/UpdatePrice", itemPrice);
		}
		public async static Task<int> Saves(Model.item_price[] param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_price/Saves", param);
		}
		public async static Task<int> Save(Model.item_price param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_price/Save", param);
		}
		public async static Task<int> Insert(Model.item_price param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_price/Insert", param);
		}
		public async static Task<int> Update(Model.item_price param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_price/Update", param);
		}
		public async static Task<int> Delete(Model.item_price param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("item_price/Delete", param);
		}
	}
}
