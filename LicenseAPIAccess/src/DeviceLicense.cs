/*
 * Posts a DeviceLicenseParam filter to the v2 device-license route and returns the server's
 * DeviceLicenseResult as is.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class DeviceLicense
    {
        public static async Task<DeviceLicenseResult> Get(DeviceLicenseParam param) =>
        await Variables.HttpClientService.PostAsync<DeviceLicenseResult>($"Device/v2/DeviceLicense/ByParam", param);
    }
}
