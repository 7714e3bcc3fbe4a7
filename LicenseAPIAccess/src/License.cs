/*
 * Requests batches of new licenses, marks keys as printed and fetches an uninstall code, all
 * through the shared Variables.HttpClientService.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace LicenseAPIAccess
{
    public class License
    {
        /// <summary>
        /// The three arguments become path segments in order, so type "T", 30 days and 5 licenses
        /// give ".../GetNewLicense/T/30/5/" followed by a fresh Guid.
        /// </summary>
        public static async Task<IEnumerable<LicenseModel.License>> GetNewLicense(string licenseType, int licenseDays, int numofLicense)
        => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.License>>($"{ LicenseModel.EndPoints.License }/GetNewLicense/{ licenseType }/{ licenseDays }/{ numofLicense }/" + Guid.NewGuid().ToString());

        public static async Task<ActionResult> UpdatePrinted(List<string> liscensekeys) =>
         await Variables.HttpClientService.PostAsync<ActionResult>($"{LicenseModel.EndPoints.License}/UpdatePrinted", liscensekeys);

        public static async Task<string> GetUninstallCode()
        {
            var result = await Variables.HttpClientService.GetAsync<ActionResult>($"{LicenseModel.EndPoints.License}/GetUninstallCode/" + Guid.NewGuid().ToString());
            // The returned code is whatever ActionResult.Value holds, converted with ToString.
            return result.Value.ToString();
        }
    }
}
