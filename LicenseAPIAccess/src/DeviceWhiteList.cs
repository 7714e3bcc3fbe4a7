/*
 * Wraps the DeviceWhiteList endpoints on the shared Variables.HttpClientService. Reads are GETs
 * ending in a fresh Guid, and both Save and Delete return the server's ResponseData envelope
 * unchanged.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class DeviceWhiteList
    {
        public static async Task<IEnumerable<LicenseModel.DeviceWhiteList>> Get()
         => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.DeviceWhiteList>>("DeviceWhiteList/" + Guid.NewGuid().ToString());

        public static async Task<LicenseModel.DeviceWhiteList> Get(Guid deviceId) =>
         await Variables.HttpClientService.GetAsync<LicenseModel.DeviceWhiteList>($"{LicenseModel.EndPoints.DeviceWhiteList}/{deviceId}/" + Guid.NewGuid().ToString());

        /// <summary>
        /// This entity has a single save route, reached by POST; there is no separate insert or
        /// update call here.
        /// </summary>
        public static async Task<ResponseData> Save(LicenseModel.DeviceWhiteList device)
        => await Variables.HttpClientService.PostAsync<ResponseData>("DeviceWhiteList/save", device);

        public static async Task<ResponseData> Delete(Guid deviceId) =>
               await Variables.HttpClientService.DeleteAsync<ResponseData>($"{LicenseModel.EndPoints.DeviceWhiteList}/{ deviceId }");
    }
}
