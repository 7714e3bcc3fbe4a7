/*
 * Builds the two table blocks of a warehouse transfer printout from static state shared across the
 * PdfHelper class: an information header and an item body. The header reads WarehouseTransfer and
 * SaleCustomer_City and picks its row layout from the transfer's sttype. The body walks
 * WarehouseTransferList, adding one main row per item, optional continuation rows for product
 * codes and expiry dates, and a closing footer with the quantity total. Both methods rely on that
 * shared state, the page width and pdfFont being ready before they are called, and most label and
 * value text goes through ConvertUniToZg before it is placed in a cell.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        public enum PrintType
        {
            SaleVoucher,
            PurchaseVoucher,
            CreditPayment,
            PurchasePayment,
            Warranty,
            Task,
            WarehouseTransfer
        };

        private static readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        private static readonly double MainFooterMinRowHeight = 20d;

        /// <summary>
        /// Returns a four-column information table whose column widths add up to exactly
        /// actualWidth. The left label/value pair gets a quarter plus 30 each and the right pair a
        /// quarter minus 30, so actualWidth 500 gives columns of 155, 155, 95 and 95, which leaves
        /// more room for the longer left-hand values.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferInfoHeaderForA4A5Print(double actualWidth)
        {
            var saleVoucherInfoTable = new PdfFlowTableContent(4)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };
            saleVoucherInfoTable.Columns[0].Width = (actualWidth / 4) + 30;
            saleVoucherInfoTable.Columns[0].WidthIsRelativeToTable = false;
            saleVoucherInfoTable.Columns[1].Width = (actualWidth / 4) + 30;
            saleVoucherInfoTable.Columns[1].WidthIsRelativeToTable = false;
            saleVoucherInfoTable.Columns[2].Width = (actualWidth / 4) - 30;
            saleVoucherInfoTable.Columns[2].WidthIsRelativeToTable = false;
            saleVoucherInfoTable.Columns[3].Width = (actualWidth / 4) - 30;
            saleVoucherInfoTable.Columns[3].WidthIsRelativeToTable = false;

            // Only sttype values A, B and D add rows; any other value, including null, returns the
            // table with its columns set but no rows.
            if (WarehouseTransfer.sttype == "A")
            {
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(GetWarehouseTransferNoLabelByType()),
                    ConvertUniToZg(": " + WarehouseTransfer.stocktransfer_ref_id),
                    ConvertUniToZg(AppResources.VehicleNo),
                    ConvertUniToZg(": " + WarehouseTransfer.carno)
                }
                ));
                // Type A puts the destination warehouse on the left and the source warehouse on
                // the right, and prints the received date beside the transfer date in the next
                // row.
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.WarehouseIn),
                    ConvertUniToZg(": " + WarehouseTransfer.to_warehouse?.name),
                    ConvertUniToZg(AppResources.WarehouseOut),
                    ConvertUniToZg(": " + WarehouseTransfer.from_warehouse?.name)
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(GetWarehouseTransferDateLabelByType()),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.stocktransferdate)),
                    ConvertUniToZg(AppResources.ReceivedDate),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.receiveddate))
                }
                ));

                // The remark row fills its last two cells with blank placeholders, then widens the
                // value cell to span three columns so a long remark can use the rest of the table
                // width.
                var rowRemark = saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Remark),
                    ConvertUniToZg(": "+WarehouseTransfer.remark),
                    " ",
                    " "
                }
                );
                SetPdfFontPlus1(rowRemark);
                rowRemark.Cells[1].ColSpan = 3;
            }
            else if (WarehouseTransfer.sttype == "B")
            {
                // Types B and D show customer details instead of a warehouse pair. They differ
                // only in the right-hand field of the second row, which is the source warehouse
                // for B and the destination warehouse for D.
                var rowRefVehicle = saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(GetWarehouseTransferNoLabelByType()),
                    ConvertUniToZg(": " + WarehouseTransfer.stocktransfer_ref_id),
                    ConvertUniToZg(AppResources.VehicleNo),
                    ConvertUniToZg(": "+WarehouseTransfer.carno)
                }
                );
                SetPdfFontPlus1(rowRefVehicle);
                // Cell 1 is held to a single column here, unlike the type A remark cell that spans
                // three.
                rowRefVehicle.Cells[1].ColSpan = 1;

                // When sale_customer is null, the null-conditional reads produce empty text, so
                // the customer cell prints only ": , ".
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Customer),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.customer_ref_id+", "+WarehouseTransfer.sale_customer?.name),
                    ConvertUniToZg(AppResources.PrintFromWarehouse),
                    ConvertUniToZg(": " + WarehouseTransfer.from_warehouse?.name)
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Address),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.address),
                    ConvertUniToZg(GetWarehouseTransferDateLabelByType()),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.stocktransferdate))
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Phone),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.mobile),
                    ConvertUniToZg(AppResources.ReceivedDate),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.receiveddate))
                }
                ));
                // The city comes from the shared SaleCustomer_City field rather than from
                // sale_customer itself.
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.City),
                    ConvertUniToZg(": "+SaleCustomer_City?.name),
                    ConvertUniToZg(AppResources.Remark),
                    ConvertUniToZg(": "+WarehouseTransfer.remark)
                }
                ));
            }
            else if (WarehouseTransfer.sttype == "D")
            {
                var rowRefVehicle = saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(GetWarehouseTransferNoLabelByType()),
                    ConvertUniToZg(": " + WarehouseTransfer.stocktransfer_ref_id),
                    ConvertUniToZg(AppResources.VehicleNo),
                    ConvertUniToZg(": "+WarehouseTransfer.carno)
                }
                );
                SetPdfFontPlus1(rowRefVehicle);
                rowRefVehicle.Cells[1].ColSpan = 1;

                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Customer),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.customer_ref_id+", "+WarehouseTransfer.sale_customer?.name),

                    ConvertUniToZg(AppResources.WarehouseIn),
                    ConvertUniToZg(": "+WarehouseTransfer.to_warehouse?.name)
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Address),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.address),
                    ConvertUniToZg(GetWarehouseTransferDateLabelByType()),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.stocktransferdate))
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.Phone),
                    ConvertUniToZg(": "+WarehouseTransfer.sale_customer?.mobile),
                    ConvertUniToZg(AppResources.ReceivedDate),
                    ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, WarehouseTransfer.receiveddate))
                }
                ));
                SetPdfFontPlus1(saleVoucherInfoTable.Rows.AddRowWithCells(new object[]{
                    ConvertUniToZg(AppResources.City),
                    ConvertUniToZg(": "+SaleCustomer_City?.name),
                    ConvertUniToZg(AppResources.Remark),
                    ConvertUniToZg(": "+WarehouseTransfer.remark)
                }
                ));
            }

            return saleVoucherInfoTable;
        }

        /// <summary>
        /// Builds the seven-column item table sized to the shared ActualWidth. Columns 0, 3 and 6
        /// have fixed widths, columns 1, 4 and 5 each get a sixth of the width left after column 0,
        /// and column 2 takes whatever remains. For example, ActualWidth 530 gives 83.33 for each
        /// shared column and 530 − (30 + 250 + 70 + 50) = 130 for the item-name column.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferBodyForA4A5Print()
        {
            var bodyTable = new PdfFlowTableContent(7);

            bodyTable.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[0].Width = 30;
            bodyTable.Columns[0].WidthIsRelativeToTable = false;

            var columnWidth = (ActualWidth - bodyTable.Columns[0].Width) / 6;

            bodyTable.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[1].Width = columnWidth;
            bodyTable.Columns[1].WidthIsRelativeToTable = false;

            bodyTable.Columns[3].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[3].Width = 70;
            bodyTable.Columns[3].WidthIsRelativeToTable = false;

            bodyTable.Columns[4].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[4].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[4].Width = columnWidth;
            bodyTable.Columns[4].WidthIsRelativeToTable = false;

            bodyTable.Columns[5].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[5].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[5].Width = columnWidth;
            bodyTable.Columns[5].WidthIsRelativeToTable = false;

            bodyTable.Columns[6].HorizontalAlign = PdfGraphicAlign.Far;
            bodyTable.Columns[6].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[6].Width = 50;
            bodyTable.Columns[6].WidthIsRelativeToTable = false;

            // Sums every column except column 2; this total is needed so column 2 can absorb the
            // remainder and the table fills ActualWidth exactly.
            var actualWidth2 = bodyTable.Columns[0].Width + bodyTable.Columns[1].Width +
                               bodyTable.Columns[3].Width + bodyTable.Columns[4].Width + bodyTable.Columns[5].Width
                               + bodyTable.Columns[6].Width;

            bodyTable.Columns[2].HorizontalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            bodyTable.Columns[2].Width = ActualWidth - actualWidth2;
            bodyTable.Columns[2].WidthIsRelativeToTable = false;

            var headerRow = bodyTable.Rows.AddRowWithCells(new object[]{
                ConvertUniToZg(AppResources.ListNo),
                ConvertUniToZg(AppResources.Barcode),
                ConvertUniToZg(AppResources.ItemName),
                ConvertUniToZg(AppResources.Unit),
                ConvertUniToZg(AppResources.Group),
                ConvertUniToZg(AppResources.SubGroup),
                ConvertUniToZg(AppResources.PrintQty)
            }
                );
            // The margins are set on the table itself through the header row's Table reference, so
            // they apply to the whole body table and not only to the header row.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);
            SetTableHeaderCell(headerRow);

            // If the list is null or empty, no item rows are added, but the footer still prints a
            // total of zero.
            decimal totalQty = 0;
            if (WarehouseTransferList != null && WarehouseTransferList.Length > 0)
            {
                for (int i = 0; i < WarehouseTransferList.Length; i++)
                {
                    var detail = WarehouseTransferList[i];
                    // Colour and size are appended after a comma only when they are not blank; for
                    // example, item Shirt with colour Red and a blank size gives "Shirt, Red".
                    var itemName = detail.item_name +
                        (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color) +
                        (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);

                    var rowStep = 1;
                    // The list number is one plus the index of the first detail with the same
                    // detailno, so it follows list order as long as detailno values are unique.
                    var row = bodyTable.Rows.AddRowWithCells(new object[]{
                        WarehouseTransferList.IndexOf(d => d.detailno == detail.detailno) + 1,
                        ConvertUniToZg(detail.item_code),
                        ConvertUniToZg(itemName),
                        ConvertUniToZg(detail.item?.unit ?? ""),
                        ConvertUniToZg(detail.item?.item_group?.group_name ?? ""),
                        ConvertUniToZg(detail.item?.item_subgroup?.subgroupname ?? ""),
                        string.Format(Options.options.QtDecFormat, detail.qty)
                    }
                        );
                    // Each string cell gets wrapping, top-aligned text and a top border. The outer
                    // left and right edges use a pen of width 2 to frame the item block, and the
                    // last column is found from the header row's cell count.
                    for (int k = 0; k < row.Cells.Count; k++)
                    {
                        var cell = row.Cells[k] as PdfFlowTableStringCell;
                        if (cell != null)
                        {
                            cell.Font = pdfFont;
                            cell.VerticalAlign = PdfGraphicAlign.Near;
                            cell.Multiline = true;
                            cell.ForceLongWordsWrap = true;
                            cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);
                            cell.Borders = new PdfFlowContentBorders
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, k == 0 ? 2 : 1),
                                Right = new PdfPen(PdfRgbColor.Black, k == headerRow.Cells.Count - 1 ? 2 : 1)
                            };
                        }
                    }
                    // finalRow tracks the last row added for this item, so the closing bottom
                    // border falls under the whole block whether it ends at the main row, the
                    // product-code row or the expiry row.
                    PdfFlowTableRow finalRow = row;
                    if (detail.product_codes != null && detail.product_codes.Length > 0)
                    {
                        var prodCodes = "";
                        for (int k = 0; k < detail.product_codes.Length; k++)
                        {
                            // Codes are joined with ", "; for example, codes A1 and B2 give "A1,
                            // B2". A separator is added only once the accumulated text is
                            // non-blank.
                            prodCodes += ((string.IsNullOrWhiteSpace(prodCodes) ? "" : ", ") + detail.product_codes[k].product_code);
                        }
                        // An item whose codes are all blank adds no extra row.
                        if (!string.IsNullOrWhiteSpace(prodCodes))
                        {
                            var prodCodeRow = bodyTable.Rows.AddRowWithCells(new object[]{
                                " ",
                                " ",
                                prodCodes,
                                " ",
                                " ",
                                " ",
                                " "
                            }
                            );
                            SetStyleToBodyRowCell(prodCodeRow);
                            finalRow = prodCodeRow;
                            rowStep++;
                        }
                    }

                    if (detail.expires != null && detail.expires.Length > 0)
                    {
                        var expireStr = "";
                        for (int k = 0; k < detail.expires.Length; k++)
                        {
                            // Each expiry is formatted with Variables.DateFormat, and its quantity
                            // is shown in parentheses only when it is above one; a quantity of 1
                            // prints the date alone, while a quantity of 3 adds "( 3 )" in
                            // QtDecFormat.
                            expireStr += ((string.IsNullOrWhiteSpace(expireStr) ? "" : ", ") + string.Format(Variables.DateFormat, detail.expires[k].expire) +
                                (detail.expires[k].qty > 1 ? " ( " + string.Format(Options.options.QtDecFormat, detail.expires[k].qty) + " )" : ""));
                        }
                        if (!string.IsNullOrWhiteSpace(expireStr))
                        {
                            // Product-code and expiry text sit in the item-name column with blank
                            // placeholders elsewhere, so they read as continuation lines under the
                            // item name.
                            var expireRow = bodyTable.Rows.AddRowWithCells(new object[]{
                                " ",
                                " ",
                                expireStr,
                                " ",
                                " ",
                                " ",
                                " "
                            }
                            );
                            SetStyleToBodyRowCell(expireRow);
                            finalRow = expireRow;
                            rowStep++;
                        }
                    }

                    // Closes the item's block by adding a bottom border and extra bottom padding
                    // to its last row only.
                    for (int k = 0; k < finalRow.Cells.Count; k++)
                    {
                        var cell = finalRow.Cells[k] as PdfFlowTableStringCell;
                        if (cell != null)
                        {
                            cell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            cell.InnerMargins.Bottom = 5;
                        }
                    }
                    // Every item's qty is added to the footer total, whether or not extra rows
                    // were printed for it.
                    totalQty += detail.qty;
                }
            }
            // The footer places the quantity total in the last column under the quantity heading,
            // formatted with the same QtDecFormat used for each row.
            var footerRow = bodyTable.Rows.AddRowWithCells(new object[]{
                " ",
                " ",
                " ",
                " ",
                " ",
                " ",
                string.Format(Options.options.QtDecFormat, totalQty)
            }
                );

            // Only the footer font and margins are set here; no borders are given, so the footer
            // sits below the framed item blocks.
            for (int k = 0; k < footerRow.Cells.Count; k++)
            {
                var cell = footerRow.Cells[k] as PdfFlowTableStringCell;
                if (cell != null)
                {
                    cell.Font = pdfFont;
                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }
            return bodyTable;
        }
    }
}
