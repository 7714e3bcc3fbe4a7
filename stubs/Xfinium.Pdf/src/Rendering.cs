// Stand-in for Xfinium.Pdf (not served): page rendering of Xfinium.Pdf.Rendering as RalriVio's PdfHelper calls it,
// done by PDFium through PDFtoImage.
using System;
using System.IO;

namespace Xfinium.Pdf.Rendering
{
    public enum PdfPageImageFormat
    {
        Png
    }

    public class PdfPageRenderer
    {
        private readonly PdfPage page;

        public PdfPageRenderer(PdfPage page)
        {
            this.page = page;
        }

        /// <summary>Renders the page at the resolution (dots per inch) and writes the image to the stream.</summary>
        public void ConvertPageToImage(double dpi, Stream output, PdfPageImageFormat format)
        {
            var options = new PDFtoImage.RenderOptions(Dpi: (int)Math.Round(dpi));
            switch (format)
            {
                case PdfPageImageFormat.Png:
                default:
                    PDFtoImage.Conversion.SavePng(output, page.Document.Bytes, page.Index, options: options);
                    break;
            }
        }
    }
}
