/*
 * Builds the Xfinium flow documents for a print test page and for purchase vouchers, then saves
 * them to the app's local data folder. Layout depends on the configured paper size: A4 and A5 get
 * paginated pages with a running "Page X of Y" footer, while slip widths (100, 80 and 58 mm) get a
 * single page as tall as the measured content. InitPrintImageForPurchaseVoucher stores the
 * voucher, item dictionary and print type in shared static fields before building, because the
 * Build methods read PurchaseVoucher rather than taking it as a parameter.
 * SetPaperWidthAndFontSize runs before any layout so the widths and fonts used below are set. File
 * writes happen under the shared locker's write lock.
 */
using FontConverter;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using RalriVio.Models;
using Xfinium.Pdf.Rendering;
using RalriVio.Resources;
using Model;
using RalriVio.Globals;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Gives every string cell in the row the +1 font and turns on wrapping, so long labels or
        /// values break onto new lines instead of overflowing the fixed column widths; cells of
        /// other types are left as they are.
        /// </summary>
        private static void SetPdfFontPlus1(PdfFlowTableRow tableRow)
        {
            for (int i = 0; i < tableRow.Cells.Count; i++)
            {
                if (tableRow.Cells[i] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFontPlus1;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                }
            }
        }

        /// <summary>
        /// Same as SetPdfFontPlus1 but with the +6 font; only string cells are changed.
        /// </summary>
        private static void SetPdfFontPlus6(PdfFlowTableRow tableRow)
        {
            for (int i = 0; i < tableRow.Cells.Count; i++)
            {
                if (tableRow.Cells[i] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFontPlus6;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                }
            }
        }

        /// <summary>
        /// Converts at 96 pixels per inch, so 2 inches gives 192 and 0.5 gives 48.
        /// </summary>
        private static double ConvertInchToPixel(double inch)
        {
            return inch * 96;
        }

        /// <summary>
        /// Text goes through Converter.Uni2ZG only when the system font setting is Pyidaungsu; for
        /// any other font setting the string is returned unchanged.
        /// </summary>
        private static string ConvertUniToZg(string value)
        {
            if (Variables.SystemFont == Variables.Font.Pyidaungsu)
            {
                return Converter.Uni2ZG(value);
            }

            return value;
        }

        /// <summary>
        /// Minimum table row height for the configured paper size; an unlisted size falls to the
        /// default of 25, the same as 80 mm.
        /// </summary>
        private static double GetMinRowHeightByPaperSize()
        {
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    {
                        return 30;
                    }
                case "80 mm":
                    {
                        return 25;
                    }
                case "58 mm":
                    {
                        return 20;
                    }
                case "A5":
                case "A4":
                    {
                        return 30;
                    }
                default:
                    {
                        return 25;
                    }
            }
        }

        /// <summary>
        /// QR code width for the paper size: 85 for 100 and 80 mm, 70 for 58 mm, 60 for A4/A5, and
        /// 70 for any other value.
        /// </summary>
        private static double GetQrcodeWithByPaperSize()
        {
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                case "80 mm":
                    {
                        return 85;
                    }
                case "58 mm":
                    {
                        return 70;
                    }
                case "A5":
                case "A4":
                    {
                        return 60;
                    }
                default:
                    {
                        return 70;
                    }
            }
        }

        /// <summary>
        /// Runs once per page the flow document creates, so CurrentPage counts pages as they are
        /// laid out. Both the first-page footer and the main footer get the text, since either may
        /// be the one drawn on the new page. The casts require each footer's first content to be a
        /// table whose first row has a string cell at index 1, as set up by
        /// BuildMainPrintFooterForA4A5. For example, with PageCount 3 and CurrentPage going from 1
        /// to 2, both footers read "Page 2 of 3".
        /// </summary>
        private static void FlowDocument_PageCreated(object sender, PdfFlowPageCreatedEventArgs e)
        {
            CurrentPage++;
            PdfFlowDocument pdfFlowDocument = (PdfFlowDocument)sender;
            ((PdfFlowTableStringCell)((PdfFlowTableContent)pdfFlowDocument.HeadersFooters.FirstPageFooter.Content[0]).Rows[0].Cells[1]).Content = "Page " + CurrentPage.ToString() + " of " + PageCount.ToString();
            ((PdfFlowTableStringCell)((PdfFlowTableContent)pdfFlowDocument.HeadersFooters.MainFooter.Content[0]).Rows[0].Cells[1]).Content = "Page " + CurrentPage.ToString() + " of " + PageCount.ToString();
        }

        public static string InitPrintTestForA4A5()
        {
            // Must run first so ActualWidth and the fonts used by InitializePrintTestPDFView match
            // the current printer settings.
            SetPaperWidthAndFontSize();
            string imgPath;

            imgPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "printtest.pdf");
            PdfFlowDocument pdf = InitializePrintTestPDFView();

            // Any previous print test is removed so FileMode.Create writes a fresh file at the
            // fixed path.
            if (File.Exists(imgPath))
            {
                File.Delete(imgPath);
            }

            // The write lock keeps other users of the shared locker from touching the file while
            // it is being written; it is released after the stream is closed.
            locker.EnterWriteLock();
            using (var stream = File.Open(imgPath, FileMode.Create))
            {
                pdf.Save(stream);
                stream.Flush();
                stream.Close();
            }
            locker.ExitWriteLock();

            return imgPath;
        }

        #region Init Print Test Pdf View

        /// <summary>
        /// Lays out a single full-page cell with the centered text "Print Test".
        /// </summary>
        private static PdfFlowDocument InitializePrintTestPDFView()
        {
            PdfFlowDocumentDefaults pdfFlowDocumentDefaults = GetPdfFlowDocumentDefaults();
            // Page height comes from the configured paper size rather than the defaults.
            pdfFlowDocumentDefaults.PageDefaults.Height = Functions.GetPaperHeightByPrintPaperSize();

            // The minimum row height equals the page height minus top and bottom margins, so the
            // one row fills the printable area and the vertically centered text sits mid-page; for
            // example a height of 842 with margins of 36 each gives a row of 770.
            PdfFlowTableContent pdfFlowTableContent = new PdfFlowTableContent(1)
            {
                MinRowHeight = pdfFlowDocumentDefaults.PageDefaults.Height - (pdfFlowDocumentDefaults.PageDefaults.Margins.Top + pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom)
            };
            // An absolute width of ActualWidth, not a share of the table, makes the column span
            // the usable paper width.
            pdfFlowTableContent.Columns[0].Width = ActualWidth;
            pdfFlowTableContent.Columns[0].WidthIsRelativeToTable = false;

            PdfFlowTableRow hearderRow = pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                ConvertUniToZg("Print Test")
            });

            for (int i = 0; i < hearderRow.Cells.Count; i++)
            {
                if (hearderRow.Cells[i] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFontPlus10;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    cell.HorizontalAlign = PdfGraphicAlign.Center;
                    cell.VerticalAlign = PdfGraphicAlign.Center;
                }
            }

            PdfFlowDocument pdf = new PdfFlowDocument(pdfFlowDocumentDefaults);
            pdf.Language = "en-US";
            pdf.XmpMetadata = new PdfXmpMetadata();
            pdf.AddContent(pdfFlowTableContent);

            return pdf;
        }

        #endregion

        /// <summary>
        /// Returns null for a null voucher, for paper sizes InitializePurchaseVoucherPDFView does
        /// not handle, and for unrecognized printing services; otherwise it returns a PNG path for
        /// the VALNOTEC service or the PDF path for the Android service.
        /// </summary>
        public static async Task<string> InitPrintImageForPurchaseVoucher(PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher == null)
            {
                return null;
            }
            // These static fields must be set before the PDF is built, because the Build methods
            // read PurchaseVoucher and the print type from them.
            PurchaseVoucher = purchaseVoucher;
            Item_Dict = await DataManager.GetItemDictionary();
            Current_PrintType = PrintType.PurchaseVoucher;
            SetPaperWidthAndFontSize();
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string pdfPath = Path.Combine(path, "purchasevoucher.pdf");
            string imgPath = Path.Combine(path, "purchasevoucher.png");
            // The built document is also kept in the shared pdf field.
            pdf = InitializePurchaseVoucherPDFView();
            if (pdf == null)
            {
                return null;
            }

            // Old output from a previous voucher is deleted so stale files at the fixed paths are
            // never returned.
            if (File.Exists(pdfPath))
            {
                File.Delete(pdfPath);
            }
            if (File.Exists(imgPath))
            {
                File.Delete(imgPath);
            }

            locker.EnterWriteLock();
            using (var stream = File.Open(pdfPath, FileMode.Create))
            {
                pdf.Save(stream);
                stream.Flush();
                stream.Close();
            }

            // The write lock taken before saving is still held here; each branch releases it
            // itself, and the VALNOTEC branch only after the image is rendered so the PDF is not
            // rewritten while it is read.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                // The saved PDF is rendered to the PNG at imgPath, which is the path this branch
                // returns.
                FileStream pdfStream = File.OpenRead(pdfPath);
                await PdfToImage(pdfStream, imgPath);
                locker.ExitWriteLock();
                pdfStream.Flush();
                pdfStream.Close();
                // The PDF is reopened and passed to SaveFileToLocal under a name built from the
                // voucher id, e.g. voucher id 15 gives "15.pdf", with the folder chosen from that
                // extension.
                FileStream csvStream = File.OpenRead(pdfPath);
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(PurchaseVoucher.voucherid.ToString() + ".pdf"), PurchaseVoucher.voucherid.ToString() + ".pdf", csvStream, false, false);
                return imgPath;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // Same copy of the PDF as in the VALNOTEC branch, but no image is rendered and the
                // PDF path itself is returned.
                FileStream csvStream = File.OpenRead(pdfPath);
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(PurchaseVoucher.voucherid.ToString() + ".pdf"), PurchaseVoucher.voucherid.ToString() + ".pdf", csvStream, false, false);
                locker.ExitWriteLock();
                return pdfPath;
            }

            // A printing service matching neither name reaches this line, releases the write lock
            // and returns no path.
            locker.ExitWriteLock();
            return null;
        }

        #region Init Purchase Voucher Pdf View

        /// <summary>
        /// Picks one of two layouts by paper size and returns null for any other size, which the
        /// caller passes on as null.
        /// </summary>
        private static PdfFlowDocument InitializePurchaseVoucherPDFView()
        {
            PdfFlowDocumentDefaults pdfFlowDocumentDefaults = GetPdfFlowDocumentDefaults();

            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                // All sections are built first so their heights can be measured before the
                // document exists; the page count and footer height depend on those measurements.
                PdfFlowContent printHeader = BuildPrintHeaderForA4A5();
                PdfFlowContent purchaseVoucherLabelDateHeader = BuildPurchaseVoucherLabelDateHeaderForA4A5Print();
                PdfFlowContent purchaseVoucherInfoHeader = BuildPurchaseVoucherInfoHeaderForA4A5Print();
                PdfFlowContent purchaseVoucherBody = BuildPurchaseVoucherBodyForA4A5Print();
                PdfFlowContent purchaseVoucherFooter = BuildTotalInformationForPurchaseVoucherFooter();
                PdfFlowContent footerParent = BuildFooterForA4A5();

                // The bottom margin grows by MainFooterMinRowHeight so body content stops above
                // the running page footer.
                pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom = pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom + MainFooterMinRowHeight;
                // The paper height is stored both as the page height and in
                // Variables.PrintImageHeight.
                pdfFlowDocumentDefaults.PageDefaults.Height = Variables.PrintImageHeight = Functions.GetPaperHeightByPrintPaperSize();

                double footerContentHeight = footerParent.GetContentHeight(PaperWidth);
                // With the Android Print Service and a top margin above zero, the print header is
                // left out; it is skipped both in the height sum here and when content is added
                // below, so the measurement matches what is actually laid out.
                bool isPrinterEdgeBug = Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0;
                double currentContentHeight = (isPrinterEdgeBug ? 0 : printHeader.GetContentHeight(PaperWidth)) + purchaseVoucherLabelDateHeader.GetContentHeight(PaperWidth) + purchaseVoucherInfoHeader.GetContentHeight(PaperWidth) + purchaseVoucherBody.GetContentHeight(PaperWidth) + purchaseVoucherFooter.GetContentHeight(PaperWidth);

                // Uses the total body height, the footer height and the page margins;
                // FooterHeight, passed to BuildPrintFooterForA4A5 next, is read after this call.
                CalculatePageCountAndFooterHeight(currentContentHeight, footerContentHeight, pdfFlowDocumentDefaults.PageDefaults.Margins.Top, pdfFlowDocumentDefaults.PageDefaults.Margins.Bottom);

                PdfFlowContent printFooter = BuildPrintFooterForA4A5(FooterHeight, null, footerParent);
                PdfFlowDocument doc = new PdfFlowDocument(pdfFlowDocumentDefaults);
                doc.Language = "en-US";
                doc.XmpMetadata = new PdfXmpMetadata();
                PdfFlowDocument pdfFlowDocument = doc;
                // The handler is attached before any content is added so every page, including the
                // first, triggers the page counter.
                pdfFlowDocument.PageCreated += FlowDocument_PageCreated;
                // Installs the footers whose page text FlowDocument_PageCreated fills in; they
                // must exist before content creates pages.
                BuildMainPrintFooterForA4A5(pdfFlowDocument);
                if (!isPrinterEdgeBug)
                {
                    pdfFlowDocument.AddContent(printHeader);
                }
                // Sections are added in the same order in which they were measured above.
                pdfFlowDocument.AddContent(purchaseVoucherLabelDateHeader);
                pdfFlowDocument.AddContent(purchaseVoucherInfoHeader);
                pdfFlowDocument.AddContent(purchaseVoucherBody);
                pdfFlowDocument.AddContent(purchaseVoucherFooter);
                pdfFlowDocument.AddContent(printFooter);

                return pdfFlowDocument;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" ||
                Variables.PrinterSettings.paper_size == "80 mm" ||
                Variables.PrinterSettings.paper_size == "58 mm")
            {
                PdfFlowContent printHeader = BuildPrintHeader();
                PdfFlowContent purchaseVoucherNoHeader = BuildPurchaseVoucherNoHeader();
                PdfFlowContent purchaseVoucherHeader = BuildPurchaseVoucherHeader();
                PdfFlowContent purchaseVoucherBody = BuildPurchaseVoucherBody();
                PdfFlowContent purchaseVoucherFooter = BuildTotalInformationForPurchaseVoucherFooter();
                PdfFlowContent printFooter = BuildPrintFooterForSlip();
                // The slip page height is the sum of all section heights plus 40, so the whole
                // voucher fits on one page; for example sections of 100, 30, 150, 200, 80 and 50
                // give a page 650 tall.
                Variables.PrintImageHeight = printHeader.GetContentHeight(PaperWidth) + purchaseVoucherNoHeader.GetContentHeight(PaperWidth) + purchaseVoucherHeader.GetContentHeight(PaperWidth) + purchaseVoucherBody.GetContentHeight(PaperWidth) + purchaseVoucherFooter.GetContentHeight(PaperWidth) + printFooter.GetContentHeight(PaperWidth) + 40;
                pdfFlowDocumentDefaults.PageDefaults.Height = Variables.PrintImageHeight;

                PdfFlowDocument doc = new PdfFlowDocument(pdfFlowDocumentDefaults);
                doc.Language = "en-US";
                doc.XmpMetadata = new PdfXmpMetadata();
                PdfFlowDocument pdfFlowDocument = doc;

                pdfFlowDocument.AddContent(printHeader);
                pdfFlowDocument.AddContent(purchaseVoucherNoHeader);
                pdfFlowDocument.AddContent(purchaseVoucherHeader);
                pdfFlowDocument.AddContent(purchaseVoucherBody);
                pdfFlowDocument.AddContent(purchaseVoucherFooter);
                pdfFlowDocument.AddContent(printFooter);

                return pdfFlowDocument;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Two-column row holding the voucher-type label and the voucher reference id, with a line
        /// above it.
        /// </summary>
        private static PdfFlowContent BuildPurchaseVoucherNoHeader()
        {
            PdfFlowTableContent pdfFlowTableContent = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            // The label column width depends on paper size and language, with English labels
            // getting a narrower column, e.g. 80 mm in English gives 130. For sizes not listed
            // here the column keeps its default width.
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 150 : 180;
                        break;
                    }
                case "80 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 130 : 160;
                        break;
                    }
                case "58 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 110 : 120;
                        break;
                    }
            }
            pdfFlowTableContent.Columns[0].WidthIsRelativeToTable = false;
            // The value column takes whatever is left of ActualWidth, so the two columns together
            // span the usable width.
            pdfFlowTableContent.Columns[1].Width = ActualWidth - pdfFlowTableContent.Columns[0].Width;
            pdfFlowTableContent.Columns[1].WidthIsRelativeToTable = false;
            string header;

            // Invoice type "p", "o" or "r" selects the purchase, order or return label; any other
            // value falls back to the purchase label.
            switch (PurchaseVoucher.invtype)
            {
                case "p":
                    header = ConvertUniToZg(AppResources.PurchaseInvoiceId);
                    break;
                case "o":
                    header = ConvertUniToZg(AppResources.PurOrderInvoiceId);
                    break;
                case "r":
                    header = ConvertUniToZg(AppResources.PurReturnInvoiceId);
                    break;
                default:
                    header = ConvertUniToZg(AppResources.PurchaseInvoiceId);
                    break;
            }
            PdfFlowTableRow invIdRow = pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                header,
                PurchaseVoucher?.voucher_ref_id
            });

            for (int i = 0; i < invIdRow.Cells.Count; i++)
            {
                // Each cell is cast directly to a string cell, unlike SetPdfFontPlus1, which skips
                // non-string cells.
                PdfFlowTableStringCell cell = (PdfFlowTableStringCell)invIdRow.Cells[i];
                cell.Font = pdfFontPlus1;
                // A top border of width 2 draws a rule above the row, separating it from the print
                // header.
                PdfFlowContentBorders pdfFlowContentBorders = new PdfFlowContentBorders()
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };
                cell.Borders = pdfFlowContentBorders;
            }

            return pdfFlowTableContent;
        }

        /// <summary>
        /// Label/value table with the date, the supplier details and the note; rows are added only
        /// when there is something to show.
        /// </summary>
        private static PdfFlowContent BuildPurchaseVoucherHeader()
        {
            PdfFlowTableContent pdfFlowTableContent = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };
            // Label widths here are narrower than in BuildPurchaseVoucherNoHeader because these
            // labels are shorter; again English uses the smaller value.
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 100 : 110;
                        break;
                    }
                case "80 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 80 : 100;
                        break;
                    }
                case "58 mm":
                    {
                        pdfFlowTableContent.Columns[0].Width = Variables.Language == Variables.Lang.English ? 70 : 80;
                        break;
                    }
            }
            pdfFlowTableContent.Columns[0].WidthIsRelativeToTable = false;
            pdfFlowTableContent.Columns[1].Width = ActualWidth - pdfFlowTableContent.Columns[0].Width;
            pdfFlowTableContent.Columns[1].WidthIsRelativeToTable = false;

            // Date
            SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                ConvertUniToZg(AppResources.Date),
                ConvertUniToZg(string.Format(Variables.DateTimeFormat, PurchaseVoucher.invdate))
            }));


            // Without a supplier, all supplier rows are skipped, so the table goes from the date
            // straight to the note.
            if (PurchaseVoucher.purchase_supplier != null)
            {
                //Supplier
                SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                    ConvertUniToZg(AppResources.Supplier),
                    ConvertUniToZg(PurchaseVoucher.purchase_supplier.name)
                }));

                // Address, phone and city each appear only when non-blank, so a supplier with just
                // a name gives a single supplier row.
                if (!string.IsNullOrWhiteSpace(PurchaseVoucher.purchase_supplier.address))
                {
                    SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                        ConvertUniToZg(AppResources.Address),
                        ConvertUniToZg(PurchaseVoucher.purchase_supplier.address)
                    }));
                }

                if (!string.IsNullOrWhiteSpace(PurchaseVoucher.purchase_supplier.phone))
                {
                    SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                        ConvertUniToZg(AppResources.Phone),
                        ConvertUniToZg(PurchaseVoucher.purchase_supplier.phone)
                    }));
                }

                if (!string.IsNullOrWhiteSpace(PurchaseVoucher.purchase_supplier.city))
                {
                    SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                        ConvertUniToZg(AppResources.City),
                        ConvertUniToZg(PurchaseVoucher.purchase_supplier.city)
                    }));
                }
            }

            // The note row is independent of the supplier and is added whenever the note has
            // non-whitespace text.
            if (!string.IsNullOrWhiteSpace(PurchaseVoucher.note))
            {
                SetPdfFontPlus1(pdfFlowTableContent.Rows.AddRowWithCells(new object[] {
                    ConvertUniToZg(AppResources.Note),
                    ConvertUniToZg(PurchaseVoucher.note)
                }));
            }

            return pdfFlowTableContent;
        }

        #endregion
    }
}
