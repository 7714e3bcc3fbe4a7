using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps the payment endpoints: stored gateway credentials, and payment requests for orders and
    /// claims.
    /// </summary>
    public class payment
    {
        /// <summary>
        /// Get espay credentials for all stores
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<pay_info> GetCredentials()
        {
            // This returns the credentials of every store at once. Callers hold the whole set in
            // memory.
            return (HttpClientService.GetSync<IEnumerable<pay_info>>($"payment/GetCredentials"));
        }
        /// <summary>
        /// Get espay credentials for all stores
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<pay_info>> GetCredentialsAsync()
        {
            return (await HttpClientService.Get<IEnumerable<pay_info>>($"payment/GetCredentials", false));
        }
        /// <summary>
        /// Get espay credentials for a store
        /// </summary>
        /// <param name="paytype">unspecified</param>
        /// <returns></returns>
        public static IEnumerable<pay_info> GetCredentialsByPayType(String paytype)
        {
            // paytype is appended to the path without encoding, so it must be one path segment.
            return (HttpClientService.GetSync<IEnumerable<pay_info>>($"payment/GetCredentialsByPayType/" + paytype));
        }
        /// <summary>
        /// Get espay credentials for a store
        /// </summary>
        /// <param name="paytype">unspecified</param>
        /// <returns></returns>
        public static async Task<IEnumerable<pay_info>> GetCredentialsByPayTypeAsync(String paytype)
        {
            // This is the async form of GetCredentialsByPayType and calls the same route.
            return (await HttpClientService.Get<IEnumerable<pay_info>>($"payment/GetCredentialsByPayType/" + paytype, false));
        }
        /// <summary>
        /// Save espay credentials
        /// </summary>
        /// <param name = "pay_infos">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.ResponseData> SaveCredentials(IEnumerable<pay_info> pay_infos)
        {
            // All given credentials are posted in one body. The service reports the outcome in a
            // ResponseData object rather than an int.
            return (await HttpClientService.Post<Model.ResponseData>("payment/SaveCredentials", pay_infos));
        }
        /// <summary>
        /// Request Order Payment
        /// </summary>
        /// <param name = "request">order_payment_request record</param>
        /// <returns></returns>
        public static async Task<PaymentResponseData> RequestOrderPayment(order_payment_request request)
        {
            // The result type is PaymentResponseData, unlike the int returned by the record saves.
            return (await HttpClientService.Post<PaymentResponseData>("payment/RequestOrderPayment", request));
        }
        /// <summary>
        /// Request Claim Payment
        /// </summary>
        /// <param name = "request">claim_payment_request record</param>
        /// <returns></returns>
        public static async Task<PaymentResponseData> RequestClaimPayment(claim_payment_request request)
        {
            // Claims use their own route and request type, but share the response type with order
            // payments.
            return (await HttpClientService.Post<PaymentResponseData>("payment/RequestClaimPayment", request));
        }
    }
}
