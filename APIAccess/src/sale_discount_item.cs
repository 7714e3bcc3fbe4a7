/*
 * Typed client calls for discount item records. Every method here is async and maps to one
 * sale_discount_item route through HttpClientService. The single-record and full-list reads use
 * GET. Lookups by several discount ids POST a Guid array body, and the date query uses PATCH.
 * Writes POST the model or an array and return the server's int reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_discount_item
    {

		public static async Task<Model.sale_discount_item> Get(Guid discountitemid)
		{
			return await HttpClientService.Get<Model.sale_discount_item>($"sale_discount_item/Get/{discountitemid}");
		}

		public static async Task<IEnumerable<Model.sale_discount_item>> Get()
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_discount_item>>("sale_discount_item/Get");
		}

		/// <summary>
		/// Single discount id version, with the id placed in the route.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_discount_item>> GetByDiscountID(Guid discountid)
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_discount_item>>($"sale_discount_item/GetByDiscountID/{discountid}");
		}

		/// <summary>
		/// Same route name as the single-id overload, but the ids go in a POST body, so one request
		/// covers many discounts.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_discount_item>> GetByDiscountID(Guid[] discountitemid)
		{
			return await HttpClientService.Post<IEnumerable<Model.sale_discount_item>>("sale_discount_item/GetByDiscountID", discountitemid);
		}

		public static async Task<IEnumerable<Model.sale_discount_item>> GetByDirtyAt(DateTime dirtyat)
		{
			return await HttpClientService.Patch<IEnumerable<Model.sale_discount_item>>("sale_discount_item/GetByDirtyAt", new Query1DateParameter { date = dirtyat });
		}

		public static async Task<int> Save(Model.sale_discount_item param)
        {
            return await HttpClientService.Post<int>("sale_discount_item/Save", param);
        }

        /// <summary>
        /// The array overload posts to the Saves route, not Save, sending all items in one request.
        /// </summary>
        public static async Task<int> Save(Model.sale_discount_item[] objects)
        {
            return await HttpClientService.Post<int>("sale_discount_item/Saves", objects);
        }

        /// <summary>
        /// Posts to its own SaveSingleLine route with the same body as Save, so the server handles
        /// the two routes separately.
        /// </summary>
        public static async Task<int> SaveSingleLine(Model.sale_discount_item param)
        {
            return await HttpClientService.Post<int>("sale_discount_item/SaveSingleLine", param);
        }

        public static async Task<int> Insert(Model.sale_discount_item param)
        {
            return await HttpClientService.Post<int>("sale_discount_item/Insert", param);
        }

        public static async Task<int> Update(Model.sale_discount_item param)
        {
            return await HttpClientService.Post<int>("sale_discount_item/Update", param);
        }

        public static async Task<int> Delete(Model.sale_discount_item param)
        {
            return await HttpClientService.Post<int>("sale_discount_item/Delete", param);
        }
	}
}
