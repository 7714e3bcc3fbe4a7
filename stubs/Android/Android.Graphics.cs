// Stand-in for Android.Graphics of Mono.Android: the members RalriVio.Droid calls, drawing and coding images with SkiaSharp.
using System;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0, 255);
        internal SKColor ToSK() => new SKColor(R, G, B, A);

        public override string ToString() => "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }

    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk { get; private set; }

        internal Bitmap(SKBitmap bitmap)
        {
            Sk = bitmap;
        }

        public enum Config
        {
            Alpha8 = 1,
            Rgb565 = 3,
            Argb8888 = 5,
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
            Webp = 2,
        }

        public int Width => Sk.Width;

        public int Height => Sk.Height;

        public bool IsRecycled => Sk == null;

        /// <summary>
        /// The config is ignored: every bitmap is 32-bit premultiplied BGRA, where Android gives
        /// Alpha8 and Rgb565 bitmaps their own pixel formats.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul)));

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // A width or height below 1 is raised to 1 here; Android throws
            // IllegalArgumentException for it.
            var info = new SKImageInfo(Math.Max(1, dstWidth), Math.Max(1, dstHeight), SKColorType.Bgra8888, SKAlphaType.Premul);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
            var scaled = new SKBitmap(info);
            src.Sk.ScalePixels(scaled, sampling);
            return new Bitmap(scaled);
        }

        /// <summary>
        /// Config and isMutable are ignored: the copy is always a mutable 32-bit bitmap.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            var copy = new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            using (var canvas = new SKCanvas(copy))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(Sk, 0, 0);
            }
            return new Bitmap(copy);
        }

        /// <summary>ARGB ints of the rectangle (x, y, width, height) into pixels from offset, rows stride apart.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    pixels[offset + row * stride + col] = (int)(uint)Sk.GetPixel(x + col, y + row);
                }
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    Sk.SetPixel(x + col, y + row, new SKColor((uint)pixels[offset + row * stride + col]));
                }
            }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format switch
            {
                CompressFormat.Jpeg => SKEncodedImageFormat.Jpeg,
                CompressFormat.Webp => SKEncodedImageFormat.Webp,
                _ => SKEncodedImageFormat.Png,
            };
            using var image = SKImage.FromBitmap(Sk);
            using var data = image.Encode(skFormat, Math.Clamp(quality, 0, 100));
            if (data == null)
            {
                return false;
            }
            data.SaveTo(stream);
            return true;
        }

        public void Recycle()
        {
            Sk?.Dispose();
            Sk = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Recycle();
            }
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InScaled { get; set; } = true;

            public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
        }

        static Bitmap From(SKBitmap decoded) => decoded == null ? null : new Bitmap(decoded);

        /// <summary>Null when the file is missing or not an image, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        /// <summary>
        /// The options are ignored in this stub, so InPreferredConfig and InScaled have no effect.
        /// </summary>
        public static Bitmap DecodeFile(string pathName, Options opts) =>
            File.Exists(pathName) ? From(SKBitmap.Decode(pathName)) : null;

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) =>
            From(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)));

        /// <summary>A drawable of the APK: its image file in the Resources/drawable folder beside the program, or null.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var name = Drawables.Drawable.NameOf(id);
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable");
            var file = name == null || !Directory.Exists(dir) ? null : Directory.EnumerateFiles(dir, name + ".*").FirstOrDefault();
            // Android scales a resource bitmap to the screen density by default; this stub returns
            // it at the file's own size.
            return file == null ? null : DecodeFile(file);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.Sk);
        }

        public int Save() => _canvas.Save();

        public void DrawText(string text, float x, float y, Paint paint)
        {
            _canvas.DrawText(text, x, y, SKTextAlign.Left, paint.Font, paint.Sk);
            _canvas.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _canvas.Dispose();
            }
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal readonly SKPaint Sk = new SKPaint();
        internal readonly SKFont Font = new SKFont { Size = 12 };

        public enum Style
        {
            Fill = 0,
            Stroke = 1,
            FillAndStroke = 2,
        }

        public Paint(PaintFlags flags)
        {
            Sk.IsAntialias = flags.HasFlag(PaintFlags.AntiAlias);
            Font.Edging = Sk.IsAntialias ? SKFontEdging.Antialias : SKFontEdging.Alias;
        }

        public Color Color
        {
            get => new Color(Sk.Color.Red, Sk.Color.Green, Sk.Color.Blue, Sk.Color.Alpha);
            set => Sk.Color = value.ToSK();
        }

        public float TextSize
        {
            get => Font.Size;
            set => Font.Size = value;
        }

        public void SetStyle(Style style)
        {
            Sk.Style = style switch
            {
                Style.Stroke => SKPaintStyle.Stroke,
                Style.FillAndStroke => SKPaintStyle.StrokeAndFill,
                _ => SKPaintStyle.Fill,
            };
        }

        public float MeasureText(string text) => Font.MeasureText(text ?? string.Empty, Sk);

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            Font.MeasureText(text.Substring(start, end - start), out var rect, Sk);
            bounds.Left = (int)Math.Floor(rect.Left);
            bounds.Top = (int)Math.Floor(rect.Top);
            bounds.Right = (int)Math.Ceiling(rect.Right);
            bounds.Bottom = (int)Math.Ceiling(rect.Bottom);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Sk.Dispose();
                Font.Dispose();
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource of the APK, known by its id (and its name in the app's Resource.Drawable).</summary>
    public class Drawable : Java.Lang.Object
    {
        protected Drawable()
        {
        }

        public Drawable(int id)
        {
            Id = id;
        }

        public int Id { get; }

        public string Name => NameOf(Id);

        internal static string NameOf(int id)
        {
            var assembly = Android.App.Application.AppAssembly;
            var type = assembly?.GetTypes().FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
            return type?.GetFields().FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == id)?.Name;
        }

        public override string ToString() => Name ?? ("0x" + Id.ToString("x8"));
    }
}
