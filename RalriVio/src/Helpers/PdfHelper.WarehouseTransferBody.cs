/*
 * Builds the flow-document tables for a printed warehouse transfer slip: a four-column item table
 * for an outgoing transfer, a five-column item table for an incoming transfer with adjustment and
 * received quantities, a footer with optional QR code and signature images, and a title/info
 * header for A4 and A5 pages. Every builder reads static state of the partial class
 * (WarehouseTransfer, WarehouseTransferList, ActualWidth, pdfFont) and the configured paper size,
 * so that state must be set before any of them is called. Columns use absolute widths, and the
 * item name column takes whatever is left so the table spans exactly ActualWidth. Each detail adds
 * a main row, then an optional product-code row and an optional expiry row, and a bottom border
 * goes under the last of them; a totals row closes the table.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Net.Http;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xamarin.Forms.Internals;
using SignaturePad.Forms;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        #region Build Pdf Body
        /// <summary>
        /// Columns are list number, item name, quantity and voucher id; the voucher column only
        /// gets a width when the transfer's sttype is "B".
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferBody()
        {
            //Content
            var content = new PdfFlowTableContent(4);

            //Set Columns Width
            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            // Paper size "100 mm" gives 35, "80 mm" gives 30, and any other value gives 25.
            content.Columns[0].Width = Variables.PrinterSettings.paper_size == "100 mm" ? 35 : (Variables.PrinterSettings.paper_size == "80 mm" ? 30 : 25);
            content.Columns[0].WidthIsRelativeToTable = false;

            // The width left after the number column is split into thirds as a base for the other
            // columns; with an ActualWidth of 280 on 80 mm paper, (280 - 30) / 3 = 83.33.
            var columnWidth = (ActualWidth - content.Columns[0].Width) / (3);

            content.Columns[2].HorizontalAlign = PdfGraphicAlign.Far;
            content.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            // The quantity column is the base minus a paper-size allowance, e.g. 83.33 - 60 =
            // 23.33 on 80 mm paper.
            content.Columns[2].Width = columnWidth - (Variables.PrinterSettings.paper_size == "100 mm" ? 80 : (Variables.PrinterSettings.paper_size == "80 mm" ? 60 : 35));
            content.Columns[2].WidthIsRelativeToTable = false;

            // Stays 0 for any sttype other than "B", so the voucher column then has no width.
            var voucherColumnWidth = 0d;

            if (WarehouseTransfer.sttype == "B")
            {
                // For sttype "B" the voucher column is wider than the base, e.g. 83.33 + 15 =
                // 98.33 on 80 mm paper.
                voucherColumnWidth = columnWidth + (Variables.PrinterSettings.paper_size == "100 mm" ? 10 : (Variables.PrinterSettings.paper_size == "80 mm" ? 15 : 5));
            }

            content.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[3].Width = voucherColumnWidth;
            content.Columns[3].WidthIsRelativeToTable = false;


            // The item name column must be computed last, from the three fixed columns, so the
            // four widths add up to ActualWidth.
            var columnsWidthSummary = content.Columns[0].Width + content.Columns[2].Width + content.Columns[3].Width;

            content.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            // Continuing the example: 280 - (30 + 23.33 + 98.33) = 128.34 for sttype "B", or 280 -
            // 53.33 = 226.67 when the voucher column is 0.
            content.Columns[1].Width = ActualWidth - columnsWidthSummary;
            content.Columns[1].WidthIsRelativeToTable = false;

            //header
            var headerRow = content.Rows.AddRowWithCells(ConvertUniToZg(AppResources.ListNo), ConvertUniToZg(AppResources.ItemName), ConvertUniToZg(AppResources.PrintQty), ConvertUniToZg(AppResources.VoucherId));
            // The outer margins are set on the whole table, reached through the header row.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            SetTableHeaderCell(headerRow);

            // Running total of detail quantities printed in the totals row; it stays 0 when there
            // are no details.
            var slipQty = 0m;
            // With a null or empty list the table has only the header row and a totals row showing
            // zero.
            if (WarehouseTransferList != null && WarehouseTransferList.Length > 0)
            {
                foreach (var detail in WarehouseTransferList)
                {
                    // Color and size are appended only when not blank, e.g. item "Shirt", color
                    // "Red" and blank size give "Shirt, Red".
                    var itemName = detail.item_name + (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color)
                        + (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);


                    // The list number is the 1-based position of the first detail with the same
                    // detailno, so details sharing a detailno print the same number.
                    var rowCount = 1;
                    //body
                    var row = content.Rows.AddRowWithCells(WarehouseTransferList.IndexOf(d => d.detailno == detail.detailno) + 1, ConvertUniToZg(itemName), string.Format(Options.options.QtDecFormat, detail.qty), detail.voucher_ref_id);
                    // Main-row cells wrap long text and get a top border, with 2-wide pens on the
                    // outer left and right edges; no bottom border is set here because it goes
                    // under the detail's last row.
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        if (row.Cells[i] is PdfFlowTableStringCell stringCell)
                        {
                            stringCell.Font = pdfFont;
                            stringCell.VerticalAlign = PdfGraphicAlign.Near;
                            stringCell.Multiline = true;
                            stringCell.ForceLongWordsWrap = true;
                            stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);

                            stringCell.Borders = new PdfFlowContentBorders()
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, i == 0 ? 2 : 1),
                                Right = new PdfPen(PdfRgbColor.Black, i == headerRow.Cells.Count - 1 ? 2 : 1),
                            };
                        }
                    }

                    // Tracks the last row added for this detail, so the closing border falls under
                    // the product-code or expiry row when one is added.
                    var lastRow = row;
                    if (detail.product_codes != null && detail.product_codes.Length > 0)
                    {
                        string product_code = "";

                        // Codes are joined with ", "; the separator is only added once the
                        // accumulated text is non-blank, so blank leading codes add no leading
                        // comma.
                        for (var i = 0; i < detail.product_codes.Length; i++)
                        {
                            product_code += (string.IsNullOrWhiteSpace(product_code) ? "" : ", ") + detail.product_codes[i].product_code;
                        }

                        // An all-blank code list adds no extra row.
                        if (!string.IsNullOrWhiteSpace(product_code))
                        {
                            // Blank cells fill the other columns so the row has one cell per
                            // column.
                            var productRow = content.Rows.AddRowWithCells(" ", product_code, " ", WarehouseTransfer.sttype == "B" ? " " : "");
                            SetStyleToBodyRowCell(productRow);

                            lastRow = productRow;
                            rowCount++;
                        }
                    }

                    if (detail.expires != null && detail.expires.Length > 0)
                    {
                        string expire = "";

                        for (var i = 0; i < detail.expires.Length; i++)
                        {
                            // Each expiry is formatted with the shared date format, and its
                            // quantity is added in parentheses only when greater than 1, e.g.
                            // quantities 1 and 3 give "<date1>, <date2> ( 3 )".
                            expire += (string.IsNullOrWhiteSpace(expire) ? "" : ", ") + string.Format(Variables.DateFormat, detail.expires[i].expire)
                                + (detail.expires[i].qty > 1 ? " ( " + string.Format(Options.options.QtDecFormat, detail.expires[i].qty) + " )" : "");
                        }

                        // Only a non-blank expiry text adds a row, the same as for product codes.
                        if (!string.IsNullOrWhiteSpace(expire))
                        {
                            var amtRow = content.Rows.AddRowWithCells(" ", expire, " ", WarehouseTransfer.sttype == "B" ? " " : "");
                            SetStyleToBodyRowCell(amtRow);

                            lastRow = amtRow;
                            rowCount++;
                        }
                    }

                        // Closes the detail group: a bottom border and bottom margin go on the
                        // last row only, so the main row and its extra rows read as one block.
                        for (int i = 0; i < lastRow.Cells.Count; i++)
                        {
                            if (lastRow.Cells[i] is PdfFlowTableStringCell stringCell)
                            {
                                stringCell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                                stringCell.InnerMargins.Bottom = 5;
                            }
                        }

                    // Only the main quantity is summed; expiry quantities are display text only.
                    slipQty = slipQty + detail.qty;
                }
            }

            // The total is placed under the quantity column, with blank cells elsewhere.
            var totalRow = content.Rows.AddRowWithCells(" ", " ", string.Format(Options.options.QtDecFormat, slipQty), WarehouseTransfer.sttype == "B" ? " " : "");

            for (int i = 0; i < totalRow.Cells.Count; i++)
            {
                if (totalRow.Cells[i] is PdfFlowTableStringCell stringCell)
                {
                    // The totals row gets the font and margins but no borders.
                    stringCell.Font = pdfFont;
                    stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return content;
        }

        /// <summary>
        /// Same flow as the outgoing body, with five columns: list number, item name, quantity,
        /// adjustment and received quantity, and no dependence on sttype.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferInBody()
        {
            //Content
            var content = new PdfFlowTableContent(5);

            //Set Columns Width
            double columnWidth;

            content.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[0].Width = Variables.PrinterSettings.paper_size == "100 mm" ? 35 : (Variables.PrinterSettings.paper_size == "80 mm" ? 30 : 25);
            content.Columns[0].WidthIsRelativeToTable = false;

            // The remaining width is split into quarters; with an ActualWidth of 280 on 80 mm
            // paper, (280 - 30) / 4 = 62.5.
            columnWidth = (ActualWidth - content.Columns[0].Width) / 4;
            
            content.Columns[2].HorizontalAlign = PdfGraphicAlign.Far;
            content.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            // Quantity and adjustment columns are each 62.5 - 25 = 37.5 in the 80 mm example.
            content.Columns[2].Width = columnWidth - (Variables.PrinterSettings.paper_size == "100 mm" ? 45 : (Variables.PrinterSettings.paper_size == "80 mm" ? 25 : 20));
            content.Columns[2].WidthIsRelativeToTable = false;

            content.Columns[3].HorizontalAlign = PdfGraphicAlign.Far;
            content.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            content.Columns[3].Width = columnWidth - (Variables.PrinterSettings.paper_size == "100 mm" ? 45 : (Variables.PrinterSettings.paper_size == "80 mm" ? 25 : 20));
            content.Columns[3].WidthIsRelativeToTable = false;

            content.Columns[4].HorizontalAlign = PdfGraphicAlign.Far;
            content.Columns[4].VerticalAlign = PdfGraphicAlign.Center;
            // The received column loses a smaller allowance, 62.5 - 20 = 42.5 in the 80 mm
            // example.
            content.Columns[4].Width = columnWidth - (Variables.PrinterSettings.paper_size == "100 mm" ? 40 : (Variables.PrinterSettings.paper_size == "80 mm" ? 20 : 5));
            content.Columns[4].WidthIsRelativeToTable = false;

            var columnsWidthSummary = content.Columns[0].Width + content.Columns[2].Width + content.Columns[3].Width + content.Columns[4].Width;

            content.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            // The item name column gets the rest: 280 - (30 + 37.5 + 37.5 + 42.5) = 132.5 in the
            // example.
            content.Columns[1].Width = ActualWidth - columnsWidthSummary;
            content.Columns[1].WidthIsRelativeToTable = false;

            //header
            var headerRow = content.Rows.AddRowWithCells(ConvertUniToZg(AppResources.ListNo), ConvertUniToZg(AppResources.ItemName), ConvertUniToZg(AppResources.PrintQty), ConvertUniToZg(AppResources.WarehoustTransferAdjustment), ConvertUniToZg(AppResources.PrintReceivedQty));
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            SetTableHeaderCell(headerRow);

            // Three separate running totals, one for each numeric column of the totals row.
            var slipQty = 0m;
            var slipAdjQty = 0m;
            var slipRecQty = 0m;
            if (WarehouseTransferList != null && WarehouseTransferList.Length > 0)
            {
                foreach (var detail in WarehouseTransferList)
                {
                    var itemName = detail.item_name + (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color)
                        + (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);


                    // As in the outgoing body, the list number comes from the first detail with a
                    // matching detailno.
                    var rowCount = 1;
                    //body
                    var row = content.Rows.AddRowWithCells(
                        WarehouseTransferList.IndexOf(d => d.detailno == detail.detailno) + 1, 
                        ConvertUniToZg(itemName), 
                        string.Format(Options.options.QtDecFormat, detail.qty), 
                        string.Format(Options.options.QtDecFormat, detail.adj_qty), 
                        string.Format(Options.options.QtDecFormat, detail.received_qty)
                    );
                    // Cell styling matches the outgoing body: wrapping text, a top border and
                    // 2-wide outer edge pens, with the bottom border left for the group's last
                    // row.
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        if (row.Cells[i] is PdfFlowTableStringCell stringCell)
                        {
                            stringCell.Font = pdfFont;
                            stringCell.VerticalAlign = PdfGraphicAlign.Near;
                            stringCell.Multiline = true;
                            stringCell.ForceLongWordsWrap = true;
                            stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);

                            stringCell.Borders = new PdfFlowContentBorders()
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, i == 0 ? 2 : 1),
                                Right = new PdfPen(PdfRgbColor.Black, i == headerRow.Cells.Count - 1 ? 2 : 1),
                            };
                        }
                    }

                    // Tracks the detail's last row so the closing border goes under its extra
                    // rows.
                    var lastRow = row;
                    if (detail.product_codes != null && detail.product_codes.Length > 0)
                    {
                        string product_code = "";

                        for (var i = 0; i < detail.product_codes.Length; i++)
                        {
                            // Codes are joined with ", ", and no separator is added while the text
                            // is still blank.
                            product_code += (string.IsNullOrWhiteSpace(product_code) ? "" : ", ") + detail.product_codes[i].product_code;
                        }

                        if (!string.IsNullOrWhiteSpace(product_code))
                        {
                            // Three blank numeric cells keep the row at five cells.
                            var productRow = content.Rows.AddRowWithCells(" ", product_code, " ", " ", " ");
                            SetStyleToBodyRowCell(productRow);

                            lastRow = productRow;
                            rowCount++;
                        }
                    }

                    if (detail.expires != null && detail.expires.Length > 0)
                    {
                        string expire = "";

                        for (var i = 0; i < detail.expires.Length; i++)
                        {
                            // Expiry dates are joined the same way, with quantities above 1 shown
                            // in parentheses.
                            expire += (string.IsNullOrWhiteSpace(expire) ? "" : ", ") + string.Format(Variables.DateFormat, detail.expires[i].expire)
                                + (detail.expires[i].qty > 1 ? " ( " + string.Format(Options.options.QtDecFormat, detail.expires[i].qty) + " )" : "");
                        }

                        if (!string.IsNullOrWhiteSpace(expire))
                        {
                            var amtRow = content.Rows.AddRowWithCells(" ", expire, " ", " ", " ");
                            SetStyleToBodyRowCell(amtRow);

                            lastRow = amtRow;
                            rowCount++;
                        }
                    }

                    // Closes the detail group with a bottom border and margin on its last row.
                    for (int i = 0; i < lastRow.Cells.Count; i++)
                    {
                        if (lastRow.Cells[i] is PdfFlowTableStringCell stringCell)
                        {
                            stringCell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            stringCell.InnerMargins.Bottom = 5;
                        }
                    }

                    // All three totals are summed from the main detail values only.
                    slipQty = slipQty + detail.qty;
                    slipAdjQty = slipAdjQty + detail.adj_qty;
                    slipRecQty = slipRecQty + detail.received_qty;
                }
            }

            // Each total sits under its own column.
            var totalRow = content.Rows.AddRowWithCells(" ", " ", string.Format(Options.options.QtDecFormat, slipQty), string.Format(Options.options.QtDecFormat, slipAdjQty), string.Format(Options.options.QtDecFormat, slipRecQty));

            for (int i = 0; i < totalRow.Cells.Count; i++)
            {
                if (totalRow.Cells[i] is PdfFlowTableStringCell stringCell)
                {
                    stringCell.Font = pdfFont;
                    stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return content;
        }

        /// <summary>
        /// Header cells get a 2-wide top border, a 1-wide bottom border, 2-wide pens on the first
        /// cell's left and the last cell's right edge, and 1-wide pens elsewhere.
        /// </summary>
        private static void SetTableHeaderCell(PdfFlowTableRow tableRow)
        {
            for (int i = 0; i < tableRow.Cells.Count; i++)
            {
                if (tableRow.Cells[i] is PdfFlowTableStringCell headerCell)
                {
                    headerCell.Font = pdfFont;
                    headerCell.VerticalAlign = PdfGraphicAlign.Near;

                    PdfFlowContentBorders borders = new PdfFlowContentBorders()
                    {
                        Top = new PdfPen(PdfRgbColor.Black, 2),
                        Bottom = new PdfPen(PdfRgbColor.Black, 1),
                        Left = new PdfPen(PdfRgbColor.Black, i == 0 ? 2 : 1),
                        Right = new PdfPen(PdfRgbColor.Black, i == tableRow.Cells.Count - 1 ? 2 : 1),
                    };

                    headerCell.Borders = borders;
                    // Header cells get their own inner margins, separate from the margins used for
                    // body rows.
                    headerCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 10);
                }
            }
        }
        #endregion
        #region Build Pdf Footer

        /// <summary>
        /// Two columns: a QR-width column and the rest of ActualWidth; image rows depend on which
        /// of the QR code and signature exist, and a footer info row spanning both columns is
        /// always added last.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferFooter()
        {
            var content = new PdfFlowTableContent(2);
            content.MinRowHeight = GetMinRowHeightByPaperSize();
            content.InnerMargins = new PdfFlowContentMargins(0, 0, 10, 0);
            PdfFlowTableContent mainTable = content;

            mainTable.Columns[0].Width = GetQrcodeWithByPaperSize();
            mainTable.Columns[0].WidthIsRelativeToTable = false;

            mainTable.Columns[1].Width = ActualWidth - mainTable.Columns[0].Width;
            mainTable.Columns[1].WidthIsRelativeToTable = false;

            mainTable.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            mainTable.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            mainTable.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            mainTable.Columns[1].VerticalAlign = PdfGraphicAlign.Center;

            // Transfers with sttype "A" get no QR code.
            var qrCodeImage = WarehouseTransfer.sttype == "A" ? null : BuildQrCodeImageContent();
            var footerInfo = BuildPrintFooterForSlip();

            // Signature file names are built from the transfer id with "scheck_i_" and "scheck_r_"
            // prefixes, and the signature column width is passed in; a null result means no
            // signature row content.
            var signImage = BuildSignImageContentForSlip("scheck_i_" + WarehouseTransfer.stocktransferid.ToString() + ".png", "scheck_r_" + WarehouseTransfer.stocktransferid.ToString() + ".png", mainTable.Columns[1].Width);

            // With neither image no image row is added; a lone QR code or lone signature spans
            // both columns, and with both they sit side by side.
            if (signImage == null)
            {
                if (qrCodeImage != null)
                {
                    mainTable.Rows.AddRowWithCells(qrCodeImage).Cells[0].ColSpan = 2;
                }
            }
            else
            {
                if (qrCodeImage != null)
                {
                    mainTable.Rows.AddRowWithCells(qrCodeImage, signImage);
                }
                else
                {
                    mainTable.Rows.AddRowWithCells(signImage).Cells[0].ColSpan = 2;
                }
            }

            // The footer info row is added in every case, after any image row.
            mainTable.Rows.AddRowWithCells(footerInfo).Cells[0].ColSpan = 2;

            return mainTable;
        }

        /// <summary>
        /// The columns are reversed from the footer: info on the left, and a QR-width column on the
        /// right.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferBodyHeaderForA4A5Print()
        {
            var content = new PdfFlowTableContent(2);
            PdfFlowTableContent mainTable = content;

            mainTable.Columns[1].Width = GetQrcodeWithByPaperSize();
            mainTable.Columns[1].WidthIsRelativeToTable = false;

            mainTable.Columns[0].Width = ActualWidth - mainTable.Columns[1].Width;
            mainTable.Columns[0].WidthIsRelativeToTable = false;

            // As in the footer, sttype "A" suppresses the QR code.
            var qrCodeImage = WarehouseTransfer.sttype == "A" ? null : BuildQrCodeImageContent();
            var purcheaseInfoHeader = BuildWarehouseTransferInfoHeaderForA4A5Print(mainTable.Columns[0].Width);
            var title = BuildTitleHeaderForA4A5(AppResources.Warehouse);

            // The title spans both columns; the blank second cell fills the row's column count.
            mainTable.Rows.AddRowWithCells(title, " ").Cells[0].ColSpan = 2;
                        
            if(qrCodeImage != null)
            {
                mainTable.Rows.AddRowWithCells(purcheaseInfoHeader, qrCodeImage);
            } else
            {
                // Without a QR code the info header spans both columns.
                mainTable.Rows.AddRowWithCells(purcheaseInfoHeader, " ").Cells[0].ColSpan = 2;
            }

            return mainTable;
        }

        #endregion
    }
}
