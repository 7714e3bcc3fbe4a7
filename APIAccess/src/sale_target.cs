/*
 * Typed client calls for sale targets, their awarded customers and item results. Each method maps
 * to one sale_target route through HttpClientService. Ids go in the route for GET calls. Queries
 * with several or optional values use PATCH with a parameter object as the body. Writes POST a
 * model and return the server's int reply. Reads by id and the full list also have blocking
 * GetSync forms.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_target
    {
		public static Model.sale_target Get(Guid targetid)
		{
			return HttpClientService.GetSync<Model.sale_target>($"sale_target/Get/{targetid}");
		}
		public static async Task<Model.sale_target> GetAsync(Guid targetid)
		{
			return await HttpClientService.Get<Model.sale_target>($"sale_target/Get/{targetid}");
		}
		public static IEnumerable<Model.sale_target> Get()
        {
			return HttpClientService.GetSync<IEnumerable<Model.sale_target>>("sale_target/Get");
        }
        public static async Task<IEnumerable<Model.sale_target>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_target>>("sale_target/Get");
        }
        public static async Task<IEnumerable<Model.sale_target>> GetActiveAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_target>>($"sale_target/GetActive/{branchid}");
        }
        public static async Task<IEnumerable<Model.sale_target>> GetByBranch(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_target>>($"sale_target/GetByBranch/{branchid}");
        }
        /// <summary>
        /// Both the target limit and the branch are required route segments, in that order.
        /// </summary>
        public static async Task<IEnumerable<Model.sale_customer_amount>> GetAwardedCustomers(Guid targetlimitid,Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_customer_amount>>($"sale_target/GetAwardedCustomers/{targetlimitid}/{branchid}");
        }

        /// <summary>
        /// Uses PATCH because targetlimitid can be null, which a route segment cannot carry. A null
        /// limit is sent in the body as is. The bool sale_target flag is passed through unchanged.
        /// </summary>
        public static async Task<Model.sale_target_award> GetAwards(Guid customerid,Guid branchid,bool sale_target,Guid? targetlimitid)
        {
            return await HttpClientService.Patch<Model.sale_target_award>("sale_target/GetAwards",new QuerySaleTargetAwardParameter {customerid=customerid,branchid=branchid,sale_target=sale_target,targetlimitid=targetlimitid });
        }
        /// <summary>
        /// The caller builds the Query2DateParameter, and it is forwarded unchanged as the body.
        /// </summary>
        public static async Task<IEnumerable<Model.sale_target>> GetByBranchDate(Guid branchid, Query2DateParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.sale_target>>($"sale_target/GetByBranchDate/{branchid}",param);
        }
        public static async Task<IEnumerable<Model.sale_customer_amount>> GetAwardedCustomersByBranchDate(Guid branchid, Query2DateParameter param)
        {
            return await HttpClientService.Patch<IEnumerable<Model.sale_customer_amount>>($"sale_target/GetAwardedCustomersByBranchDate/{branchid}", param);
        }
        /// <summary>
        /// The target goes in the route. Paging, branch and sort settings travel in a
        /// QueryPagingParameter body, with branchid placed in id1.
        /// </summary>
        public static async Task<Model.sale_target_item_result> GetItemsByTarget(int rows_in_page, int page_no, Guid targetid, Guid? branchid, QuerySortInfo sort)
        {
            // sort is dereferenced here, so a null sort throws NullReferenceException before any
            // request is sent.
            var param = new QueryPagingParameter { rows_in_page=rows_in_page,page_no=page_no, id1 = branchid, order = sort.order, orderCol = sort.orderCol };
            return await HttpClientService.Patch<Model.sale_target_item_result>($"sale_target/GetItemsByTarget/{targetid}", param);
        }
        public async static Task<IEnumerable<Model.sale_target>> GetByDirtyAt(DateTime dirtyat)
		{
			return await HttpClientService.Patch<IEnumerable<Model.sale_target>>("sale_target/GetByDirtyAt", new Query1DateParameter  {  date=dirtyat});
		}

		public static async Task<int> Save(Model.sale_target param)
		{
			return await HttpClientService.Post<int>("sale_target/Save",param);
		}

		public static async Task<int> MultiSave(IEnumerable<Model.sale_target> param)
		{
			return await HttpClientService.Post<int>("sale_target/MultiSave", param);
		}

		public static async Task<int> Insert(Model.sale_target param)
		{
			return await HttpClientService.Post<int>("sale_target/Insert",param);
		}

		public static async Task<int> Update(Model.sale_target param)
		{
			return await HttpClientService.Post<int>("sale_target/Update", param);
		}

        /// <summary>
        /// Takes a detail model rather than a target, posting only that detail to the sale_target
        /// DeleteDetail route.
        /// </summary>
        public static async Task<int> DeleteDetail(Model.sale_target_detail param)
        {
            return await HttpClientService.Post<int>("sale_target/DeleteDetail", param);
        }

        public static async Task<int> Delete(Model.sale_target param)
		{
			return await HttpClientService.Post<int>("sale_target/Delete", param);
		}
	}


}
