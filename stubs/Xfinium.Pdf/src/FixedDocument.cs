// Stand-in for Xfinium.Pdf (not served): the members of Xfinium.Pdf that RalriVio's PdfHelper calls: a PDF read
// from a stream whose pages can be rendered, and the XMP metadata a flow document is given.
using System;
using System.IO;

namespace Xfinium.Pdf
{
    public class PdfXmpMetadata
    {
    }

    /// <summary>A PDF file read whole from a stream.</summary>
    public class PdfFixedDocument
    {
        public PdfFixedDocument(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            Bytes = buffer.ToArray();
            Pages = new PdfPageCollection(this, PDFtoImage.Conversion.GetPageCount(Bytes));
        }

        internal byte[] Bytes { get; }

        public PdfPageCollection Pages { get; }
    }

    public class PdfPageCollection
    {
        private readonly PdfFixedDocument document;
        private readonly int count;

        internal PdfPageCollection(PdfFixedDocument document, int count)
        {
            this.document = document;
            this.count = count;
        }

        public PdfPage this[int index]
        {
            get
            {
                if (index < 0 || index >= count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return new PdfPage(document, index);
            }
        }
    }

    public class PdfPage
    {
        internal PdfPage(PdfFixedDocument document, int index)
        {
            Document = document;
            Index = index;
        }

        internal PdfFixedDocument Document { get; }

        internal int Index { get; }
    }
}
