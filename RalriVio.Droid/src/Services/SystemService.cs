/*
 * Opens the system Bluetooth settings screen and checks or requests the Bluetooth connect
 * permission, exposed to shared code through the Xamarin.Forms dependency service.
 */
using Android.Content;
using RalriVio.Droid.Helpers;
using RalriVio.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.SystemService))]
namespace RalriVio.Droid.Services
{
    public class SystemService : ISystemService
    {
        public void OpenBluetoothSetting()
        {
            Intent bluetoothSetting = new Intent();
            bluetoothSetting.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
            // Starting an activity from the application context, not an activity, requires the
            // NewTask flag.
            bluetoothSetting.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(bluetoothSetting);
        }

        /// <summary>
        /// Asks the user only when the permission is not already granted.
        /// </summary>
        public async Task<bool> RequestBluetoothPermission()
        {
            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<BluetoothConnectPermission>();
            if (status == PermissionStatus.Granted)
                return true;

            // The user is prompted here, and any status except Granted, such as denied, returns
            // false.
            status = await Xamarin.Essentials.Permissions.RequestAsync<BluetoothConnectPermission>();
            return status == PermissionStatus.Granted;
        }
    }
}
