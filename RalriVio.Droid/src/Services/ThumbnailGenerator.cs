/*
 * Makes images for the shared UI: it grabs a video frame as a PNG ImageSource, and it scales
 * encoded images so that their longer side fits a target size before re-encoding them as PNG or
 * JPEG.
 */
using Android.Graphics;
using Android.Media;
using RalriVio.Services;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.ThumbnailGenerator))]
namespace RalriVio.Droid.Services
{
    public class ThumbnailGenerator : IThumbnailGenerator
    {
        public ImageSource GenerateThumbImage(string url, long usecond)
        {
            MediaMetadataRetriever retriever = new MediaMetadataRetriever();

            retriever.SetDataSource(url, new Dictionary<string, string>());
            // The time is in microseconds; a null frame makes the method return null.
            var result = retriever.GetFrameAtTime(usecond);
            if (result != null)
            {
                MemoryStream ms = new MemoryStream();

                // PNG is lossless, so the quality value of 0 has no effect on the output.
                result.Compress(Bitmap.CompressFormat.Png, 0, ms);
                byte[] bitmapData = ms.ToArray();

                // Each call to the factory opens a new stream over the same bytes, so the image
                // source can be read more than once.
                return ImageSource.FromStream(() => new MemoryStream(bitmapData));
            }
            return null;
        }

        public byte[] ResizeImage(byte[] imageData, Size size, int quality, string file_extension)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            var originalWidth = (double)originalImage.Width;
            var originalHeight = (double)originalImage.Height;

            var canvasWidth = 0d;

            // The scale comes from the longer side: 4000x3000 with size 800x800 gives 800/4000 =
            // 0.2, so 800x600; a square image uses the height ratio.
            if (originalWidth > originalHeight)
            {
                canvasWidth = size.Width / originalWidth;
            }
            else
            {
                canvasWidth = size.Height / originalHeight;
            }

            double newHeight = originalHeight * canvasWidth;
            double newWidth = originalWidth * canvasWidth;

            // The new size is truncated to whole pixels, and filtering is turned off.
            Bitmap resizedBitmap = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);

            using (MemoryStream ms = new MemoryStream())
            {
                // Any extension containing "png" gives PNG; everything else is encoded as JPEG at
                // the given quality.
                resizedBitmap.Compress(file_extension.Contains("png") ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg, quality, ms); // Compress to targeted Format (PNG is lossless)
                return ms.ToArray();
            }
        }
    }
}
