// Stand-in for Xfinium.Pdf (not served): the flow tables of Xfinium.Pdf.FlowDocument as RalriVio's PdfHelper
// builds them: columns of absolute or relative width, rows made from strings or nested content, column and row
// spans, per-side borders, inner margins, column and cell alignment and a minimum row height. A table lays out
// into one block per row (rows joined by a row span stay in one block), so page breaks fall between rows.
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;

namespace Xfinium.Pdf.FlowDocument
{
    public class PdfFlowTableContent : PdfFlowContent
    {
        public PdfFlowTableContent(int columnCount)
        {
            var columns = new List<PdfFlowTableColumn>();
            for (int i = 0; i < columnCount; i++)
                columns.Add(new PdfFlowTableColumn(100.0 / columnCount));
            Columns = columns;
            Rows = new PdfFlowTableRowCollection(this);
        }

        public IReadOnlyList<PdfFlowTableColumn> Columns { get; }

        public PdfFlowTableRowCollection Rows { get; }

        public double MinRowHeight { get; set; }

        /// <summary>Inner margins of the cells that have none of their own.</summary>
        public PdfFlowContentMargins InnerMargins { get; set; }

        private double[] ColumnWidths(double width)
        {
            var widths = new double[Columns.Count];
            for (int i = 0; i < widths.Length; i++)
                widths[i] = Columns[i].WidthIsRelativeToTable ? Columns[i].Width * width / 100 : Columns[i].Width;
            return widths;
        }

        internal override double NaturalInnerWidth(double width)
        {
            double sum = 0;
            foreach (double w in ColumnWidths(width))
                sum += w;
            return sum;
        }

        private sealed class PlacedCell
        {
            internal int Row, Column, ColSpan, RowSpan;
            internal double Width, Height;
            internal CellLayout Layout;
        }

        internal override List<LayoutBlock> LayoutInner(double width)
        {
            int columnCount = Columns.Count, rowCount = Rows.Count;
            double[] widths = ColumnWidths(width);
            var columnX = new double[columnCount + 1];
            for (int c = 0; c < columnCount; c++)
                columnX[c + 1] = columnX[c] + widths[c];

            // cells take the column of their index; a column covered by a span from the left or from above takes none
            var covered = new bool[rowCount, columnCount];
            var placed = new List<PlacedCell>();
            var heights = new double[rowCount];
            for (int r = 0; r < rowCount; r++)
            {
                heights[r] = MinRowHeight;
                PdfFlowTableRow row = Rows[r];
                for (int c = 0; c < row.Cells.Count && c < columnCount; c++)
                {
                    if (covered[r, c])
                        continue;
                    PdfFlowTableCell cell = row.Cells[c];
                    int colSpan = Math.Clamp(cell.ColSpan, 1, columnCount - c);
                    int rowSpan = (int)Math.Clamp(cell.RowSpan, 1u, (uint)(rowCount - r));
                    for (int rr = r; rr < r + rowSpan; rr++)
                        for (int cc = c; cc < c + colSpan; cc++)
                            covered[rr, cc] = true;
                    double cellWidth = columnX[c + colSpan] - columnX[c];
                    CellLayout layout = cell.LayoutCell(cellWidth, this, Columns[c]);
                    placed.Add(new PlacedCell { Row = r, Column = c, ColSpan = colSpan, RowSpan = rowSpan, Width = cellWidth, Height = layout.OuterHeight, Layout = layout });
                }
            }
            foreach (PlacedCell p in placed)
                if (p.RowSpan == 1)
                    heights[p.Row] = Math.Max(heights[p.Row], p.Height);
            foreach (PlacedCell p in placed)
            {
                if (p.RowSpan == 1)
                    continue;
                double have = 0;
                for (int r = p.Row; r < p.Row + p.RowSpan; r++)
                    have += heights[r];
                if (p.Height > have)
                    heights[p.Row + p.RowSpan - 1] += p.Height - have;
            }

            // rows joined by a row span form one block
            var blocks = new List<LayoutBlock>();
            int start = 0;
            while (start < rowCount)
            {
                int end = start;
                for (int r = start; r <= end; r++)
                    foreach (PlacedCell p in placed)
                        if (p.Row == r)
                            end = Math.Max(end, p.Row + p.RowSpan - 1);
                var rowTop = new Dictionary<int, double>();
                double blockHeight = 0;
                for (int r = start; r <= end; r++)
                {
                    rowTop[r] = blockHeight;
                    blockHeight += heights[r];
                }
                var group = placed.FindAll(p => p.Row >= start && p.Row <= end);
                blocks.Add(new LayoutBlock(blockHeight, (canvas, x, y) =>
                {
                    foreach (PlacedCell p in group)
                    {
                        double cellHeight = 0;
                        for (int r = p.Row; r < p.Row + p.RowSpan; r++)
                            cellHeight += heights[r];
                        p.Layout.Draw(canvas, x + columnX[p.Column], y + rowTop[p.Row], p.Width, cellHeight);
                    }
                }));
                start = end + 1;
            }
            return blocks;
        }
    }

    public class PdfFlowTableColumn
    {
        internal PdfFlowTableColumn(double width)
        {
            Width = width;
            WidthIsRelativeToTable = true;
        }

        /// <summary>Width in points, or in percent of the table's width when WidthIsRelativeToTable is set.</summary>
        public double Width { get; set; }

        public bool WidthIsRelativeToTable { get; set; }

        public PdfGraphicAlign HorizontalAlign { get; set; }

        public PdfGraphicAlign VerticalAlign { get; set; }
    }

    public class PdfFlowTableRowCollection
    {
        private readonly PdfFlowTableContent table;
        private readonly List<PdfFlowTableRow> rows = new List<PdfFlowTableRow>();

        internal PdfFlowTableRowCollection(PdfFlowTableContent table)
        {
            this.table = table;
        }

        public int Count => rows.Count;

        public PdfFlowTableRow this[int index] => rows[index];

        /// <summary>Adds a row with one cell per value: a string cell for text, a cell holding the content otherwise.</summary>
        public PdfFlowTableRow AddRowWithCells(params object[] cells)
        {
            var list = new List<PdfFlowTableCell>();
            foreach (object value in cells ?? new object[0])
            {
                if (value is PdfFlowContent content)
                    list.Add(new PdfFlowTableContentCell(content));
                else
                    list.Add(new PdfFlowTableStringCell(value?.ToString()));
            }
            var row = new PdfFlowTableRow(table, list);
            rows.Add(row);
            return row;
        }
    }

    public class PdfFlowTableRow
    {
        internal PdfFlowTableRow(PdfFlowTableContent table, List<PdfFlowTableCell> cells)
        {
            Table = table;
            Cells = cells;
        }

        public PdfFlowTableContent Table { get; }

        public IReadOnlyList<PdfFlowTableCell> Cells { get; }
    }

    /// <summary>What a cell measured in its width, and how it draws in the rectangle its row(s) give it.</summary>
    internal abstract class CellLayout
    {
        internal PdfFlowTableCell Cell;
        internal PdfFlowContentMargins Margins;
        internal PdfGraphicAlign HorizontalAlign, VerticalAlign;
        internal double ContentHeight;

        internal double OuterHeight => Math.Max(0, ContentHeight + Margins.Top + Margins.Bottom);

        internal void Draw(SKCanvas canvas, double x, double y, double width, double height)
        {
            double boxWidth = width - Margins.Left - Margins.Right;
            double boxHeight = height - Margins.Top - Margins.Bottom;
            double top = y + Margins.Top + (boxHeight - ContentHeight) * VerticalAlign.Fraction();
            DrawContent(canvas, x + Margins.Left, top, boxWidth);
            Cell.Borders?.Draw(canvas, x, y, width, height);
        }

        protected abstract void DrawContent(SKCanvas canvas, double x, double top, double boxWidth);
    }

    public abstract class PdfFlowTableCell
    {
        private PdfGraphicAlign horizontalAlign, verticalAlign;
        private bool horizontalAlignSet, verticalAlignSet;

        public PdfFlowContentBorders Borders { get; set; }

        public int ColSpan { get; set; } = 1;

        public uint RowSpan { get; set; } = 1;

        /// <summary>Inner margins of the cell; when none are set the table's apply.</summary>
        public PdfFlowContentMargins InnerMargins { get; set; }

        /// <summary>Alignment of the cell's content; when none is set the column's applies.</summary>
        public PdfGraphicAlign HorizontalAlign
        {
            get => horizontalAlign;
            set { horizontalAlign = value; horizontalAlignSet = true; }
        }

        public PdfGraphicAlign VerticalAlign
        {
            get => verticalAlign;
            set { verticalAlign = value; verticalAlignSet = true; }
        }

        internal CellLayout LayoutCell(double width, PdfFlowTableContent table, PdfFlowTableColumn column)
        {
            CellLayout layout = CreateLayout();
            layout.Cell = this;
            layout.Margins = InnerMargins ?? table.InnerMargins ?? PdfFlowContentMargins.Zero;
            layout.HorizontalAlign = horizontalAlignSet ? horizontalAlign : column.HorizontalAlign;
            layout.VerticalAlign = verticalAlignSet ? verticalAlign : column.VerticalAlign;
            Measure(layout, Math.Max(0, width - layout.Margins.Left - layout.Margins.Right));
            return layout;
        }

        internal abstract CellLayout CreateLayout();

        internal abstract void Measure(CellLayout layout, double boxWidth);
    }

    public class PdfFlowTableStringCell : PdfFlowTableCell
    {
        internal PdfFlowTableStringCell(string content)
        {
            Content = content;
        }

        public string Content { get; set; }

        public PdfFont Font { get; set; }

        public bool Multiline { get; set; }

        public bool ForceLongWordsWrap { get; set; }

        private sealed class TextLayout : CellLayout
        {
            internal PdfFont Font;
            internal List<string> Lines;

            protected override void DrawContent(SKCanvas canvas, double x, double top, double boxWidth)
            {
                for (int i = 0; i < Lines.Count; i++)
                {
                    double left = x + (boxWidth - Font.MeasureWidth(Lines[i])) * HorizontalAlign.Fraction();
                    TextDrawing.DrawLine(canvas, Lines[i], Font, left, top + i * Font.LineHeight);
                }
            }
        }

        internal override CellLayout CreateLayout() => new TextLayout();

        internal override void Measure(CellLayout layout, double boxWidth)
        {
            var text = (TextLayout)layout;
            text.Font = Font ?? PdfFont.Default;
            text.Lines = PdfTextEngine.BreakLines(Content, text.Font, boxWidth, Multiline, ForceLongWordsWrap);
            text.ContentHeight = text.Lines.Count * text.Font.LineHeight;
        }
    }

    /// <summary>A cell that holds a nested content (a table, text or an image), aligned in the cell by its own width.</summary>
    internal class PdfFlowTableContentCell : PdfFlowTableCell
    {
        private readonly PdfFlowContent content;

        internal PdfFlowTableContentCell(PdfFlowContent content)
        {
            this.content = content;
        }

        private sealed class ContentLayout : CellLayout
        {
            internal PdfFlowContent Content;
            internal List<LayoutBlock> Blocks;
            internal double BlocksWidth;

            protected override void DrawContent(SKCanvas canvas, double x, double top, double boxWidth)
            {
                double left = x + (boxWidth - Content.NaturalWidth(BlocksWidth)) * HorizontalAlign.Fraction();
                foreach (LayoutBlock block in Blocks)
                {
                    block.Draw?.Invoke(canvas, left, top);
                    top += block.Height;
                }
            }
        }

        internal override CellLayout CreateLayout() => new ContentLayout();

        internal override void Measure(CellLayout layout, double boxWidth)
        {
            var nested = (ContentLayout)layout;
            nested.Content = content;
            nested.BlocksWidth = boxWidth;
            nested.Blocks = content.Layout(boxWidth);
            double height = 0;
            foreach (LayoutBlock block in nested.Blocks)
                height += block.Height;
            nested.ContentHeight = height;
        }
    }
}
