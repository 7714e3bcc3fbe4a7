/*
 * Wraps the Device endpoints on the shared Variables.HttpClientService in two sets: the nested
 * class Original calls the unversioned "Device" routes, and the outer static methods call the
 * "Device/v2" routes. Several operations exist in both sets with different return shapes; for
 * example, AddLicense returns a Device from Original but an ActionResult from the v2 method.
 * Callers therefore pick the set that matches the server route they target. GETs end in a fresh
 * Guid so every read has its own URL, and lookups that need structured input send a body instead.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace LicenseAPIAccess
{
    public class Device
    {
        /// <summary>
        /// Calls the unversioned Device routes; interpolating {Guid.NewGuid()} formats the Guid the
        /// same way as Guid.NewGuid().ToString() does in the outer methods.
        /// </summary>
        public class Original
        {
            /// <summary>
            /// The server's count is read directly as an int; deviceId "A1" and deviceType "T" give
            /// the path "{EndPoints.Device}/RemainingLicense/A1/T/" followed by a fresh Guid.
            /// </summary>
            public static async Task<int> GetRemainingLicenseById(string deviceId, string deviceType) =>
                await Variables.HttpClientService.GetAsync<int>($"{LicenseModel.EndPoints.Device}/RemainingLicense/{deviceId}/{deviceType}/{Guid.NewGuid()}");

            public static async Task<IEnumerable<LicenseModel.Device>> GetAll(string devId) =>
                await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Device>>($"{LicenseModel.EndPoints.Device}/{Guid.NewGuid()}");

            public static async Task<LicenseModel.Device> GetById(string deviceId, string deviceType) =>
                await Variables.HttpClientService.GetAsync<LicenseModel.Device>($"{LicenseModel.EndPoints.Device}/{deviceId}/{deviceType}/{Guid.NewGuid()}");

            public static async Task<IEnumerable<LicenseModel.Device>> GetByDeviceType(string deviceId, string deviceType) =>
                await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Device>>($"{LicenseModel.EndPoints.Device}/DeviceType/{deviceType}/{Guid.NewGuid()}");

            public static async Task<LicenseModel.Device> GetByUninstalledCode(string deviceType, string uninstalledCode) =>
                await Variables.HttpClientService.GetAsync<LicenseModel.Device>($"{LicenseModel.EndPoints.Device}/UnInstalledCode/{deviceType}/{uninstalledCode}/{Guid.NewGuid()}");

            public static async Task<string> Insert(LicenseModel.Device device) =>
               await Variables.HttpClientService.PutAsync<string>("Device", device);

            public static async Task<string> Update(LicenseModel.Device device) =>
               await Variables.HttpClientService.PostAsync<string>("Device", device);

            /// <summary>
            /// The device-type segment is fixed in the route; RequestTrialLicenseByDeviceType below
            /// takes that segment from the caller instead.
            /// </summary>
            public static async Task<LicenseModel.Device> RequestTrialLicense(LicenseModel.Device device) =>
              await Variables.HttpClientService.PostAsync<LicenseModel.Device>("Device/RequestTrialLicense/VALNOTEC_Mobile", device);

            public static async Task<LicenseModel.Device> RequestTrialLicenseByDeviceType(string deviceType, LicenseModel.Device device) =>
              await Variables.HttpClientService.PostAsync<LicenseModel.Device>($"Device/RequestTrialLicenseByDeviceType/{deviceType}", device);

            public static async Task<LicenseModel.Device> DeviceLicenseTransfer(LicenseTransfer licenseTransfer) =>
                await Variables.HttpClientService.PostAsync<LicenseModel.Device>($"Device/LicenseTransfer", licenseTransfer);

            public static async Task<LicenseModel.Device> AddLicense(AddLicense addLicense) =>
               await Variables.HttpClientService.PostAsync<LicenseModel.Device>($"Device/AddLicense", addLicense);

            public static async Task<LicenseModel.Device> DeviceUnInstall(LicenseModel.Device device) =>
               await Variables.HttpClientService.PostAsync<LicenseModel.Device>($"Device/Uninstall", device);

            /// <summary>
            /// The two ids and the type are sent in a DeviceIdUpdateParam body, and the int the
            /// server returns is passed back unchanged.
            /// </summary>
            public static async Task<int> UpdateDeviceId(string newDeviceId, string oldDeviceId, string deviceType) =>
              await Variables.HttpClientService.PostAsync<int>($"Device/UpdateDeviceId", new DeviceIdUpdateParam { newDeviceId = newDeviceId, oldDeviceId = oldDeviceId, deviceType = deviceType });

            public static async Task<string> Delete(string deviceId, string deviceType) =>
                await Variables.HttpClientService.DeleteAsync<string>("Device/" + deviceId + "/" + deviceType);
        }


        public static async Task<IEnumerable<LicenseModel.Device>> Get(string devId) =>
              await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Device>>("Device/v2/" + devId + "/" + Guid.NewGuid().ToString());

        public static async Task<DeviceInfoResult> Get(DeviceInfoParam param) =>
            await Variables.HttpClientService.PostAsync<DeviceInfoResult>("Device/v2/ByParam", param);

        public static async Task<IEnumerable<LicenseModel.Device>> GetByDeviceType(string deviceType) =>
            await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Device>>("Device/v2/DeviceType/" + deviceType + "/" + Guid.NewGuid().ToString());

        /// <summary>
        /// Sends the id and type as a DeviceIdParam body with PATCH rather than in a GET path, so
        /// the URL carries no Guid suffix and the values need no path escaping.
        /// </summary>
        public static async Task<LicenseModel.Device> GetById(string deviceId, string deviceType) =>
            await Variables.HttpClientService.PatchAsync<LicenseModel.Device>("Device/v2/ById", new DeviceIdParam { DeviceId = deviceId, DeviceType = deviceType });

        public static async Task<LicenseModel.Device> GetByUnInstalledCode(string deviceType, string uninstalledCode) =>
            await Variables.HttpClientService.GetAsync<LicenseModel.Device>("Device/v2/UnInstalledCode/" + deviceType + "/" + uninstalledCode + "/" + Guid.NewGuid().ToString());

        /// <summary>
        /// Takes no input; the server performs the calculation and reports its outcome as an
        /// ActionResult.
        /// </summary>
        public static async Task<ActionResult> CalculateDeviceRemainingDays() =>
         await Variables.HttpClientService.GetAsync<ActionResult>("Device/v2/CalculateDeviceRemainingDays/" + Guid.NewGuid().ToString());

        public static async Task<ActionResult> Insert(LicenseModel.Device device) =>
           await Variables.HttpClientService.PostAsync<ActionResult>("Device/v2", device);

        public static async Task<ActionResult> Update(LicenseModel.Device device) =>
           await Variables.HttpClientService.PutAsync<ActionResult>("Device/v2", device);


        /// <summary>
        /// Posts the whole device to a separate v2 route for uninstall data, apart from the general
        /// Update, which uses PUT.
        /// </summary>
        public static async Task<ActionResult> UpdateUninstallData(LicenseModel.Device device) =>
       await Variables.HttpClientService.PostAsync<ActionResult>("Device/v2/UpdateUninstallData", device);

        public static void Delete(string deviceId, string deviceType) =>
            Task.FromResult(Variables.HttpClientService.DeleteAsync<ActionResult>("Device/v2/" + deviceId + "/" + deviceType));

        public static void DeviceLicenseTransfer(LicenseTransfer licenseTransfer) =>
        Task.FromResult(Variables.HttpClientService.PostAsync<ActionResult>("Device/v2/LicenseTransfer", licenseTransfer));

        /// <summary>
        /// The remaining count arrives as a string and is converted with int.Parse. A reply of "5"
        /// yields 5, while non-numeric text throws FormatException and null throws
        /// ArgumentNullException.
        /// </summary>
        public static async Task<int> GetRemainingLicense(string deviceId, string deviceType)
        {
            var result = await Variables.HttpClientService.GetAsync<string>("Device/v2/RemainingLicense/" + deviceId + "/" + deviceType + "/" + Guid.NewGuid().ToString());
            return int.Parse(result);
        }

        /// <summary>
        /// Uses the same fixed device-type route segment as Original.RequestTrialLicense, but on
        /// the v2 path.
        /// </summary>
        public static async Task<LicenseModel.Device> RequestTrialLicense(LicenseModel.Device device) =>
         await Variables.HttpClientService.PostAsync<LicenseModel.Device>("Device/v2/RequestTrialLicense/VALNOTEC_Mobile", device);

        public static async Task<ActionResult> AddLicense(AddLicense addLicense) =>
        await Variables.HttpClientService.PostAsync<ActionResult>("Device/v2/AddLicense", addLicense);

        public static async Task<ActionResult> DeviceUnInstall(LicenseModel.Device device) =>
          await Variables.HttpClientService.PostAsync<ActionResult>("Device/v2/Uninstall", device);
    }
}
