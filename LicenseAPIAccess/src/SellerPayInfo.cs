/*
 * Queries and saves seller payment settings. Lookups narrow step by step: by seller code; by code
 * and pay type; by code, pay type and merchant id; or a single record by those three plus a
 * credential name. Each lookup posts a parameter object. The one GET, GetByMerchantId, carries the
 * merchant id in the path with no Guid suffix. Save sends a whole collection in a single request.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class SellerPayInfo
    {
        public static async Task<IEnumerable<LicenseModel.SellerPayInfo>> GetByMerchantId(string merchantId)
        {
            // The merchant id is appended as given; a null id leaves the path ending in a slash
            // (SellerPayInfo/GetByMerchantId/).
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.SellerPayInfo>>("SellerPayInfo/GetByMerchantId/" + merchantId);
        }
        public static async Task<LicenseModel.SellerPayInfo> Get(string sellerCode, string payType, string merchantId, string credentialName)
        {
            // The SellerPayInfo model doubles as the query object, with only the four key fields
            // set.
            return await HttpClientService.PostAsync<LicenseModel.SellerPayInfo>("SellerPayInfo/get", new LicenseModel.SellerPayInfo() { SellerCode = sellerCode, PayType = payType, MerchantId = merchantId, CredentialName = credentialName });
        }

        public static async Task<IEnumerable<LicenseModel.SellerPayInfo>> GetBySeller(string sellerCode)
        {
            return await HttpClientService.PostAsync<IEnumerable<LicenseModel.SellerPayInfo>>("SellerPayInfo/GetBySeller", new LicenseModel.SellerCodeParam() { SellerCode = sellerCode });
        }

        public static async Task<IEnumerable<LicenseModel.SellerPayInfo>> GetBySellerPayType(string sellerCode, string payType)
        {
            var param = new LicenseModel.SellerCodePayTypeParam()
            {
                SellerCode = sellerCode,
                PayType = payType
            };
            return await HttpClientService.PostAsync<IEnumerable<LicenseModel.SellerPayInfo>>("SellerPayInfo/GetBySellerPayType", param);
        }

        public static async Task<IEnumerable<LicenseModel.SellerPayInfo>> GetBySellerPayParam(string sellerCode, string payType, string merchantId)
        {
            var param = new LicenseModel.SellerPayParam()
            {
                SellerCode = sellerCode,
                PayType = payType,
                MerchantId = merchantId
            };
            return await HttpClientService.PostAsync<IEnumerable<LicenseModel.SellerPayInfo>>("SellerPayInfo/GetBySellerPayParam", param);
        }

        public static async Task<LicenseModel.ResponseData> Save(IEnumerable<LicenseModel.SellerPayInfo> payInfos)
        {
            // The whole collection is posted as one body, even when it is empty.
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>("SellerPayInfo/save", payInfos);
        }

        public static async Task<LicenseModel.ResponseData> UpdateMerchantId(string sellerCode, string payType, string merchantId)
        {
            // Builds the same SellerPayParam shape that GetBySellerPayParam uses, but posts it to
            // the update endpoint.
            var param = new LicenseModel.SellerPayParam()
            {
                SellerCode = sellerCode,
                PayType = payType,
                MerchantId = merchantId
            };
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>("SellerPayInfo/UpdateMerchantId", param);
        }
    }
}
