/*
 * Decodes an image from a stream or a byte array, shrinks it so neither side exceeds maxScale
 * while keeping its aspect ratio, and re-encodes it as JPEG at the given quality. Both Resize
 * overloads pass the decoded SKImage to GetResizedImage. That method takes the target size from
 * GetValidWidthAndHeight, draws into a surface of that size and returns the encoded bytes as a
 * stream owned by the caller.
 */
using SkiaSharp;
using System.IO;

namespace AzureBlobHelper
{
    public class ImageUtils
    {
        public static Stream Resize(
            Stream imageStream,
            int maxScale,
            int quality
        )
        {
            // The decoded image is disposed when Resize returns, after GetResizedImage has already
            // encoded the new image.
            using (SKImage skImg = SKImage.FromEncodedData(imageStream))
            return GetResizedImage(skImg, maxScale, quality);
        }
        public static Stream Resize(
            byte[] imageBytes,
            int maxScale,
            int quality
        )
        {
            using (SKImage skImg = SKImage.FromEncodedData(imageBytes))
            return GetResizedImage(skImg, maxScale, quality);
        }
        private static Stream GetResizedImage(SKImage skImg,int maxScale, int quality)
        {
            (int width, int height) = GetValidWidthAndHeight(skImg.Width, skImg.Height, maxScale);
            // Keeps the source color and alpha settings and changes only the size.
            SKImageInfo info = skImg.Info;
            info.Width = width;
            info.Height = height;
            using (SKSurface surface = SKSurface.Create(info))
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.IsAntialias = true;
                    paint.FilterQuality = SKFilterQuality.Medium;
                    // Drawing the whole source into the target rectangle does the scaling, with
                    // antialiasing and Medium filtering.
                    surface.Canvas.DrawImage(skImg, new SKRectI(0, 0, width, height), paint);
                    surface.Canvas.Flush();
                    using (SKImage resize = surface.Snapshot())
                    {
                        SKData jpg = resize.Encode(SKEncodedImageFormat.Jpeg, quality);
                        // AsStream(true) gives the stream ownership of the encoded data, so
                        // disposing the snapshot and surface afterwards leaves it readable.
                        Stream result = jpg.AsStream(true);
                        return result;
                    }
                }
            }
        }
        private static (int, int) GetValidWidthAndHeight(int originalWidth,int originalHeight,int maxScale)
        {
            // Only shrinks images: one within maxScale on both sides keeps its size.
            if (originalWidth > maxScale || originalHeight > maxScale)
            {
                int resultWidth, resultHeight;
                // With maxScale 500, a 2000x1000 image gives scale 2.0, width 500 and height 250,
                // while a 1000x2000 one gives height 500 and width 250; a square takes the else
                // branch, and the int cast truncates.
                float scale = (float)originalWidth / originalHeight;
                if (originalWidth > originalHeight)
                {
                    resultWidth = maxScale;
                    resultHeight = (int)(resultWidth / scale);
                }
                else
                {
                    resultHeight = maxScale;
                    resultWidth = (int)(resultHeight * scale);
                }
                return (resultWidth, resultHeight);
            }
            return (originalWidth, originalHeight);
        }
    }
}
