/*
 * Reads and writes seller info records keyed by seller code plus a one-character info type. Every
 * call is a POST with its keys in the body. Get and Delete reuse the SellerInfo model as the key
 * carrier and fill only SellerCode and InfoType. The per-seller calls send a SellerCodeParam
 * instead.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class SellerInfo
    {
        public static async Task<LicenseModel.SellerInfo> Get(string sellerCode, char infoType)
        {
            return await HttpClientService.PostAsync<LicenseModel.SellerInfo>("SellerInfo/get", new LicenseModel.SellerInfo() { SellerCode = sellerCode, InfoType = infoType});
        }

        public static async Task<IEnumerable<LicenseModel.SellerInfo>> GetBySeller(string sellerCode)
        {
            return await HttpClientService.PostAsync<IEnumerable <LicenseModel.SellerInfo>>("SellerInfo/getbyseller", new LicenseModel.SellerCodeParam() { SellerCode = sellerCode });
        }        

        public static async Task<LicenseModel.ResponseData> Save(LicenseModel.SellerInfo sellerInfo)
        {
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>("SellerInfo/save", sellerInfo);
        }

        public static async Task<LicenseModel.ResponseData> Delete(string sellerCode, char infoType)
        {
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>("SellerInfo/delete", new LicenseModel.SellerInfo() { SellerCode = sellerCode, InfoType = infoType });
        }

        /// <summary>
        /// Sends only the seller code, with no info type, in contrast to Delete above.
        /// </summary>
        public static async Task<LicenseModel.ResponseData> DeleteBySeller(string sellerCode)
        {
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>("SellerInfo/deletebyseller", new LicenseModel.SellerCodeParam() { SellerCode=sellerCode});
        }

    }
}
