// Stand-in for Xam.Plugin.Media's abstractions (package Xam.Plugin.Media, not served).
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
    }

    /// <summary>
    /// Empty here, unlike the plugin's options, which carry settings such as Directory and Name.
    /// </summary>
    public class StoreCameraMediaOptions
    {
    }

    /// <summary>A photo on the device's storage.</summary>
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}
