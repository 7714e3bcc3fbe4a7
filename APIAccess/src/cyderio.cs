/*
 * Static wrappers that reach the cyderio customer shopping endpoints through the shared
 * HttpClientService. Three methods post a query parameter object and return the typed result as
 * given, while GetCustomerInfo builds a GET route from the mobile number and unwraps a response
 * envelope.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;

namespace APIAccess {
	public class cyderio {
		public async static Task<CustomerShopSummaryResult> GetCustomerShopSummary(QueryPhoneParameter param) {
			return await APIAccess.Shared.HttpClientService.Post<CustomerShopSummaryResult>("cyderio/GetCustomerShopSummary", param);
		}
		public async static Task<CustomerShopListResult> GetCustomerShopList(Query2DatePhoneParameter param) {
			return await APIAccess.Shared.HttpClientService.Post<CustomerShopListResult>("cyderio/GetCustomerShopList", param);
		}
		public async static Task<CustomerShopDetailResult> GetCustomerShopDetail(QueryInvoiceNumberParameter param) {
			return await APIAccess.Shared.HttpClientService.Post<CustomerShopDetailResult>("cyderio/GetCustomerShopDetail", param);
		}
		public async static Task<Model.sale_customer> GetCustomerInfo(string mobile) {
			// The reply is wrapped in CydeRioResponseData; only ResponseCode "1" counts as
			// success.
			var result = await APIAccess.Shared.HttpClientService.Get<CydeRioResponseData<Model.sale_customer>>("cyderio/GetCustomerInfo/" + mobile);
			// Any other code returns null, so a caller cannot tell a rejected lookup apart from a
			// success whose Data is null.
			if (result.ResponseCode != "1") return null;
			return result.Data;
		}
	}
}
