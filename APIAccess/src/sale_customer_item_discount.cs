/*
 * Typed client calls for customer item discount records, each mapping to one server route through
 * HttpClientService and returning the deserialized reply. Sync methods use GetSync and block the
 * caller, while async ones await Get or Patch. GetByPartation gets the row count, asks
 * Variables._get_partation how many partitions to use, then either loads everything in one request
 * or fires partition requests in batches of five. Those requests all append into one
 * caller-supplied list under a lock. Several methods share a cache_key Guid, sent in the route,
 * and ReleaseCache sends that same key to the release_cache route.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using Model;

namespace APIAccess
{
    public class sale_customer_item_discount
    {
        public static IEnumerable<Model.sale_customer_item_discount> Get()
        {
			return HttpClientService.GetSync<IEnumerable<Model.sale_customer_item_discount>>("sale_customer_item_discount/Get");
        }

        public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>("sale_customer_item_discount/Get");
		}

		/// <summary>
		/// Fills the caller's list instead of returning a new one. Items from different partitions
		/// are appended in whatever order their requests finish, so the result is not ordered by
		/// partition number.
		/// </summary>
		public static async Task GetByPartation(List<Model.sale_customer_item_discount> result)
		{
			// This is a blocking synchronous call made inside an async method, so the calling
			// thread waits for the count before any partition request starts.
			int totalRows = GetRowCount();
			int totalPartation = Variables._get_partation(totalRows);
			// Zero partitions means one unpartitioned request for the whole set. A negative count
			// skips the loop, starts no requests and leaves the list unchanged.
			if (totalPartation == 0)
			{
				result.AddRange(await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>("sale_customer_item_discount/Get"));
			}
			else
			{
				List<Task> tasks = new List<Task>();
				// Partitions are numbered from 1 in the route, so i + 1 is sent as the selected
				// partition.
				for (int i = 0; i < totalPartation; i++)
				{
					tasks.Add(GetByPartition(totalPartation, i + 1, result));
					// Caps concurrency at five requests. With 12 partitions, partitions 1 to 5 are
					// awaited, then 6 to 10, and 11 and 12 are left for the final wait below.
					if (tasks.Count == 5)
					{
						await Task.WhenAll(tasks);
						tasks = new List<Task>();
					}
				}
				// Awaits the last, partial batch, which holds fewer than five requests. Without it
				// those requests would still be running when the method returns.
				if (tasks.Count > 0) await Task.WhenAll(tasks);
			}
		}

		/// <summary>
		/// Requests one partition and appends it to the shared list. Several of these calls run at
		/// once against the same list.
		/// </summary>
		public static async Task GetByPartition(int total_partition, int select_partition, List<Model.sale_customer_item_discount> list)
		{
			var temp = await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByPartition/{total_partition}/{select_partition}");
			// List<T> is not thread-safe, and concurrent partition tasks append to the same
			// instance, so each AddRange is done under a lock on the list itself. Other code
			// touching the list during the load should take the same lock.
			lock (list)
			{
				list.AddRange(temp);
			}
		}

        /// <summary>
        /// Same partition request but keyed by cache_key, and it returns the partition instead of
        /// appending to a list.
        /// </summary>
        public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetByPartition(Guid cache_key, int total_partition, int select_partition)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByPartition/{cache_key}/{total_partition}/{select_partition}");
        }

        /// <summary>
        /// Deserializes the reply with ItemDiscountConverter rather than the default converter used
        /// by the other calls.
        /// </summary>
        public static async Task<List<Model.sale_customer_item_discount>> GetOptimizedByPartition(Guid cache_key, int total_partition, int select_partition)
        {
            return await HttpClientService.Get<List<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetOptimizedByPartition/{cache_key}/{total_partition}/{select_partition}", jsonConverter: new ItemDiscountConverter());
        }
        /// <summary>
        /// Fetches the whole set for a cache key in one request, deserialized with
        /// ItemDiscountConverter.
        /// </summary>
        public static async Task<List<Model.sale_customer_item_discount>> GetOptimizedByCacheKey(Guid cache_key)
        {
            return await HttpClientService.Get<List<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetOptimizedByCacheKey/{cache_key}", jsonConverter: new ItemDiscountConverter());
        }

		/// <summary>
		/// Branch-filtered partition fetch. It appends to a shared list under the same lock rule as
		/// GetByPartition.
		/// </summary>
		public static async Task GetByBranchAndPartition(Guid branchid, int total_partition, int select_partition, List<Model.sale_customer_item_discount> list)
		{
            var temp = await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByBranchAndPartition/{branchid}/{total_partition}/{select_partition}");
			lock (list)
			{
				list.AddRange(temp);
			}
		}

		public static int GetRowCount()
        {
			return HttpClientService.GetSync<int>("sale_customer_item_discount/GetRowCount");
        }

        /// <summary>
        /// The cache key and branch travel in the route, in that order.
        /// </summary>
        public static int GetRowCount(Guid cache_key, Guid branchid)
        {
            return HttpClientService.GetSync<int>($"sale_customer_item_discount/GetRowCount/{cache_key}/{branchid}");
        }

        public static async Task<int> GetRowCountAsync(Guid cache_key, Guid branchid)
        {
            return await HttpClientService.Get<int>($"sale_customer_item_discount/GetRowCount/{cache_key}/{branchid}");
        }

		/// <summary>
		/// The int returned is whatever the release_cache route replies with.
		/// </summary>
		public static async Task<int> ReleaseCache(Guid cache_key)
		{
			return await HttpClientService.Get<int>($"sale_customer_item_discount/release_cache/{cache_key}");
		}

		public static IEnumerable<Model.sale_customer_item_discount> GetByBranch(Guid branchid)
        {
			return HttpClientService.GetSync<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByBranch/{branchid}");
        }

        public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByBranch/{branchid}");
		}

		public static IEnumerable<Model.sale_customer_item_discount> GetByCustomer(Guid customerid)
		{
			return HttpClientService.GetSync<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByCustomer/{customerid}");
		}

		public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetByCustomerAsync(Guid customerid)
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByCustomer/{customerid}");
		}

		public static IEnumerable<Model.sale_customer_item_discount> GetByItemID(Guid itemid)
		{
			return HttpClientService.GetSync<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByItemID/{itemid}");
		}

		public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetByItemIDAsync(Guid itemid)
		{
			return await HttpClientService.Get<IEnumerable<Model.sale_customer_item_discount>>($"sale_customer_item_discount/GetByItemID/{itemid}");
		}

		/// <summary>
		/// Uses PATCH so the two Guid arrays travel in a request body instead of the route.
		/// </summary>
		public static async Task<IEnumerable<Model.sale_customer_item_discount>> GetByCustomerAndDiscountAsync(Guid[] customerids, Guid[] discountids)
		{
			return await HttpClientService.Patch<IEnumerable<Model.sale_customer_item_discount>>("sale_customer_item_discount/GetByCustomerAndDiscount", new QueryCustomerAndDiscount { customerids = customerids, discountids = discountids });
		}
	}
}
