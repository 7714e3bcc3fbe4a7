/*
 * Client calls for the Referencer resource. Lists and single lookups by referral id or mobile are
 * GETs that end in a new Guid, while queries and changes post small parameter objects. The
 * existence and duplicate checks read a dictionary reply and return the boolean stored under its
 * result key. Nothing is cached between calls.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Referencer
    {      
        public static async Task<IEnumerable<LicenseModel.Referencer>> Get()
        {
            var url = "Referencer/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.Referencer>>(url);
        }

        public static async Task<LicenseModel.Referencer> Get(string referralId)
        {
            var url = "Referencer/" + referralId + "/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.Referencer>(url);
        }

        public static async Task<LicenseModel.Referencer> GetByMobile(string mobile)
        {
            // The mobile number is placed in the path as given, so a '/' in it would split into
            // extra segments.
            var url = "Referencer/getByMobile/" + mobile + "/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.Referencer>(url);
        }


        public static async Task<IEnumerable<LicenseModel.Referencer>> GetTopRows(string referralId)
        {
            var url = "Referencer/getTopRows";
            // Unlike Get(referralId), this sends the id in a POST body and expects a list back.
            var param = new LicenseModel.QueryStringIdParam()
            {
                Id = referralId
            };
            return await HttpClientService.PostAsync<IEnumerable<LicenseModel.Referencer>>(url, param);
        }

        public static async Task<bool> IsReferralIdExist(string referralId)
        {
            var url = "Referencer/IsReferralIdExist";
            var param = new LicenseModel.QueryStringIdParam()
            {
                Id = referralId
            };
            var result = await HttpClientService.PostAsync<Dictionary<string, bool>>(url, param);
            // Indexing throws KeyNotFoundException if the reply has no result entry, and a null
            // reply throws before that; CheckReferralIdDuplicate behaves the same way.
            return result["result"];
        }

        public static async Task<bool> CheckReferralIdDuplicate(string oldId, string newId)
        {
            var url = "Referencer/CheckReferralIdDuplicate";
            // Sends the same old/new id pair that UpdateId sends, so a caller can check for a
            // clash before changing the id.
            var param = new LicenseModel.QueryChangeIdParam()
            {
                OldId = oldId,
                NewId = newId
            };
            var result = await HttpClientService.PostAsync<Dictionary<string, bool>>(url, param);
            return result["result"];
        }

        public static async Task<LicenseModel.ActionResult> UpdateId(string oldId, string newId)
        {
            var url = "Referencer/UpdateId";
            var param = new LicenseModel.QueryChangeIdParam()
            {
                OldId = oldId,
                NewId = newId
            };
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        public static async Task<LicenseModel.ActionResult> Save(LicenseModel.Referencer param)
        {
            var url = "Referencer/Save";            
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        public static async Task<LicenseModel.ActionResult> Delete(string referralId)
        {
            // The referral id goes into the DELETE path with no Guid suffix.
            var url = "Referencer/" + referralId;            
            return await HttpClientService.DeleteAsync<LicenseModel.ActionResult>(url);
        }
    }
}
