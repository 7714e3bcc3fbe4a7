/*
 * Stamps one line of black text onto an image file in place and scales the text to span most of
 * the image width. The result is written as PNG to a temporary file. That file replaces the
 * original only when compression succeeds, and any exception is swallowed.
 */
using Android.Content;
using Android.Graphics;
using RalriVio.Droid.Services;
using RalriVio.Services;
using System.IO;
using Color = Android.Graphics.Color;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.ImageWatermarkService))]
namespace RalriVio.Droid.Services
{
    class ImageWatermarkService : IImageWatermarkService
    {
        public void AddWatermark(string filepath, string watermarkText, bool IsOnlyShowSignImage = false)
        {
            try
            {
                //Copy bitmap to Config.Argb8888 for resolve error: IllegalStateException: Immutable bitmap passed to Canvas constructor
                using (var bmp = BitmapFactory.DecodeFile(filepath) //Decode local image file path to bitmap 
                .Copy(Bitmap.Config.Argb8888, true))
                {
                    Canvas canvas = new Canvas(bmp);
                    canvas.Save();
                    Paint paint = new Paint(PaintFlags.AntiAlias);
                    paint.SetStyle(Paint.Style.FillAndStroke);
                    paint.Color = Color.Black;

                    float widthText = paint.MeasureText(watermarkText);
                    float widthFactor = IsOnlyShowSignImage ? 1 : 90F / 100;
                    // MeasureText used the paint's current size, so multiplying that size by
                    // target width over measured width makes the text about widthFactor times the
                    // bitmap width. For example, text 60 px wide at size 12 on a 1000 px image
                    // with factor 0.9 gives 0.9 * 1000 * 12 / 60 = 180.
                    paint.TextSize = widthFactor * bmp.Width * paint.TextSize / widthText; //Resize text to canvas width

                    Rect bounds = new Rect();
                    paint.GetTextBounds(watermarkText, 0, watermarkText.Length, bounds); //Get width, height of text

                    // Placed 5 px from the left edge, with its baseline 95 px from the top.
                    canvas.DrawText(watermarkText, 5, 95, paint);
                    // Writing to a temporary file first leaves the original untouched when
                    // compression fails.
                    string tempPath = filepath + ".tmp";
                    bool compressed;
                    using (var fs = File.Create(tempPath))
                    {
                        compressed = bmp.Compress(Bitmap.CompressFormat.Png, 80, fs);
                        fs.Flush();
                    }
                    if (compressed)
                    {
                        if (File.Exists(filepath))
                        {
                            File.Delete(filepath);
                        }
                        File.Move(tempPath, filepath);
                    }
                    else
                    {
                        File.Delete(tempPath);
                    }
                    bmp.Recycle();
                }
            }
            catch
            {

            }
        }
    }
}
