// Stand-in for Xamarin.Essentials' FilePicker (package Xamarin.Essentials): the device stand-in plays
// the phone's file picker through Picker, which answers the path of the file the user picks, or null
// when the user cancels (as no picker does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;
    }

    public class FilePickerFileType
    {
        private readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            this.fileTypes = fileTypes;
        }

        /// <summary>The file types (MIME types on Android) offered on this phone.</summary>
        public IEnumerable<string> Value =>
            fileTypes.TryGetValue(DevicePlatform.Android, out var types) ? types : Array.Empty<string>();
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public static class FilePicker
    {
        /// <summary>The phone's file picker: answers the full path of the picked file, or null.</summary>
        public static Func<PickOptions, Task<string>> Picker { get; set; }

        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            var picker = Picker;
            var path = picker == null ? null : await picker(options);
            return path == null ? null : new FileResult(path);
        }
    }
}
