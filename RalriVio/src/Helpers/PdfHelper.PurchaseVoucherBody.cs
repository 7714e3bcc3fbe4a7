/*
 * Builds the flow-document tables for a purchase voucher PDF: the item table with its quantity
 * total, the totals and balance footer, and the title/date and supplier headers used for A4 and A5
 * prints. Every builder reads shared static state (PurchaseVoucher, the printer paper_size
 * setting, the fonts and ActualWidth) and returns a new table for the caller to place. The paper
 * size string decides column widths, whether the discount column is filled, and where a line's
 * discount text goes. The body table calls PurchaseVoucherDiscountString for each line, and the
 * footer sizes its value column through CalcPurchaseVoucherFooterTableValuesWidth.
 */
using System.Collections.Generic;
using System.Linq;
using Xfinium.Pdf;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.FlowDocument;
using Xamarin.Essentials;
using Xfinium.Pdf.Graphics.Text;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Builds the five-column item table: a header row, then one group of rows per voucher
        /// line, then a footer row with the summed quantity. Column order is item, price, qty,
        /// discount, amount. Column 0 is item, and it takes whatever width the other four columns
        /// leave.
        /// </summary>
        static PdfFlowContent BuildPurchaseVoucherBody()
        {
            PdfFlowTableContent flowTablePuchase = new PdfFlowTableContent(5);

            flowTablePuchase.Columns[1].HorizontalAlign = PdfGraphicAlign.Right;
            flowTablePuchase.Columns[1].VerticalAlign = PdfGraphicAlign.Middle;
            // Price width is the shared body width minus 25 on 100 mm or 80 mm paper, or minus 15
            // on any other size.
            flowTablePuchase.Columns[1].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 25 : Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 25 : 15);
            flowTablePuchase.Columns[1].WidthIsRelativeToTable = false;

            flowTablePuchase.Columns[2].HorizontalAlign = PdfGraphicAlign.Right;
            flowTablePuchase.Columns[2].VerticalAlign = PdfGraphicAlign.Middle;
            flowTablePuchase.Columns[2].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 40 : Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 40 : 20);
            flowTablePuchase.Columns[2].WidthIsRelativeToTable = false;

            flowTablePuchase.Columns[3].HorizontalAlign = PdfGraphicAlign.Right;
            flowTablePuchase.Columns[3].VerticalAlign = PdfGraphicAlign.Middle;
            // Only 100 mm paper gives the discount column a width. On every other size it is 0 and
            // its cells hold empty strings, so the column takes no space and the discount goes on
            // a separate row under the item instead.
            flowTablePuchase.Columns[3].Width = Globals.Variables.PrinterSettings.paper_size == "100 mm" ? CalcVoucherBodyTableWidth() - 15 : 0;
            flowTablePuchase.Columns[3].WidthIsRelativeToTable = false;

            flowTablePuchase.Columns[4].HorizontalAlign = PdfGraphicAlign.Right;
            flowTablePuchase.Columns[4].VerticalAlign = PdfGraphicAlign.Middle;
            flowTablePuchase.Columns[4].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 5 : Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 5 : 0);
            flowTablePuchase.Columns[4].WidthIsRelativeToTable = false;

            // Worked example on 100 mm paper, assuming CalcVoucherBodyTableWidth returns 60: the
            // columns are 35, 20, 45 and 55, which sum to 155. Column 0 then gets ActualWidth -
            // 155.
            double widthOfAllColumns = 0;
            for (int i = 1; i <= 4; i++)
            {
                widthOfAllColumns += flowTablePuchase.Columns[i].Width;
            }

            flowTablePuchase.Columns[0].VerticalAlign = PdfGraphicAlign.Middle;
            // Item name gets the leftover width so the five columns together fill ActualWidth
            // exactly.
            flowTablePuchase.Columns[0].Width = ActualWidth - widthOfAllColumns;
            flowTablePuchase.Columns[0].WidthIsRelativeToTable = false;

            // header row
            PdfFlowTableRow headerRow = flowTablePuchase.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.ItemName),
                ConvertUniToZg(Resources.AppResources.Price),
                ConvertUniToZg(Resources.AppResources.PrintQty),
                Globals.Variables.PrinterSettings.paper_size == "100 mm" ? ConvertUniToZg(Resources.AppResources.Discount) : "",
                ConvertUniToZg(Resources.AppResources.Amount)
            );

            // This margin is set on the whole table through the header row, not only on the header
            // row.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            // Header cells get a 2 pt top border and a 1 pt bottom border. Only the first cell
            // gets a 2 pt left edge and only the last a 2 pt right edge, giving the table a heavy
            // outer frame.
            for (int j = 0; j < headerRow.Cells.Count; j++)
            {
                PdfFlowTableStringCell headerCell = headerRow.Cells[j] as PdfFlowTableStringCell;

                if (headerCell is not null)
                {
                    headerCell.Font = pdfFont;
                    headerCell.VerticalAlign = PdfGraphicAlign.Bottom;
                    PdfFlowContentBorders borders = new()
                    {
                        Top = new PdfPen(PdfRgbColor.Black, 2),
                        Bottom = new PdfPen(PdfRgbColor.Black, 1),
                        Left = new PdfPen(PdfRgbColor.Black, j == 0 ? 2 : 1),
                        Right = new PdfPen(PdfRgbColor.Black, j == headerRow.Cells.Count - 1 ? 2 : 1)
                    };
                    headerCell.Borders = borders;
                    headerCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 10);
                }
            }

            // Running total of detail.qty, printed in the footer row under the quantity column.
            decimal qty = 0;
            // With no details, or a null array, only the header and footer rows are produced and
            // the footer quantity is 0.
            if (PurchaseVoucher.purchase_vouchers_details is not null && PurchaseVoucher.purchase_vouchers_details.Length > 0)
            {
                for (int j = 0; j < PurchaseVoucher.purchase_vouchers_details.Length; j++)
                {
                    Model.purchase_voucher_detail detail = PurchaseVoucher.purchase_vouchers_details[j];
                    // Colour and size are added with ", " only when they are not blank. For
                    // example, an item "Shirt" with colour "Red" and blank size gives "Shirt,
                    // Red". A non-blank remark is appended the same way below.
                    string itemname = detail.item_name + (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color) + (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);
                    string discount = PurchaseVoucherDiscountString(detail);
                    // Counts the rows this line occupies. It starts at 1 for the main row and
                    // grows by one for each extra row added below (product codes, expiries, and
                    // the separate discount row on paper sizes other than 100 mm).
                    int columnRowSpanSize = 1;
                    PdfFlowTableRow bodyRow = flowTablePuchase.Rows.AddRowWithCells(
                        ConvertUniToZg(itemname + (string.IsNullOrWhiteSpace(detail.remark) ? "" : ", " + detail.remark)),
                        string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), detail.price),
                        string.Format(Globals.Options.options.QtDecFormat, detail.qty),
                        Globals.Variables.PrinterSettings.paper_size == "100 mm" ? discount : "",
                        string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), detail.lineamount)
                    );

                    // Main-row cells get only top, left and right borders. The bottom border is
                    // added later, to the last row of the line's group, so the extra rows look
                    // joined to the main row.
                    for (int i = 0; i < bodyRow.Cells.Count; i++)
                    {
                        PdfFlowTableStringCell cell = bodyRow.Cells[i] as PdfFlowTableStringCell;

                        if (cell is not null)
                        {
                            cell.Font = pdfFont;
                            cell.VerticalAlign = PdfGraphicAlign.Bottom;
                            cell.Multiline = true;
                            cell.ForceLongWordsWrap = true;
                            cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);
                            cell.Borders = new PdfFlowContentBorders()
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, i == 0 ? 2 : 1),
                                Right = new PdfPen(PdfRgbColor.Black, i == headerRow.Cells.Count - 1 ? 2 : 1)
                            };
                        }
                    }

                    // Tracks the last row added for this line so the closing bottom border can go
                    // on it.
                    PdfFlowTableRow lastRowForVerticalMerge = bodyRow;

                    if (detail.purchase_vouchers_detail_product_codess is not null && detail.purchase_vouchers_detail_product_codess.Length > 0)
                    {
                        string productCodes = "";
                        // Joins the product codes with ", ". The blank check on the running string
                        // keeps the first code from getting a leading separator.
                        for (int k = 0; k < detail.purchase_vouchers_detail_product_codess.Length; k++)
                        {
                            productCodes += (string.IsNullOrWhiteSpace(productCodes) ? "" : ", ") + detail.purchase_vouchers_detail_product_codess[k].product_code;
                        }
                        if (!string.IsNullOrWhiteSpace(productCodes))
                        {
                            // Extra rows put their text only in the item column. The other cells
                            // hold a single space, or an empty string for the discount column when
                            // it has no width.
                            PdfFlowTableRow productTableRow = flowTablePuchase.Rows.AddRowWithCells(productCodes, " ", Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                            SetStyleToBodyRowCell(productTableRow);
                            lastRowForVerticalMerge = productTableRow;
                            columnRowSpanSize++;
                        }
                    }

                    if (detail.purchase_vouchers_detail_expires != null && detail.purchase_vouchers_detail_expires.Length > 0)
                    {
                        string expires = "";
                        for (int k = 0; k < detail.purchase_vouchers_detail_expires.Length; k++)
                        {
                            // Each expiry date is formatted with DateFormat. Its quantity is added
                            // in brackets only when it is above 1. For example, two entries with
                            // quantities 1 and 3 give "date1, date2 ( 3 )" in the configured
                            // formats.
                            expires += (string.IsNullOrWhiteSpace(expires) ? "" : ", ") + string.Format(Globals.Variables.DateFormat, detail.purchase_vouchers_detail_expires[k].expire) + (detail.purchase_vouchers_detail_expires[k].qty > 1 ? " ( " + string.Format(Globals.Options.options.QtDecFormat, detail.purchase_vouchers_detail_expires[k].qty) + " )" : "");
                        }
                        if (!string.IsNullOrWhiteSpace(expires))
                        {
                            PdfFlowTableRow expireRow = flowTablePuchase.Rows.AddRowWithCells(expires, " ", Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                            SetStyleToBodyRowCell(expireRow);
                            lastRowForVerticalMerge = expireRow;
                            columnRowSpanSize++;
                        }
                    }
                    // On paper sizes other than 100 mm the discount column is empty, so a
                    // non-blank discount is shown in brackets on its own row below the item.
                    if (Globals.Variables.PrinterSettings.paper_size != "100 mm" && !string.IsNullOrWhiteSpace(discount))
                    {
                        PdfFlowTableRow expireRow = flowTablePuchase.Rows.AddRowWithCells("(" + discount + ")", " ", Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                        SetStyleToBodyRowCell(expireRow);
                        lastRowForVerticalMerge = expireRow;
                        columnRowSpanSize++;
                    }

                    // Closes the line's group by giving its last row a bottom border and bottom
                    // inner margin. If no extra rows were added, this is the main row itself.
                    for (int i = 0; i < lastRowForVerticalMerge.Cells.Count; i++)
                    {
                        PdfFlowTableStringCell cell = lastRowForVerticalMerge.Cells[i] as PdfFlowTableStringCell;

                        if (cell is not null)
                        {
                            cell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            cell.InnerMargins.Bottom = 5;
                        }
                    }

                    // Every main-row cell except the item name spans all of the line's rows. This
                    // merges price, qty, discount and amount vertically beside the item text and
                    // its extra rows. For example, a line with product codes and expiries on 80 mm
                    // paper with a discount spans 4 rows.
                    for (int i = 0; i < bodyRow.Cells.Count; i++)
                    {
                        if (i != 0)
                        {
                            if (bodyRow.Cells[i] is PdfFlowTableStringCell cell)
                            {
                                cell.RowSpan = (uint)columnRowSpanSize;
                                cell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                                cell.InnerMargins.Bottom = 5;
                            }
                        }
                    }

                    qty += detail.qty;
                }
            }

            // Footer row shows only the summed quantity, under the qty column. It has no borders
            // set.
            PdfFlowTableRow footerRow = flowTablePuchase.Rows.AddRowWithCells(" ", " ", string.Format(Globals.Options.options.QtDecFormat, qty), Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ");

            for (int i = 0; i < footerRow.Cells.Count; i++)
            {
                if (footerRow.Cells[i] is PdfFlowTableStringCell footerCell)
                {
                    footerCell.Font = pdfFont;
                    footerCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return flowTablePuchase;
        }

        /// <summary>
        /// Builds the discount text for one voucher line from the first percentage, the additional
        /// percentage and the fixed amount. It returns an empty string when none of the three is
        /// above zero. On 100 mm paper the parts are split with line breaks so they fit the narrow
        /// discount column. On 80 mm and 58 mm paper the result is prefixed with "discount ".
        /// </summary>
        static string PurchaseVoucherDiscountString(Model.purchase_voucher_detail detail)
        {
            if (detail.discount > 0 || detail.dis_plus > 0 || detail.discount_amount > 0)
            {
                string separator = "";
                if (Globals.Variables.PrinterSettings.paper_size == "100 mm")
                {
                    separator = "\n";
                }
                string DiscountString = "";
                if (detail.discount > 0)
                {
                    DiscountString = string.Format(Globals.Options.options.DcPercentDecFormat, detail.discount) + " %";
                }
                string DiscountPlusString = "";
                if (detail.dis_plus > 0)
                {
                    DiscountPlusString = string.Format(Globals.Options.options.DcPercentDecFormat, detail.dis_plus) + " %";
                }
                string discountAmountString = "";
                if (detail.discount_amount > 0)
                {
                    discountAmountString = Globals.Functions.GetNumberFormattedString(detail.discount_amount, Globals.Functions.GetDecimalPlace(PurchaseVoucher.currid));
                }

                // Percentages are joined with "+" and the amount with ", ", and blank parts are
                // dropped so no stray separators appear. For example, discount 10, dis_plus 5 and
                // discount_amount 200 give "10 %+5 %, 200" (numbers shown before format). On 100
                // mm paper each separator is followed by a line break.
                string discountRowString = string.Join("+" + separator, (new string[] { DiscountString, DiscountPlusString }).Where(s => !string.IsNullOrWhiteSpace(s)));
                discountRowString = string.Join(", " + separator, (new string[] { discountRowString, discountAmountString }).Where(s => !string.IsNullOrWhiteSpace(s)));
                // The prefix applies only to 80 mm and 58 mm. On other sizes, such as A4 or A5,
                // the text has no prefix.
                if (Globals.Variables.PrinterSettings.paper_size is ("80 mm" or "58 mm"))
                {
                    if (!string.IsNullOrWhiteSpace(discountRowString))
                    {
                        discountRowString = "discount " + discountRowString;
                    }
                }
                return discountRowString;
            }
            return "";
        }

        /// <summary>
        /// Builds the two-column totals table: a label column, right aligned, and a value column
        /// sized to the widest amount. Discount, tax, freight, payment discount and change rows
        /// appear only when their value is above zero. Total and cash payment rows are always
        /// added, followed by the balance rows chosen by the footer style setting.
        /// </summary>
        static PdfFlowContent BuildTotalInformationForPurchaseVoucherFooter()
        {
            PdfFlowTableContent flowTableTotalFooter = new(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize() - (Globals.Variables.PrinterSettings.paper_size == "A4" || Globals.Variables.PrinterSettings.paper_size == "A5" ? 10 : 0)
            };
            flowTableTotalFooter.Columns[1].Width = CalcPurchaseVoucherFooterTableValuesWidth();
            flowTableTotalFooter.Columns[1].WidthIsRelativeToTable = false;

            // Label column takes the rest of ActualWidth, so both columns together fill the page
            // width.
            flowTableTotalFooter.Columns[0].Width = ActualWidth - flowTableTotalFooter.Columns[1].Width;
            flowTableTotalFooter.Columns[0].WidthIsRelativeToTable = false;

            flowTableTotalFooter.Columns[0].HorizontalAlign = PdfGraphicAlign.Right;
            flowTableTotalFooter.Columns[1].HorizontalAlign = PdfGraphicAlign.Right;

            if (PurchaseVoucher.discount_amount > 0)
            {
                flowTableTotalFooter.Rows.AddRowWithCells(
                    ConvertUniToZg(Resources.AppResources.Discount) + " " + string.Format(Globals.Options.options.DcPercentDecFormat, PurchaseVoucher.discount_percent) + "%",
                    Globals.Functions.GetNumberFormattedString(PurchaseVoucher.discount_amount, Globals.Functions.GetDecimalPlace(PurchaseVoucher.currid))
                );
            }

            if (PurchaseVoucher.tax_amount > 0)
            {
                flowTableTotalFooter.Rows.AddRowWithCells(
                    ConvertUniToZg(Resources.AppResources.Tax),
                    string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.tax_amount)
                );
            }

            if (PurchaseVoucher.transport_fee > 0)
            {
                flowTableTotalFooter.Rows.AddRowWithCells(
                    ConvertUniToZg(Resources.AppResources.FreightCharge),
                    string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.transport_fee)
                );
            }

            flowTableTotalFooter.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.PrintTotalAmount),
                string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.total)
            );

            // Cash payment is the sum of receive over all cash receive records.
            flowTableTotalFooter.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.CashPayment),
                string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.receive))
            );

            if (PurchaseVoucher.purchase_vouchers_cashreceives is not null && PurchaseVoucher.purchase_vouchers_cashreceives.Length > 0)
            {
                // Payment discounts and change given are summed over all cash receive records.
                // Each row appears only when its sum is above zero.
                decimal gTotalDiscount = PurchaseVoucher.purchase_vouchers_cashreceives.Sum(c => c.discount);
                if (gTotalDiscount > 0)
                {
                    flowTableTotalFooter.Rows.AddRowWithCells(
                        ConvertUniToZg(Resources.AppResources.PrintDiscountOnPayment),
                        string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), gTotalDiscount)
                    );
                }

                decimal changeGivenTotal = PurchaseVoucher.purchase_vouchers_cashreceives.Sum(c => c.change_given);
                if (changeGivenTotal > 0)
                {
                    flowTableTotalFooter.Rows.AddRowWithCells(
                        ConvertUniToZg(Resources.AppResources.Change),
                        string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), changeGivenTotal)
                    );
                }
            }


            // Footer style "None", or no internet connection, prints a single Balance row from
            // total_balance.
            if (Globals.Variables.PrinterSettings.invoice_footer_style == "None" || !Globals.Functions.IsInternetAvailable())
            {
                flowTableTotalFooter.Rows.AddRowWithCells(
                   ConvertUniToZg(Resources.AppResources.Balance),
                   string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.total_balance)
                );
            }
            else if (Globals.Variables.PrinterSettings.invoice_footer_style == "Total Balance" && Globals.Functions.IsInternetAvailable())
            {
                flowTableTotalFooter.Rows.AddRowWithCells(
                   ConvertUniToZg(Resources.AppResources.CurrentBalance),
                   string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.total_balance)
                );

                flowTableTotalFooter.Rows.AddRowWithCells(
                   ConvertUniToZg(Resources.AppResources.PreviousBalance),
                   string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), VoucherPreviousBalance)
                );

                flowTableTotalFooter.Rows.AddRowWithCells(
                   ConvertUniToZg(Resources.AppResources.TotalBalance),
                   string.Format(Globals.Functions.GetDecFormat(PurchaseVoucher.currid), PurchaseVoucher.total_balance + VoucherPreviousBalance)
                );
            }

            // Applies the normal font to every cell after all the conditional rows are added, so
            // it covers whichever rows were created.
            for (int r = 0; r < flowTableTotalFooter.Rows.Count; r++)
            {
                for (int c = 0; c < flowTableTotalFooter.Rows[r].Cells.Count; c++)
                {
                    PdfFlowTableStringCell cell = flowTableTotalFooter.Rows[r].Cells[c] as PdfFlowTableStringCell;

                    if (cell is not null)
                    {
                        cell.Font = pdfFont;
                    }
                }
            }

            return flowTableTotalFooter;
        }

        /// <summary>
        /// Returns the width for the footer value column. It takes the numerically largest of seven
        /// voucher amounts, measures its ToString() text in the bold font, and adds 30 units of
        /// padding. Thousands separators and the currency decimal format are not part of the
        /// measured text.
        /// </summary>
        static double CalcPurchaseVoucherFooterTableValuesWidth()
        {
            List<decimal> collection = new()
            {
                PurchaseVoucher.discount_amount,
                PurchaseVoucher.tax_amount,
                PurchaseVoucher.transport_fee,
                PurchaseVoucher.total,
                PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.receive),
                PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.change_given),
                PurchaseVoucher.total_balance
            };

            decimal max = collection.Max();
            return PdfTextEngine.MeasureString(max.ToString(), pdfBoldFont).Width + 30;
        }

        /// <summary>
        /// Builds the A4/A5 title row: the voucher kind on the left and the formatted invoice date
        /// on the right. The two columns are each half of ActualWidth.
        /// </summary>
        static PdfFlowContent BuildPurchaseVoucherLabelDateHeaderForA4A5Print()
        {
            PdfFlowTableContent flowTable = new(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };
            flowTable.Columns[0].Width = ActualWidth / 2;
            flowTable.Columns[0].WidthIsRelativeToTable = false;
            flowTable.Columns[1].Width = ActualWidth / 2;
            flowTable.Columns[1].WidthIsRelativeToTable = false;
            
            string label = "";

            // invtype "p", "o" and "r" select the purchase voucher, purchase order and purchase
            // return titles. Any other value leaves the title empty.
            switch (PurchaseVoucher.invtype)
            {
                case "p":
                    label = ConvertUniToZg(Resources.AppResources.PurchaseVoucher);
                    break;
                case "o":
                    label = ConvertUniToZg(Resources.AppResources.PurchaseOrder);
                    break;
                case "r":
                    label = ConvertUniToZg(Resources.AppResources.PurchaseReturnVoucher);
                    break;
            }

            PdfFlowTableRow headerRow = flowTable.Rows.AddRowWithCells(
               label,
               ConvertUniToZg(Resources.AppResources.Date + " " + string.Format(Globals.Variables.DateTimeFormat, PurchaseVoucher.invdate))
            );

            headerRow.Cells[1].HorizontalAlign = PdfGraphicAlign.Right;

            // Both cells use the larger font and only a 2 pt top border, which draws a rule above
            // the title row.
            for (int r = 0; r < headerRow.Cells.Count; r++)
            {
                PdfFlowTableStringCell cell = headerRow.Cells[r] as PdfFlowTableStringCell;

                cell.Font = pdfFontPlus1;
                PdfFlowContentBorders borders = new()
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };
                cell.Borders = borders;

            }

            return flowTable;
        }

        /// <summary>
        /// Build the supplier and voucher information header of the purchase voucher
        /// </summary>
        /// <returns>return pdf flow content</returns>
        static PdfFlowContent BuildPurchaseVoucherInfoHeaderForA4A5Print()
        {
            // Rows are 10 units shorter than the paper size's minimum row height.
            PdfFlowTableContent flowTable = new(4)
            {
                MinRowHeight = GetMinRowHeightByPaperSize() - 10
            };
            // Moves 50 units from the first label column to the supplier value column, and 30 from
            // the second label column to its value column. The four widths still sum to
            // ActualWidth.
            flowTable.Columns[0].Width = (ActualWidth / 4) - 50;
            flowTable.Columns[0].WidthIsRelativeToTable = false;
            flowTable.Columns[1].Width = (ActualWidth / 4) + 50;
            flowTable.Columns[1].WidthIsRelativeToTable = false;
            flowTable.Columns[2].Width = (ActualWidth / 4) - 30;
            flowTable.Columns[2].WidthIsRelativeToTable = false;
            flowTable.Columns[3].Width = (ActualWidth / 4) + 30;
            flowTable.Columns[3].WidthIsRelativeToTable = false;

            // Each row pairs a supplier field with a voucher field. The rows are passed to
            // SetPdfFontPlus1. When the supplier or warehouse is null, the null-conditional access
            // leaves only ": " in the value cell.
            SetPdfFontPlus1(flowTable.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.Supplier), ConvertUniToZg(": " + PurchaseVoucher.purchase_supplier?.name),
                ConvertUniToZg(Resources.AppResources.InvoiceNo), ": " + PurchaseVoucher.voucher_ref_id
            ));

            SetPdfFontPlus1(flowTable.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(": " + PurchaseVoucher.purchase_supplier?.address),
                ConvertUniToZg(Resources.AppResources.Warehouse), ConvertUniToZg(": " + PurchaseVoucher.warehouse?.name)
            ));

            SetPdfFontPlus1(flowTable.Rows.AddRowWithCells(
                ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(": " + PurchaseVoucher.purchase_supplier?.phone),
                ConvertUniToZg(Resources.AppResources.Note), ConvertUniToZg(": " + PurchaseVoucher?.note)
            ));

            return flowTable;
        }
    }
}
