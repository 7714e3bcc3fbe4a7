using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Model;

namespace APIAccess.Shared
{
    /// <summary>
    /// The one client of the web API that every wrapper calls. A relative route goes to
    /// AbsoluteUrl + "/api/" + route; fullURL: true takes the URL as it is. Bodies and replies are
    /// JSON with the names as declared, read case-insensitively. Every request carries the bearer
    /// token and the refresh token of _token; a 401 is answered once by login/refreshtoken, whose
    /// reply brings the new token in its Authorization header, and the request is sent again. A new
    /// token is handed to TokenChanged. A reply that is not a success throws HttpRequestException
    /// with the server's text; an empty reply gives default(T).
    /// </summary>
    public static class HttpClientService
    {
        const string RefreshTokenRoute = "login/refreshtoken";
        const string AuthorizationHeader = "Authorization";
        const string RefreshTokenHeader = "Refresh-Token";

        static HttpClient client = new HttpClient();
        static readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);
        static readonly JsonSerializerOptions defaultOptions = CreateOptions(null);

        public static string AbsoluteUrl { get; set; }
        public static LoginResult _token;
        public static Func<string, Task> TokenChanged;

        public static void Initialize(HttpMessageHandler handler)
        {
            client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(30) };
        }

        public static async Task<T> Get<T>(string url, bool fullURL = false, JsonConverter jsonConverter = null, CancellationToken? cancellationToken = null)
        {
            return await SendAsync<T>(HttpMethod.Get, GetUrl(url, fullURL), null, jsonConverter, cancellationToken ?? CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// A GET that carries a JSON body.
        /// </summary>
        public static async Task<T> Get<T>(string url, object param)
        {
            return await SendAsync<T>(HttpMethod.Get, GetUrl(url, false), param, null, CancellationToken.None).ConfigureAwait(false);
        }

        public static T GetSync<T>(string url)
        {
            return Task.Run(() => Get<T>(url)).GetAwaiter().GetResult();
        }

        public static T GetSyncFullURL<T>(string url)
        {
            return Task.Run(() => Get<T>(url, true)).GetAwaiter().GetResult();
        }

        public static async Task<T> Post<T>(string url, object param)
        {
            return await SendAsync<T>(HttpMethod.Post, GetUrl(url, false), param, null, CancellationToken.None).ConfigureAwait(false);
        }

        public static async Task<T> Patch<T>(string url, object param, JsonConverter jsonConverter = null)
        {
            return await SendAsync<T>(HttpMethod.Patch, GetUrl(url, false), param, jsonConverter, CancellationToken.None).ConfigureAwait(false);
        }

        public static T PatchSync<T>(string url, object param)
        {
            return Task.Run(() => Patch<T>(url, param)).GetAwaiter().GetResult();
        }

        public static async Task<T> Delete<T>(string url)
        {
            return await SendAsync<T>(HttpMethod.Delete, GetUrl(url, false), null, null, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Multipart POST: param as the JSON part "param", then each local file as a part named by
        /// its file name.
        /// </summary>
        public static async Task<T> PostFormData<T>(string url, object param, IEnumerable<string> files_name)
        {
            return await ReadAsync<T>(await SendAsync(() =>
            {
                MultipartFormDataContent content = CreateFormData(param);
                foreach (string file in files_name ?? new string[0])
                    content.Add(new ByteArrayContent(File.ReadAllBytes(file)), Path.GetFileName(file), Path.GetFileName(file));
                return new HttpRequestMessage(HttpMethod.Post, GetUrl(url, false)) { Content = content };
            }, CancellationToken.None).ConfigureAwait(false), null, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Multipart POST: param as the JSON part "param", then each stream as a part whose name and
        /// file name are its key.
        /// </summary>
        public static async Task<T> PostFormData<T>(string url, object param, Dictionary<string, Stream> files)
        {
            Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
            foreach (KeyValuePair<string, Stream> file in files ?? new Dictionary<string, Stream>())
            {
                MemoryStream memoryStream = new MemoryStream();
                await file.Value.CopyToAsync(memoryStream).ConfigureAwait(false);
                data[file.Key] = memoryStream.ToArray();
            }
            return await ReadAsync<T>(await SendAsync(() =>
            {
                MultipartFormDataContent content = CreateFormData(param);
                foreach (KeyValuePair<string, byte[]> file in data)
                    content.Add(new ByteArrayContent(file.Value), file.Key, file.Key);
                return new HttpRequestMessage(HttpMethod.Post, GetUrl(url, false)) { Content = content };
            }, CancellationToken.None).ConfigureAwait(false), null, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Multipart POST of one part of raw bytes, named contentName, with the file name fileName.
        /// </summary>
        public static async Task<T> PostFormData<T>(string url, byte[] data, string contentName, string fileName)
        {
            return await ReadAsync<T>(await SendAsync(() =>
            {
                MultipartFormDataContent content = new MultipartFormDataContent();
                content.Add(new ByteArrayContent(data), contentName, fileName);
                return new HttpRequestMessage(HttpMethod.Post, GetUrl(url, false)) { Content = content };
            }, CancellationToken.None).ConfigureAwait(false), null, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the reply's bytes as they are: a GET without param, a PATCH with param as its
        /// JSON body (the verb of the API's filtered reads).
        /// </summary>
        public static async Task<byte[]> SaveFile(string url, object param = null)
        {
            HttpMethod method = param == null ? HttpMethod.Get : HttpMethod.Patch;
            using (HttpResponseMessage response = await SendAsync(() => CreateRequest(method, GetUrl(url, false), param), CancellationToken.None).ConfigureAwait(false))
            {
                await EnsureSuccessAsync(response, CancellationToken.None).ConfigureAwait(false);
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        #region private method
        static string GetUrl(string url, bool fullURL)
        {
            return fullURL ? url : AbsoluteUrl + "/api/" + url;
        }

        static JsonSerializerOptions CreateOptions(JsonConverter jsonConverter)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            if (jsonConverter != null) options.Converters.Add(jsonConverter);
            return options;
        }

        static HttpContent CreateJsonContent(object param)
        {
            // The body is written with its runtime type, so a derived object sends all its fields.
            return new StringContent(JsonSerializer.Serialize(param, param.GetType(), defaultOptions), Encoding.UTF8, "application/json");
        }

        static MultipartFormDataContent CreateFormData(object param)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            if (param != null) content.Add(CreateJsonContent(param), "param");
            return content;
        }

        static HttpRequestMessage CreateRequest(HttpMethod method, string url, object param)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (param != null) request.Content = CreateJsonContent(param);
            return request;
        }

        static async Task<T> SendAsync<T>(HttpMethod method, string url, object param, JsonConverter jsonConverter, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await SendAsync(() => CreateRequest(method, url, param), cancellationToken).ConfigureAwait(false);
            return await ReadAsync<T>(response, jsonConverter, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// createRequest builds a fresh request, because a sent one cannot be sent again after a
        /// token refresh.
        /// </summary>
        static async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage> createRequest, CancellationToken cancellationToken)
        {
            string sentToken = _token?.Token?.ToString();
            HttpRequestMessage request = createRequest();
            HttpResponseMessage response = await SendWithTokenAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.Unauthorized || request.RequestUri.AbsolutePath.EndsWith("/" + RefreshTokenRoute, StringComparison.OrdinalIgnoreCase))
                return response;

            bool retry;
            await refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Requests that failed together refresh once: a token changed meanwhile is tried as is.
                retry = _token?.Token?.ToString() != sentToken || await RefreshTokenAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                refreshLock.Release();
            }
            if (!retry)
                return response;
            response.Dispose();
            return await SendWithTokenAsync(createRequest(), cancellationToken).ConfigureAwait(false);
        }

        static async Task<bool> RefreshTokenAsync(CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(_token?.RefreshToken))
                return false;
            string oldToken = _token.Token?.ToString();
            using (HttpResponseMessage response = await SendWithTokenAsync(new HttpRequestMessage(HttpMethod.Get, GetUrl(RefreshTokenRoute, false)), cancellationToken).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode && _token?.Token?.ToString() != oldToken;
            }
        }

        static async Task<HttpResponseMessage> SendWithTokenAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string token = _token?.Token?.ToString();
            if (!string.IsNullOrWhiteSpace(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (!string.IsNullOrWhiteSpace(_token?.RefreshToken))
                request.Headers.TryAddWithoutValidation(RefreshTokenHeader, _token.RefreshToken);
            HttpResponseMessage response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            await ReadTokensAsync(response).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// A reply that brings a token other than the one in use (Authorization, with or without
        /// "Bearer ") makes it the token in use and hands it to TokenChanged; a Refresh-Token header
        /// replaces the refresh token.
        /// </summary>
        static async Task ReadTokensAsync(HttpResponseMessage response)
        {
            if (response.Headers.TryGetValues(RefreshTokenHeader, out IEnumerable<string> refreshTokens))
            {
                if (_token == null) _token = new LoginResult();
                _token.RefreshToken = string.Join(",", refreshTokens);
            }
            if (!response.Headers.TryGetValues(AuthorizationHeader, out IEnumerable<string> values))
                return;
            string newToken = string.Join(",", values);
            if (newToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                newToken = newToken.Substring("Bearer ".Length);
            if (string.IsNullOrWhiteSpace(newToken) || newToken == _token?.Token?.ToString())
                return;
            if (_token == null) _token = new LoginResult();
            _token.Token = newToken;
            if (TokenChanged != null)
                await TokenChanged(newToken).ConfigureAwait(false);
        }

        static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            if (response.IsSuccessStatusCode)
                return;
            string message = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(message))
                message = (int)response.StatusCode + " " + response.ReasonPhrase;
            throw new HttpRequestException(message, null, response.StatusCode);
        }

        static async Task<T> ReadAsync<T>(HttpResponseMessage response, JsonConverter jsonConverter, CancellationToken cancellationToken)
        {
            using (response)
            {
                await EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
                string content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(content))
                    return default(T);
                // A string action of an ASP.NET server answers as plain text, not as a JSON string.
                if (typeof(T) == typeof(string) && response.Content.Headers.ContentType?.MediaType == "text/plain")
                    return (T)(object)content;
                return JsonSerializer.Deserialize<T>(content, jsonConverter == null ? defaultOptions : CreateOptions(jsonConverter));
            }
        }
        #endregion
    }
}
