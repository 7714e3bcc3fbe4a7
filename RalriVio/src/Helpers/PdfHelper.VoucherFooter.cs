/*
 * Builds the Xfinium flow tables that print a sale voucher: the totals footer beside an optional
 * QR code, and the A4/A5 header with the voucher label, date, customer and order details. Every
 * builder reads the shared static SaleVoucher, the printer settings and the fonts, so these must
 * be set before any builder runs. Each outer table fixes absolute column widths and passes one
 * column's width to the inner builder, so the nested table fits its cell. BuildVoucherFooter calls
 * the totals builder, and BuildVoucherHeaderForA4A5Print calls the label/date and info builders.
 * The QR content comes from BuildQrCodeImageContent and may be null.
 */
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.Text;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        #region ===========Build Total Information For Voucher Footer==========
        /// <summary>
        /// Builds the right-aligned two-column totals table, with labels on the left and amounts on
        /// the right. The caller passes the width of the cell the table will sit in. The amount
        /// column gets a measured width and the label column takes the rest, so the two columns
        /// always add up to actualWidth.
        /// </summary>
        private static PdfFlowContent BuildTotalInformationForVoucherFooter(double actualWidth)
        {
            PdfFlowTableContent Table = new PdfFlowTableContent(2);
            // On A4 and A5 paper the rows are 10 points shorter than the paper-size default; other
            // sizes keep the default height.
            Table.MinRowHeight = GetMinRowHeightByPaperSize() - (Variables.PrinterSettings.paper_size == "A4" || Variables.PrinterSettings.paper_size == "A5" ? 10 : 0);
            Table.Columns[1].Width = CalcVoucherFooterTableValuesWidth();
            Table.Columns[1].WidthIsRelativeToTable = false;
            Table.Columns[0].Width = actualWidth - Table.Columns[1].Width;
            Table.Columns[0].WidthIsRelativeToTable = false;
            Table.Columns[0].HorizontalAlign = PdfGraphicAlign.Right;
            Table.Columns[1].HorizontalAlign = PdfGraphicAlign.Right;
            // Charge and deduction rows appear only when their amount is above zero, so a voucher
            // prints only the rows that apply to it. The discount row also shows the percent, and
            // it formats its amount through GetNumberFormattedString with the currency's decimal
            // places instead of GetDecFormat.
            if (SaleVoucher.discount_amount > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Discount) + " " + string.Format(Options.options.DcPercentDecFormat, SaleVoucher.discount_percent) + "%", Functions.GetNumberFormattedString(SaleVoucher.discount_amount, Functions.GetDecimalPlace(SaleVoucher.currid)) }); }
            if (SaleVoucher.point_amount > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Point), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.point_amount) }); }
            if (SaleVoucher.tax_amount > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Tax), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.tax_amount) }); }
            if (SaleVoucher.ichange_amount > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Exchange + "(-)"), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.ichange_amount) }); }
            if (SaleVoucher.transport_fee > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.FreightCharge), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.transport_fee) }); }
            // Adjustment is tested with != 0 rather than > 0, so a negative adjustment still gets
            // a row.
            if (SaleVoucher.adjustment != 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Adjustment), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.adjustment) }); }
            if (SaleVoucher.service > 0)
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.ServiceCharge), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.service) }); }
            // The total and cash payment rows are added on every voucher, even when their values
            // are zero.
            Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.PrintTotalAmount), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.total) });
            // The payment row sums every cash receipt on the voucher; with no receipt list it
            // shows 0.
            Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.CashPayment), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.sale_vouchers_cashreceives?.Sum(d => d.receive) ?? 0m) });
            // Payment discount and change are each summed over all cash receipts, and each gets a
            // row only when its sum is positive. With no receipts, neither row is added.
            if (SaleVoucher?.sale_vouchers_cashreceives != null && SaleVoucher.sale_vouchers_cashreceives.Length > 0)
            {
                decimal totalDiscount = SaleVoucher.sale_vouchers_cashreceives.Sum(c => c.discount);
                if (totalDiscount > 0) { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.PrintDiscountOnPayment), string.Format(Functions.GetDecFormat(SaleVoucher.currid), totalDiscount) }); }
                decimal totalChangeGiven = SaleVoucher.sale_vouchers_cashreceives.Sum(c => c.change_given);
                if (totalChangeGiven > 0) { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Change), string.Format(Functions.GetDecFormat(SaleVoucher.currid), totalChangeGiven) }); }
            }
            #region ==========Balance==========
            // With the style "None", or whenever the internet check fails, a single Balance row
            // shows this voucher's balance. Only "Total Balance" with a connection adds the
            // current, previous and combined rows; for example, current 200 and previous 300 print
            // a total of 500. Any other style adds no balance row.
            if (Variables.PrinterSettings.invoice_footer_style == "None" || !Functions.IsInternetAvailable())
            { Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Balance), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.total_balance) }); }
            else if (Variables.PrinterSettings.invoice_footer_style == "Total Balance" && Functions.IsInternetAvailable())
            {
                Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.CurrentBalance), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.total_balance) });
                Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.PreviousBalance), string.Format(Functions.GetDecFormat(SaleVoucher.currid), VoucherPreviousBalance) });
                Table.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.TotalBalance), string.Format(Functions.GetDecFormat(SaleVoucher.currid), SaleVoucher.total_balance + VoucherPreviousBalance) });
            }
            #endregion ==========Balance==========

            // Fonts are set only after every row exists, because the loop walks the rows already
            // in the table. String cells get pdfFont, and all other cells are left as they are.
            for (int r = 0; r < Table.Rows.Count; r++)
            {
                for (int c = 0; c < Table.Rows[r].Cells.Count; c++)
                {
                    if (Table.Rows[r].Cells[c] is PdfFlowTableStringCell Cell)
                    { Cell.Font = pdfFont; }
                }
            }
            return Table;
        }

        #endregion ===========Build Total Information For Voucher Footer==========

        #region ===========Build Voucher Footer==========
        /// <summary>
        /// Puts the QR code in a fixed-width left column and the totals table in the remaining
        /// width. The totals builder receives that remaining width, so its two columns add up to
        /// the cell.
        /// </summary>
        private static PdfFlowContent BuildVoucherFooter()
        {
            PdfFlowTableContent Table = new PdfFlowTableContent(2);
            Table.Columns[0].Width = GetQrcodeWithByPaperSize();
            Table.Columns[0].WidthIsRelativeToTable = false;
            Table.Columns[1].Width = ActualWidth - Table.Columns[0].Width;
            Table.Columns[1].WidthIsRelativeToTable = false;
            PdfFlowContent Col1 = BuildQrCodeImageContent();
            PdfFlowContent Col2 = BuildTotalInformationForVoucherFooter(Table.Columns[1].Width);
            #region ==========QrCode==========
            // Without a QR code, a single-space string fills the left cell. The row keeps two
            // cells and the totals stay in the right column.
            if (Col1 != null)
            { Table.Rows.AddRowWithCells(new object[] { Col1, Col2 }); }
            else
            { Table.Rows.AddRowWithCells(new object[] { " ", Col2 }); }
            #endregion ==========QrCode==========
            return Table;
        }
        #endregion ===========Build Voucher Footer==========

        #region ===========Calc Voucher Body Table Width==========
        /// <summary>
        /// Example: with an ActualWidth of 400, "100 mm" paper gives 80 and every other paper size
        /// gives 100.
        /// </summary>
        private static double CalcVoucherBodyTableWidth()
        {
            int widthRatio = Variables.PrinterSettings.paper_size == "100 mm" ? 5 : 4;
            return ActualWidth / widthRatio;
        }
        /// <summary>
        /// Sizes the amount column from the largest footer amount. That value is measured as its
        /// plain ToString text in the bold font, and 30 points of padding are added. The receipt
        /// sums fall back to 0 when there are no receipts, so the list always holds eleven values
        /// and Max never receives an empty list.
        /// </summary>
        private static double CalcVoucherFooterTableValuesWidth()
        {
            return PdfTextEngine.MeasureString(
                new List<decimal>()
                {
                    SaleVoucher.discount_amount,
                    SaleVoucher.tax_amount,
                    SaleVoucher.ichange_amount,
                    SaleVoucher.transport_fee,
                    SaleVoucher.point_amount,
                    SaleVoucher.adjustment,
                    SaleVoucher.service,
                    SaleVoucher.total,
                    SaleVoucher.sale_vouchers_cashreceives?.Sum(d => d.receive) ?? 0m,
                    SaleVoucher.sale_vouchers_cashreceives?.Sum(d => d.change_given) ?? 0m,
                    SaleVoucher.total_balance
                }.Max().ToString(), pdfBoldFont).Width + 30;
        }
        #endregion ===========Calc Voucher Body Table Width==========
        #region ===========Build Voucher Header==========
        /// <summary>
        /// Builds the header's top line, with the voucher type label in the left half and the date
        /// in the right half.
        /// </summary>
        private static PdfFlowContent BuildLabelDateHeaderForA4A5Print()
        {
            PdfFlowTableContent TempTable = new PdfFlowTableContent(2);
            TempTable.MinRowHeight = GetMinRowHeightByPaperSize();
            TempTable.Columns[0].Width = ActualWidth / 2;
            TempTable.Columns[0].WidthIsRelativeToTable = false;
            TempTable.Columns[1].Width = ActualWidth / 2;
            TempTable.Columns[1].WidthIsRelativeToTable = false;
            ////Label_Date Top Border///
            string VoucherLabel = "";
            // invtype values "s", "o" and "r" pick the sale, order and return labels. Any other
            // value leaves the label empty, but the row is still built.
            switch (SaleVoucher.invtype)
            {
                case "s": VoucherLabel = ConvertUniToZg(Resources.AppResources.SaleVoucher); break;
                case "o": VoucherLabel = ConvertUniToZg(Resources.AppResources.SalerOrder); break;
                case "r": VoucherLabel = ConvertUniToZg(Resources.AppResources.SaleReturn); break;
            }
            PdfFlowTableRow Row = TempTable.Rows.AddRowWithCells(new object[] { VoucherLabel, ConvertUniToZg(Resources.AppResources.Date + " " + string.Format(Variables.DateTimeFormat, SaleVoucher?.invdate)) });
            Row.Cells[1].HorizontalAlign = PdfGraphicAlign.Right;
            // Each text cell in the line gets the larger font and a 2-point black rule along its
            // top edge.
            for (int r = 0; r < Row.Cells.Count; r++)
            {
                if (Row.Cells[r] is PdfFlowTableStringCell Str)
                {
                    Str.Font = pdfFontPlus1;
                    PdfFlowContentBorders Border = new PdfFlowContentBorders()
                    { Top = new PdfPen(PdfRgbColor.Black, 2) };
                    Str.Borders = Border;
                }
            }
            return TempTable;
        }
        /// <summary>
        /// Builds the four-column label/value grid that sits under the header line. The first value
        /// column takes 50 points from its label column and the second value column takes 30, so
        /// the four widths still sum to actualWidth. For example, an actualWidth of 400 gives
        /// widths of 50, 150, 70 and 130.
        /// </summary>
        private static PdfFlowContent BuildVoucherInfoHeaderForA4A5Print(double actualWidth)
        {
            PdfFlowTableContent TempTable2 = new PdfFlowTableContent(4);
            TempTable2.MinRowHeight = GetMinRowHeightByPaperSize() - 10;
            TempTable2.Columns[0].Width = actualWidth / 4 - 50;
            TempTable2.Columns[0].WidthIsRelativeToTable = false;
            TempTable2.Columns[1].Width = actualWidth / 4 + 50;
            TempTable2.Columns[1].WidthIsRelativeToTable = false;
            TempTable2.Columns[2].Width = actualWidth / 4 - 30;
            TempTable2.Columns[2].WidthIsRelativeToTable = false;
            TempTable2.Columns[3].Width = actualWidth / 4 + 30;
            TempTable2.Columns[3].WidthIsRelativeToTable = false;
            // The invoice number is appended without ConvertUniToZg, unlike the other cells in the
            // grid.
            SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Customer), ConvertUniToZg(": " + SaleVoucher.sale_customer?.name), ConvertUniToZg(Resources.AppResources.InvoiceNo), ": " + SaleVoucher.voucher_ref_id }));
            // A blank oinfo means the voucher has no order details, so the sale person and note
            // fill the right-hand pairs instead.
            if (string.IsNullOrWhiteSpace(SaleVoucher?.oinfo))
            {
                SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(": " + SaleVoucher.sale_customer?.address), ConvertUniToZg(Resources.AppResources.SalePerson), ConvertUniToZg(": " + SaleVoucher.sale_person?.name) }));
                SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(": " + SaleVoucher.sale_customer?.mobile), ConvertUniToZg(Resources.AppResources.Note), ConvertUniToZg(": " + SaleVoucher?.note) }));
                SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.City), ConvertUniToZg(": " + SaleCustomer_City?.name), " ", " " }));
            }
            else
            {
                // oinfo is read as an order number and an order date separated by a single comma;
                // " X, Y " becomes "X" and "Y". Any other number of parts adds no further rows, so
                // only the customer and invoice row is printed.
                var oinfo = SaleVoucher.oinfo.Trim().Split(',');
                if (oinfo.Length == 2)
                {
                    SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(": " + SaleVoucher.sale_customer?.address), ConvertUniToZg(Resources.AppResources.OrderNo), ConvertUniToZg(": " + oinfo[0]) }));
                    SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(": " + SaleVoucher.sale_customer?.mobile), ConvertUniToZg(Resources.AppResources.OrderDate), ConvertUniToZg(": " + oinfo[1].Trim()) }));
                    SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.City), ConvertUniToZg(": " + SaleCustomer_City?.name), ConvertUniToZg(Resources.AppResources.SalePerson), ConvertUniToZg(": " + SaleVoucher.sale_person?.name) }));
                    SetPdfFontPlus1(TempTable2.Rows.AddRowWithCells(new object[] { ConvertUniToZg(Resources.AppResources.Note), ConvertUniToZg(": " + SaleVoucher.note), " ", " " }));
                }
            }
            return TempTable2;
        }

        /// <summary>
        /// Builds the header table with the QR code in the right column. The info grid is built at
        /// the left column's width so it fits beside the code.
        /// </summary>
        private static PdfFlowContent BuildVoucherHeaderForA4A5Print()
        {
            PdfFlowTableContent Table = new PdfFlowTableContent(2);
            Table.Columns[1].Width = GetQrcodeWithByPaperSize();
            Table.Columns[1].WidthIsRelativeToTable = false;
            Table.Columns[0].Width = ActualWidth - Table.Columns[1].Width;
            Table.Columns[0].WidthIsRelativeToTable = false;
            PdfFlowContent Col1_Row1 = BuildLabelDateHeaderForA4A5Print();
            PdfFlowContent Col2 = BuildQrCodeImageContent();
            PdfFlowContent Col1_Row2 = BuildVoucherInfoHeaderForA4A5Print(Table.Columns[0].Width);
            // The label/date line spans both columns. The " " second cell keeps the row at the two
            // cells the table expects.
            PdfFlowTableRow Row1 = Table.Rows.AddRowWithCells(new object[] { Col1_Row1, " " });
            Row1.Cells[0].ColSpan = 2;
            // When there is no QR code, the info grid's cell spans both columns instead.
            if (Col2 != null)
            { Table.Rows.AddRowWithCells(new object[] { Col1_Row2, Col2 }); }
            else
            {
                PdfFlowTableRow Row2 = Table.Rows.AddRowWithCells(new object[] { Col1_Row2, " " });
                Row2.Cells[0].ColSpan = 2;
            }
            return Table;
        }
        #endregion ===========Build Voucher Header==========
    }
}
