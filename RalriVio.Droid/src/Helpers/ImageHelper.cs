/*
 * Turns image files into printer byte streams in two separate ways. GetImageBytes relies on
 * GetBitmapData: it decodes the file with SkiaSharp, rescales it to 570 dots wide and thresholds
 * luminance into a BitArray. GetImageBytes then packs that grid into 24-row bands of column bytes,
 * wrapped in escape commands. DecodeBitmapForSunmi decodes with BitmapFactory, doubles the size
 * and puts a four-byte command before GetBytesFromBitMap's output. That output is a width/height
 * header followed by row-major bit-packed pixels thresholded by RGB2Gray.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using SkiaSharp;

namespace RalriVio.Droid.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// Output: a header, then one block per 24 rows. Each block is a command with two width
        /// bytes, then three bytes per column covering 8 rows each, top row in the most significant
        /// bit, then a newline. A trailer follows the last block.
        /// </summary>
        public static IEnumerable<byte> GetImageBytes(string imagePath)
        {
            var dots = GetBitmapData(imagePath);
            var bitArray = dots.Dots;
            // Only the first two bytes of this array are written; on little-endian hardware they
            // are Width's low and high bytes.
            var width = System.BitConverter.GetBytes(dots.Width);

            // Build image data
            byte[] output;
            using (var memoryStream = new MemoryStream())
            {
                // BinaryWriter's default UTF-8 encoding writes each of these ASCII chars,
                // including 0x1B and the newline, as a single byte.
                using (var writer = new BinaryWriter(memoryStream))
                {
                    writer.Write((char)0x1B);
                    writer.Write('@');
                    writer.Write((char)0x1B);
                    writer.Write('3');
                    writer.Write((byte)24);
                    for (var i = 0; i < dots.Height; i += 24)
                    {
                        writer.Write((char)0x1B);
                        writer.Write('*');
                        writer.Write((byte)33);
                        writer.Write(width[0]);
                        writer.Write(width[1]);
                        for (var j = 0; j < dots.Width; j++)
                        {
                            for (var k = 0; k < 3; k++)
                            {
                                byte slice = 0;
                                for (var b = 0; b < 8; b++)
                                {
                                    // Because i is a multiple of 24, this equals i + 8k + b: k
                                    // picks the 8-row slice within the band and b the row within
                                    // that slice. For example, i 24, k 2, b 5 gives row 45.
                                    var y = ((i / 8) + k) * 8 + b;
                                    var bitIdx = y * dots.Width + j;
                                    var v = false;
                                    // Rows below the image fall outside the array and are padded
                                    // with blank dots. For a height of 50, the third band sends
                                    // rows 50 to 71 empty.
                                    if (bitIdx < bitArray.Length)
                                    {
                                        v = bitArray[bitIdx];
                                    }
                                    slice |= (byte)((v ? 1 : 0) << (7 - b));
                                }
                                writer.Write(slice);
                            }
                        }
                        writer.Write('\n');
                    }
                    writer.Write((char)0x1B);
                    writer.Write('3');
                    writer.Write((byte)30);
                }
                output = memoryStream.ToArray();
            }

            return output;
        }

        /// <summary>
        /// Reads the whole file into memory before decoding. Width and Height are computed the same
        /// way as the loop bounds, so Dots has exactly Width * Height entries in row-major order.
        /// </summary>
        public static BitmapData GetBitmapData(string imagePath)
        {
            byte[] data = null;

            using (var reader = new StreamReader(imagePath))
            {
                using (var ms = new MemoryStream())
                {
                    reader.BaseStream.CopyTo(ms);
                    data = ms.ToArray();
                }
            }

            using (var resized = SKBitmap.Decode(data))
            {
                // This is new code to make the logo scale to the printer resolution
                // Use ratio from source to keep the logo legiable
                double zoom = 570.0 / resized.Width;
                // For example, a 285-pixel-wide source gives zoom 2.0, a width of 570 and twice
                // the height; a wider source gets a zoom below 1 and is shrunk.
                int height = (int)(resized.Height * zoom);
                int width = (int)(resized.Width * zoom);
                int iMono = width * height;

                var monoData = new BitArray(iMono);
                var offset2 = 0;
                for (var y = 0; y < height; ++y)
                {
                    for (var x = 0; x < width; ++x)
                    {
                        // This is new code to make the logo scale to the printer resolution
                        // Instead of a 1:1 copy we stretch the horizontal and vertical dots
                        int p1 = (int)(x / zoom);
                        // Each dot samples the source at its position divided by zoom. With zoom
                        // 2, dots (0,0) through (1,1) all read source pixel (0,0).
                        int p2 = (int)(y / zoom);

                        var color = resized.GetPixel(p1, p2);
                        // Weighted luminance; a value below 127 counts as dark and sets the dot.
                        var rgb = (int)(color.Red * 0.3 + color.Green * 0.587 + color.Blue * 0.114);
                        monoData[offset2] = rgb < 127;
                        offset2=offset2+1;
                    }
                }

                return new BitmapData
                {
                    Dots = monoData,
                    Height = (int)(resized.Height * zoom),
                    Width = (int)(resized.Width * zoom),
                };
            }
        }

        /// <summary>
        /// Doubles both dimensions with unfiltered scaling, so each source pixel becomes a 2 x 2
        /// block. The four command bytes come first, then GetBytesFromBitMap's header and bits.
        /// </summary>
        public static byte[] DecodeBitmapForSunmi(string imagePath)
        {
            var gir = BitmapFactory.DecodeFile(imagePath);
            var bitmap = Bitmap.CreateScaledBitmap(gir, gir.Width * 2, gir.Height * 2, false);

            var bitList = new List<byte>();
            var command = new byte[] { 29, 118, 48, 0 };
            bitList.AddRange(command);
            var result = GetBytesFromBitMap(bitmap);
            bitList.AddRange(result);

            return bitList.ToArray();
        }

        public static byte[] GetBytesFromBitMap(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Bytes per row, rounded up. A width of 100 gives 99 / 8 + 1 = 13 bytes, which leaves
            // the last 4 bits of each row zero.
            int w = (width - 1) / 8 + 1;
            byte[] data = new byte[(height * w + 4)];
            // Four-byte header: row bytes as low/high, then height as low/high. Pixel data starts
            // at index 4.
            data[0] = (byte)w;
            data[1] = (byte)(w >> 8);
            data[2] = (byte)height;
            data[3] = (byte)(height >> 8);

            int[] pixels = new int[width * height];
            bitmap.GetPixels(pixels, 0, width, 0, 0, width, height);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // The pixel int is packed ARGB; the masks take red, green and blue and ignore
                    // alpha.
                    int color = pixels[i * width + j];
                    int r = (color & 0xff0000) >> 16;
                    int g = (color & 0xff00) >> 8;
                    int b = (color & 0xff);
                    byte bit = RGB2Gray(r, g, b);
                    // Pixel j of row i lands in byte j / 8 of that row, most significant bit
                    // first. For example, j 10 sets bit 5 of the row's second byte.
                    data[w * i + j / 8 + 4] = (byte)(data[w * i + j / 8 + 4] | (bit << (7 - j % 8)));

                }
            }
            return data;
        }

        /// <summary>
        /// Returns 1, meaning a printed dot, for weighted gray below 200, so only fairly light
        /// pixels stay blank.
        /// </summary>
        private static byte RGB2Gray(int r, int g, int b)
        {
            double gray = 0.299 * r + 0.587 * g + 0.114 * b;
            if (gray >= 200)
            {
                return 0x00;
            }
            else
            {
                return 0x01;
            }

        }
    }

    /// <summary>
    /// Row-major dot grid from GetBitmapData: Dots[y * Width + x] is true for a dark dot.
    /// </summary>
    public class BitmapData
    {
        public BitArray Dots { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        

    }
}
