/*
 * Wraps the login endpoints: LoginAsync posts a caller-built credential, SellerLoginAsync builds
 * one from a user id and password, and RefreshTokenAsync issues a GET and returns its integer
 * result as is.
 */
using System;
using Model;
using System.Threading;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace APIAccess
{
    public class token
    {
        public static async Task<LoginResult> LoginAsync(LoginCredential param)
        {
            return await HttpClientService.Post<LoginResult>("login", param);
        }

        public static async Task<SellerLoginResult> SellerLoginAsync(string userid, string pwd)
        {
            return await HttpClientService.Post<SellerLoginResult>("sellerlogin",
                new LoginCredential() { UserID = userid, Pwd = pwd });
        }

        /// <summary>
        /// When no token is given, null is forwarded to HttpClientService.Get.
        /// </summary>
        public static async Task<int> RefreshTokenAsync(CancellationToken? cancellationToken = null)
        {
            return await HttpClientService.Get<int>("login/refreshtoken", cancellationToken: cancellationToken);
        }
    }
}
