/*
 * Builds the PDF layouts for a credit payment (cash receipt) and for a sale voucher's item table,
 * and saves the receipt PDF for printing. InitPrintImageForCreditPayment stores the receipt,
 * balance and discount in shared static fields, sets paper width and fonts, then calls
 * InitializePDFViewForCreditPayment. That method picks an A4/A5 page layout or a narrow slip
 * layout from the paper size setting, and the builders read those shared fields rather than taking
 * parameters. The finished document is written to a fixed local file under a write lock. Depending
 * on the printing service setting, the method then returns a PNG rendering, the PDF path or null.
 */
using Model;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Plugin.Media;
using SignaturePad.Forms;
using static RalriVio.Models.SaleVoucherSync;
using AzureBlobHelper;

namespace RalriVio.Helpers {
    public partial class PdfHelper {
        /// <summary>
        /// Builds the seven-column item table for an A4/A5 sale voucher from the shared
        /// SaleVoucher, with a header row, one or more rows per detail line and a footer row
        /// carrying the total quantity. Column 0 is 30 wide, columns 2 and 3 are 50, and columns 4
        /// to 6 are 80; these widths are fixed and not relative to the table.
        /// </summary>
        private static PdfFlowContent BuildVoucherBodyForA4A5Print() {
            PdfFlowTableContent tableContent = new PdfFlowTableContent(7) {
                Columns = {
                        [0] = {
                            HorizontalAlign = PdfGraphicAlign.Center,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 30,
                            WidthIsRelativeToTable = false
                        },
                        [2] = {
                            HorizontalAlign = PdfGraphicAlign.Right,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 50,
                            WidthIsRelativeToTable = false
                        },
                        [3] = {
                            HorizontalAlign = PdfGraphicAlign.Right,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 50,
                            WidthIsRelativeToTable = false
                        },
                        [4] = {
                            HorizontalAlign = PdfGraphicAlign.Right,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 80,
                            WidthIsRelativeToTable = false
                        },
                        [5] = {
                            HorizontalAlign = PdfGraphicAlign.Right,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 80,
                            WidthIsRelativeToTable = false
                        },
                        [6] = {
                            HorizontalAlign = PdfGraphicAlign.Right,
                            VerticalAlign = PdfGraphicAlign.Center,
                            Width = 80,
                            WidthIsRelativeToTable = false
                        }
                    }
            };

            tableContent.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            // The item name column takes whatever width the six fixed columns leave
            // (30+50+50+80+80+80 = 370). For example, an ActualWidth of 555 gives it 185.
            tableContent.Columns[1].Width = ActualWidth - (tableContent.Columns[0].Width + tableContent.Columns[2].Width + tableContent.Columns[3].Width + tableContent.Columns[4].Width + tableContent.Columns[5].Width + tableContent.Columns[6].Width);
            tableContent.Columns[1].WidthIsRelativeToTable = false;

            PdfFlowTableRow headerRow = tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.ListNo), ConvertUniToZg(AppResources.ItemName), ConvertUniToZg(AppResources.PrintQty), ConvertUniToZg(AppResources.Unit),
                ConvertUniToZg(AppResources.Price), ConvertUniToZg(AppResources.Discount), ConvertUniToZg(AppResources.Amount));
            // Puts a bottom outer margin of 8 on the table, as the third argument of the margins.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            for (int c = 0; c < headerRow.Cells.Count; c++) {
                PdfFlowTableStringCell cell = headerRow.Cells[c] as PdfFlowTableStringCell;
                if (cell != null) {
                    cell.Font = pdfFont;
                    cell.VerticalAlign = PdfGraphicAlign.Top;

                    // Thicker pens (2) draw the top edge and the outermost left and right edges,
                    // so the table gets a heavy outer frame, while the inner cell dividers use 1.
                    PdfFlowContentBorders borders = new PdfFlowContentBorders {
                        Top = new PdfPen(PdfRgbColor.Black, 2),
                        Bottom = new PdfPen(PdfRgbColor.Black, 1),
                        Left = new PdfPen(PdfRgbColor.Black, c == 0 ? 2 : 1),
                        Right = new PdfPen(PdfRgbColor.Black, c == headerRow.Cells.Count - 1 ? 2 : 1)
                    };

                    cell.Borders = borders;

                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 10);
                }
            }

            // Sums every detail's qty for the footer row, and stays zero when the voucher has no
            // details.
            decimal totalQty = default;
            if (SaleVoucher?.sale_vouchers_details is not null && SaleVoucher.sale_vouchers_details.Length > 0) {
                for (int __i = 0; __i < SaleVoucher?.sale_vouchers_details.Length; __i++) {
                    var detail = SaleVoucher.sale_vouchers_details[__i];
                    // Appends color and size only when they are not blank. For example, item
                    // "Shirt", color "Red" and size " " give "Shirt, Red".
                    var itemName = $"{detail.item_name}{(string.IsNullOrWhiteSpace(detail.color) ? "" : $", {detail.color}")}{(string.IsNullOrWhiteSpace(detail.size) ? "" : $", {detail.size}")}";
                    var discount = VoucherDiscountString(detail);

                    // The unit comes from Item_Dict when it has the item, otherwise it is empty.
                    // Price and line amount use a decimal format chosen per item, and qty uses the
                    // global quantity format. itemid must have a value, because .Value is read
                    // directly.
                    PdfFlowTableRow detailRow = tableContent.Rows.AddRowWithCells(detail.detailno, ConvertUniToZg(itemName), string.Format(Options.options.QtDecFormat, detail.qty),
                        ConvertUniToZg(Item_Dict != null && Item_Dict.ContainsKey(detail.itemid.Value) ? Item_Dict[detail.itemid.Value].unit : ""), string.Format(GetDecFormatByItem(detail.itemid.Value), detail.price), ConvertUniToZg(discount), string.Format(GetDecFormatByItem(detail.itemid.Value), detail.lineamount));

                    for (int c = 0; c < detailRow.Cells.Count; c++) {
                        PdfFlowTableStringCell cell = detailRow.Cells[c] as PdfFlowTableStringCell;

                        if (cell != null) {
                            cell.Font = pdfFont;
                            cell.VerticalAlign = PdfGraphicAlign.Top;
                            cell.Multiline = true;
                            cell.ForceLongWordsWrap = true;

                            cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);
                            cell.Borders = new PdfFlowContentBorders {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, c == 0 ? 2 : 1),
                                Right = new PdfPen(PdfRgbColor.Black, c == headerRow.Cells.Count - 1 ? 2 : 1)
                            };
                        }
                    }

                    // Tracks the last row added for this detail so that only that row gets the
                    // closing bottom border. It starts as the detail row and moves down if code or
                    // expiry rows follow.
                    PdfFlowTableRow bottomRow = detailRow;

                    if (detail.sale_vouchers_detail_product_codess != null && detail.sale_vouchers_detail_product_codess.Length > 0) {
                        var productCode = "";

                        // Joins the product codes with ", ", adding a separator only once some
                        // text has built up. Codes "A" and "B" give "A, B".
                        for (int _i = 0; _i < detail.sale_vouchers_detail_product_codess.Length; _i++)
                            productCode += (string.IsNullOrWhiteSpace(productCode) ? "" : ", ") + detail.sale_vouchers_detail_product_codess[_i].product_code;

                        if (!string.IsNullOrWhiteSpace(productCode)) {
                            // Product codes go in an extra row under the item name column, and the
                            // other cells hold a single space.
                            bottomRow = tableContent.Rows.AddRowWithCells(" ", productCode, " ", " ", " ", " ", " ");
                            SetStyleToBodyRowCell(bottomRow);
                        }
                    }

                    if (detail.sale_vouchers_detail_expires != null && detail.sale_vouchers_detail_expires.Length > 0) {
                        var expireDateString = "";

                        // Each expiry date is formatted with the app date format, and its quantity
                        // is added in parentheses only when it is above 1. Entries with qty 1 and
                        // qty 3 give "d1, d2 ( 3 )".
                        for (int _i = 0; _i < detail.sale_vouchers_detail_expires.Length; _i++)
                            expireDateString += (string.IsNullOrWhiteSpace(expireDateString) ? "" : ", ") + string.Format(Variables.DateFormat, detail.sale_vouchers_detail_expires[_i].expire) + (detail.sale_vouchers_detail_expires[_i].qty > 1 ? " ( " + string.Format(Options.options.QtDecFormat, detail.sale_vouchers_detail_expires[_i].qty) + " )" : "");

                        if (!string.IsNullOrWhiteSpace(expireDateString)) {
                            bottomRow = tableContent.Rows.AddRowWithCells(" ", expireDateString, " ", " ", " ", " ", " ");
                            SetStyleToBodyRowCell(bottomRow);
                        }
                    }

                    // Closes the detail's group of rows with a bottom border and a bottom margin
                    // of 5 on its last row. Rows above it keep no bottom border, so the code and
                    // expiry rows read as part of the same item.
                    for (int c = 0; c < bottomRow.Cells.Count; c++) {
                        PdfFlowTableStringCell cell = bottomRow.Cells[c] as PdfFlowTableStringCell;

                        if (cell != null) {
                            cell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            cell.InnerMargins.Bottom = 5;
                        }
                    }

                    totalQty += detail.qty;
                }
            }

            // The footer places the total quantity under the quantity column, index 2, and leaves
            // the other cells blank.
            PdfFlowTableRow footerRow = tableContent.Rows.AddRowWithCells(" ", " ", string.Format(Options.options.QtDecFormat, totalQty), " ", " ", " ", " ");

            for (int c = 0; c < footerRow.Cells.Count; c++) {
                PdfFlowTableStringCell cell = footerRow.Cells[c] as PdfFlowTableStringCell;

                if (cell != null) {
                    cell.Font = pdfFont;
                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return tableContent;
        }

        /// <summary>
        /// Returns the PNG path for the first configured service name, the PDF path for the second,
        /// and null for any other service, for a null receipt or when no layout matches the paper
        /// size. It sets the shared static fields before building, because every layout builder
        /// reads them.
        /// </summary>
        public static async Task<string> InitPrintImageForCreditPayment(SaleCashReceive saleCashReceive, decimal? previousBalance = default, decimal? discount = default) {
            if (saleCashReceive == null)
                return default;

            SaleCashReceive = saleCashReceive;
            Current_PrintType = PrintType.CreditPayment;

            PreviousBalance = previousBalance;
            CashReceiveDiscount = discount;

            // Looks up the customer's city only when a city id exists. Otherwise it clears
            // SaleCustomer_City, so a value left over from an earlier print is not shown.
            SaleCustomer_City = SaleCashReceive.sale_customer?.cityid != null ? await ObjectDataManager.GetCity(SaleCashReceive.sale_customer.cityid.Value) : null;

            // Must run before the document is built, because the builders size their columns from
            // the width and fonts it sets.
            SetPaperWidthAndFontSize();

            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string pdfPath = Path.Combine(path, "creditpayment.pdf");
            string imgPath = Path.Combine(path, "creditpayment.png");
            // A null result means the paper size matched neither layout, so nothing is saved.
            creditPaymentPdf = InitializePDFViewForCreditPayment();
            if (creditPaymentPdf == null) {
                return null;
            }
            // The write lock covers writing the shared PDF file and, for image output, the
            // conversion to PNG. Each branch below releases it before returning.
            locker.EnterWriteLock();
            // FileMode.Create overwrites the previous creditpayment.pdf, so each call replaces the
            // last receipt.
            FileStream localPdfFileStream = File.Open(pdfPath, FileMode.Create);
            creditPaymentPdf.Save(localPdfFileStream);
            localPdfFileStream.Flush();
            localPdfFileStream.Close();

            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service") {
                FileStream pdfsteam = File.OpenRead(pdfPath);
                // Renders the saved PDF to the PNG path. The lock is released only after this
                // conversion is awaited.
                await PdfToImage(pdfsteam, imgPath);
                locker.ExitWriteLock();
                pdfsteam.Flush();
                pdfsteam.Close();
                FileStream tempFileStream = File.OpenRead(pdfPath);
                // Also stores a copy of the PDF under the receipt's cash_receive_id in the folder
                // chosen for ".pdf" files.
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(SaleCashReceive.cash_receive_id + ".pdf"), SaleCashReceive.cash_receive_id + ".pdf", tempFileStream, false, false);
                return imgPath;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service") {
                FileStream tempFileStream = File.OpenRead(pdfPath);
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(SaleCashReceive.cash_receive_id + ".pdf"), SaleCashReceive.cash_receive_id + ".pdf", tempFileStream, false, false);
                locker.ExitWriteLock();
                return pdfPath;
            }

            // Releases the lock when the printing service matches neither name.
            locker.ExitWriteLock();
            return null;
        }

        /// <summary>
        /// Chooses the layout from the paper size. "A4" and "A5" give a paged layout with a
        /// per-page footer, the three slip widths give a single page sized to its content, and any
        /// other value returns null.
        /// </summary>
        private static PdfFlowDocument InitializePDFViewForCreditPayment() {

            // Prepare the pdf flow document defaults 
            PdfFlowDocumentDefaults pdfFlowDocumentDefaults = GetPdfFlowDocumentDefaults();

            // Declare the pdf flow content
            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4") {
                // Define the header
                PdfFlowContent headerContent = BuildPrintHeaderForA4A5();

                // Define the title header
                PdfFlowContent titleHeaderContent = BuildTitleHeaderForA4A5(AppResources.CashReceipt);

                // Define the body
                PdfFlowContent bodyContent = BuildCreditPaymentBodyForA4A5();

                // Define the body
                PdfFlowContent creditPaymentBodyContent = BuildCreditPaymentTable();

                //Define the Qrcode
                PdfFlowContent qRcodeContent = BuildCreditPaymentQrcodeForA4A5();

                // Signature image names are derived from the receipt id. The customer signature
                // uses a "cus_" prefix, and the second image uses the bare id.
                var signImage = "cus_" + SaleCashReceive?.cash_receive_id + ".png";
                var qrsignImage = SaleCashReceive?.cash_receive_id + ".png";

                PdfFlowContent signContent = BuildSignImageContentForA4A5(signImage, qrsignImage);

                PdfFlowContent footerContent = BuildFooterForA4A5();

                // Adds MainFooterMinRowHeight to the page's bottom margin to reserve room at the
                // foot of each page.
                pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom += MainFooterMinRowHeight;

                // A chained assignment gives the page height and the shared print image height the
                // same value, based on the configured paper size.
                pdfFlowDocumentDefaults.PageDefaults.Height = Variables.PrintImageHeight = Functions.GetPaperHeightByPrintPaperSize();

                // When the second service name is in use with a positive top margin, the page
                // header is left out. Its height is also excluded from the page calculation below.
                bool isVALNOTEC80 = Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0;

                // The signature and footer heights are measured separately from the main content.
                // This lets CalculatePageCountAndFooterHeight size the footer that
                // BuildPrintFooterForA4A5 then receives as FooterHeight.
                var totalSignHeight = (signContent?.GetContentHeight(PaperWidth) ?? 0) + footerContent.GetContentHeight(PaperWidth);
                CalculatePageCountAndFooterHeight((isVALNOTEC80 ? 0 : headerContent.GetContentHeight(PaperWidth)) + titleHeaderContent.GetContentHeight(PaperWidth)
                    + bodyContent.GetContentHeight(PaperWidth) + (creditPaymentBodyContent?.GetContentHeight(PaperWidth) ?? 0) + qRcodeContent.GetContentHeight(PaperWidth),
                    totalSignHeight, pdfFlowDocumentDefaults.PageDefaults.Margins.Top, pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom);

                PdfFlowContent printFooter = BuildPrintFooterForA4A5(FooterHeight, signContent, footerContent);

                // create the pdf document
                PdfFlowDocument pdf = new PdfFlowDocument(pdfFlowDocumentDefaults) {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };

                // Subscribed before any content is added, so the handler sees each page the
                // document creates.
                pdf.PageCreated += FlowDocument_PageCreated;

                // add content to the document
                BuildMainPrintFooterForA4A5(pdf);

                if (!isVALNOTEC80)
                    pdf.AddContent(headerContent);

                pdf.AddContent(titleHeaderContent);

                pdf.AddContent(bodyContent);

                if (creditPaymentBodyContent != null)
                    pdf.AddContent(creditPaymentBodyContent);

                pdf.AddContent(qRcodeContent);

                pdf.AddContent(printFooter);

                return pdf;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "58 mm") {
                // Define the header
                PdfFlowContent headerContent = BuildPrintHeader();

                //Define the body
                PdfFlowContent bodyContent = BuildCreditPaymentBody();

                //Define the table
                PdfFlowContent tableContent = BuildCreditPaymentTable();

                // Define the footer qrcode & sign image
                PdfFlowContent footerContent = BuildCreditPaymentFooter();

                // The slip is one page as tall as its content plus 35 extra. For example, parts of
                // 200, 150, 100 and 80 give 565. The table counts as 0 when it is null.
                Variables.PrintImageHeight = headerContent.GetContentHeight(PaperWidth) + bodyContent.GetContentHeight(PaperWidth) + (tableContent?.GetContentHeight(PaperWidth) ?? 0) + footerContent.GetContentHeight(PaperWidth) + 35;

                pdfFlowDocumentDefaults.PageDefaults.Height = Variables.PrintImageHeight;

                // create the pdf document
                PdfFlowDocument pdf = new PdfFlowDocument(pdfFlowDocumentDefaults) {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };

                // add texts to the document
                pdf.AddContent(headerContent);

                pdf.AddContent(bodyContent);

                if (tableContent != null)
                    pdf.AddContent(tableContent);

                pdf.AddContent(footerContent);

                return pdf;
            }
            return default;
        }

        /// <summary>
        /// Builds the two-column label and value block for slip receipts: receipt number, customer,
        /// optional address, phone and city, optional credit note id, date, and sometimes the
        /// received amount.
        /// </summary>
        private static PdfFlowContent BuildCreditPaymentBody() {
            PdfFlowTableContent tableContent = new PdfFlowTableContent(2) {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            // The label column is 80 wide on 58 mm paper and 150 otherwise. The value column gets
            // the rest of ActualWidth, so 200 on 58 mm leaves 120.
            tableContent.Columns[0].Width = Variables.PrinterSettings.paper_size == "58 mm" ? 80 : 150;
            tableContent.Columns[0].WidthIsRelativeToTable = false;

            tableContent.Columns[1].Width = ActualWidth - tableContent.Columns[0].Width;
            tableContent.Columns[1].WidthIsRelativeToTable = false;

            // A positive receive_amount labels the document as a cash receipt. Zero or a negative
            // amount labels it as a payment.
            var cash_receipt_text = SaleCashReceive.receive_amount > 0 ? AppResources.CashReceiptNo : AppResources.PaymentNo;

            PdfFlowTableRow headerRow = tableContent.Rows.AddRowWithCells(ConvertUniToZg(cash_receipt_text), ConvertUniToZg(SaleCashReceive.cash_receive_ref_id));

            // Only the first row gets a heavy top border of 2, which separates the body from the
            // header above it.
            for (int i = 0; i < headerRow.Cells.Count; i++) {
                var cell = (PdfFlowTableStringCell)headerRow.Cells[i];
                cell.Font = pdfFontPlus1;
                PdfFlowContentBorders cellBorders = new PdfFlowContentBorders {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };
                cell.Borders = cellBorders;
            }

            SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Customer), ConvertUniToZg(SaleCashReceive?.sale_customer?.customer_ref_id + ", " + SaleCashReceive?.sale_customer?.name)));

            // Address, phone and city rows are added only when a customer exists and the value is
            // not blank. The city comes from the lookup done in InitPrintImageForCreditPayment.
            if (SaleCashReceive?.sale_customer != null) {
                if (!string.IsNullOrWhiteSpace(SaleCashReceive.sale_customer.address))
                    SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Address), ConvertUniToZg(SaleCashReceive.sale_customer.address)));

                if (!string.IsNullOrWhiteSpace(SaleCashReceive.sale_customer.mobile))
                    SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Phone), ConvertUniToZg(SaleCashReceive.sale_customer.mobile)));

                if (SaleCustomer_City != null)
                    SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.City), ConvertUniToZg(SaleCustomer_City.name)));
            }

            if (SaleCashReceive.is_credit_note)
                SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.CreditNoteId), SaleCashReceive?.cnote_ref_id));

            SetPdfFontPlus1(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Date), ConvertUniToZg(string.Format(Variables.DateTimeFormat, SaleCashReceive?.receive_date))));

            // The received amount is shown here, in the larger Plus6 font, only when neither a
            // previous balance nor a discount was passed in. It is formatted with the currency's
            // own decimal places.
            if (PreviousBalance is null && CashReceiveDiscount is null)
                SetPdfFontPlus6(tableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Receive), Functions.GetNumberFormattedString(SaleCashReceive.receive_amount, Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid)));

            return tableContent;
        }

        /// <summary>
        /// Builds the slip footer: a QR code and a signature block, either stacked or side by side,
        /// followed by a full-width print footer row. The QR column width depends on the paper
        /// size, and the second column takes the remaining width.
        /// </summary>
        private static PdfFlowContent BuildCreditPaymentFooter() {
            PdfFlowTableContent tableContent = new PdfFlowTableContent(2) {
                InnerMargins = new PdfFlowContentMargins(0, 0, 10, 0),
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            tableContent.Columns[0].Width = GetQrcodeWithByPaperSize();

            tableContent.Columns[0].WidthIsRelativeToTable = false;
            tableContent.Columns[1].Width = ActualWidth - tableContent.Columns[0].Width;
            tableContent.Columns[1].WidthIsRelativeToTable = false;
            tableContent.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            tableContent.Columns[0].VerticalAlign = PdfGraphicAlign.Center;

            tableContent.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            tableContent.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            
            //build qrcode image
            var qrcode = BuildQrCodeImageContent();
            var footer = BuildPrintFooterForSlip();

            var signImage = "cus_" + SaleCashReceive?.cash_receive_id + ".png";
            var qrsignImage = SaleCashReceive?.cash_receive_id + ".png";

            // The signature block is sized to the second column's width, so it fits when placed
            // beside the QR code.
            var signContent = BuildSignImageContentForSlip(signImage, qrsignImage, tableContent.Columns[1].Width);

            // Without a signature, only the QR code is added, across both columns, and only if
            // there is one.
            if (signContent == null) {
                if (qrcode != null)
                    tableContent.Rows.AddRowWithCells(qrcode).Cells[0].ColSpan = 2;
            }
            else {
                // On 58 mm paper the QR code and signature are stacked in full-width rows, because
                // the slip is too narrow to place them side by side.
                if (Variables.PrinterSettings.paper_size == "58 mm") {
                    if (qrcode != null)
                        tableContent.Rows.AddRowWithCells(qrcode).Cells[0].ColSpan = 2;

                    tableContent.Rows.AddRowWithCells(signContent).Cells[0].ColSpan = 2;
                }
                else {
                    // On wider slips the QR code and signature share one row. If there is no QR
                    // code, the signature spans both columns alone.
                    if (qrcode != null)
                        tableContent.Rows.AddRowWithCells(qrcode, signContent);
                    else
                        tableContent.Rows.AddRowWithCells(signContent).Cells[0].ColSpan = 2;
                }
            }

            // The print footer always comes last and spans both columns.
            tableContent.Rows.AddRowWithCells(footer).Cells[0].ColSpan = 2;

            return tableContent;
        }
    }
}
