/*
 * Wraps the news feed routes under newfeed, newfeed_comment and newfeed_attachment. Reads use Get,
 * except the comment count query, which posts its parameter object, and plain writes use Post and
 * return an int. Saves that may carry files go through PostFormData with either a file-name array
 * or a name-to-stream dictionary. UploadNewfeedFile checks its inputs before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;

namespace APIAccess {
	public class newfeed {
		public async static Task<Model.newfeed> Get(Guid id) {
			return await APIAccess.Shared.HttpClientService.Get<Model.newfeed>(string.Format("newfeed/get/{0}", id));
		}
		public async static Task<IEnumerable<Model.newfeed>> Get() {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.newfeed>>("newfeed/get");
		}
		/// <summary>
		/// Paged read with skip and take placed in the route, so skip 20 and take 10 give
		/// newfeed/get/20/10. The reply is a newfeed_result, not a bare list.
		/// </summary>
		public async static Task<Model.newfeed_result> Get(int skip, int take) {
			return await APIAccess.Shared.HttpClientService.Get<Model.newfeed_result>(string.Format("newfeed/get/{0}/{1}", skip, take));
		}
		public async static Task<int> GetRowsCount() {
			return await APIAccess.Shared.HttpClientService.Get<int>("newfeed/getrowscount");
		}
		public async static Task<IEnumerable<Model.newfeed_comment>> GetCommentByNewFeed(Guid id) {
			return await APIAccess.Shared.HttpClientService.Get<IEnumerable<Model.newfeed_comment>>(string.Format("newfeed_comment/get/{0}", id));
		}
		public async static Task<IEnumerable<Model.newfeed_comment_count>> GetCommentCountByNewFeed(QueryIdsMarketplaceParameter param) {
			return await APIAccess.Shared.HttpClientService.Post<IEnumerable<Model.newfeed_comment_count>>("newfeed_comment/GetCommentCount", param);
		}
		/// <summary>
		/// Sends the feed as form data with an empty file-name array; the overload below sends a
		/// one-element array holding the given name instead.
		/// </summary>
		public async static Task<int> Save(Model.newfeed param) {
			return await APIAccess.Shared.HttpClientService.PostFormData<int>("newfeed/save", param, new string[0]);
		}
		public async static Task<string> UploadNewfeedFile(Guid newfeedid, char fileType, string fileName, System.IO.Stream fileData) {
			// A blank name or a null stream returns an empty string without making any request, so
			// the caller gets no error for a skipped upload.
			if (String.IsNullOrWhiteSpace(fileName) || fileData == null) return "";
			// The char is compared, as a one-character string, against each id in the accepted
			// attachment types. A miss throws before the extension check runs.
			if (!Model.variables._default_newfeed_attachment_filetype.Any(t => t.id == fileType.ToString())) throw new Exception(string.Format("'{0}' type of file is not accepted.", fileType));
			if (String.IsNullOrWhiteSpace(System.IO.Path.GetExtension(fileName))) throw new Exception("Please fill file extension of newfeed.");
			// Rewinds the stream so the upload starts from its first byte even if it was read
			// earlier; setting Position throws if the stream cannot seek.
			fileData.Position = 0;
			var fileDict = new Dictionary<string, System.IO.Stream> { { fileName, fileData } };
			var value = new Model.newfeed_upload_file { id = newfeedid, file_type = fileType };
			return await APIAccess.Shared.HttpClientService.PostFormData<string>("newfeed/UploadNewfeedFile", value, fileDict);
		}
		public async static Task<int> Save(Model.newfeed param, string fileName) {
			return await APIAccess.Shared.HttpClientService.PostFormData<int>("newfeed/save", param, new string[] { fileName });
		}
		public async static Task<int> SaveComment(Model.newfeed_comment param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("newfeed_comment/save", param);
		}
		public async static Task<int> SaveAttachment(Model.newfeed_attachment param, string fileName, System.IO.Stream fileData) {
			var fileDict = new Dictionary<string, System.IO.Stream> { { fileName, fileData } };
			return await APIAccess.Shared.HttpClientService.PostFormData<int>("newfeed_attachment/save", param, fileDict);
		}
		/// <summary>
		/// Posts to the same route with an empty dictionary, so only the attachment fields are
		/// sent.
		/// </summary>
		public async static Task<int> SaveAttachment(Model.newfeed_attachment param) {
			return await APIAccess.Shared.HttpClientService.PostFormData<int>("newfeed_attachment/save", param, new Dictionary<string, System.IO.Stream>());
		}
		public async static Task<int> Delete(Model.newfeed param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("newfeed/delete", param);
		}
		/// <summary>
		/// Only file_url is set on the newfeed that is sent; every other field keeps its default.
		/// </summary>
		public async static Task<int> DeleteFile(string fileUrl) {
			Model.newfeed param = new Model.newfeed { file_url = fileUrl };
			return await APIAccess.Shared.HttpClientService.Post<int>("newfeed/deletefile", param);
		}
		public async static Task<int> DeleteComment(Model.newfeed_comment param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("newfeed_comment/delete", param);
		}
		public async static Task<int> DeleteAttachment(Model.newfeed_attachment param) {
			return await APIAccess.Shared.HttpClientService.Post<int>("newfeed_attachment/delete", param);
		}
	}
}
