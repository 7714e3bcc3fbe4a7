using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseModel.Shared
{
    /// <summary>
    /// Supplies the signed-in user's credentials to the service and keeps the tokens it refreshes.
    /// </summary>
    public interface IUserService
    {
        string UserName { get; }
        string Password { get; }
        void TokenChanged(string token, string refreshToken);
    }

    /// <summary>
    /// JSON client of the licence server. Routes are relative to the base address plus "/api/";
    /// the bearer token and the refresh token travel in the Authorization and Refresh-Token
    /// headers. On 401 the tokens are refreshed once through LoginUser/refreshToken and the call
    /// is repeated. A reply with an invalid status code gives default(T), or with
    /// CheckInvalidStatusCode an HttpRequestException carrying the server's message.
    /// </summary>
    public class HttpClientService
    {
        const string HashCheckHeader = "Hash-Check";
        const string RefreshTokenHeader = "Refresh-Token";
        const string RefreshTokenRoute = "LoginUser/refreshToken";

        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = null
        };

        readonly HttpClient httpClient;
        readonly IUserService userService;
        string token;
        string refreshToken;

        /// <summary>
        /// Check Hash before send request: each request carries a Hash-Check header with the
        /// SHA-256 of its path and body.
        /// </summary>
        public bool UseHashCheck { get; set; }
        /// <summary>
        /// Report an invalid status code as an exception with the server's message instead of
        /// answering default(T).
        /// </summary>
        public bool CheckInvalidStatusCode { get; set; }
        /// <summary>
        /// Add the user service's user name and password to the refresh-token request.
        /// </summary>
        public bool AutoUpdateCredentials { get; set; }
        public bool IsTokenExist => !string.IsNullOrEmpty(token);

        public HttpClientService(HttpClient httpClient) : this(httpClient, null) { }

        public HttpClientService(HttpClient httpClient, IUserService userService)
        {
            this.httpClient = httpClient;
            this.userService = userService;
        }

        public void SetBearerToken(string token) => this.token = token;

        public void SetRefreshToken(string refreshToken) => this.refreshToken = refreshToken;

        public Task<T> GetAsync<T>(string url, CancellationToken? cancellationToken = null)
            => SendAsync<T>(HttpMethod.Get, url, null, false, cancellationToken ?? CancellationToken.None);

        public Task<T> PostAsync<T>(string url, object body)
            => SendAsync<T>(HttpMethod.Post, url, body, true, CancellationToken.None);

        public Task<T> PutAsync<T>(string url, object body)
            => SendAsync<T>(HttpMethod.Put, url, body, true, CancellationToken.None);

        public Task<T> PatchAsync<T>(string url, object body)
            => SendAsync<T>(HttpMethod.Patch, url, body, true, CancellationToken.None);

        public Task<T> DeleteAsync<T>(string url)
            => SendAsync<T>(HttpMethod.Delete, url, null, false, CancellationToken.None);

        async Task<T> SendAsync<T>(HttpMethod method, string url, object body, bool hasBody, CancellationToken cancellationToken)
        {
            string json = hasBody ? JsonSerializer.Serialize(body, body?.GetType() ?? typeof(object), jsonOptions) : null;

            HttpResponseMessage response = await httpClient.SendAsync(CreateRequest(method, url, json), cancellationToken);
            if (response.StatusCode == HttpStatusCode.Unauthorized && await RefreshTokenAsync(cancellationToken))
            {
                response.Dispose();
                response = await httpClient.SendAsync(CreateRequest(method, url, json), cancellationToken);
            }

            using (response)
            {
                string content = response.Content == null ? "" : await response.Content.ReadAsStringAsync(cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    if (CheckInvalidStatusCode)
                        throw new HttpRequestException(GetErrorMessage(response, content), null, response.StatusCode);
                    return default;
                }
                return Deserialize<T>(content);
            }
        }

        HttpRequestMessage CreateRequest(HttpMethod method, string url, string json)
        {
            var request = new HttpRequestMessage(method, BuildUri(url));
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (!string.IsNullOrEmpty(refreshToken))
                request.Headers.TryAddWithoutValidation(RefreshTokenHeader, refreshToken);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            if (UseHashCheck)
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(request.RequestUri.PathAndQuery + (json ?? "")));
                request.Headers.TryAddWithoutValidation(HashCheckHeader, Convert.ToBase64String(hash));
            }
            return request;
        }

        Uri BuildUri(string url)
        {
            string baseUrl = httpClient.BaseAddress?.ToString().TrimEnd('/') ?? "";
            return new Uri(baseUrl + "/api/" + url.TrimStart('/'));
        }

        /// <summary>
        /// Asks for new tokens with the refresh token; true when the server handed a new token.
        /// </summary>
        async Task<bool> RefreshTokenAsync(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(refreshToken)) return false;

            string json = null;
            if (AutoUpdateCredentials && userService != null)
                json = JsonSerializer.Serialize(new LoginParam { loginId = userService.UserName, pwd = userService.Password }, jsonOptions);

            using (HttpResponseMessage response = await httpClient.SendAsync(CreateRequest(HttpMethod.Post, RefreshTokenRoute, json), cancellationToken))
            {
                if (!response.IsSuccessStatusCode) return false;
                var result = Deserialize<LoginUserToken>(await response.Content.ReadAsStringAsync(cancellationToken));
                if (string.IsNullOrEmpty(result?.Token)) return false;

                token = result.Token;
                if (!string.IsNullOrEmpty(result.RefreshToken)) refreshToken = result.RefreshToken;
                userService?.TokenChanged(token, refreshToken);
                return true;
            }
        }

        /// <summary>
        /// An empty reply gives default(T); a string reply may come as plain text.
        /// </summary>
        static T Deserialize<T>(string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return default;
            if (typeof(T) == typeof(string) && !content.TrimStart().StartsWith("\""))
                return (T)(object)content;
            return JsonSerializer.Deserialize<T>(content, jsonOptions);
        }

        /// <summary>
        /// The server's own message (Msg or ResponseMessage of a JSON reply, or its text), else
        /// the status code.
        /// </summary>
        static string GetErrorMessage(HttpResponseMessage response, string content)
        {
            string message = null;
            if (!string.IsNullOrWhiteSpace(content))
            {
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(content))
                    {
                        if (doc.RootElement.ValueKind == JsonValueKind.Object)
                        {
                            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                                if ((p.Name.Equals("Msg", StringComparison.OrdinalIgnoreCase) || p.Name.Equals("ResponseMessage", StringComparison.OrdinalIgnoreCase)
                                    || p.Name.Equals("message", StringComparison.OrdinalIgnoreCase) || p.Name.Equals("title", StringComparison.OrdinalIgnoreCase))
                                    && p.Value.ValueKind == JsonValueKind.String)
                                {
                                    message = p.Value.GetString();
                                    break;
                                }
                        }
                        else if (doc.RootElement.ValueKind == JsonValueKind.String)
                            message = doc.RootElement.GetString();
                    }
                }
                catch (JsonException)
                {
                    message = content.Trim();
                }
            }
            return $"{(int)response.StatusCode} {response.ReasonPhrase}" + (string.IsNullOrWhiteSpace(message) ? "" : ": " + message);
        }
    }
}
