/*
 * Wraps the server's Seller endpoints as static async calls. Plain lists are GETs ending in a new
 * Guid. Lookups by code or endpoint, existence checks and all writes send a parameter object in
 * the body. Several methods unwrap the reply: the list and paging calls return
 * ResponseData.Result, the checks return the value under the result key, and GetAppId turns Result
 * into a string. The write methods return ResponseData as received.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Seller
    {
        public static async Task<LicenseModel.ResponseData> Login(LicenseModel.SellerLogin param)
        {
            var url = "Seller/login";
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }

        public static async Task<IEnumerable<LicenseModel.Seller>> Get()
        {
            var url = "Seller/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.Seller>>(url);

        }

        public static async Task<IEnumerable<LicenseModel.Seller>> GetByMarketplace()
        {
            var url = "Seller/byMarketplace/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.Seller>>(url);

        }

        public static async Task<LicenseModel.Seller> GetBySellerCode(string sellerCode)
        {
            var url = "Seller/BySellerCode";
            var param = new LicenseModel.SellerCodeParam()
            {
                SellerCode = sellerCode
            };
            // This lookup uses PATCH, not GET or POST, and sends the seller code in the body.
            return await HttpClientService.PatchAsync<LicenseModel.Seller>(url, param);
        }

        public static async Task<LicenseModel.Seller> GetByAPIEndPoint(string endPoint)
        {
            var url = "Seller/ByApiEndPoint";
            var param = new LicenseModel.ApiEndPorintParam()
            {
                ApiEndPoint = endPoint
            };
            return await HttpClientService.PostAsync<LicenseModel.Seller>(url, param);
        }

        public static async Task<IEnumerable<LicenseModel.Seller>> Get(LicenseModel.SellerParam param)
        {
            var url = "Seller/sellerList/";                        
            // The server wraps the list in ResponseData<T>. Only Result is returned, so any status
            // or message in the wrapper is discarded, and a null reply throws here.
            var result = await HttpClientService.PostAsync<LicenseModel.ResponseData<IEnumerable<LicenseModel.Seller>>>(url, param);
            return result.Result;
        }

        public static async Task<LicenseModel.SellerResult> GetPaging(LicenseModel.SellerParam param)
        {
            var url = "Seller/paging/";
            // Unwraps in the same way as Get(SellerParam), but Result here is a SellerResult.
            var result = await HttpClientService.PostAsync<LicenseModel.ResponseData<LicenseModel.SellerResult>>(url, param);
            return result.Result;
        }

        public static async Task<IEnumerable<LicenseModel.Seller>> GetByBuyerId(Guid buyerId)
        {
            // The interpolated literal only inserts the word Seller, giving
            // Seller/byBuyerId/<buyerId>/<new Guid>.
            var url = $"{"Seller"}/byBuyerId/{buyerId}/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.Seller>>(url);
        }

        public static async Task<bool> IsExistsSeller(string sellerCode)
        {
            var url = "Seller/checkSellerExist";
            // The seller code goes through the QueryStringParam constructor. The reply must
            // contain a result key or the indexer throws KeyNotFoundException; the same applies to
            // the two endpoint checks below.
            var param = new QueryStringParam(sellerCode);
            var result = await HttpClientService.PostAsync<Dictionary<string, bool>>(url, param);
            return result["result"];
        }

        public static async Task<bool> IsExistsAPIEndPoint(string endPoint)
        {
            var url = "Seller/checkAPIEndPointExist";
            var param = new QueryEndPointParam(endPoint);
            var result = await HttpClientService.PostAsync<Dictionary<string, bool>>(url, param);
            return result["result"];
        }

        public static async Task<bool> IsAPIEndPointDuplicate(string sellerCode, string endPoint)
        {
            var url = "Seller/checkAPIEndPointDuplicate";
            // The duplicate check sends the seller code together with the endpoint, whereas
            // IsExistsAPIEndPoint sends the endpoint alone.
            var param = new QueryCheckEndPointParam(sellerCode, endPoint);
            var result = await HttpClientService.PostAsync<Dictionary<string, bool>>(url, param);
            return result["result"];
        }

        public static async Task<string> GetAppId(string endPoint)
        {
            var url = "Seller/GetAppId";
            var param = new LicenseModel.ApiEndPorintParam()
            {
                ApiEndPoint = endPoint
            };            
            var result = await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
            // Result is converted with ToString. The null-conditional yields null when Result is
            // null, but a null reply object would still throw.
            return (result.Result)?.ToString();
        }

        public static async Task<LicenseModel.ResponseData> UpdateRetailAndWholesale(LicenseModel.DistributorTypeParam param)
        {
            var url = "Seller/UpdateRetailAndWholesale";
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }

        /// <summary>
        /// Insert and Update send the same Seller object to the same path and differ only in verb.
        /// </summary>
        public static async Task<LicenseModel.ResponseData> Insert(LicenseModel.Seller seller)
        {
            var url = "Seller";
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, seller);
        }

        public static async Task<LicenseModel.ResponseData> Update(LicenseModel.Seller seller)
        {
            var url = "Seller";
            return await HttpClientService.PutAsync<LicenseModel.ResponseData>(url, seller);
        }

        public static async Task<LicenseModel.ResponseData> DeleteLogo(string sellerCode)
        {
            // Removes only the logo, posting the same SellerCodeParam shape that Delete uses.
            var url = "Seller/deleteLogo";
            var param = new LicenseModel.SellerCodeParam()
            {
                SellerCode = sellerCode
            };
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }

        public static async Task<LicenseModel.ResponseData> Delete(string sellerCode)
        {
            // Deletion is a POST to Seller/delete with the code in the body, not a DELETE verb.
            var url = "Seller/delete";
            var param = new LicenseModel.SellerCodeParam()
            {
                SellerCode = sellerCode
            };
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }
    }
}
