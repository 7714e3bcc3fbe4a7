// Stand-in for Xfinium.Pdf (not served): the flow content of Xfinium.Pdf.FlowDocument that RalriVio's PdfHelper
// builds (margins, borders, text and images). Every content lays itself out into vertical blocks; the same blocks
// give GetContentHeight and the page breaks of the document, so what is measured is what is paginated.
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.FormattedContent;
using Xfinium.Pdf.Graphics.Text;

namespace Xfinium.Pdf.FlowDocument
{
    /// <summary>One piece of laid-out content that is kept whole on a page; Draw is null for plain space.</summary>
    internal sealed class LayoutBlock
    {
        internal LayoutBlock(double height, Action<SKCanvas, double, double> draw)
        {
            Height = height;
            Draw = draw;
        }

        internal double Height { get; }

        /// <summary>Draws the block with its left edge at x and its top at y.</summary>
        internal Action<SKCanvas, double, double> Draw { get; }
    }

    public abstract class PdfFlowContent
    {
        public PdfFlowContentMargins OuterMargins { get; set; }

        /// <summary>Height the content takes when laid out in the given width, outer margins included.</summary>
        public double GetContentHeight(double width)
        {
            double height = 0;
            foreach (LayoutBlock block in Layout(width))
                height += block.Height;
            return height;
        }

        internal List<LayoutBlock> Layout(double width)
        {
            PdfFlowContentMargins m = OuterMargins ?? PdfFlowContentMargins.Zero;
            var blocks = new List<LayoutBlock>();
            if (m.Top != 0)
                blocks.Add(new LayoutBlock(m.Top, null));
            foreach (LayoutBlock inner in LayoutInner(width - m.Left - m.Right))
            {
                Action<SKCanvas, double, double> draw = inner.Draw;
                blocks.Add(new LayoutBlock(inner.Height, draw == null ? null : (canvas, x, y) => draw(canvas, x + m.Left, y)));
            }
            if (m.Bottom != 0)
                blocks.Add(new LayoutBlock(m.Bottom, null));
            return blocks;
        }

        /// <summary>Width the content takes when it is given the width, outer margins included.</summary>
        internal double NaturalWidth(double width)
        {
            PdfFlowContentMargins m = OuterMargins ?? PdfFlowContentMargins.Zero;
            return NaturalInnerWidth(width - m.Left - m.Right) + m.Left + m.Right;
        }

        /// <summary>Lays the content out and draws it whole, from the top at y; returns its height.</summary>
        internal double DrawWhole(SKCanvas canvas, double x, double y, double width)
        {
            double top = y;
            foreach (LayoutBlock block in Layout(width))
            {
                block.Draw?.Invoke(canvas, x, y);
                y += block.Height;
            }
            return y - top;
        }

        internal abstract List<LayoutBlock> LayoutInner(double width);

        internal virtual double NaturalInnerWidth(double width) => width;
    }

    /// <summary>Space on the left, right, top and bottom of a content or cell.</summary>
    public class PdfFlowContentMargins
    {
        public PdfFlowContentMargins(double left, double right, double top, double bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        internal static PdfFlowContentMargins Zero => new PdfFlowContentMargins(0, 0, 0, 0);

        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }

        public double Bottom { get; set; }
    }

    /// <summary>A pen per side; a side without a pen has no line.</summary>
    public class PdfFlowContentBorders
    {
        public PdfFlowContentBorders()
        {
        }

        public PdfFlowContentBorders(PdfPen pen)
        {
            Left = Right = Top = Bottom = pen;
        }

        public PdfPen Left { get; set; }

        public PdfPen Right { get; set; }

        public PdfPen Top { get; set; }

        public PdfPen Bottom { get; set; }

        /// <summary>Strokes the sides of the rectangle that have a pen.</summary>
        internal void Draw(SKCanvas canvas, double x, double y, double width, double height)
        {
            float l = (float)x, t = (float)y, r = (float)(x + width), b = (float)(y + height);
            DrawSide(canvas, Top, l, t, r, t);
            DrawSide(canvas, Bottom, l, b, r, b);
            DrawSide(canvas, Left, l, t, l, b);
            DrawSide(canvas, Right, r, t, r, b);
        }

        private static void DrawSide(SKCanvas canvas, PdfPen pen, float x0, float y0, float x1, float y1)
        {
            if (pen == null || pen.Width <= 0)
                return;
            using var paint = new SKPaint
            {
                Color = pen.Color.ToSKColor(),
                StrokeWidth = (float)pen.Width,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Square,
                IsAntialias = true
            };
            canvas.DrawLine(x0, y0, x1, y1, paint);
        }
    }

    internal static class TextDrawing
    {
        /// <summary>Draws one line of text with the top of the line at y.</summary>
        internal static void DrawLine(SKCanvas canvas, string line, PdfFont font, double x, double y)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
            canvas.DrawText(line, (float)x, (float)(y + font.Ascent), SKTextAlign.Left, font.SkFont, paint);
        }
    }

    /// <summary>Formatted text: each paragraph breaks into lines across the width, aligned as the paragraph says.</summary>
    public class PdfFlowTextContent : PdfFlowContent
    {
        private readonly PdfFormattedContent content;

        public PdfFlowTextContent(PdfFormattedContent content)
        {
            this.content = content;
        }

        internal override List<LayoutBlock> LayoutInner(double width)
        {
            var blocks = new List<LayoutBlock>();
            for (int i = 0; i < content.Paragraphs.Count; i++)
            {
                PdfFormattedParagraph paragraph = content.Paragraphs[i];
                PdfFont font = paragraph.Block.Font ?? PdfFont.Default;
                double centre = paragraph.HorizontalAlign == PdfStringHorizontalAlign.Center ? 0.5 : 0;
                foreach (string line in PdfTextEngine.BreakLines(paragraph.Block.Text, font, width, true, true))
                {
                    double offset = (width - font.MeasureWidth(line)) * centre;
                    blocks.Add(new LayoutBlock(font.LineHeight, (canvas, x, y) => TextDrawing.DrawLine(canvas, line, font, x + offset, y)));
                }
            }
            return blocks;
        }
    }

    /// <summary>An image drawn in a box of the given size (the image keeps its proportions inside the box).</summary>
    public class PdfFlowImageContent : PdfFlowContent
    {
        private readonly PdfImage image;
        private readonly double width;
        private readonly double height;

        public PdfFlowImageContent(PdfImage image, double width, double height)
        {
            this.image = image;
            this.width = width;
            this.height = height;
        }

        public PdfGraphicAlign HorizontalAlign { get; set; }

        public PdfGraphicAlign VerticalAlign { get; set; }

        internal override List<LayoutBlock> LayoutInner(double available)
        {
            return new List<LayoutBlock> { new LayoutBlock(height, (canvas, x, y) => Draw(canvas, x, y, available)) };
        }

        private void Draw(SKCanvas canvas, double x, double y, double available)
        {
            SKImage img = image.Image;
            double boxX = x + (available - width) * HorizontalAlign.Fraction();
            double scale = Math.Min(width / img.Width, height / img.Height);
            double w = img.Width * scale, h = img.Height * scale;
            double left = boxX + (width - w) * HorizontalAlign.Fraction();
            double top = y + (height - h) * VerticalAlign.Fraction();
            using var paint = new SKPaint { IsAntialias = true };
            canvas.DrawImage(img, new SKRect((float)left, (float)top, (float)(left + w), (float)(top + h)), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
        }
    }
}
