// Stand-in for Xam.Plugin.Media's CrossMedia (package Xam.Plugin.Media, not served). There is no
// camera here: the device stand-in plays it through Camera, which answers with the file of the
// photo taken (or null when the user cancels). Without it the phone has no camera.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        /// <summary>The camera of the device stand-in: takes a photo and answers its file path, or null.</summary>
        public static Func<StoreCameraMediaOptions, Task<string>> Camera { get; set; }

        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable => CrossMedia.Camera != null;

        public bool IsTakePhotoSupported => CrossMedia.Camera != null;

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            var camera = CrossMedia.Camera;
            if (camera == null)
                throw new NotSupportedException("No camera on this device.");
            var path = await camera(options);
            token.ThrowIfCancellationRequested();
            return path == null ? null : new MediaFile(path);
        }
    }
}
