/*
 * Adds watermark text to the image file at the given path, optionally showing only the sign image.
 */
namespace RalriVio.Services
{
    public interface IImageWatermarkService
    {
        void AddWatermark(string filepath, string watermarkText, bool IsOnlyShowSignImage = false);
    }
}
