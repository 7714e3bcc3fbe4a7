/*
 * Provides a device identifier string and launches the system package installer for an APK.
 * GetDeviceId prefers the IMEI on Android versions before 10 and falls back to the Android ID,
 * prefixing each with its source.
 */
using Android.App;
using Android.Content;
using Android.Net;
using RalriVio.Droid.Services;
using RalriVio.Services;
using System;
using System.Text;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.DeviceService))]
namespace RalriVio.Droid.Services
{
    public class DeviceService : IDeviceService
    {
        public string GetDeviceId()
        {
            string androidId;
            if ((int)Android.OS.Build.VERSION.SdkInt < 29)
            {
                //Phone need permission Manifest.permission.ReadPhoneState
                //Can't get Device Id on Android>=10, System.Security.SecurityException: 'Getting device identification (IMSI/IMEI/MSISDN/IMEI-SV) is forbidden when the device owner is on another user.'
                var telephonyManager = (Android.Telephony.TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
                // Slot 0 is the first SIM slot. A blank IMEI falls through to the Android ID.
                var imei = telephonyManager.GetImei(0);
                if (!string.IsNullOrWhiteSpace(imei))
                {
                    return $"IMEI{imei}";
                }
            }
            androidId = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            if (!string.IsNullOrWhiteSpace(androidId))
            {
                return $"AndroidId{androidId}";
            }
            // Null when neither identifier is available.
            return default;
        }

        public void InstallPackage(object filePath)
        {
            // Anything other than an Android Uri, including null, is ignored without error.
            var packageName = filePath as Android.Net.Uri;
            if (packageName is null)
            {
                return;
            }

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(packageName, "application/vnd.android.package-archive");
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity. GrantReadUriPermission lets the installer read the
            // file behind the Uri.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.PutExtra(Intent.ExtraNotUnknownSource, true);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
