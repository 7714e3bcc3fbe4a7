/*
 * Fetches news feed entries in two ways. A single entry is fetched by its Guid with a GET that
 * ends in a fresh Guid. A page of entries is fetched by posting an API endpoint with skip and take
 * values.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Newfeed
    {
        public static async Task<LicenseModel.Newfeed> Get(Guid newfeedid)
        {
            var url = $"NewFeed/{newfeedid}/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.Newfeed>(url);
        }

        public static async Task<LicenseModel.NewfeedResult> Get(string apiEndPoint, int skip, int take)
        {
            var url = "NewFeed/get";
            // Skip and take are passed through unchecked; any paging arithmetic happens on the
            // server.
            var param = new LicenseModel.NewFeedParam()
            {
                ApiEndPoint = apiEndPoint, 
                Skip = skip, 
                Take = take
            };
            return await HttpClientService.PostAsync<LicenseModel.NewfeedResult>(url, param);
        }
    }
}
