/*
 * Builds Xfinium flow-document content for voucher printouts and writes a sale voucher out as a
 * PDF, plus a PNG for one of the two printing services it recognizes. InitPrintImage fills shared
 * static state (the sale voucher, the customer's city, the item dictionary, the previous balance
 * and the print type). It then calls InitializeVoucherPDFView, which picks builder methods by
 * paper size; those builders read that same state. The purchase-voucher builders take their data
 * from the static PurchaseVoucher and Item_Dict. The finished document is saved under the local
 * application data folder while a write lock is held, then converted or copied according to the
 * printing service setting.
 */
using RalriVio.Globals;
using RalriVio.Resources;
using System;
using System.IO;
using System.Threading.Tasks;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using static RalriVio.Globals.Variables;
using Model;
using RalriVio.Models;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        #region For A4 Or A5 Paper Size

        /// <summary>
        /// Stacks the label/date block above the supplier info block. Each goes in its own
        /// single-cell row, so it lands in the first column, which is fixed to ActualWidth and
        /// spans the printable width.
        /// </summary>
        static PdfFlowContent BuildPurchaseVoucherHeaderForA4A5Print()
        {
            var table = new PdfFlowTableContent(2);
            table.Columns[0].Width = ActualWidth;
            table.Columns[0].WidthIsRelativeToTable = false;

            PdfFlowContent voucher_label_date = BuildPurchaseVoucherLabelDateHeaderForA4A5Print();
            PdfFlowContent voucher_supplier_info = BuildPurchaseVoucherInfoHeaderForA4A5Print();

            table.Rows.AddRowWithCells(voucher_label_date);
            table.Rows.AddRowWithCells(voucher_supplier_info);

            return table;
        }

        /// <summary>
        /// Builds the seven-column item table: list no, item name, qty, unit, price, discount and
        /// amount. Each detail yields a main row plus optional serial and expiry rows. The group is
        /// closed with one bottom border, and a final row shows the quantity total.
        /// </summary>
        static PdfFlowContent BuildPurchaseVoucherBodyForA4A5Print()
        {
            var table = new PdfFlowTableContent(columnCount: 7);

            table.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            table.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[0].Width = 30;
            table.Columns[0].WidthIsRelativeToTable = false;

            //Qty Column
            table.Columns[2].HorizontalAlign = PdfGraphicAlign.Far;
            table.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[2].Width = 50;
            table.Columns[2].WidthIsRelativeToTable = false;


            //Unit Column
            table.Columns[3].HorizontalAlign = PdfGraphicAlign.Far;
            table.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[3].Width = 50;
            table.Columns[3].WidthIsRelativeToTable = false;

            //Price Column
            table.Columns[4].HorizontalAlign = PdfGraphicAlign.Far;
            table.Columns[4].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[4].Width = 80;
            table.Columns[4].WidthIsRelativeToTable = false;

            //Discount Column
            table.Columns[5].HorizontalAlign = PdfGraphicAlign.Far;
            table.Columns[5].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[5].Width = 80;
            table.Columns[5].WidthIsRelativeToTable = false;

            //Amount Column
            table.Columns[6].HorizontalAlign = PdfGraphicAlign.Far;
            table.Columns[6].VerticalAlign = PdfGraphicAlign.Center;
            table.Columns[6].Width = 80;
            table.Columns[6].WidthIsRelativeToTable = false;


            //Item Name Column
            table.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            // The item name column takes whatever width the six fixed columns leave. For example,
            // if ActualWidth were 500, it gets 500 - 30 - 50 - 50 - 80 - 80 - 80 = 130.
            table.Columns[1].Width = ActualWidth - table.Columns[0].Width - table.Columns[2].Width - table.Columns[3].Width - table.Columns[4].Width - table.Columns[5].Width - table.Columns[6].Width;
            table.Columns[1].WidthIsRelativeToTable = false;

            var header = table.Rows.AddRowWithCells(ConvertUniToZg(AppResources.ListNo),
                                                     ConvertUniToZg(AppResources.ItemName),
                                                     ConvertUniToZg(AppResources.PrintQty),
                                                     ConvertUniToZg(AppResources.Unit),
                                                     ConvertUniToZg(AppResources.Price),
                                                     ConvertUniToZg(AppResources.Discount),
                                                     ConvertUniToZg(AppResources.Amount));

            // The margins are set through the header row's Table reference, so they apply to the
            // whole table, not just the header row.
            header.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);
            // Header cells get a 2pt top border, 2pt outer left and right edges on the first and
            // last cells, and 1pt lines everywhere else.
            for (int i = 0; i < header.Cells.Count; i++)
            {
                // The as-cast leaves non-string cells unstyled. Every cell added here is a string.
                var str_cell = header.Cells[i] as PdfFlowTableStringCell;
                if (str_cell != null)
                {
                    str_cell.Font = pdfFont;
                    str_cell.VerticalAlign = PdfGraphicAlign.Near;

                    PdfFlowContentBorders border = new PdfFlowContentBorders();
                    {
                        border.Top = new PdfPen(PdfRgbColor.Black, 2);
                        border.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                        border.Left = new PdfPen(PdfRgbColor.Black, (i == 0 ? 2 : 1));
                        border.Right = new PdfPen(PdfRgbColor.Black, (i == header.Cells.Count - 1 ? 2 : 1));
                    }

                    str_cell.Borders = border;
                    str_cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 10);
                }
            }

            // Adds up the raw qty of every detail regardless of unit, and is printed in the final
            // row.
            decimal SubQtyTotal = 0;
            // With null or empty details, the table holds only the header and a total row showing
            // zero.
            if (PurchaseVoucher.purchase_vouchers_details != null && PurchaseVoucher.purchase_vouchers_details.Length > 0)
            {
                for (int i = 0; i < PurchaseVoucher.purchase_vouchers_details.Length; i++)
                {
                    var detail = PurchaseVoucher.purchase_vouchers_details[i];

                    // Color and size are appended only when not blank. For example, item "Shirt"
                    // with color "Red" and a blank size gives "Shirt, Red".
                    var item_name = detail.item_name +
                                    (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color) +
                                    (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);

                    // The discount text comes from a shared helper so its format matches other
                    // purchase printouts.
                    var discount = PurchaseVoucherDiscountString(detail);

                    var row_height = 1;
                    // Qty uses the global quantity format, while price and amount use the item's
                    // own decimal format. The unit comes from Item_Dict and is blank when the
                    // dictionary is null or lacks the item.
                    var row = table.Rows.AddRowWithCells(  detail.detailno,
                                                           ConvertUniToZg(item_name),
                                                           string.Format(Globals.Options.options.QtDecFormat, detail.qty),
                                                           ConvertUniToZg(Item_Dict != null && Item_Dict.ContainsKey(detail.itemid.Value) ? Item_Dict[detail.itemid.Value].unit : ""),
                                                           string.Format(GetDecFormatByItem(detail.itemid.Value), detail.price),
                                                           ConvertUniToZg(discount),
                                                           string.Format(GetDecFormatByItem(detail.itemid.Value), detail.lineamount)
                                                         );

                    for (int j = 0; j < row.Cells.Count; j++)
                    {
                        var str_cell = row.Cells[j] as PdfFlowTableStringCell;
                        if (str_cell != null)
                        {
                            str_cell.Font = pdfFont;
                            str_cell.VerticalAlign = PdfGraphicAlign.Near;
                            str_cell.Multiline = true;
                            str_cell.ForceLongWordsWrap = true;
                            // No bottom border is set here. The bottom edge is drawn later on
                            // whichever row ends this detail's group.
                            str_cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);

                            PdfFlowContentBorders border = new PdfFlowContentBorders();
                            {
                                border.Top = new PdfPen(PdfRgbColor.Black, 1);
                                border.Left = new PdfPen(PdfRgbColor.Black, (j == 0 ? 2 : 1));
                                // The thick right edge is chosen by the header's cell count, which
                                // matches these rows because both have seven cells.
                                border.Right = new PdfPen(PdfRgbColor.Black, (j == header.Cells.Count - 1 ? 2 : 1));
                            }

                            str_cell.Borders = border;

                        }
                    }
                    // Tracks the last row of this detail's group so the closing bottom border goes
                    // under the serial or expiry row when one exists.
                    var totalRow = row;
                    if (detail.purchase_vouchers_detail_product_codess != null && detail.purchase_vouchers_detail_product_codess.Length > 0)
                    {
                        var serials = "";
                        for (int c = 0; c < detail.purchase_vouchers_detail_product_codess.Length; c++)
                        {
                            // Codes are joined with ", "; for example, A1 and B2 give "A1, B2". No
                            // separator is added while the text built so far is still blank.
                            serials += (string.IsNullOrWhiteSpace(serials) ? "" : ", ") + detail.purchase_vouchers_detail_product_codess[c].product_code;
                        }

                        if (!string.IsNullOrWhiteSpace(serials))
                        {
                            // The serial text sits under the item name column. The other cells get
                            // a single space so the row still has seven string cells.
                            var serial_row = table.Rows.AddRowWithCells(" ",
                                                                        serials,
                                                                        " ",
                                                                        " ",
                                                                        " ",
                                                                        " ",
                                                                        " "
                                                                     );

                            SetStyleToBodyRowCell(serial_row);
                            totalRow = serial_row;
                            row_height++;
                        }
                    }

                    if (detail.purchase_vouchers_detail_expires != null && detail.purchase_vouchers_detail_expires.Length > 0)
                    {
                        var expires = "";
                        for (int c = 0; c < detail.purchase_vouchers_detail_expires.Length; c++)
                        {
                            // Each expiry date is formatted with Variables.DateFormat, and its
                            // quantity is added in parentheses only when it is above 1. For
                            // example, quantities 1 and 3 give "date1, date2 ( 3 )".
                            expires += (string.IsNullOrWhiteSpace(expires) ? "" : ", ") + string.Format(Variables.DateFormat, detail.purchase_vouchers_detail_expires[c].expire) +
                                       (detail.purchase_vouchers_detail_expires[c].qty > 1 ? " ( " + string.Format(Globals.Options.options.QtDecFormat, detail.purchase_vouchers_detail_expires[c].qty) + " )" : "");
                        }

                        if (!string.IsNullOrWhiteSpace(expires))
                        {
                            var expires_row = table.Rows.AddRowWithCells(" ",
                                                                         expires,
                                                                         " ",
                                                                         " ",
                                                                         " ",
                                                                         " ",
                                                                         " "
                                                                     );

                            SetStyleToBodyRowCell(expires_row);
                            totalRow = expires_row;
                            row_height++;
                        }
                    }

                    // Changes the Borders and InnerMargins objects already on each cell to add a
                    // 1pt bottom line and 5 of bottom padding. This visually closes the group.
                    for (int i2 = 0; i2 < totalRow.Cells.Count; i2++)
                    {
                        var str_cell = totalRow.Cells[i2] as PdfFlowTableStringCell;
                        if (str_cell != null)
                        {
                            str_cell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            str_cell.InnerMargins.Bottom = 5;
                        }
                    }

                    SubQtyTotal += detail.qty;
                }
            }

            // Only the Qty column carries text in the total row, showing SubQtyTotal in the global
            // quantity format.
            var last_row = table.Rows.AddRowWithCells(" ",
                                                        " ",
                                                        string.Format(Globals.Options.options.QtDecFormat, SubQtyTotal),
                                                        " ",
                                                        " ",
                                                        " ",
                                                        " "
                                                    );
            for (int i = 0; i < last_row.Cells.Count; i++)
            {
                var str_cell = last_row.Cells[i] as PdfFlowTableStringCell;
                if (str_cell != null)
                {
                    str_cell.Font = pdfFont;
                    str_cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }


            return table;
        }

        #endregion

        /// <summary>
        /// Returns the PNG path, the PDF path or null. It returns null for a null voucher, when no
        /// document is built for the configured paper size, or when the printing service is neither
        /// of the two recognized values. The static state must be set before the document is
        /// assembled, because the builders read it.
        /// </summary>
        public static async Task<string> InitPrintImage(SaleVoucherSync saleVoucher, decimal previousBalance)
        {
            if (saleVoucher == null) return null;

            // Shared static state that the sale-voucher builders read while the document is
            // assembled.
            SaleVoucher = saleVoucher;

            // The city is cleared when the customer or its city id is missing, so a city from an
            // earlier voucher is not carried over.
            if (SaleVoucher.sale_customer != null && SaleVoucher.sale_customer.cityid.HasValue)
                SaleCustomer_City = await Globals.ObjectDataManager.GetCity(SaleVoucher.sale_customer.cityid.Value);
            else
                SaleCustomer_City = null;

            Item_Dict = await Globals.DataManager.GetItemDictionary();
            VoucherPreviousBalance = previousBalance;
            Current_PrintType = PdfHelper.PrintType.SaleVoucher;

            // Runs before the document is assembled, so any width and font values it sets are in
            // place for the builders.
            SetPaperWidthAndFontSize();

            var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Both output paths are fixed, so each call overwrites the previous voucher's files.
            string pdfPath = Path.Combine(path, "voucher.pdf");
            string imgPath = Path.Combine(path, "voucher.png");

            // A null result means the paper size matched none of the handled values, and nothing
            // is written.
            pdf = InitializeVoucherPDFView();
            if (pdf == null)
            {
                return null;
            }

            if (File.Exists(pdfPath))
            {
                File.Delete(pdfPath);
            }

            // The old image is removed so a PNG from an earlier voucher cannot be left in place
            // next to the new PDF.
            if (File.Exists(imgPath)) File.Delete(imgPath);

            // The write lock covers saving the PDF and, in the first service branch, converting it
            // to an image. Each return path after this point releases it.
            locker.EnterWriteLock();

            using (FileStream saving = File.Open(pdfPath, FileMode.Create))
            {
                pdf.Save(saving);
                saving.Flush();
                saving.Close();
            }

            // Only two print services are handled: the image path is returned for "VALNOTEC Print
            // Service" and the PDF path for "Android Print Service". Any other value falls through
            // and returns null; the write lock is released before that return.
            if (Globals.Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                FileStream pdfStream = File.OpenRead(pdfPath);
                // Renders the saved PDF to a PNG at imgPath while the lock is still held. The lock
                // is released only after the conversion finishes.
                await PdfToImage(pdfStream, imgPath);

                locker.ExitWriteLock();

                pdfStream.Flush();
                pdfStream.Close();

                FileStream pdf_stream_second = File.OpenRead(pdfPath);
                // A fresh read stream copies the PDF into a local folder under the voucher id; for
                // example, voucherid 42 gives "42.pdf".
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(SaleVoucher.voucherid + ".pdf"), SaleVoucher.voucherid.ToString() + ".pdf", pdf_stream_second);

                return imgPath;
            }
            else if (Globals.Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                FileStream pdfStream = File.OpenRead(pdfPath);
                // For this service the PDF itself is stored locally and its path is returned, with
                // no image conversion.
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(SaleVoucher.voucherid + ".pdf"), SaleVoucher.voucherid.ToString() + ".pdf", pdfStream);
                locker.ExitWriteLock();

                return pdfPath;
            }

            locker.ExitWriteLock();
            return null;
        }

        /// <summary>
        /// A4 and A5 produce a paginated document with a page height taken from the paper size and
        /// a footer placed by page-count calculation. The 100, 80 and 58 mm slip sizes produce a
        /// single page as tall as its content. Any other size returns null.
        /// </summary>
        static PdfFlowDocument InitializeVoucherPDFView()
        {
            PdfFlowDocumentDefaults defaults = GetPdfFlowDocumentDefaults();

            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                var headerContent = BuildPrintHeaderForA4A5();
                var voucherNoHeader = BuildVoucherHeaderForA4A5Print();
                var voucherBody = BuildVoucherBodyForA4A5Print();
                var voucherFooter = BuildTotalInformationForVoucherFooter(ActualWidth);
                var signContent = BuildSignImageContentForA4A5("cus_" + SaleVoucher?.voucherid + ".png", SaleVoucher?.voucherid + ".png");
                var mainFooter = BuildFooterForA4A5();


                // Adds MainFooterMinRowHeight to the bottom margin to reserve room at the foot of
                // each page for the footer added by BuildMainPrintFooterForA4A5.
                defaults.PageDefaults.Margins.Bottom = defaults.PageDefaults.Margins.Bottom + MainFooterMinRowHeight;
                // Combined height of the signature and main footer, with the signature counted as
                // 0 when there is no sign content.
                double totalHeight = (signContent?.GetContentHeight(PaperWidth) ?? 0) + mainFooter.GetContentHeight(PaperWidth);
                defaults.PageDefaults.Height = Variables.PrintImageHeight = Functions.GetPaperHeightByPrintPaperSize();

                // When the Android service is used with a top margin, the print header is left
                // out. It is dropped both from the height sum and from the added content, so the
                // page count matches what is printed.
                bool print_on_top = Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0;

                // Must run before BuildPrintFooterForA4A5, which reads the FooterHeight this
                // calculation produces.
                CalculatePageCountAndFooterHeight((print_on_top ? 0 : headerContent.GetContentHeight(PaperWidth)) + voucherNoHeader.GetContentHeight(PaperWidth) + voucherBody.GetContentHeight(PaperWidth) + voucherFooter.GetContentHeight(PaperWidth),
                                                      totalHeight,
                                                      defaults.PageDefaults.Margins.Top,
                                                      defaults.PageDefaults.Margins.Bottom);

                var printFooter = BuildPrintFooterForA4A5(FooterHeight, signContent, mainFooter);

                var doc = new PdfFlowDocument(defaults);
                doc.Language = "en-US";
                doc.XmpMetadata = new PdfXmpMetadata();

                // The handler is attached before any content is added, so it is raised for every
                // page the document creates.
                doc.PageCreated += FlowDocument_PageCreated;

                BuildMainPrintFooterForA4A5(doc);

                if (!print_on_top) doc.AddContent(headerContent);
                doc.AddContent(voucherNoHeader);
                doc.AddContent(voucherBody);
                doc.AddContent(voucherFooter);

                // The print footer goes last so it follows the totals and holds the signature and
                // main footer.
                doc.AddContent(printFooter);

                return doc;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "58 mm")
            {
                var headerContent = BuildPrintHeader();
                var voucherNoHeader = BuildVoucherNoHeader();
                var voucherHeader = BuildVoucherHeader();
                var voucherBody = BuildVoucherBody();
                var voucherFooter = BuildVoucherFooter();
                var signContent = BuildSignImageContentForSlip("cus_" + SaleVoucher?.voucherid + ".png", SaleVoucher?.voucherid + ".png", ActualWidth);
                var footerContent = BuildPrintFooterForSlip();

                // The page height is the sum of every block's height plus 35, plus the signature
                // height when one exists. For example, blocks totaling 600 with no signature give
                // a 635-high page.
                Variables.PrintImageHeight = headerContent.GetContentHeight(PaperWidth) + voucherNoHeader.GetContentHeight(PaperWidth) + voucherHeader.GetContentHeight(PaperWidth) + voucherBody.GetContentHeight(PaperWidth) + voucherFooter.GetContentHeight(PaperWidth) + footerContent.GetContentHeight(PaperWidth) + 35 + (signContent?.GetContentHeight(PaperWidth) ?? 0);

                defaults.PageDefaults.Height = Variables.PrintImageHeight;
                var doc = new PdfFlowDocument(defaults);
                doc.Language = "en-US";
                doc.XmpMetadata = new PdfXmpMetadata();

                doc.AddContent(headerContent);
                doc.AddContent(voucherNoHeader);
                doc.AddContent(voucherHeader);
                doc.AddContent(voucherBody);
                doc.AddContent(voucherFooter);

                if (signContent != null)
                {
                    doc.AddContent(signContent);
                }

                doc.AddContent(footerContent);

                return doc;
            }

            return null;
        }

        /// <summary>
        /// Builds the voucher number line as a label cell and a value cell, each with a 2pt top
        /// rule and the larger font.
        /// </summary>
        static PdfFlowContent BuildVoucherNoHeader()
        {
            var info = new PdfFlowTableContent(2);
            info.MinRowHeight = GetMinRowHeightByPaperSize();

            // English labels get a narrower label column than other languages. Paper sizes other
            // than these three leave the column at its default width.
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    info.Columns[0].Width = Variables.Language == Lang.English ? 140 : 180;
                    break;
                case "80 mm":
                    info.Columns[0].Width = Variables.Language == Lang.English ? 120 : 160;
                    break;
                case "58 mm":
                    info.Columns[0].Width = Variables.Language == Lang.English ? 100 : 120;
                    break;
            }

            info.Columns[0].WidthIsRelativeToTable = false;

            // The value column takes the rest. For example, at 80 mm with a non-English label
            // (160), an ActualWidth of 500 leaves 340.
            info.Columns[1].Width = ActualWidth - info.Columns[0].Width;
            info.Columns[1].WidthIsRelativeToTable = false;

            string na;
            // Picks the label by invtype: "s" for sale, "o" for sale order, "r" for return. Any
            // other value also uses the sale label.
            switch (SaleVoucher.invtype)
            {
                case "s":
                    na = ConvertUniToZg(AppResources.SaleVoucherID);
                    break;
                case "o":
                    na = ConvertUniToZg(AppResources.SaleOrderVoucherId);
                    break;
                case "r":
                    na = ConvertUniToZg(AppResources.ReturnVoucherNo);
                    break;
                default:
                    na = ConvertUniToZg(AppResources.SaleVoucherID);
                    break;
            }
            var row1 = info.Rows.AddRowWithCells(na,
                                                 SaleVoucher?.voucher_ref_id);

            for (int j = 0; j < row1.Cells.Count; j++)
            {
                var str_cell = row1.Cells[j] as PdfFlowTableStringCell;
                str_cell.Font = pdfFontPlus1;
                PdfFlowContentBorders border = new PdfFlowContentBorders();
                {
                    border.Top = new PdfPen(PdfRgbColor.Black, 2);
                }

                str_cell.Borders = border;
            }

            return info;
        }
    }
}
