/*
 * Builds the header, title and footer blocks for the app's printed PDF documents as Xfinium flow
 * content. These include sale and purchase cash slips, warranty forms and A4/A5 layouts. Each
 * builder reads branch details and printer settings from Variables, and reads the current print's
 * type, width and fonts from static fields of this partial class. None of the shown methods set
 * those fields. Slip paper gets a centered text header and a stacked footer. A4 and A5 get a
 * logo-and-text header table, a ruled title band, a three-column footer and a document-wide footer
 * carrying the print date.
 */
using RalriVio.Globals;
using RalriVio.Models;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Graphics.FormattedContent;
using System;
using System.Collections.Generic;
using System.IO;
using Functions = RalriVio.Globals.Functions;
using Xfinium.Pdf.Rendering;
using RalriVio.Resources;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Chooses which document-type title BuildPrintHeader puts above the branch lines. Only
        /// CreditPayment, PurchasePayment and Warranty add a title there; any other value adds
        /// none.
        /// </summary>
        static PdfHelper.PrintType Current_PrintType;
        /// <summary>
        /// The data of the document being printed is held in static properties. It is therefore
        /// shared by every method of the class and stays until something overwrites it.
        /// </summary>
        public static SaleVoucherSync SaleVoucher { get; set; }
        public static PurchaseVoucher PurchaseVoucher { get; set; }

        public static RalriVio.Models.City SaleCustomer_City { get; set; }
        public static SaleCashReceive SaleCashReceive { get; set; }
        public static PurchaseCashPaid PurchaseCashPaid { get; set; }

        public static TaskInfo TaskInfo { get; set; }

        public static Warranty Warranty { get; set; }

        public static WarehouseTransfer WarehouseTransfer { get; set; }

        public static WarehouseTransferDetail[] WarehouseTransferList { get; set; }

        public static List<StockAdjustment> StockAdjustmentList { get; set; }
        public static List<WarrantyDetail> WarrantyDetailList { get; set; }

        public static Dictionary<Guid, ItemSync> Item_Dict { get; set; }

        static string[] OptionStrings;

        static string VoucherRefId;
        static decimal VoucherPreviousBalance;
        static decimal CurrentPage;

        static decimal? PreviousBalance;
        static decimal? CashReceiveDiscount;

        static double PageCount;

        /// <summary>
        /// ActualWidth is the width given to every full-width table built here. The A4/A5 footer
        /// and header column splits are computed from it.
        /// </summary>
        static double PaperWidth;
        static double FontSize;
        static double ActualWidth;
        static double FooterHeight;

        static PdfFlowDocument pdf;
        static PdfFlowDocument creditPaymentPdf;
        static PdfFlowDocument purchasePaymentPdf;
        static PdfFlowDocument warrantyPdf;
        static PdfFlowDocument taskInfoPdf;
        static PdfFlowDocument warehouseTransferPdf;

        static PdfStandardFont pdfBoldFont;
        /// <summary>
        /// pdfFontPlus10 is used for titles and the branch name, pdfFontPlus2 for the branch type,
        /// pdfFontPlus1 for address and contact lines, and pdfFontPlus6 for the A4/A5 title band.
        /// </summary>
        static PdfUnicodeTrueTypeFont pdfFontPlus10;
        static PdfUnicodeTrueTypeFont pdfFontPlus6;
        static PdfUnicodeTrueTypeFont pdfFontPlus2;
        static PdfUnicodeTrueTypeFont pdfFontPlus1;
        static PdfUnicodeTrueTypeFont pdfFont;

        /// <summary>
        /// Builds a stack of centered text paragraphs: an optional document-type title followed by
        /// the branch's name, type, address, contact, website and social link.
        /// BuildPrintHeaderForA4A5 reuses it as the text column beside the logo.
        /// </summary>
        private static PdfFlowContent BuildPrintHeader()
        {
            PdfFormattedContent pdfContent = new PdfFormattedContent();


            // With no branch set, no paragraphs are added and an empty text block is returned.
            if (Variables.Branch != null)
            {
                // Add Type Paragraph
                if (Current_PrintType == PrintType.CreditPayment)
                {
                    // The type title is added only for slip paper, meaning any paper_size other
                    // than "A5" or "A4". A4 and A5 output gets no title from this method.
                    if (Variables.PrinterSettings.paper_size != "A5" && Variables.PrinterSettings.paper_size != "A4")
                    {
                        if (SaleCashReceive != null)
                        {
                            // The invtype value "s" or "o" gives the cash receipt title, and "t"
                            // gives the other-transaction title. Any other value, or a null
                            // SaleCashReceive, leaves the header without a title.
                            if (SaleCashReceive.invtype == "s" || SaleCashReceive.invtype == "o")
                            {
                                pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(AppResources.CashReceipt), pdfFontPlus10));
                            }
                            else if (SaleCashReceive.invtype == "t")
                            {
                                pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(AppResources.OtherTransaction), pdfFontPlus10));
                            }
                        }
                    }
                }
                if(Current_PrintType == PrintType.PurchasePayment)
                {

                    if (Variables.PrinterSettings.paper_size != "A5" && Variables.PrinterSettings.paper_size != "A4")
                    {
                        if (PurchaseCashPaid != null)
                        {
                            // Only invtype "p" or "o" adds the cash payment title; other values
                            // add nothing.
                            if (PurchaseCashPaid.invtype == "p" || PurchaseCashPaid.invtype == "o")
                            {
                                pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(AppResources.CashPayment), pdfFontPlus10));
                            }
                        }
                    }
                }

                if (Current_PrintType == PrintType.Warranty)
                {
                    if (Variables.PrinterSettings.paper_size != "A5" && Variables.PrinterSettings.paper_size != "A4")
                    {              
                        // The warranty title is a fixed English string passed through the same
                        // conversion as the other lines.
                        pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg("Warranty Form"), pdfFontPlus10));
                    }
                }

                // Add Header Paragraph
                if (!string.IsNullOrWhiteSpace(Variables.Branch?.bname))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(Variables.Branch?.bname), pdfFontPlus10));

                if (!string.IsNullOrWhiteSpace(Variables.Branch?.btype))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(Variables.Branch?.btype), pdfFontPlus2));

                if (!string.IsNullOrWhiteSpace(Variables.Branch?.address))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(Variables.Branch.address), pdfFontPlus1));

                // Phone and email share one line, added when either one is present. If one is
                // missing, the space joining them is still emitted. Unlike the other lines, this
                // text is not passed through ConvertUniToZg.
                if (!string.IsNullOrWhiteSpace(Variables.Branch.ph) || !string.IsNullOrWhiteSpace(Variables.Branch.email))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(Variables.Branch.ph + " " + Variables.Branch.email, pdfFontPlus1));


                if (!string.IsNullOrWhiteSpace(Variables.Branch?.website))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(Variables.Branch.website), pdfFontPlus1));

                if (!string.IsNullOrWhiteSpace(Variables.Branch?.socialurl))
                    pdfContent.Paragraphs.Add(new PdfFormattedTextBlock(ConvertUniToZg(Variables.Branch.socialurl), pdfFontPlus1));


                // Alignment is applied after every paragraph is added, so the type title is
                // centered along with the branch lines.
                for(int i=0;i<pdfContent.Paragraphs.Count; i++)
                {
                    pdfContent.Paragraphs[i].HorizontalAlign = PdfStringHorizontalAlign.Center;
                }

            }

            return new PdfFlowTextContent(pdfContent);
        }

        /// <summary>
        /// Builds a two-column table with the branch logo on the left and the BuildPrintHeader text
        /// on the right.
        /// </summary>
        private static PdfFlowContent BuildPrintHeaderForA4A5()
        {
            PdfFlowContent imageContent = null;

            // The logo is looked up in the local logo folder by the file name taken from logourl.
            // If it is not found, the header is text only.
            if (!string.IsNullOrWhiteSpace(Variables.Branch.logourl))
            {
                string fileName = Path.GetFileName(Variables.Branch.logourl);
                MemoryStream imageStream = Functions.GetFileFromLocal(Variables.LocalLogoFolderName, fileName);

                if (imageStream != null)
                {
                    PdfImage image = null;

                    // The extension check is an exact, case-sensitive match. A name ending in
                    // ".JPG" or ".webp" produces no image, and the header falls back to text only.
                    if (Path.GetExtension(fileName) == ".jpeg" || Path.GetExtension(fileName) == ".jpg")
                    {
                        image = new PdfJpegImage(imageStream);
                    }
                    else if (Path.GetExtension(fileName) == ".png")
                    {
                        image = new PdfPngImage(imageStream);
                    }
                    else if (Path.GetExtension(fileName) == ".gif")
                    {
                        image = new PdfGifImage(imageStream);
                    }

                    if (image != null)
                    {
                        // The image is drawn at 100 by 100 and aligned to the near side of its
                        // cell.
                        imageContent = new PdfFlowImageContent(image, 100, 100)
                        {
                            HorizontalAlign = PdfGraphicAlign.Near,
                            VerticalAlign = PdfGraphicAlign.Center,
                            OuterMargins = new PdfFlowContentMargins(0, 0, 10, 10)
                        };
                    }
                }
            }

            PdfFlowContent textContent = BuildPrintHeader();

            PdfFlowTableContent content = new PdfFlowTableContent(2);

            // With a logo, the first column is 120 wide and the text gets the rest. For example,
            // an ActualWidth of 500 gives columns of 120 and 380; without a logo the split is 0
            // and 500.
            content.Columns[0].Width = imageContent == null ? 0 : 120;
            content.Columns[0].WidthIsRelativeToTable = false;
            content.Columns[1].Width = ActualWidth - content.Columns[0].Width;
            content.Columns[1].WidthIsRelativeToTable = false;

            // Without a logo, an empty string fills the zero-width first cell so the row still has
            // two cells.
            if(imageContent != null)
                content.Rows.AddRowWithCells(imageContent, textContent);
            else
                content.Rows.AddRowWithCells("", textContent);

            return content;
        }

        /// <summary>
        /// Builds a full-width title band: one left-aligned cell in pdfFontPlus6, with a 2-wide
        /// rule above and a 1-wide rule below. Its minimum height is 10 more than
        /// GetMinRowHeightByPaperSize returns.
        /// </summary>
        private static PdfFlowContent BuildTitleHeaderForA4A5(string title)
        {
            PdfFlowTableContent content = new PdfFlowTableContent(1)
            {
                MinRowHeight = GetMinRowHeightByPaperSize() + 10
                ,
                OuterMargins = new PdfFlowContentMargins(0, 0, 0, 15)
            };

            content.Columns[0].Width = ActualWidth;
            content.Columns[0].WidthIsRelativeToTable = false;

            var row = content.Rows.AddRowWithCells(ConvertUniToZg(title));
            row.Cells[0].HorizontalAlign = PdfGraphicAlign.Near;

            // Only string cells are styled. The row is created from a single string, so cell 0 is
            // the one that receives the font, rules and margins.
            for (int i = 0; i < row.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = row.Cells[i] as PdfFlowTableStringCell;

                if (cell != null)
                {
                    cell.Font = pdfFontPlus6;

                    PdfFlowContentBorders borders = new PdfFlowContentBorders
                    {
                        Top = new PdfPen(PdfRgbColor.Black, 2),
                        Bottom = new PdfPen(PdfRgbColor.Black, 1)
                    };
                    cell.Borders = borders;

                    cell.InnerMargins = new PdfFlowContentMargins(0, 0, 5, 5);
                }
            }

            return content;
        }

        /// <summary>
        /// Builds the slip footer: the branch's footer_b line, centered, when it is present,
        /// followed by a centered print-date line.
        /// </summary>
        private static PdfFlowContent BuildPrintFooterForSlip()
        {
            PdfFlowTableContent content = new PdfFlowTableContent(1)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            content.Columns[0].Width = ActualWidth;
            content.Columns[0].WidthIsRelativeToTable = false;

            if (!string.IsNullOrWhiteSpace(Variables.Branch?.footer_b))
            {
                var firstRow = content.Rows.AddRowWithCells(ConvertUniToZg(Variables.Branch.footer_b));

                SetPdfFontPlus1(firstRow);

                firstRow.Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            }

            // The date is taken with DateTime.Now when the footer is built, not when it is
            // printed, and is formatted with Variables.DateTimeFormat. The "Print Date : " label
            // itself is not converted.
            var row = content.Rows.AddRowWithCells("Print Date : " + ConvertUniToZg(string.Format(Variables.DateTimeFormat, DateTime.Now)));

            for (int i = 0; i < row.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = row.Cells[i] as PdfFlowTableStringCell;

                if (cell != null)
                {
                    cell.Font = new PdfUnicodeTrueTypeFont(GetFont(), 10, true);
                    // Multiline and ForceLongWordsWrap let a long date string wrap inside the
                    // column rather than run past ActualWidth.
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    cell.HorizontalAlign = PdfGraphicAlign.Center;
                    cell.InnerMargins = new PdfFlowContentMargins(0, 0, 15, 0);
                }
            }

            return content;
        }
        /// <summary>
        /// Builds a three-column footer with footer_l and footer_r on either side of a fixed
        /// 50-wide gap. For example, an ActualWidth of 500 gives column widths of 225, 50 and 225.
        /// </summary>
        private static PdfFlowContent BuildFooterForA4A5()
        {
            PdfFlowTableContent content = new PdfFlowTableContent(3)
            {
                OuterMargins = new PdfFlowContentMargins(0, 0, 15, 0)
                ,
                MinRowHeight = GetMinRowHeightByPaperSize()
            };
            double kThr = (ActualWidth - 50) / 2;
            content.Columns[0].Width = kThr;
            content.Columns[0].WidthIsRelativeToTable = false;
            content.Columns[1].Width = 50;
            content.Columns[1].WidthIsRelativeToTable = false;
            content.Columns[2].Width = kThr;
            content.Columns[2].WidthIsRelativeToTable = false;

            // The left and right footer row is added only when the Android Print Service is used
            // with A4 or A5 paper. The footer_b row below does not depend on this check.
            if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                if (Variables.PrinterSettings.paper_size == "A4" || Variables.PrinterSettings.paper_size == "A5")
                {
                    var footerRow1 = content.Rows.AddRowWithCells(ConvertUniToZg(Variables.Branch.footer_l), " ", ConvertUniToZg(Variables.Branch.footer_r));
                    SetPdfFontPlus1(footerRow1);
                }
            }

            if (!string.IsNullOrWhiteSpace(Variables.Branch?.footer_b))
            {
                // The two " " cells give the row three cells to match the columns. ColSpan 3 on
                // the first cell then stretches footer_b across the whole width, and it is
                // centered.
                var footerRow2 = content.Rows.AddRowWithCells(ConvertUniToZg(Variables.Branch.footer_b), " " , " ");
                SetPdfFontPlus1(footerRow2);
                footerRow2.Cells[0].InnerMargins = new PdfFlowContentMargins(0, 0, 15, 15);
                footerRow2.Cells[0].ColSpan = 3;
                footerRow2.Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            }

            return content;
        }

        /// <summary>
        /// Reserves a block of at least the given height and stacks the optional signature image
        /// above printFooterContent inside it.
        /// </summary>
        private static PdfFlowContent BuildPrintFooterForA4A5(double height, PdfFlowContent signImageContent, PdfFlowContent printFooterContent)
        {
            PdfFlowTableContent content = new PdfFlowTableContent(1)
            {
                MinRowHeight = height
            };

            content.Columns[0].Width = ActualWidth;
            content.Columns[0].WidthIsRelativeToTable = false;
            // Far vertical alignment, set both on the column and on the row's cell, pushes the
            // nested footer to the bottom of the reserved height. For example, a height of 200
            // with an 80-high footer leaves 120 blank above it.
            content.Columns[0].VerticalAlign = PdfGraphicAlign.Far;


            PdfFlowTableContent footerContent = new PdfFlowTableContent(1);

            footerContent.Columns[0].Width = ActualWidth;
            footerContent.Columns[0].WidthIsRelativeToTable = false;

            if (signImageContent != null)
            {
                footerContent.Rows.AddRowWithCells(signImageContent);
            }
            footerContent.Rows.AddRowWithCells(printFooterContent);

            content.Rows.AddRowWithCells(footerContent);
            content.Rows[0].Cells[0].VerticalAlign = PdfGraphicAlign.Far;

            return content;
        }

        /// <summary>
        /// CreateMainFootersForA4A5 is called once for each slot, so the main footer and the
        /// first-page footer each get their own footer object with identical content.
        /// </summary>
        public static void BuildMainPrintFooterForA4A5(PdfFlowDocument document)
        {
            document.HeadersFooters.MainFooter = CreateMainFootersForA4A5();
            document.HeadersFooters.FirstPageFooter = CreateMainFootersForA4A5();
        }

        /// <summary>
        /// Builds the document-level footer placed 0.3 inch from the page bottom. It has two
        /// columns: the print date, and the fixed text "Page no". No page number is inserted by
        /// this method.
        /// </summary>
        public static PdfFlowDocumentFooter CreateMainFootersForA4A5()
        {
            PdfFlowDocumentFooter content = new PdfFlowDocumentFooter
            {
                BottomMargin = ConvertInchToPixel(0.3)
            };

            PdfFlowTableContent table = new PdfFlowTableContent(2)
            {
                MinRowHeight = MainFooterMinRowHeight
            };
            PdfFlowTableRow firstRow = table.Rows.AddRowWithCells("Print Date : " + ConvertUniToZg(string.Format(Variables.DateTimeFormat, DateTime.Now)), "Page no");
            
            for (int i = 0; i < firstRow.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = (firstRow.Cells[i] as PdfFlowTableStringCell);

                if (cell != null)
                {
                    cell.Font = new PdfUnicodeTrueTypeFont(GetFont(), 10, true);
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    cell.VerticalAlign = PdfGraphicAlign.Center;

                }
            }

            // The date cell is left-aligned only when the Android Print Service is used with A4 or
            // A5 paper. Every other combination centers it.
            if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                if (Variables.PrinterSettings.paper_size == "A4" || Variables.PrinterSettings.paper_size == "A5")
                {
                    firstRow.Cells[0].HorizontalAlign = PdfGraphicAlign.Near;
                }
                else
                {
                    firstRow.Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
                }
            }
            else
            {
                firstRow.Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            }

            // The "Page no" cell is right-aligned in every case.
            firstRow.Cells[1].HorizontalAlign = PdfGraphicAlign.Far;

            content.Content.Add(table);

            return content;
        }

    }
}
