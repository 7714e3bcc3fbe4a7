// Stand-in for Xfinium.Pdf (not served): the flow document of Xfinium.Pdf.FlowDocument as RalriVio's PdfHelper
// uses it. Content is laid out on pages as it is added; a page is created when the first content comes or when a
// block no longer fits, PageCreated is raised and then that page's footer is set down (so the handler can write
// "Page X of Y" into it). Save writes the pages as a PDF through SkiaSharp's PDF backend.
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Xfinium.Pdf.FlowDocument
{
    public class PdfFlowDocumentDefaults
    {
        public bool EnableAutomaticTagging { get; set; }

        public PdfFlowPageDefaults PageDefaults { get; } = new PdfFlowPageDefaults();
    }

    /// <summary>Size and margins of the pages created from now on; A4 with half-inch margins unless set.</summary>
    public class PdfFlowPageDefaults
    {
        public double Width { get; set; } = 595;

        public double Height { get; set; } = 842;

        public PdfFlowContentMargins Margins { get; } = new PdfFlowContentMargins(36, 36, 36, 36);
    }

    public class PdfFlowDocumentHeadersFooters
    {
        /// <summary>Footer of every page, or of the pages after the first when FirstPageFooter is set.</summary>
        public PdfFlowDocumentFooter MainFooter { get; set; }

        public PdfFlowDocumentFooter FirstPageFooter { get; set; }
    }

    /// <summary>Content stacked at the foot of a page, its bottom BottomMargin above the page's lower edge.</summary>
    public class PdfFlowDocumentFooter
    {
        public double BottomMargin { get; set; }

        public IList<PdfFlowContent> Content { get; } = new List<PdfFlowContent>();

        internal void Draw(SKCanvas canvas, double x, double pageHeight, double width)
        {
            double height = 0;
            foreach (PdfFlowContent content in Content)
                height += content.GetContentHeight(width);
            double y = pageHeight - BottomMargin - height;
            foreach (PdfFlowContent content in Content)
                y += content.DrawWhole(canvas, x, y, width);
        }
    }

    public class PdfFlowPageCreatedEventArgs : EventArgs
    {
        internal PdfFlowPageCreatedEventArgs()
        {
        }
    }

    public class PdfFlowDocument
    {
        private const double Tolerance = 0.001;

        private readonly PdfFlowDocumentDefaults defaults;
        private readonly List<Page> pages = new List<Page>();
        private double cursor;

        public PdfFlowDocument(PdfFlowDocumentDefaults defaults)
        {
            this.defaults = defaults;
        }

        public string Language { get; set; }

        public PdfXmpMetadata XmpMetadata { get; set; }

        public PdfFlowDocumentHeadersFooters HeadersFooters { get; } = new PdfFlowDocumentHeadersFooters();

        public event EventHandler<PdfFlowPageCreatedEventArgs> PageCreated;

        private sealed class Page
        {
            internal double Width, Height, Left, Top, Bottom, ContentWidth;
            internal readonly List<(LayoutBlock Block, double X, double Y)> Items = new List<(LayoutBlock, double, double)>();
            internal SKPicture Footer;
        }

        /// <summary>Lays the content out below what is already on the page, going on to new pages between blocks.</summary>
        public void AddContent(PdfFlowContent content)
        {
            Page page = pages.Count == 0 ? NewPage() : pages[pages.Count - 1];
            foreach (LayoutBlock block in content.Layout(page.ContentWidth))
            {
                if (block.Draw == null)
                {
                    cursor = Math.Min(cursor + block.Height, page.Bottom);
                    continue;
                }
                if (cursor + block.Height > page.Bottom + Tolerance && cursor > page.Top + Tolerance)
                    page = NewPage();
                page.Items.Add((block, page.Left, cursor));
                cursor += block.Height;
            }
        }

        private Page NewPage()
        {
            PdfFlowPageDefaults d = defaults.PageDefaults;
            var page = new Page
            {
                Width = d.Width,
                Height = d.Height,
                Left = d.Margins.Left,
                Top = d.Margins.Top,
                Bottom = d.Height - d.Margins.Bottom,
                ContentWidth = d.Width - d.Margins.Left - d.Margins.Right
            };
            pages.Add(page);
            cursor = page.Top;

            PageCreated?.Invoke(this, new PdfFlowPageCreatedEventArgs());

            PdfFlowDocumentFooter footer = pages.Count == 1 && HeadersFooters.FirstPageFooter != null ? HeadersFooters.FirstPageFooter : HeadersFooters.MainFooter;
            if (footer != null)
            {
                using var recorder = new SKPictureRecorder();
                SKCanvas canvas = recorder.BeginRecording(new SKRect(0, 0, (float)page.Width, (float)page.Height));
                footer.Draw(canvas, page.Left, page.Height, page.ContentWidth);
                page.Footer = recorder.EndRecording();
            }
            return page;
        }

        /// <summary>Writes the document as a PDF to the stream (which stays open).</summary>
        public void Save(Stream stream)
        {
            if (pages.Count == 0)
                NewPage();
            using var buffer = new MemoryStream();
            using (SKDocument document = SKDocument.CreatePdf(buffer))
            {
                foreach (Page page in pages)
                {
                    SKCanvas canvas = document.BeginPage((float)page.Width, (float)page.Height);
                    foreach ((LayoutBlock block, double x, double y) in page.Items)
                        block.Draw(canvas, x, y);
                    if (page.Footer != null)
                        canvas.DrawPicture(page.Footer);
                    document.EndPage();
                }
                document.Close();
            }
            buffer.Position = 0;
            buffer.CopyTo(stream);
        }
    }
}
