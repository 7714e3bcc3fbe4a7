// Stand-in for Xfinium.Pdf (not served): fonts, pens, colours, alignments and images of Xfinium.Pdf.Graphics,
// the members that RalriVio's PdfHelper calls, drawn and measured through SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using SkiaSharp;

namespace Xfinium.Pdf.Graphics
{
    /// <summary>A font at one size; text is measured and drawn with its SkiaSharp typeface.</summary>
    public abstract class PdfFont
    {
        private SKFont skFont;

        internal PdfFont(SKTypeface typeface, double size)
        {
            Typeface = typeface;
            Size = size;
        }

        internal SKTypeface Typeface { get; }

        public double Size { get; }

        internal SKFont SkFont
        {
            get
            {
                if (skFont == null)
                {
                    skFont = new SKFont(Typeface, (float)Size) { Subpixel = true, Edging = SKFontEdging.Antialias };
                }
                return skFont;
            }
        }

        /// <summary>Height of one line of text: ascent, descent and leading.</summary>
        internal double LineHeight => SkFont.Spacing;

        /// <summary>Distance from the top of a line to its baseline.</summary>
        internal double Ascent => -SkFont.Metrics.Ascent;

        internal double MeasureWidth(string text) => string.IsNullOrEmpty(text) ? 0 : SkFont.MeasureText(text);

        /// <summary>The font of text that was given none: the machine's default face at 12 points.</summary>
        internal static PdfFont Default { get; } = new DefaultFont();

        private sealed class DefaultFont : PdfFont
        {
            internal DefaultFont() : base(SKTypeface.Default, 12)
            {
            }
        }
    }

    /// <summary>A TrueType font read from a stream (embedded in the PDF as Unicode text), or another size of one.</summary>
    public class PdfUnicodeTrueTypeFont : PdfFont
    {
        public PdfUnicodeTrueTypeFont(Stream ttfStream, double size, bool embed)
            : base(LoadTypeface(ttfStream), size)
        {
        }

        public PdfUnicodeTrueTypeFont(PdfUnicodeTrueTypeFont baseFont, double size)
            : base(baseFont.Typeface, size)
        {
        }

        // one typeface per font file, so that a PDF embeds each font once however often it is read
        private static readonly Dictionary<string, SKTypeface> Loaded = new Dictionary<string, SKTypeface>();

        private static SKTypeface LoadTypeface(Stream ttfStream)
        {
            if (ttfStream == null)
                throw new ArgumentNullException(nameof(ttfStream));
            using var buffer = new MemoryStream();
            ttfStream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            string key = Convert.ToHexString(SHA256.HashData(bytes));
            lock (Loaded)
            {
                if (!Loaded.TryGetValue(key, out SKTypeface typeface))
                {
                    using var data = SKData.CreateCopy(bytes);
                    typeface = SKTypeface.FromData(data) ?? throw new ArgumentException("The stream holds no TrueType font.", nameof(ttfStream));
                    Loaded[key] = typeface;
                }
                return typeface;
            }
        }
    }

    public enum PdfStandardFontFace
    {
        HelveticaBold
    }

    /// <summary>One of the standard PDF faces, taken from the machine's fonts (fontconfig picks the nearest face).</summary>
    public class PdfStandardFont : PdfFont
    {
        public PdfStandardFont(PdfStandardFontFace face, double size)
            : base(FindTypeface(face), size)
        {
        }

        private static SKTypeface FindTypeface(PdfStandardFontFace face)
        {
            switch (face)
            {
                case PdfStandardFontFace.HelveticaBold:
                default:
                    return SKTypeface.FromFamilyName("Helvetica", SKFontStyle.Bold) ?? SKTypeface.Default;
            }
        }
    }

    public class PdfRgbColor
    {
        internal PdfRgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public static PdfRgbColor Black => new PdfRgbColor(0, 0, 0);

        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }

        internal SKColor ToSKColor() => new SKColor(R, G, B);
    }

    public class PdfPen
    {
        public PdfPen(PdfRgbColor color, double width)
        {
            Color = color;
            Width = width;
        }

        internal PdfRgbColor Color { get; }

        internal double Width { get; }
    }

    /// <summary>Alignment of content in its box; Near/Top/Left side, Center/Middle, Far/Right/Bottom side.</summary>
    public enum PdfGraphicAlign
    {
        Near,
        Center,
        Far,
        Top,
        Middle,
        Bottom,
        Right
    }

    public enum PdfStringHorizontalAlign
    {
        Left,
        Center
    }

    public struct PdfSize
    {
        public PdfSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>An image decoded from its encoded bytes (PNG, JPEG, or the first frame of a GIF).</summary>
    public abstract class PdfImage
    {
        internal PdfImage(Stream stream)
        {
            using var data = SKData.Create(stream);
            Image = SKImage.FromEncodedData(data) ?? throw new ArgumentException("The stream holds no image that can be decoded.", nameof(stream));
        }

        internal SKImage Image { get; }
    }

    public class PdfPngImage : PdfImage
    {
        public PdfPngImage(Stream stream) : base(stream)
        {
        }
    }

    public class PdfJpegImage : PdfImage
    {
        public PdfJpegImage(Stream stream) : base(stream)
        {
        }
    }

    public class PdfGifImage : PdfImage
    {
        public PdfGifImage(Stream stream) : base(stream)
        {
        }
    }

    internal static class AlignExtensions
    {
        /// <summary>0 for the near side, 0.5 for the centre, 1 for the far side.</summary>
        internal static double Fraction(this PdfGraphicAlign align)
        {
            switch (align)
            {
                case PdfGraphicAlign.Center:
                case PdfGraphicAlign.Middle:
                    return 0.5;
                case PdfGraphicAlign.Far:
                case PdfGraphicAlign.Right:
                case PdfGraphicAlign.Bottom:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
