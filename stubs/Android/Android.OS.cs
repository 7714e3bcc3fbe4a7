// Stand-in for Android.OS of Mono.Android: the members RalriVio.Droid calls. The "phone" is an Android 13 (API 33) device
// whose shared storage is a folder of this machine (DeviceStorage).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)33;
        }
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public string GetString(string key) => GetString(key, null);

        public string GetString(string key, string defaultValue) =>
            _values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
    }

    public static class Environment
    {
        public static string DirectoryDocuments => "Documents";

        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(Android.Runtime.DeviceStorage.ExternalStorage, type ?? string.Empty));
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public ParcelFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }

    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public class WakeLock : Java.Lang.Object
        {
            int _held;

            internal WakeLock(string tag)
            {
                Tag = tag;
            }

            public string Tag { get; }

            public bool IsHeld => _held > 0;

            public void Acquire() => _held++;

            public void Release()
            {
                if (_held == 0)
                {
                    throw new Java.Lang.Exception("WakeLock under-locked " + Tag);
                }
                _held--;
            }
        }
    }
}

namespace Android.Runtime
{
    /// <summary>Where the phone's storage lives on this machine.</summary>
    public static class DeviceStorage
    {
        /// <summary>The app's private data folder (Context.FilesDir); the machine's local application data.</summary>
        public static string AppData =>
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create);

        /// <summary>Shared storage (/storage/emulated/0): ANDROID_EXTERNAL_STORAGE, or a folder beside the app data.</summary>
        public static string ExternalStorage =>
            System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE") is string s && s.Length > 0
                ? s
                : Path.Combine(AppData, "RalriVio.Device", "storage");

        /// <summary>Where the plain devices (printers, print manager) put what they receive: ANDROID_DEVICE_OUTPUT or beside the storage.</summary>
        public static string DeviceOutput =>
            System.Environment.GetEnvironmentVariable("ANDROID_DEVICE_OUTPUT") is string s && s.Length > 0
                ? s
                : Path.Combine(AppData, "RalriVio.Device", "output");
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        static bool _updated;

        /// <summary>The resource ids are the constants of Resource.designer.cs; there is no library resource to merge.</summary>
        public static void UpdateIdValues() => _updated = true;
    }
}
