// Stand-in for Xfinium.Pdf (not served): text measuring of Xfinium.Pdf.Graphics.Text as RalriVio's PdfHelper calls
// it, and the line breaking that the flow layout shares with it.
using System.Collections.Generic;

namespace Xfinium.Pdf.Graphics.Text
{
    public static class PdfTextEngine
    {
        /// <summary>Width of the text set on one line in the font, and the font's line height.</summary>
        public static PdfSize MeasureString(string text, PdfFont font)
        {
            return new PdfSize(font.MeasureWidth(text), font.LineHeight);
        }

        /// <summary>
        /// Breaks text into the lines it takes in a box of the given width: single-line text stays one line;
        /// multi-line text breaks at line feeds and between words, and words wider than the box are cut between
        /// letters when forceLongWordsWrap is set (otherwise they stand alone on a line and run over).
        /// </summary>
        internal static List<string> BreakLines(string text, PdfFont font, double width, bool multiline, bool forceLongWordsWrap)
        {
            var lines = new List<string>();
            text ??= "";
            if (!multiline)
            {
                lines.Add(text.Replace("\r", "").Replace('\n', ' '));
                return lines;
            }
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length == 0 || font.MeasureWidth(candidate) <= width)
                    {
                        line = candidate;
                    }
                    else
                    {
                        lines.Add(line);
                        line = word;
                    }
                    if (forceLongWordsWrap)
                    {
                        // cut the line while it is wider than the box, keeping at least one letter per line
                        while (line.Length > 1 && font.MeasureWidth(line) > width)
                        {
                            int fit = 1;
                            while (fit < line.Length && font.MeasureWidth(line.Substring(0, fit + 1)) <= width)
                                fit++;
                            lines.Add(line.Substring(0, fit));
                            line = line.Substring(fit);
                        }
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
