/*
 * Exposes buyer operations as static async calls: lookups, paging, registration with OTP
 * verification and resend, password reset and login, seller links, FCM token storage and account
 * deletion. Every call goes through the shared Variables.HttpClientService and returns the
 * deserialized reply, and most writes return a ResponseData. Reads by GET append a newly generated
 * Guid to the path, so no two calls share a URL. Everything else POSTs a body built from named
 * parameter types or from anonymous objects whose property names match the method parameters.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using LicenseModel;
using LicenseAPIAccess.Shared;
namespace LicenseAPIAccess
{
    public class Buyer
    {
        /// <summary>
        /// The trailing Guid is the only segment after Buyer, so a list request looks like
        /// Buyer/&lt;new guid&gt; and each call's URL is different.
        /// </summary>
        public static async Task<IEnumerable<LicenseModel.Buyer>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Buyer>>($"Buyer/{Guid.NewGuid().ToString()}" );
        }
        public static async Task<LicenseModel.Buyer> Get(Guid buyerId)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.Buyer>($"Buyer/{buyerId}/" + Guid.NewGuid().ToString() );
        }

        public static async Task<string> GetMobile(Guid buyerId)
        {
            return await Variables.HttpClientService.GetAsync<string>($"Buyer/getMobile/{buyerId}/" + Guid.NewGuid().ToString() );
        }

        /// <summary>
        /// mobile is interpolated into the path unescaped, so it must not hold '/', '?' or '#';
        /// "0812" gives Buyer/getByMobile/0812/&lt;new guid&gt;.
        /// </summary>
        public static async Task<LicenseModel.Buyer> GetByMobile(string mobile)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.Buyer>($"Buyer/getByMobile/{mobile}/" + Guid.NewGuid().ToString() );
        }

        public static async Task<BuyerPagingResult> GetByPaging(BuyerPagingParam param)
        {
            return await Variables.HttpClientService.PostAsync<BuyerPagingResult>("Buyer/GetByPaging", param);
        }

        /// <summary>
        /// Wraps the numbers in a QueryStringsParam under its values property instead of posting
        /// the sequence bare, and reads the reply as a sequence of MobileImgUrl.
        /// </summary>
        public static async Task<IEnumerable<MobileImgUrl>> GetImgUrl(IEnumerable<string> mobiles)
        {
            return await Variables.HttpClientService.PostAsync<IEnumerable<MobileImgUrl>>("Buyer/GetImgUrl", new QueryStringsParam { values = mobiles });
        }
        /// <summary>
        /// The anonymous object carries the number under the property name mobile, so renaming the
        /// parameter changes that name in the request body.
        /// </summary>
        public static async Task<ResponseData> IsMobileDuplicate(string mobile)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/ismobileduplicate", new { mobile });
        }
        public static async Task<ResponseData> IsSellerExistInBuyer(Guid buyerId, string sellerCode)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/IsSellerExistInBuyer", new { buyerId, sellerCode });
        }
        public static async Task<ResponseData> CheckCustomerExist(MobileAndApiEndPoint param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/CheckCustomerExist", param);
        }
        public static async Task<ResponseData> UpdateLanguage(Guid buyerId, string lang)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/updatelanguage", new { buyerId, lang });
        }
        public static async Task<ResponseData> UpdateActive(Guid buyerId, bool active)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/updateactive", new { buyerId, active });
        }
        public static async Task<ResponseData> Insert(LicenseModel.Buyer buyer)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer", buyer);
        }
        public static async Task<ResponseData> Update(LicenseModel.Buyer buyer)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>("Buyer", buyer);
        }
        /// <summary>
        /// Clears the image by posting the buyer Id wrapped in a QueryGuidParam, not by a DELETE
        /// route.
        /// </summary>
        public static async Task<ResponseData> DeleteImage(Guid buyerId)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/deleteImage", new QueryGuidParam { Id = buyerId });
        }
        public static async Task<ResponseData> Register(BuyerApiEndPoint param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/register", param);
        }
        /// <summary>
        /// VerifyCustomer posts the OTP together with the mobile, while ResendOtp and
        /// ForgotPassword both post a MobileParam holding the mobile and a Ref value and differ
        /// only in route.
        /// </summary>
        public static async Task<ResponseData> VerifyCustomer(string mobile, string otp)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/verify", new { mobile, otp });
        }
        public static async Task<ResponseData> ResendOtp(string mobile, string refValue)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/resendotp", new MobileParam { Mobile = mobile, Ref = refValue });
        }
        public static async Task<ResponseData> ForgotPassword(string mobile, string refValue)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/forgotpassword", new MobileParam { Mobile = mobile, Ref = refValue });
        }
        public static async Task<ResponseData> SavePassword(string mobile, string pwd)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/savepwd", new { mobile, pwd });
        }
        public static async Task<ResponseData> CheckMobile(string mobile)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/checkmobile", new { mobile });
        }
        public static async Task<ResponseData> Login(string mobile, string pwd)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/login", new { mobile, pwd });
        }
        public static async Task<ResponseData> AddSeller(BuyerSellerParam param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/addseller", param);
        }
        /// <summary>
        /// Unlike AddSeller and SignUpToSeller, which take a BuyerSellerParam, removal posts a
        /// BuyerSeller model itself.
        /// </summary>
        public static async Task<ResponseData> RemoveSeller(BuyerSeller buyerSeller)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/removeseller", buyerSeller);
        }
        public static async Task<ResponseData> SignUpToSeller(BuyerSellerParam param)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/signUpToSeller", param);
        }
        public static async Task<ResponseData> SaveFcmToken(BuyerToken buyerToken)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/SaveFcmToken", buyerToken);
        }

        /// <summary>
        /// Sent as a POST to Buyer/delete instead of an HTTP DELETE, with the password in the body
        /// as the value field of a QueryGuidStringParam beside the buyer Id.
        /// </summary>
        public static async Task<ResponseData> Delete(Guid buyerId, string pwd)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Buyer/delete", new QueryGuidStringParam { Id = buyerId, value = pwd });
        }
    }
}
