// Stand-in for Xamarin.Essentials' DeviceInfo (package Xamarin.Essentials): the app runs as on an
// Android 13 phone.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>The Android version.</summary>
        public static Version Version { get; } = new Version(13, 0);
    }
}
