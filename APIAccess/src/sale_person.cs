/*
 * Typed client calls for sales person records, each mapping to one sale_person route through
 * HttpClientService. Reads by id and the full list come in blocking GetSync and awaited forms.
 * Branch, commission and date queries are async only. Writes POST the model and return the
 * server's int reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_person
    {
		public static Model.sale_person Get(Guid salepersonid)
		{
			return HttpClientService.GetSync<Model.sale_person>($"sale_person/Get/{salepersonid}");
		}

		public static async Task<Model.sale_person> GetAsync(Guid salepersonid)
		{
			return await HttpClientService.Get<Model.sale_person>($"sale_person/Get/{salepersonid}");
		}

		public static IEnumerable<Model.sale_person> Get()
        {
			return HttpClientService.GetSync<IEnumerable<Model.sale_person>>("sale_person/Get");
        }

		public static async Task<IEnumerable<Model.sale_person>> GetAsync()
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_person>>("sale_person/Get");
		}


        /// <summary>
        /// Uses the same Get route as the Guid lookup, but ref_id is joined as raw text without
        /// escaping. A value containing '/' or '?' would change the requested path.
        /// </summary>
        public static async Task<Model.sale_person> GetByNaturalID(string ref_id)
        {
            return await HttpClientService.Get<Model.sale_person>("sale_person/Get/" + ref_id);
        }

        public static async Task<IEnumerable<Model.sale_person>> GetByBranch(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_person>>($"sale_person/GetByBranch/{branchid}");
        }
        /// <summary>
        /// Returns only Guids for the person, not full records.
        /// </summary>
        public static async Task<IEnumerable<Guid>> GetCommissionId(Guid salepersonid)
        {
            return await HttpClientService.Get<IEnumerable<Guid>>($"sale_person/GetCommissionId/{salepersonid}");
        }


		/// <summary>
		/// The date goes in a Query1DateParameter body through PATCH.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_person>> GetByDirtyAt(DateTime dirtyat)
        {
			return await HttpClientService.Patch<IEnumerable<Model.sale_person>>("sale_person/GetByDirtyAt", new Query1DateParameter  {  date = dirtyat });
		}

		public static async Task<int> Save(Model.sale_person param)
		{
			return await HttpClientService.Post<int>("sale_person/Save",param);
		}

		/// <summary>
		/// Sends all persons in one request.
		/// </summary>
		public static async Task<int> MultiSave(IEnumerable<Model.sale_person> param)
		{
			return await HttpClientService.Post<int>("sale_person/MultiSave", param);
		}

		public static async Task<int> Insert(Model.sale_person param)
		{
			return await HttpClientService.Post<int>("sale_person/Insert",param);
		}

		public static async Task<int> Update(Model.sale_person param)
		{
			return await HttpClientService.Post<int>("sale_person/Update", param);
		}

		public static async Task<int> Delete(Model.sale_person param)
		{
			return await HttpClientService.Post<int>("sale_person/Delete", param);
		}
	}

}
