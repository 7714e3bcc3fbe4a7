/*
 * Posts search parameters to the KeyWord endpoint and unwraps the SearchResult from the
 * ResponseData reply. A second call asks the server for its first-time keyword fill and returns
 * the unwrapped ActionResult.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class KeyWord
    {
        public static async Task<SearchResult> SearchedResult(SearchParam param)
        {
            var result = await Variables.HttpClientService.PostAsync<ResponseData<SearchResult>>($"{LicenseModel.EndPoints.KeyWord}/SearchedResult", param);
            return result.Result;
        }

        public static async Task<ActionResult> FillKeyWordsForFirstTime()
        {
            var result = await Variables.HttpClientService.GetAsync<ResponseData<ActionResult>>($"{LicenseModel.EndPoints.KeyWord}/FillKeyWordsForFirstTime" + Guid.NewGuid().ToString());
            return result.Result;
        }
    }
}
