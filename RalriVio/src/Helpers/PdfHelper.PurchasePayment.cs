/*
 * Builds the printable PDF (and, for one printing service, a PNG) for a purchase cash payment,
 * plus body, balance-table and QR-code builders for credit payments on A4/A5 paper.
 * InitPrintImageForPurchasePayment stores the payment, previous balance and discount in shared
 * static fields, and every builder reads those fields, so they must be set before
 * InitializePDFViewForPurchasePayment runs. That method picks a page layout by paper size and
 * stacks header, title, body, an optional balance table and footer pieces. When neither a previous
 * balance nor a discount is given, the amount appears as a large row in the body; otherwise it
 * appears in a separate bordered table that also shows the resulting balance. The finished
 * document is written to a fixed file under a write lock, then turned into an image or passed on
 * as a PDF, depending on the printing service.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Plugin.Media;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Four-column label/value grid filled from SaleCashReceive and SaleCustomer_City, with
        /// customer details on the left and receipt details on the right. Every value cell starts
        /// with ": ", so a missing customer still yields a row (": , " for the name cell) instead
        /// of a gap.
        /// </summary>
        private static PdfFlowContent BuildCreditPaymentBodyForA4A5()
        {
            PdfFlowTableContent bodyTableContent = new PdfFlowTableContent(4) { MinRowHeight = GetMinRowHeightByPaperSize() };
            // Each label/value pair sums to half the width, so the four columns fill ActualWidth
            // exactly; with ActualWidth 520 they are 80, 180, 100 and 160.
            bodyTableContent.Columns[0].Width = ActualWidth / 4 - 50;
            bodyTableContent.Columns[0].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[1].Width = ActualWidth / 4 + 50;
            bodyTableContent.Columns[1].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[2].Width = ActualWidth / 4 - 30;
            bodyTableContent.Columns[2].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[3].Width = ActualWidth / 4 + 30;
            bodyTableContent.Columns[3].WidthIsRelativeToTable = false;

            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Customer),
                ConvertUniToZg(": "+SaleCashReceive.sale_customer?.customer_ref_id+", "+SaleCashReceive.sale_customer?.name),
                ConvertUniToZg(AppResources.Date),
                ConvertUniToZg(": "+string.Format(Variables.DateTimeFormat, SaleCashReceive.receive_date))
            ));
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Address),
                ConvertUniToZg(": "+SaleCashReceive.sale_customer?.address),
                ConvertUniToZg(AppResources.CashReceiptNo),
                ConvertUniToZg(": "+SaleCashReceive.cash_receive_ref_id)
            ));
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Phone),
                ConvertUniToZg(": "+SaleCashReceive.sale_customer?.mobile),
                ConvertUniToZg(AppResources.Account),
                ConvertUniToZg(": "+SaleCashReceive.account?.acc_name)
            ));
            // The exchange rate cell is not passed through ConvertUniToZg; it is the currency rate
            // formatted with the decimal format returned for the receipt's currency.
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.City),
                ConvertUniToZg(": "+SaleCustomer_City?.name),
                ConvertUniToZg(AppResources.ExchangeRate),
                ": "+string.Format(RalriVio.Globals.Functions.GetDecFormat(SaleCashReceive.currid), SaleCashReceive.currency?.rate)
            ));

            // Single spaces, not empty strings, fill the right-hand pair when the receipt is not a
            // credit note, so the remark row still has four cells.
            string creditNoteText = " ";
            string creditNoteValue = " ";
            if (SaleCashReceive.is_credit_note)
            {
                creditNoteText = ConvertUniToZg(AppResources.CreditNoteId);
                creditNoteValue = ": " + ConvertUniToZg(SaleCashReceive?.cnote_ref_id);
            }
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Remark), ConvertUniToZg(": " + SaleCashReceive.remark),
                creditNoteText, creditNoteValue
            ));

            // This condition matches the early return in BuildCreditPaymentTable, so the received
            // amount is shown here in the larger font only when that table is not built.
            if (PreviousBalance == null && CashReceiveDiscount == null)
            {
                SetPdfFontPlus6(bodyTableContent.Rows.AddRowWithCells(
                    ConvertUniToZg(AppResources.Receive), ": "+ RalriVio.Globals.Functions.GetNumberFormattedString(SaleCashReceive.receive_amount,
                    RalriVio.Globals.Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid), " ", " "
                ));
            }
            return bodyTableContent;
        }
        /// <summary>
        /// Returns null when there is neither a previous balance nor a discount. Past that check,
        /// both PreviousBalance and CashReceiveDiscount are read through .Value, so both are
        /// expected to hold values whenever either one does.
        /// </summary>
        private static PdfFlowContent BuildCreditPaymentTable()
        {
            if (PreviousBalance == null && CashReceiveDiscount == null)
            {
                return null;
            }
            // Two equal fixed-width columns, each half of ActualWidth.
            PdfFlowTableContent tableContent = new PdfFlowTableContent(2) { OuterMargins = new PdfFlowContentMargins(0, 0, 5, 5) };
            tableContent.Columns[0].Width = ActualWidth / 2;
            tableContent.Columns[0].WidthIsRelativeToTable = false;
            tableContent.Columns[1].Width = ActualWidth / 2;
            tableContent.Columns[1].WidthIsRelativeToTable = false;
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.PreviousBalance),
                RalriVio.Globals.Functions.GetNumberFormattedString(PreviousBalance.Value, 
                    RalriVio.Globals.Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid)
            ));
            string label = "";
            // A positive receive amount is labelled Receive; zero or a negative amount gets the
            // PurchasePayment label instead.
            if (SaleCashReceive.receive_amount > 0)
            {
                label = AppResources.Receive;
            }else
            {
                label = AppResources.PurchasePayment;
            }
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(label),
                RalriVio.Globals.Functions.GetNumberFormattedString(SaleCashReceive.receive_amount, 
                    RalriVio.Globals.Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid)
            ));
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Discount),
                RalriVio.Globals.Functions.GetNumberFormattedString(CashReceiveDiscount.Value, 
                    RalriVio.Globals.Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid)
            ));
            // The received amount and the discount both reduce the balance; for example, a
            // previous balance of 1000 with 300 received and a discount of 50 gives 650.
            decimal currentBalance = PreviousBalance.Value - (SaleCashReceive.receive_amount + CashReceiveDiscount.Value);
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.CurrentBalance),
                RalriVio.Globals.Functions.GetNumberFormattedString(currentBalance, 
                    RalriVio.Globals.Functions.GetDecimalPlace(SaleCashReceive.currid), SaleCashReceive.currid)
            ));
            return tableContent;
        }
        /// <summary>
        /// One fixed-width column sized by GetQrcodeWithByPaperSize, holding only the QR code
        /// image.
        /// </summary>
        private static PdfFlowContent BuildCreditPaymentQrcodeForA4A5()
        {
            PdfFlowTableContent qrtableContent = new PdfFlowTableContent(1) { MinRowHeight = GetMinRowHeightByPaperSize() };
            qrtableContent.Columns[0].Width = GetQrcodeWithByPaperSize();
            qrtableContent.Columns[0].WidthIsRelativeToTable = false;
            var imageContent = BuildQrCodeImageContent();
            qrtableContent.Rows.AddRowWithCells(imageContent);
            return qrtableContent;
        }
        /// <summary>
        /// Gives every cell the bordered, centred, wrapping style of the balance tables. The cast
        /// assumes each cell was created from a string; any other cell type makes the cast yield
        /// null, and the Font assignment then throws.
        /// </summary>
        private static void SetBorderForPaymentTable(PdfFlowTableRow row)
        {
            for (int i = 0; i < row.Cells.Count; i++)
            {
                var cell = (row.Cells[i] as PdfFlowTableStringCell);
                cell.Font = pdfFontPlus1;
                cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                cell.Multiline = true;
                cell.ForceLongWordsWrap = true;
                cell.HorizontalAlign = PdfGraphicAlign.Center;
                cell.VerticalAlign = PdfGraphicAlign.Center;
                // A 1-point black pen on all four sides draws the grid lines between rows.
                cell.Borders = new PdfFlowContentBorders(new PdfPen(PdfRgbColor.Black, 1));
            }
        }
//------------------------------------------cash paid-----------------------------
        public static async Task<string> InitPrintImageForPurchasePayment(PurchaseCashPaid purchaseCashPaid,decimal? previousBalance = null,decimal? discount =null)
        {
            // A null payment returns null before any shared field is changed.
            if (purchaseCashPaid == null)
            {
                return null;
            }

            // The builders read these static fields instead of taking parameters. The discount is
            // stored in CashReceiveDiscount, the same field the credit-payment builders use.
            PurchaseCashPaid = purchaseCashPaid;
            Current_PrintType = PrintType.PurchasePayment;
            PreviousBalance = previousBalance;
            CashReceiveDiscount = discount;

            SetPaperWidthAndFontSize();
            // The file names are fixed, so each call overwrites the PDF and PNG from the previous
            // purchase payment printout.
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string pdfPath = Path.Combine(directory, "purchasepayment.pdf");
            string imgPath = Path.Combine(directory, "purchasepayment.png");
            purchasePaymentPdf = InitializePDFViewForPurchasePayment();
            // Null here means the configured paper size matched none of the supported layouts.
            if (purchasePaymentPdf == null)
            {
                return null;
            }
            // The write lock is taken before the PDF file is created. Each branch below releases
            // it itself, and if neither printing service matches, it is released before the
            // method returns null.
            locker.EnterWriteLock();
            // FileMode.Create replaces any existing file, so an older, longer file cannot leave
            // trailing bytes.
            FileStream fs = File.Open(pdfPath, FileMode.Create);
            purchasePaymentPdf.Save(fs);
            fs.Flush();
            fs.Close();
            // The first printing service is image-based: the PDF is rendered to the PNG path, the
            // lock is released once rendering has finished, and the image path is returned.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                FileStream pdfSteam = File.OpenRead(pdfPath);
                await PdfToImage(pdfSteam, imgPath);
                locker.ExitWriteLock();
                pdfSteam.Flush();
                pdfSteam.Close();
                // The first stream is already closed, so a fresh stream is opened from the start
                // of the file to save a copy named after cash_paid_id in the folder chosen for the
                // .pdf extension.
                FileStream pdfSteam1 = File.OpenRead(pdfPath);
                RalriVio.Globals.Functions.SaveFileToLocal(RalriVio.Globals.Functions.GetFolderNameByFileExtension(PurchaseCashPaid.cash_paid_id.ToString() + ".pdf"),
                    PurchaseCashPaid.cash_paid_id.ToString() + ".pdf", pdfSteam1, false, false);
                return imgPath;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // The Android print path returns the PDF itself; a copy is saved under the
                // cash_paid_id name before the lock is released.
                FileStream pdfSteam = File.OpenRead(pdfPath);
                RalriVio.Globals.Functions.SaveFileToLocal(RalriVio.Globals.Functions.GetFolderNameByFileExtension(PurchaseCashPaid.cash_paid_id.ToString() + ".pdf"),
                    PurchaseCashPaid.cash_paid_id.ToString() + ".pdf", pdfSteam, false, false);
                locker.ExitWriteLock();
                return pdfPath;
            }
            // Any other printing service value produces no output, but the lock is still released.
            locker.ExitWriteLock();
            return null;
        }
        /// <summary>
        /// Builds the flow document for the configured paper size. A4 and A5 get a paginated layout
        /// with a footer repeated on pages, while the slip sizes get a single page whose height
        /// fits all of its content.
        /// </summary>
        private static PdfFlowDocument InitializePDFViewForPurchasePayment()
        {
            PdfFlowDocumentDefaults defaults = GetPdfFlowDocumentDefaults();

            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                var headerContent = BuildPrintHeaderForA4A5();
                var cashPaymentTitleContent = BuildTitleHeaderForA4A5(AppResources.CashPayment);
                var bodyContent = BuildPurchasePaymentBodyForA4A5();
                var tableContent = BuildPurchasePaymentTable();
                var signatureContent1 = BuildSignImageContentForA4A5("", PurchaseCashPaid?.cash_paid_id.ToString() + ".png");
                var footerContent = BuildFooterForA4A5();

                // The bottom margin grows by MainFooterMinRowHeight to reserve space for the main
                // footer added by BuildMainPrintFooterForA4A5.
                defaults.PageDefaults.Margins.Bottom += MainFooterMinRowHeight;
                // The page height for the paper size is also stored in Variables.PrintImageHeight,
                // so later image handling uses the same height.
                double paperheight = Variables.PrintImageHeight = RalriVio.Globals.Functions.GetPaperHeightByPrintPaperSize();
                defaults.PageDefaults.Height = paperheight;

                //-----SETUP PAGE COUNT-----
                bool isAndroidPrint = Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0;
                double bottomContentHeight = (signatureContent1?.GetContentHeight(PaperWidth) ?? 0) + footerContent.GetContentHeight(PaperWidth);
                // The top content height, the signature-plus-footer height and the page margins
                // are passed in to work out the page count; FooterHeight, used on the next line,
                // is read after this call.
                CalculatePageCountAndFooterHeight(
                        (isAndroidPrint ? 0 : headerContent.GetContentHeight(PaperWidth)) + cashPaymentTitleContent.GetContentHeight(PaperWidth) + bodyContent.GetContentHeight(PaperWidth) + (tableContent?.GetContentHeight(PaperWidth) ?? 0),
                        bottomContentHeight,
                        defaults.PageDefaults.Margins.Top,
                        defaults.PageDefaults.Margins.Bottom);

                var mainFooterContent = BuildPrintFooterForA4A5(FooterHeight, signatureContent1, footerContent);

                PdfFlowDocument document = new PdfFlowDocument(defaults)
                {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };
                // The page-created handler is attached before any content is added, so it also
                // runs for the first page.
                document.PageCreated += FlowDocument_PageCreated;
                BuildMainPrintFooterForA4A5(document);

                if (!isAndroidPrint)
                    document.AddContent(headerContent);
                document.AddContent(cashPaymentTitleContent);
                document.AddContent(bodyContent);
                if (tableContent != null)
                    document.AddContent(tableContent);

                document.AddContent(mainFooterContent);

                return document;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "58 mm")
            {
                var headerContent = BuildPrintHeader();
                var bodyContent = BuildPurchasePaymentBody();
                var tableContent = BuildPurchasePaymentTable();
                var footerContent = BuildPurchasePaymentFooter();

                Variables.PrintImageHeight = headerContent.GetContentHeight(PaperWidth) + bodyContent.GetContentHeight(PaperWidth)
                    + (tableContent?.GetContentHeight(PaperWidth) ?? 0) + footerContent.GetContentHeight(PaperWidth) + 35;
                defaults.PageDefaults.Height = Variables.PrintImageHeight;

                PdfFlowDocument document = new PdfFlowDocument(defaults)
                {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };

                document.AddContent(headerContent);
                document.AddContent(bodyContent);
                if (tableContent != null)
                    document.AddContent(tableContent);
                document.AddContent(footerContent);

                return document;
            }
            // Only A4, A5, 100 mm, 80 mm and 58 mm are recognised; any other paper size returns
            // null, and the caller then returns null without saving.
            return null;
        }
        /// <summary>
        /// Two-column slip body, with the label column fixed at 80 points on 58 mm paper and 150
        /// otherwise, and the value column taking the rest. With ActualWidth 500 on 80 mm paper,
        /// the columns are 150 and 350.
        /// </summary>
        private static PdfFlowContent BuildPurchasePaymentBody()
        {
            PdfFlowTableContent bodyTableContent = new PdfFlowTableContent(2) { MinRowHeight = GetMinRowHeightByPaperSize() };
            bodyTableContent.Columns[0].Width = Variables.PrinterSettings.paper_size == "58 mm" ? 80 : 150;
            bodyTableContent.Columns[0].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[1].Width = ActualWidth - bodyTableContent.Columns[0].Width;
            bodyTableContent.Columns[1].WidthIsRelativeToTable = false;

            PdfFlowTableRow voucherIdRow = bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.PaymentNo),
                ConvertUniToZg(PurchaseCashPaid.cash_paid_ref_id)
            );
            // Only the payment number row gets a 2-point top border, which separates the body from
            // the header above it.
            for (int i = 0; i < voucherIdRow.Cells.Count; i++)
            {
                var cell = (voucherIdRow.Cells[i] as PdfFlowTableStringCell);
                cell.Font = pdfFontPlus1;
                cell.Borders = new PdfFlowContentBorders()
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };
            }
            // The supplier row is added even without a supplier; the null-conditional reads then
            // leave only ", " in the value cell.
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Supplier),
                ConvertUniToZg(PurchaseCashPaid?.supplier?.supplier_ref_id+", "+PurchaseCashPaid?.supplier?.name)
            ));

            #region "Receiver"
            // Address and phone rows are added only when the supplier exists and the value is not
            // blank, which keeps the slip short.
            if (PurchaseCashPaid?.supplier != null)
            {
                if (!string.IsNullOrWhiteSpace(PurchaseCashPaid.supplier.address))
                {
                    SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                        ConvertUniToZg(AppResources.Address),
                        ConvertUniToZg(PurchaseCashPaid.supplier.address)
                    ));
                }
                if (!string.IsNullOrWhiteSpace(PurchaseCashPaid.supplier.phone))
                {
                    SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                        ConvertUniToZg(AppResources.Phone),
                        ConvertUniToZg(PurchaseCashPaid.supplier.phone)
                    ));
                }
            }
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Date),
                ConvertUniToZg(string.Format(Variables.DateTimeFormat, PurchaseCashPaid?.paid_date))
            ));
            #region "Cash Receive Info"
            // Without a balance table, the paid amount is shown here in the larger font under the
            // Receive label.
            if (PreviousBalance == null && CashReceiveDiscount == null)
            {
                SetPdfFontPlus6(bodyTableContent.Rows.AddRowWithCells(
                    ConvertUniToZg(AppResources.Receive), RalriVio.Globals.Functions.GetNumberFormattedString(PurchaseCashPaid.paid_amount,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid)
                ));
            }
            #endregion
            #endregion
            return bodyTableContent;
        }
        /// <summary>
        /// The footer table is two columns wide, but both of its rows span both columns. The column
        /// widths only size the signature image, through the second column's width.
        /// </summary>
        private static PdfFlowContent BuildPurchasePaymentFooter()
        {

            PdfFlowTableContent tableContent = new PdfFlowTableContent(2) { MinRowHeight = GetMinRowHeightByPaperSize(), InnerMargins = new PdfFlowContentMargins(0, 0, 10, 0) };
            tableContent.Columns[0].Width = GetQrcodeWithByPaperSize();
            tableContent.Columns[0].WidthIsRelativeToTable = false;
            tableContent.Columns[1].Width = ActualWidth - tableContent.Columns[0].Width;
            tableContent.Columns[1].WidthIsRelativeToTable = false;
            tableContent.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            tableContent.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            tableContent.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            tableContent.Columns[1].VerticalAlign = PdfGraphicAlign.Center;

            var printFooterContent = BuildPrintFooterForSlip();
            // A null signature image leaves out the signature row, so only the printed footer row
            // remains.
            var signImageContent = BuildSignImageContentForSlip("", PurchaseCashPaid?.cash_paid_id.ToString() + ".png", tableContent.Columns[1].Width);

            if (signImageContent != null)
            {
                PdfFlowTableRow signRow = tableContent.Rows.AddRowWithCells(signImageContent);
                signRow.Cells[0].ColSpan = 2;
            }

            PdfFlowTableRow footerRow = tableContent.Rows.AddRowWithCells(printFooterContent);
            footerRow.Cells[0].ColSpan = 2;

            return tableContent;
        }
        /// <summary>
        /// A4/A5 body for the purchase payment; it uses the same column widths as the credit body,
        /// with supplier details on the left and payment details on the right.
        /// </summary>
        private static PdfFlowContent BuildPurchasePaymentBodyForA4A5()
        {
            PdfFlowTableContent bodyTableContent = new PdfFlowTableContent(4) { MinRowHeight = GetMinRowHeightByPaperSize() };
            bodyTableContent.Columns[0].Width = ActualWidth / 4 - 50;
            bodyTableContent.Columns[0].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[1].Width = ActualWidth / 4 + 50;
            bodyTableContent.Columns[1].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[2].Width = ActualWidth / 4 - 30;
            bodyTableContent.Columns[2].WidthIsRelativeToTable = false;
            bodyTableContent.Columns[3].Width = ActualWidth / 4 + 30;
            bodyTableContent.Columns[3].WidthIsRelativeToTable = false;

            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Supplier),
                ConvertUniToZg(": " + PurchaseCashPaid.supplier?.supplier_ref_id + ", " + PurchaseCashPaid.supplier?.name),
                ConvertUniToZg(AppResources.Date),
                ConvertUniToZg(": " + string.Format(Variables.DateTimeFormat, PurchaseCashPaid.paid_date))
            ));
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Address),
                ConvertUniToZg(": " + PurchaseCashPaid.supplier?.address),
                ConvertUniToZg(AppResources.PaymentNo),
                ConvertUniToZg(": " + PurchaseCashPaid.cash_paid_ref_id)
            ));
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Phone),
                ConvertUniToZg(": " + PurchaseCashPaid.supplier?.phone),
                ConvertUniToZg(AppResources.Account),
                ConvertUniToZg(": " + PurchaseCashPaid.account?.acc_name)
            ));
            // The exchange rate is formatted with the currency's decimal format and is not passed
            // through ConvertUniToZg.
            SetPdfFontPlus1(bodyTableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Remark),
                ConvertUniToZg(": " + PurchaseCashPaid.remark),
                ConvertUniToZg(AppResources.ExchangeRate),
                ": " + string.Format(RalriVio.Globals.Functions.GetDecFormat(PurchaseCashPaid.currid), PurchaseCashPaid.currency?.rate)
            ));
            if (PreviousBalance == null && CashReceiveDiscount == null)
            {
                SetPdfFontPlus6(bodyTableContent.Rows.AddRowWithCells(
                    ConvertUniToZg(AppResources.Receive), ": " + RalriVio.Globals.Functions.GetNumberFormattedString(PurchaseCashPaid.paid_amount,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid),
                    " ", " "
                ));
            }
            return bodyTableContent;
        }
        /// <summary>
        /// Balance table for the purchase payment. It mirrors BuildCreditPaymentTable, including
        /// its null return and the need for both values once past the check, but always labels the
        /// amount row PurchasePayment.
        /// </summary>
        private static PdfFlowContent BuildPurchasePaymentTable()
        {
            if (PreviousBalance == null && CashReceiveDiscount == null)
            {
                return null;
            }
            PdfFlowTableContent tableContent = new PdfFlowTableContent(2) { OuterMargins = new PdfFlowContentMargins(0, 0, 5, 5) };
            tableContent.Columns[0].Width = ActualWidth / 2;
            tableContent.Columns[0].WidthIsRelativeToTable = false;
            tableContent.Columns[1].Width = ActualWidth / 2;
            tableContent.Columns[1].WidthIsRelativeToTable = false;
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.PreviousBalance),
                RalriVio.Globals.Functions.GetNumberFormattedString(PreviousBalance.Value,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid)
            ));
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                    ConvertUniToZg(AppResources.PurchasePayment),
                    RalriVio.Globals.Functions.GetNumberFormattedString(PurchaseCashPaid.paid_amount,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid)
            ));
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Discount),
                RalriVio.Globals.Functions.GetNumberFormattedString(CashReceiveDiscount.Value,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid)
            ));
            // For example, a previous balance of 2000, a payment of 500 and a discount of 100
            // leave a current balance of 1400.
            decimal currentBalance = PreviousBalance.Value - (PurchaseCashPaid.paid_amount + CashReceiveDiscount.Value);
            SetBorderForPaymentTable(tableContent.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.CurrentBalance),
                RalriVio.Globals.Functions.GetNumberFormattedString(currentBalance,
                    RalriVio.Globals.Functions.GetDecimalPlace(PurchaseCashPaid.currid), PurchaseCashPaid.currid)
            ));
            return tableContent;
        }
        /// <summary>
        /// One fixed-width column holding only the QR code image, with its width taken from
        /// GetQrcodeWithByPaperSize.
        /// </summary>
        private static PdfFlowContent BuildPurchasePaymentQrcodeForA4A5()
        {
            PdfFlowTableContent qrtableContent = new PdfFlowTableContent(1) { MinRowHeight = GetMinRowHeightByPaperSize() };
            qrtableContent.Columns[0].Width = GetQrcodeWithByPaperSize();
            qrtableContent.Columns[0].WidthIsRelativeToTable = false;
            var imageContent = BuildQrCodeImageContent();
            qrtableContent.Rows.AddRowWithCells(imageContent);
            return qrtableContent;
        }
    }
}
