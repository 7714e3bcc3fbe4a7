using RalriVio.Controls;
using RalriVio.Globals;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RalriVio.Helpers
{
    /// <summary>
    /// The device's licence: kept in the file Variables.LicFilePath as the licence server's
    /// LicenseModel.Device record (JSON, encrypted with SecurityHelper), judged by its own dates.
    /// A licence comes only from the licence server; nothing here makes one.
    /// </summary>
    public static class Licensing
    {
        /// <summary>
        /// The stored licence, or null when there is no file or it cannot be read.
        /// </summary>
        public static LicenseModel.Device ReadLicenseFile()
        {
            try
            {
                if (string.IsNullOrEmpty(Variables.LicFilePath) || !File.Exists(Variables.LicFilePath))
                    return null;
                return JsonHelper.Deserialize<LicenseModel.Device>(SecurityHelper.DecryptString_Aes(File.ReadAllText(Variables.LicFilePath)));
            }
            catch (Exception ex)
            {
                Logger.Log(ex, nameof(ReadLicenseFile));
                return null;
            }
        }

        /// <summary>
        /// Stores the licence in the licence file and makes it the current one
        /// (Variables.DeviceInfo).
        /// </summary>
        public static void SaveLicenseInfo(LicenseModel.Device device)
        {
            File.WriteAllText(Variables.LicFilePath, SecurityHelper.EncryptString_Aes(JsonHelper.Serialize(device)));
            Variables.DeviceInfo = device;
        }

        /// <summary>
        /// Days left from today to the end of the licence (installed date plus the licence's days);
        /// 0 or less once it has run out.
        /// </summary>
        public static int CalcRemainDays(DateTime installedDate, int? licenseDays)
        {
            return (installedDate.Date.AddDays(licenseDays ?? 0) - DateTime.Now.Date).Days;
        }

        public static string GetRemainDayString(DateTime installedDate, int? licenseDays)
        {
            var days = CalcRemainDays(installedDate, licenseDays);
            return days + (days > 1 ? " days" : " day");
        }

        /// <summary>
        /// A licence is valid while it has days left; no licence is never valid.
        /// </summary>
        public static bool IsLicenseValid(LicenseModel.Device device)
        {
            return device != null && CalcRemainDays(device.installedDate, device.licenseDays) > 0;
        }

        /// <summary>
        /// Asks the licence server for a trial licence of this device. Returns the licence it gives
        /// when that licence is valid; otherwise shows why there is none and returns null.
        /// </summary>
        public static LicenseModel.Device RequestTrialLicenseAndShowErrMsg(LicenseModel.Device device)
        {
            string error;
            try
            {
                var license = Task.Run(() => LicenseAPIAccess.Device.Original.RequestTrialLicenseByDeviceType(Variables.DeviceType, device)).Result;
                if (IsLicenseValid(license))
                    return license;
                error = "No valid trial license for this device.";
            }
            catch (Exception ex)
            {
                error = Logger.GetInnerMessage(ex);
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await AlertDialog.ShowErrorDialog(error));
            return null;
        }
    }
}
