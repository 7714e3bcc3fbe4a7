/*
 * Builds a thumbnail ImageSource from a url and a usecond value, and resizes image bytes by size,
 * quality and file extension.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.Services
{
    public interface IThumbnailGenerator
    {

        ImageSource GenerateThumbImage(string url, long usecond);

        byte[] ResizeImage(byte[] imageData, Size size, int quality, string file_extension);
    }
}
