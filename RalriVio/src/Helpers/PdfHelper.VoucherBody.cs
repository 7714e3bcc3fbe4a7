/*
 * Builds the header and item tables of a sale voucher PDF from the class's static voucher state,
 * sizing columns to the configured receipt paper width. BuildVoucherHeader yields a two-column
 * label/value table of order, date, customer, sale person and note details. BuildVoucherBody
 * yields a five-column grid: a header row, a block of rows for each voucher detail, and a closing
 * total-quantity row. VoucherDiscountString turns one detail's discounts into the text that
 * BuildVoucherBody places either in the discount column or in an extra row. GetDecFormatByItem
 * picks the price and amount number format from the item's currency. Both builders read shared
 * statics (SaleVoucher, SaleCustomer_City, Item_Dict, pdfFont, ActualWidth) rather than taking
 * parameters.
 */
using RalriVio.Models;
using System;
using System.Linq;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        #region << Document Builder Methods >>

        /// <summary>
        /// Returns a label/value table in which each row is added only when its source data is
        /// present, except the date row, which is always added.
        /// </summary>
        private static PdfFlowContent BuildVoucherHeader()
        {
            PdfFlowTableContent headerTable = new PdfFlowTableContent(2) { MinRowHeight = GetMinRowHeightByPaperSize() };

            // The label column is wider for non-English languages on each known paper size. An
            // unrecognised paper size leaves column 0 at whatever width the table gave it.
            switch (Globals.Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    headerTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 100 : 110;
                    break;
                case "80 mm":
                    headerTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 80 : 100;
                    break;
                case "58 mm":
                    headerTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 70 : 80;
                    break;
                default: break;
            }

            // Widths are absolute, so the value column takes the rest of the printable width. On
            // 80 mm in English, for example, it gets ActualWidth - 80.
            headerTable.Columns[0].WidthIsRelativeToTable = false;

            headerTable.Columns[1].Width = ActualWidth - headerTable.Columns[0].Width;
            headerTable.Columns[1].WidthIsRelativeToTable = false;

            // oinfo is read as "orderNo,orderDate". Any other number of comma-separated parts,
            // such as a missing or extra comma, skips both order rows.
            if (!String.IsNullOrWhiteSpace(SaleVoucher?.oinfo))
            {
                var split = SaleVoucher.oinfo.Trim().Split(',');
                if (split.Length == 2)
                {
                    if (!String.IsNullOrWhiteSpace(split[0]))
                    {
                        SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.OrderNo), ConvertUniToZg(split[0])));
                    }
                    if (!String.IsNullOrWhiteSpace(split[1]))
                    {
                        SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.OrderDate), ConvertUniToZg(split[1].Trim())));
                    }
                }
            }

            // With a null SaleVoucher the date value is null, and String.Format renders it as
            // empty text, so the row still appears with a blank value.
            SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Date), ConvertUniToZg(String.Format(Globals.Variables.DateTimeFormat, SaleVoucher?.invdate))));

            if (SaleVoucher?.sale_customer != null)
            {
                SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Customer), ConvertUniToZg(SaleVoucher.sale_customer.name)));
                if (!String.IsNullOrWhiteSpace(SaleVoucher.sale_customer.address))
                {
                    SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(SaleVoucher.sale_customer.address)));
                }
                if (!String.IsNullOrWhiteSpace(SaleVoucher.sale_customer.mobile))
                {
                    SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(SaleVoucher.sale_customer.mobile)));
                }
                // The city comes from the separately held SaleCustomer_City, and it is printed
                // only inside the customer block.
                if (SaleCustomer_City != null)
                {
                    SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.City), ConvertUniToZg(SaleCustomer_City.name)));
                }
            }
            if (SaleVoucher?.sale_person != null)
            {
                SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.SalePerson), ConvertUniToZg(SaleVoucher.sale_person.name)));
            }
            if (!String.IsNullOrWhiteSpace(SaleVoucher?.note))
            {
                SetPdfFontPlus1(headerTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Note), ConvertUniToZg(SaleVoucher?.note)));
            }

            return headerTable;
        }

        /// <summary>
        /// Column 0 holds the item name, 1 the price, 2 the quantity, 3 the discount and 4 the line
        /// amount. Each detail can add extra rows under its item name, and the value cells of its
        /// first row are stretched over those rows with RowSpan.
        /// </summary>
        private static PdfFlowContent BuildVoucherBody()
        {
            PdfFlowTableContent bodyTable = new PdfFlowTableContent(5);
            bodyTable.Columns[1].HorizontalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Far;
            bodyTable.Columns[1].VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Center;
            // Columns 1, 2 and 4 are absolute widths derived from CalcVoucherBodyTableWidth()
            // minus a per-paper-size offset. If that returns W, 80 mm gives W-25, W-40, 0 and W-5
            // for columns 1 to 4.
            bodyTable.Columns[1].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 25 :
                Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 25 : 15);
            bodyTable.Columns[1].WidthIsRelativeToTable = false;
            bodyTable.Columns[2].HorizontalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Far;
            bodyTable.Columns[2].VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Center;
            bodyTable.Columns[2].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 40 :
                Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 40 : 20);
            bodyTable.Columns[2].WidthIsRelativeToTable = false;
            bodyTable.Columns[3].HorizontalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Far;
            bodyTable.Columns[3].VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Center;
            // The discount column has a width only on 100 mm paper. On narrower paper it collapses
            // to 0, and discounts move to their own row below the item.
            bodyTable.Columns[3].Width = Globals.Variables.PrinterSettings.paper_size == "100 mm" ? CalcVoucherBodyTableWidth() - 15 : 0;
            bodyTable.Columns[3].WidthIsRelativeToTable = false;
            bodyTable.Columns[4].HorizontalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Far;
            bodyTable.Columns[4].VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Center;
            bodyTable.Columns[4].Width = CalcVoucherBodyTableWidth() - (Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 5 : Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 5 : 0);
            bodyTable.Columns[4].WidthIsRelativeToTable = false;

            // Column 0 takes whatever the other four columns leave. For 100 mm they sum to 4W-85,
            // so the item name gets ActualWidth-(4W-85). For 58 mm they sum to 3W-35.
            double allColWidth = 0;
            for (int i = 1; i <= 4; i++)
            {
                allColWidth += bodyTable.Columns[i].Width;
            }
            bodyTable.Columns[0].VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Center;
            bodyTable.Columns[0].Width = ActualWidth - allColWidth;
            bodyTable.Columns[0].WidthIsRelativeToTable = false;

            //Header Row
            PdfFlowTableRow headerRow = bodyTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.ItemName), ConvertUniToZg(Resources.AppResources.Price),
                ConvertUniToZg(Resources.AppResources.PrintQty), Globals.Variables.PrinterSettings.paper_size == "100 mm" ? ConvertUniToZg(Resources.AppResources.Discount) : "",
                ConvertUniToZg(Resources.AppResources.Amount));
            // headerRow.Table is bodyTable, so these outer margins apply to the whole table, not
            // just the header row.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            for (int i = 0; i < headerRow.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = headerRow.Cells[i] as PdfFlowTableStringCell;
                if (cell != null)
                {
                    cell.Font = pdfFont;
                    cell.VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Near;

                    // The header gets a thicker top edge and thicker outer left and right edges
                    // than its inner dividers, which frames the grid.
                    PdfFlowContentBorders cell_border = new PdfFlowContentBorders()
                    {
                        Top = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, 2),
                        Bottom = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, 1),
                        Left = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, i == 0 ? 2 : 1),
                        Right = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, i == headerRow.Cells.Count - 1 ? 2 : 1)
                    };
                    cell.Borders = cell_border;
                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 10);
                }
            }

            // Running sum of every detail's qty, printed in the total row after the loop.
            decimal qty = 0;

            //Content Row
            if (SaleVoucher?.sale_vouchers_details != null && SaleVoucher.sale_vouchers_details.Length > 0)
            {
                // Each iteration emits the main item row, optional product-code, expiry and
                // discount rows, and then fixes up borders and row spans for that block.
                for (int i = 0; i < SaleVoucher?.sale_vouchers_details.Length; i++)
                {
                    var detail = SaleVoucher.sale_vouchers_details[i];

                    // Colour and size are appended only when non-blank, so an item with neither
                    // keeps its plain name. The remark is appended the same way in the row's first
                    // cell.
                    string itemName = detail.item_name + (String.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color) + (String.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);
                    string discounts = VoucherDiscountString(detail);

                    // Counts the rows in this detail's block, starting with the main row, and
                    // becomes the RowSpan of the main row's value cells.
                    int increaseRowSpan = 1;
                    // detail.itemid must have a value, because .Value throws on a null Nullable.
                    var row = bodyTable.Rows.AddRowWithCells(ConvertUniToZg(itemName + (String.IsNullOrWhiteSpace(detail.remark) ? "" : ", " + detail.remark)),
                        String.Format(GetDecFormatByItem(detail.itemid.Value), detail.price),
                        String.Format(Globals.Options.options.QtDecFormat, detail.qty),
                        Globals.Variables.PrinterSettings.paper_size == "100 mm" ? discounts : "",
                        String.Format(GetDecFormatByItem(detail.itemid.Value), detail.lineamount));
                    for (int j = 0; j < row.Cells.Count; j++)
                    {
                        PdfFlowTableStringCell cell = row.Cells[j] as PdfFlowTableStringCell;
                        if (cell != null)
                        {
                            cell.Font = pdfFont;
                            cell.VerticalAlign = Xfinium.Pdf.Graphics.PdfGraphicAlign.Near;
                            cell.Multiline = true;
                            cell.ForceLongWordsWrap = true;
                            cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);

                            PdfFlowContentBorders cell_border = new PdfFlowContentBorders()
                            {
                                Top = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, 1),
                                Left = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, j == 0 ? 2 : 1),
                                Right = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, j == headerRow.Cells.Count - 1 ? 2 : 1)
                            };
                            cell.Borders = cell_border;
                        }
                    }

                    // Tracks the last row added for this detail, so that the closing bottom border
                    // lands under the whole block rather than under the first row.
                    PdfFlowTableRow addedRow = row;
                    // All product codes of the line are joined with ", " into one extra row under
                    // the item name.
                    if (detail.sale_vouchers_detail_product_codess != null && detail.sale_vouchers_detail_product_codess.Length > 0)
                    {
                        string product_code = "";
                        for (int j = 0; j < detail.sale_vouchers_detail_product_codess.Length; j++)
                        {
                            product_code += (String.IsNullOrWhiteSpace(product_code) ? "" : ", ") + detail.sale_vouchers_detail_product_codess[j].product_code;
                        }
                        if (!String.IsNullOrWhiteSpace(product_code))
                        {
                            PdfFlowTableRow addedRow2 = bodyTable.Rows.AddRowWithCells(product_code, " ",
                                    Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                            SetStyleToBodyRowCell(addedRow2);
                            addedRow = addedRow2;
                            increaseRowSpan++;
                        }
                    }
                    if (detail.sale_vouchers_detail_expires != null && detail.sale_vouchers_detail_expires.Length > 0)
                    {
                        string tags = "";
                        for (int j = 0; j < detail.sale_vouchers_detail_expires.Length; j++)
                        {
                            // Each expiry date is formatted with DateFormat. Its quantity is shown
                            // in parentheses only when greater than 1, so single-unit expiries
                            // appear as a bare date.
                            tags += (String.IsNullOrWhiteSpace(tags) ? "" : ", ") + String.Format(Globals.Variables.DateFormat, detail.sale_vouchers_detail_expires[j].expire)
                                + (detail.sale_vouchers_detail_expires[j].qty > 1 ? " ( " + String.Format(Globals.Options.options.QtDecFormat, detail.sale_vouchers_detail_expires[j].qty) + " )" : "");
                        }
                        if (!String.IsNullOrWhiteSpace(tags))
                        {
                            PdfFlowTableRow addedRow2 = bodyTable.Rows.AddRowWithCells(tags, " ",
                                    Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                            SetStyleToBodyRowCell(addedRow2);
                            addedRow = addedRow2;
                            increaseRowSpan++;
                        }
                    }
                    // On 80 and 58 mm there is no discount column. The discount text, already
                    // prefixed "discount" by VoucherDiscountString, goes into its own
                    // parenthesised row instead.
                    if (Globals.Variables.PrinterSettings.paper_size != "100 mm")
                    {
                        if (!String.IsNullOrWhiteSpace(discounts))
                        {
                            PdfFlowTableRow addedRow2 = bodyTable.Rows.AddRowWithCells("(" + discounts + ")", " ",
                                    Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ", " ");
                            SetStyleToBodyRowCell(addedRow2);
                            addedRow = addedRow2;
                            increaseRowSpan++;
                        }
                    }
                    // Closes the block with a bottom border and margin on its last row. When no
                    // extra rows were added, this is the main row itself.
                    for (int j = 0; j < addedRow.Cells.Count; j++)
                    {
                        PdfFlowTableStringCell cell = addedRow.Cells[j] as PdfFlowTableStringCell;
                        if (cell != null)
                        {
                            cell.Borders.Bottom = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, 1);
                            cell.InnerMargins.Bottom = 5;
                        }
                    }
                    // Column 0 is skipped so the item-name cell does not span, leaving the extra
                    // rows' first cells free for codes, expiries and discounts. The value columns
                    // span all increaseRowSpan rows. For example, a detail with product codes and
                    // expiries gives a span of 3.
                    for (int j = 0; j < row.Cells.Count; j++)
                    {
                        if (j != 0)
                        {
                            PdfFlowTableStringCell cell = row.Cells[j] as PdfFlowTableStringCell;
                            if (cell != null)
                            {
                                cell.RowSpan = (uint)increaseRowSpan;
                                cell.Borders.Bottom = new Xfinium.Pdf.Graphics.PdfPen(Xfinium.Pdf.Graphics.PdfRgbColor.Black, 1);
                                cell.InnerMargins.Bottom = 5;
                            }
                        }
                    }
                    // detail.qty is added regardless of FOC or discounts, so free items count
                    // toward the printed total.
                    qty += detail.qty;
                }
            }

            //Total QTY
            PdfFlowTableRow totalQty = bodyTable.Rows.AddRowWithCells(" ", " ",
                String.Format(Globals.Options.options.QtDecFormat, qty),
                Globals.Variables.PrinterSettings.paper_size == "100 mm" ? " " : "", " ");

            // The total row gets only font and margins, with no explicit borders, so it sits under
            // the grid as a plain summary line.
            for (int i = 0; i < totalQty.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = totalQty.Cells[i] as PdfFlowTableStringCell;
                if (cell != null)
                {
                    cell.Font = pdfFont;
                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return bodyTable;
        }

        /// <summary>
        /// Returns "FOC" for free lines, an empty string when no discount field is positive, and
        /// otherwise a combined description of the percentage, promotion and amount discounts.
        /// </summary>
        private static string VoucherDiscountString(Model.sale_voucher_detail detail)
        {
            // FOC takes precedence: any discount values on a free line are ignored.
            if (detail.foc)
            {
                return "FOC";
            }
            else if (detail.discount > 0 || detail.dis_plus > 0 || detail.discount_amount > 0)
            {
                // Looks up the display name of the promotion type by pro_type. It is null when no
                // entry matches, which leaves the P/P+ text ending in a space and the FQ text
                // empty.
                string type = Model.variables._default_item_promotion_type.FirstOrDefault(p => p.id == detail.pro_type)?.name;
                string brline = "";
                // On 100 mm the text sits in a narrow discount column, so each joined part starts
                // on a new line.
                if (Globals.Variables.PrinterSettings.paper_size == "100 mm")
                {
                    brline = "\n";
                }
                var _discount = "";
                if (detail.discount > 0)
                {
                    _discount = String.Format(Globals.Options.options.DcPercentDecFormat,
                        detail.discount) + " %";
                }
                var _dis_plus = "";
                // How dis_plus is shown depends on pro_type. P and P+ are percentages followed by
                // the type name, A is an amount formatted with the voucher currency's decimal
                // places, FQ shows only the type name, and any other type shows nothing.
                if (!String.IsNullOrWhiteSpace(detail.pro_type) && detail.dis_plus > 0)
                {
                    switch (detail.pro_type)
                    {
                        case "P":
                        case "P+":
                            _dis_plus = String.Format(Globals.Options.options.DcPercentDecFormat,
                                detail.dis_plus) + " " + type;
                            break;
                        case "A":
                            _dis_plus = Globals.Functions.GetNumberFormattedString(detail.dis_plus, Globals.Functions.GetDecimalPlace(SaleVoucher.currid));
                            break;
                        case "FQ":
                            _dis_plus = type;
                            break;
                        default:
                            _dis_plus = "";
                            break;
                    }
                }
                var _discount_amount = "";
                if (detail.discount_amount > 0)
                {
                    _discount_amount = Globals.Functions.GetNumberFormattedString(detail.discount_amount, Globals.Functions.GetDecimalPlace(SaleVoucher.currid));
                }
                // Blank parts are dropped before joining, so no stray separators appear. With
                // discount 10, a P promotion of 5 and amount 200, the result reads like "10 %+5
                // <type>, 200", depending on the configured formats.
                var _group1 = string.Join("+" + brline, new string[] { _discount, _dis_plus }.Where(s => !String.IsNullOrWhiteSpace(s)));
                var _group2 = string.Join(", " + brline, new string[] { _group1, _discount_amount }.Where(s => !String.IsNullOrWhiteSpace(s)));
                // Only the two narrow sizes get a "discount" prefix, because there the text stands
                // in its own row with no column header above it.
                if (Globals.Variables.PrinterSettings.paper_size == "80 mm" || Globals.Variables.PrinterSettings.paper_size == "58 mm")
                {
                    if (!String.IsNullOrWhiteSpace(_group2))
                    {
                        _group2 = "discount " + _group2;
                    }
                }
                return _group2;
            }
            // No positive discount and not FOC, so the discount cell or row stays empty.
            return "";
        }

        #endregion

        #region << Products >> 

        /// <summary>
        /// Picks the number format for an item's price and amount from its currency via Item_Dict.
        /// </summary>
        private static string GetDecFormatByItem(Guid itemid)
        {
            if (Item_Dict != null && Item_Dict.ContainsKey(itemid))
            {
                return Globals.Functions.GetDecFormat(Item_Dict[itemid].currid);
            }
            // Falls back to a format built from the currency format for 0 when Item_Dict is null
            // or has no entry for the item.
            return "{0:" + Model.functions.GetCurrencyFormat(0) + "}";
        }

        #endregion
    }
}
