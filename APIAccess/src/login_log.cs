/*
 * Reads login logs for a given date, with a direct PatchSync version and an async Patch version.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;

namespace APIAccess {
	public class login_log {
		/// <summary>
		/// userType is the whole route segment after login_log/, so admin gives login_log/admin.
		/// </summary>
		public static IEnumerable<Model.login_log> GetByDate(string userType, DateTime date) {
			return APIAccess.Shared.HttpClientService.PatchSync<IEnumerable<Model.login_log>>("login_log/" + userType, new Model.Query1DateParameter { date = date });
		}
		public async static Task<IEnumerable<Model.login_log>> GetByDateAsync(string userType, DateTime date) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.login_log>>("login_log/" + userType, new Model.Query1DateParameter { date = date });
		}
	}
}
