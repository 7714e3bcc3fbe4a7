/*
 * Looks up SMS information with a GET built from a timestamp string and a hash string; unlike most
 * lookups in this namespace, no Guid is appended.
 */
using static LicenseAPIAccess.Shared.Variables;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public static class SMS_Info
    {
        public static async Task<ActionResult> GetById(string TimeStampString, string HashString)
        {
            var url = "SMS_Info/" + TimeStampString + "/" + HashString;
            return await HttpClientService.GetAsync<ActionResult>(url);
        }
    }
}
