/*
 * Wraps the journal routes, and every method here is async. Reads by id, by ref id or for all rows
 * go through Get, and branch-and-date-range queries go through Patch. Save and Delete go through
 * Post and return an int.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess {
	public class journal {
		public async static Task<IEnumerable<Model.journal>> Get() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.journal>>("journal/Get");
		}
		public async static Task<Model.journal> Get(Guid journalid) {
			return await APIAccess.Shared.HttpClientService.Get<Model.journal>(string.Format("journal/Get/{0}", journalid));
		}
		public async static Task<Model.journal> GetByRefId(string ref_id) {
			return await APIAccess.Shared.HttpClientService.Get<Model.journal>("journal/GetByRefId/" + ref_id);
		}
		/// <summary>
		/// The branch segment is optional: with branchid null the route is journal/GetByBranchDate,
		/// otherwise journal/GetByBranchDate/{branchid}. The date pair always travels in the body.
		/// </summary>
		public async static Task<IEnumerable<Model.journal>> GetByBranchDate(Guid? branchid, Model.Query2DateParameter param) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.journal>>("journal/GetByBranchDate" + (branchid != null ? string.Format("/{0}", branchid) : ""), param);
		}
		/// <summary>
		/// Uses the same optional branch segment as above, on the GetJournalWithDetailByBranchDate
		/// route.
		/// </summary>
		public async static Task<IEnumerable<Model.journal>> GetJournalWithDetailByBranchDate(Guid? branchid, Model.Query2DateParameter param) {
			return await APIAccess.Shared.HttpClientService.Patch<IEnumerable<Model.journal>>("journal/GetJournalWithDetailByBranchDate" + (branchid != null ? string.Format("/{0}", branchid) : ""), param);
		}
		public async static Task<int> Save(Model.journal param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("journal/Save", param);
		}
		public async static Task<int> Delete(Model.journal param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("journal/Delete", param);
		}
	}
}
