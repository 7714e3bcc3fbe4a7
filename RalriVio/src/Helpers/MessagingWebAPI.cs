using RalriVio.Globals;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace RalriVio.Helpers
{
    /// <summary>
    /// The messaging (chat) web API at Variables.MessagingURL: routes are
    /// {MessagingURL}/api/{controller}/{action}, with the argument of a read as the last segment.
    /// The app sets the client (its handler checks the server's certificate) at start.
    /// </summary>
    public static class MessagingWebAPI
    {
        public static HttpClient client = new HttpClient();

        static string GetUrl(string route) => Variables.MessagingURL.TrimEnd('/') + "/api/" + route.TrimStart('/');

        /// <summary>
        /// GET {route}/{arg}; the reply's JSON as T, or default for an empty reply. A failed
        /// request throws.
        /// </summary>
        public static async Task<T> GetDataAsync<T>(string route, object arg = null)
        {
            var url = GetUrl(route) + (arg == null ? "" : "/" + Uri.EscapeDataString(arg.ToString()));
            var response = await client.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return JsonHelper.Deserialize<T>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// POST of the data as JSON to the route; the reply's JSON as T. A failed request throws.
        /// </summary>
        public static async Task<T> PostDataAsync<T>(string route, object data)
        {
            var content = new StringContent(JsonHelper.Serialize(data), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(GetUrl(route), content);
            response.EnsureSuccessStatusCode();
            return JsonHelper.Deserialize<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
