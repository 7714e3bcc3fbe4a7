/*
 * Declares a Xamarin.Essentials permission for Android's BluetoothConnect and registers it with
 * the Xamarin.Forms DependencyService.
 */
using System.Collections.Generic;
using Android.Bluetooth;
using RalriVio.Droid.Helpers;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

[assembly: Xamarin.Forms.Dependency(typeof(BluetoothConnectPermission))]
namespace RalriVio.Droid.Helpers
{
    class BluetoothConnectPermission : BasePlatformPermission
    {
        /// <summary>
        /// The true flag makes this a runtime permission that the user must grant.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
    {
        (Android.Manifest.Permission.BluetoothConnect, true),
    }.ToArray();
    }

}
