/*
 * Wraps the log routes. Lookups by table name and object id use Get with both strings joined into
 * the path. Date-filtered queries send QueryLog, QueryLogDate or Query1DateParameter bodies
 * through Patch or PatchSync. GetRowCount and GetByPartition both take a log date, and the latter
 * also takes skip and take counts. DeleteAllData issues a Delete call with no body.
 */
using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess {
	public class log {
		/// <summary>
		/// tblname and objid are concatenated into the route as given; for example, tblname orders
		/// and objid 42 give log/get/orders/42.
		/// </summary>
		public static IEnumerable<Model.log> Get(string tblname, string objid) {
			return APIAccess.Shared.HttpClientService.GetSync<IEnumerable<Model.log>>("log/get/" + tblname + "/" + objid);
		}
		public async static Task<IEnumerable<Model.log>> GetAsync(string tblname, string objid) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.log>>("log/get/" + tblname + "/" + objid);
		}

		/// <summary>
		/// Single-date filter sent through PatchSync. GetBy2Date below sends a start and end date
		/// instead, and GetByDateAsync is the async twin on the same route.
		/// </summary>
		public static IEnumerable<Model.log> GetByDate(DateTime logdate, string tblname, string action, string userid) {
			return APIAccess.Shared.HttpClientService.PatchSync<IEnumerable<Model.log>>("log/getbydate", new QueryLog {
				logdate = logdate, 
				tblname = tblname, 
				action = action,
				userid = userid
			});
		}
		public static IEnumerable<Model.log> GetBy2Date(DateTime startDate, DateTime endDate, string tblname, string action, string userid) {
			return APIAccess.Shared.HttpClientService.PatchSync<IEnumerable<Model.log>>("log/getby2date", new QueryLogDate {
				startDate = startDate,
				endDate = endDate,
				tblname = tblname,
				action = action,
				userid = userid
			});
		}
		public async static Task<IEnumerable<Model.log>> GetByDateAsync(DateTime logdate, string tblname, string action, string userid) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.log>>("log/getbydate", new QueryLog {
				logdate = logdate,
				tblname = tblname,
				action = action,
				userid = userid
			});
		}
		public async static Task<int> GetRowCount(DateTime logdate) {
			return await APIAccess.Shared.HttpClientService.Patch<int>("log/GetRowCount", new Model.Query1DateParameter { date = logdate });
		}
		/// <summary>
		/// skip_count and take_count are passed through unchecked in a QueryLogPartition body,
		/// alongside the log date.
		/// </summary>
		public async static Task<IEnumerable<Model.log>> GetByPartition(DateTime logdate, int skip_count, int take_count) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.log>>("log/GetByPartition", new QueryLogPartition {
				logdate = logdate,
				skip_count = skip_count,
				take_count = take_count
			});
		}
		public async static Task<IEnumerable<Model.log>> GetData() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.log>>("log/GetData");
		}
		/// <summary>
		/// This overload returns one log for the object id appended to the path, rather than a
		/// list.
		/// </summary>
		public async static Task<Model.log> GetData(string objid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.log>("log/GetData/" + objid);
		}
		public async static Task<IEnumerable<Model.log>> GetDataByDate(DateTime datetime) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.log>>("log/GetDataByDate", new Model.Query1DateParameter { date = datetime });
		}
		public async static Task<int> DeleteAllData() {
			return await APIAccess.Shared.HttpClientService.Delete<int>("log/DeleteAllData");
		}
	}
}
