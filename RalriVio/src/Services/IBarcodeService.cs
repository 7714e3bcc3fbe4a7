/*
 * Turns text into an image stream, 100 by 100 unless a size is given.
 */
using System.IO;

namespace RalriVio.Services
{
    public interface IBarcodeService
    {
        Stream ConvertImageStream(string text, int width = 100, int height = 100);
    }
}
