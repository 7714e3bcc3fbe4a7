/*
 * Typed client calls for discount records, each mapping to one sale_discount route through
 * HttpClientService. Lookups come in blocking GetSync and awaited Get forms. Writes POST the model
 * as the body and return the server's int reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_discount
    {
		public static Model.sale_discount Get(Guid discountid)
		{
			return HttpClientService.GetSync<Model.sale_discount>($"sale_discount/Get/{discountid}");
		}

		public static async Task<Model.sale_discount> GetAsync(Guid discountid)
		{
			return await HttpClientService.Get<Model.sale_discount>($"sale_discount/Get/{discountid}");
		}

		public static IEnumerable<Model.sale_discount> Get()
        {
			return HttpClientService.GetSync<IEnumerable<Model.sale_discount>>("sale_discount/Get");
        }

		public static async Task<IEnumerable<Model.sale_discount>> GetAsync()
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_discount>>("sale_discount/Get");
		}

		/// <summary>
		/// Sends the date in a Query1DateParameter body through PATCH, not in the route.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_discount>> GetByDirtyAt(DateTime dirtyat)
        {
			return await HttpClientService.Patch<IEnumerable<Model.sale_discount>>("sale_discount/GetByDirtyAt", new Query1DateParameter  {  date = dirtyat });
		}

		/// <summary>
		/// Save, Insert and Update post to separate routes with the same body. Which one a caller
		/// picks decides which server route handles the record.
		/// </summary>
		public static async Task<int> Save(Model.sale_discount param)
		{
			return await HttpClientService.Post<int>("sale_discount/Save",param);
		}

		/// <summary>
		/// Sends the whole collection in a single request rather than one request per discount.
		/// </summary>
		public static async Task<int> MultiSave(IEnumerable<Model.sale_discount> param)
		{
			return await HttpClientService.Post<int>("sale_discount/MultiSave", param);
		}

		public static async Task<int> Insert(Model.sale_discount param)
		{
			return await HttpClientService.Post<int>("sale_discount/Insert",param);
		}

		public static async Task<int> Update(Model.sale_discount param)
		{
			return await HttpClientService.Post<int>("sale_discount/Update", param);
		}

		public static async Task<int> Delete(Model.sale_discount param)
		{
			return await HttpClientService.Post<int>("sale_discount/Delete", param);
		}
	}
}
