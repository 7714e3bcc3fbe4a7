/*
 * Renders text as a QR code bitmap with ZXing and returns it as PNG bytes in an in-memory stream,
 * 100 by 100 pixels unless other sizes are given.
 */
using RalriVio.Droid;
using RalriVio.Services;
using System.IO;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;
[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.BarcodeService))]
namespace RalriVio.Droid.Services
{
    public class BarcodeService : IBarcodeService
    {
        public Stream ConvertImageStream(string text, int width = 100, int height = 100)
        {
            // Margin 0 leaves no quiet-zone border around the symbol.
            var barcodeWriter = new BarcodeWriter()
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 0
                }
            };
            barcodeWriter.Renderer = new BitmapRenderer();
            var image = barcodeWriter.Write(text);

            var stream = new MemoryStream();
            image.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
            // Rewound so the caller reads the PNG from its first byte; disposing the stream is
            // left to the caller.
            stream.Position = 0;
            return stream;
        }
    }
}
