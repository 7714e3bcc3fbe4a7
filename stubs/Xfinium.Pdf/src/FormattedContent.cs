// Stand-in for Xfinium.Pdf (not served): the formatted text of Xfinium.Pdf.Graphics.FormattedContent that
// RalriVio's PdfHelper builds (paragraphs of one text block each, aligned per paragraph).
using System.Collections.Generic;

namespace Xfinium.Pdf.Graphics.FormattedContent
{
    public class PdfFormattedContent
    {
        public PdfFormattedParagraphCollection Paragraphs { get; } = new PdfFormattedParagraphCollection();
    }

    public class PdfFormattedParagraphCollection
    {
        private readonly List<PdfFormattedParagraph> items = new List<PdfFormattedParagraph>();

        public int Count => items.Count;

        public PdfFormattedParagraph this[int index] => items[index];

        /// <summary>Adds a paragraph that holds the text block.</summary>
        public void Add(PdfFormattedTextBlock textBlock)
        {
            items.Add(new PdfFormattedParagraph(textBlock));
        }
    }

    public class PdfFormattedParagraph
    {
        internal PdfFormattedParagraph(PdfFormattedTextBlock block)
        {
            Block = block;
        }

        internal PdfFormattedTextBlock Block { get; }

        public PdfStringHorizontalAlign HorizontalAlign { get; set; }
    }

    public class PdfFormattedTextBlock
    {
        public PdfFormattedTextBlock(string text, PdfFont font)
        {
            Text = text;
            Font = font;
        }

        internal string Text { get; }

        internal PdfFont Font { get; }
    }
}
