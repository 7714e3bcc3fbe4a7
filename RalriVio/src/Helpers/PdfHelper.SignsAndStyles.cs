/*
 * Builds the signature blocks, QR code image, page and footer sizes, fonts and cell styles used
 * when this class lays out PDF printouts for sale vouchers, warranties, credit and purchase
 * payments and warehouse transfers. All methods here are static and share class-level state:
 * Current_PrintType decides which signatures, captions and QR payload are used, and the paper size
 * setting decides between the two-column slip layout and the four-column A4/A5 layout.
 * SetPaperWidthAndFontSize assigns PaperWidth and pdfFont, which GetPdfFlowDocumentDefaults,
 * DrawSignImageBottomLine and the style helpers read, so it needs to run first.
 * GetPdfFlowDocumentDefaults in turn sets ActualWidth, which the A4/A5 signature block divides
 * into columns.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Rendering;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Returns a two-column signature block for slip paper, or null when no block should be
        /// printed. Each column holds a one-column table with three rows: either a 60x60 PNG
        /// signature or a 65-high blank placeholder, then a short rule, then a caption. Which
        /// columns get filled depends on the print type and the branch sign_sc and sign_sp flags.
        /// </summary>
        private static PdfFlowContent BuildSignImageContentForSlip(string sign1_sign, string sign2_sign, double width)
        {
            // Each signature name picks its folder by file extension before loading. A null stream
            // is handled below as having no image for that signer.
            MemoryStream sign1FileMS = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(sign1_sign), sign1_sign);
            MemoryStream sign2FileMS = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(sign2_sign), sign2_sign);

            // A warehouse transfer prints no signature block at all when the first signature is
            // missing. Other print types instead fall back to a blank placeholder.
            if (Current_PrintType == PrintType.WarehouseTransfer)
            {
                if (sign1FileMS is null)
                    return null;
            }

            // With both branch flags off, nothing is printed for any print type, even though both
            // files have already been loaded.
            if (!Variables.Branch.sign_sc && !Variables.Branch.sign_sp)
                return null;

            var parentTable = new PdfFlowTableContent(2);
            // Margins are set only on the outer table, so the spacing applies once to the whole
            // block.
            parentTable.OuterMargins = new PdfFlowContentMargins(0, 0, 0, 10);
            parentTable.MinRowHeight = GetMinRowHeightByPaperSize();

            // Columns use absolute widths, so a width of 280 gives two columns of 140 each,
            // whatever the table's own size.
            var halfColWidth = width / 2;
            parentTable.Columns[0].Width = halfColWidth;
            parentTable.Columns[0].WidthIsRelativeToTable = false;
            parentTable.Columns[1].Width = halfColWidth;
            parentTable.Columns[1].WidthIsRelativeToTable = false;

            var sign1Table = new PdfFlowTableContent(1);
            // The inner table copies its parent column's width so the image, rule and caption
            // centre within that half.
            sign1Table.Columns[0].Width = parentTable.Columns[0].Width;
            sign1Table.Columns[0].WidthIsRelativeToTable = false;

            // The placeholder row keeps a similar vertical gap above the rule when no signature
            // image exists, so both halves stay roughly level.
            if (sign1FileMS != null)
            {
                var img1 = new PdfFlowImageContent(new PdfPngImage(sign1FileMS), 60, 60);
                img1.HorizontalAlign = PdfGraphicAlign.Center;
                img1.OuterMargins = new PdfFlowContentMargins(15, 0, 0, 5);
                sign1Table.Rows.AddRowWithCells(img1);
            }
            else
            {
                var table_dummy_blank = new PdfFlowTableContent(1);
                table_dummy_blank.MinRowHeight = 65;
                table_dummy_blank.Columns[0].Width = sign1Table.Columns[0].Width;
                table_dummy_blank.Columns[0].WidthIsRelativeToTable = false;

                table_dummy_blank.Rows.AddRowWithCells(" ");
                sign1Table.Rows.AddRowWithCells(table_dummy_blank);
            }

            // The rule row is added before the caption row, which places the caption beneath the
            // line.
            sign1Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            SetStyleToSignFooterLabel(sign1Table.Rows.AddRowWithCells(ConvertUniToZg(GetSign1Caption())));

            var sign2Table = new PdfFlowTableContent(1);
            sign2Table.Columns[0].Width = parentTable.Columns[1].Width;
            sign2Table.Columns[0].WidthIsRelativeToTable = false;

            if (sign2FileMS != null)
            {
                var img2 = new PdfFlowImageContent(new PdfPngImage(sign2FileMS), 60, 60);
                img2.HorizontalAlign = PdfGraphicAlign.Center;
                img2.OuterMargins = new PdfFlowContentMargins(15, 0, 0, 5);
                sign2Table.Rows.AddRowWithCells(img2);
            }
            else
            {
                var table_dummy_blank = new PdfFlowTableContent(1);
                table_dummy_blank.MinRowHeight = 65;
                table_dummy_blank.Columns[0].Width = sign2Table.Columns[0].Width;
                table_dummy_blank.Columns[0].WidthIsRelativeToTable = false;

                table_dummy_blank.Rows.AddRowWithCells(" ");
                sign2Table.Rows.AddRowWithCells(table_dummy_blank);
            }

            sign2Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            SetStyleToSignFooterLabel(sign2Table.Rows.AddRowWithCells(ConvertUniToZg(GetSign2Caption())));


            // Starts empty, and each Add result is assigned back to objs, so the final array holds
            // only the tables chosen below, in that order.
            var objs = new object[] { };

            // For these three types, both halves are always printed and the branch flags are not
            // consulted. Credit payments follow each flag separately. Purchase payments can only
            // show the second signature. Any other type leaves the row empty.
            if (Current_PrintType == PrintType.SaleVoucher || Current_PrintType == PrintType.WarehouseTransfer || Current_PrintType == PrintType.Warranty)
            {
                objs = objs.Add(sign1Table);
                objs = objs.Add(sign2Table);
            }
            else if (Current_PrintType == PrintType.CreditPayment)
            {
                if (Variables.Branch.sign_sc)
                {
                    objs = objs.Add(sign1Table);
                }
                if (Variables.Branch.sign_sp)
                {
                    objs = objs.Add(sign2Table);
                }
            }
            else if (Current_PrintType == PrintType.PurchasePayment)
            {
                if (Variables.Branch.sign_sp)
                {
                    objs = objs.Add(sign2Table);
                }
            }

            // The tables are passed in array order, so when only sign2Table was chosen it is
            // passed first.
            parentTable.Rows.AddRowWithCells(objs);

            return parentTable;
        }

        /// <summary>
        /// Returns a four-column signature block for A4 and A5 pages, or null when all four branch
        /// signature flags are off. The first two columns work like the slip version, with an image
        /// or placeholder. The third and fourth columns never carry an image: they are always blank
        /// space above a rule, with captions from sign_sd_t and sign_sr_t.
        /// </summary>
        private static PdfFlowContent BuildSignImageContentForA4A5(string sign1, string sign2)
        {
            MemoryStream sign1FileMS = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(sign1), sign1);
            MemoryStream sign2FileMS = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(sign2), sign2);

            if (!Variables.Branch.sign_sc && !Variables.Branch.sign_sp && !Variables.Branch.sign_sd && !Variables.Branch.sign_sr)
                return null;

            var parentTable = new PdfFlowTableContent(4);
            parentTable.MinRowHeight = GetMinRowHeightByPaperSize();
            // ActualWidth comes from GetPdfFlowDocumentDefaults, which needs to have run first.
            // For example, an ActualWidth of 520 gives four absolute columns of 130.
            var colWidth = ActualWidth / 4;
            parentTable.Columns[0].Width = colWidth;
            parentTable.Columns[0].WidthIsRelativeToTable = false;
            parentTable.Columns[1].Width = colWidth;
            parentTable.Columns[1].WidthIsRelativeToTable = false;
            parentTable.Columns[2].Width = colWidth;
            parentTable.Columns[2].WidthIsRelativeToTable = false;
            parentTable.Columns[3].Width = colWidth;
            parentTable.Columns[3].WidthIsRelativeToTable = false;

            var sign1Table = new PdfFlowTableContent(1);
            sign1Table.Columns[0].Width = parentTable.Columns[0].Width;
            sign1Table.Columns[0].WidthIsRelativeToTable = false;

            if (sign1FileMS != null)
            {
                var img1 = new PdfFlowImageContent(new PdfPngImage(sign1FileMS), 60, 60);
                img1.HorizontalAlign = PdfGraphicAlign.Center;
                img1.OuterMargins = new PdfFlowContentMargins(15, 0, 0, 5);
                sign1Table.Rows.AddRowWithCells(img1);
            }
            else
            {
                var table_dummy_blank = new PdfFlowTableContent(1);
                table_dummy_blank.MinRowHeight = 65;
                table_dummy_blank.Columns[0].Width = sign1Table.Columns[0].Width;
                table_dummy_blank.Columns[0].WidthIsRelativeToTable = false;

                table_dummy_blank.Rows.AddRowWithCells(" ");
                sign1Table.Rows.AddRowWithCells(table_dummy_blank);
            }

            sign1Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            SetStyleToSignFooterLabel(sign1Table.Rows.AddRowWithCells(ConvertUniToZg(GetSign1Caption())));

            var sign2Table = new PdfFlowTableContent(1);
            sign2Table.Columns[0].Width = parentTable.Columns[1].Width;
            sign2Table.Columns[0].WidthIsRelativeToTable = false;

            if (sign2FileMS != null)
            {
                var img2 = new PdfFlowImageContent(new PdfPngImage(sign2FileMS), 60, 60);
                img2.HorizontalAlign = PdfGraphicAlign.Center;
                img2.OuterMargins = new PdfFlowContentMargins(15, 0, 0, 5);
                sign2Table.Rows.AddRowWithCells(img2);
            }
            else
            {
                var table_dummy_blank = new PdfFlowTableContent(1);
                table_dummy_blank.MinRowHeight = 65;
                table_dummy_blank.Columns[0].Width = sign2Table.Columns[0].Width;
                table_dummy_blank.Columns[0].WidthIsRelativeToTable = false;

                table_dummy_blank.Rows.AddRowWithCells(" ");
                sign2Table.Rows.AddRowWithCells(table_dummy_blank);
            }

            sign2Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            SetStyleToSignFooterLabel(sign2Table.Rows.AddRowWithCells(ConvertUniToZg(GetSign2Caption())));


            // The third signer has no image file, so only the blank 65-high spacer is used.
            var sign3Table = new PdfFlowTableContent(1);
            sign3Table.Columns[0].Width = parentTable.Columns[2].Width;
            sign3Table.Columns[0].WidthIsRelativeToTable = false;

            var sign3BlankTable = new PdfFlowTableContent(1);
            sign3BlankTable.MinRowHeight = 65;
            sign3BlankTable.Columns[0].Width = sign3Table.Columns[0].Width;
            sign3BlankTable.Columns[0].WidthIsRelativeToTable = false;

            sign3BlankTable.Rows.AddRowWithCells(" ");
            sign3Table.Rows.AddRowWithCells(sign3BlankTable);

            sign3Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            // Captions for the third and fourth signers come straight from branch settings, with
            // no paper-size or print-type logic.
            SetStyleToSignFooterLabel(sign3Table.Rows.AddRowWithCells(ConvertUniToZg(Variables.Branch.sign_sd_t)));

            var sign4Table = new PdfFlowTableContent(1);
            sign4Table.Columns[0].Width = parentTable.Columns[3].Width;
            sign4Table.Columns[0].WidthIsRelativeToTable = false;

            var sign4BlankTable = new PdfFlowTableContent(1);
            sign4BlankTable.MinRowHeight = 65;
            sign4BlankTable.Columns[0].Width = sign4Table.Columns[0].Width;
            sign4BlankTable.Columns[0].WidthIsRelativeToTable = false;

            sign4BlankTable.Rows.AddRowWithCells(" ");
            sign4Table.Rows.AddRowWithCells(sign4BlankTable);

            sign4Table.Rows.AddRowWithCells(DrawSignImageBottomLine()).Cells[0].HorizontalAlign = PdfGraphicAlign.Center;
            SetStyleToSignFooterLabel(sign4Table.Rows.AddRowWithCells(ConvertUniToZg(Variables.Branch.sign_sr_t)));


            var objs = new object[] { };

            // For these four types, each signer appears only if its branch flag is set. The third
            // and fourth signers are possible only on sale vouchers. A warehouse transfer always
            // gets the first two signers, and any other type leaves the row empty.
            if (Current_PrintType == PrintType.SaleVoucher || Current_PrintType == PrintType.Warranty || Current_PrintType == PrintType.CreditPayment || Current_PrintType == PrintType.PurchasePayment)
            {
                if (Variables.Branch.sign_sc)
                {
                    objs = objs.Add(sign1Table);
                }
                if (Variables.Branch.sign_sp)
                {
                    objs = objs.Add(sign2Table);
                }
                if (Current_PrintType == PrintType.SaleVoucher)
                {
                    if (Variables.Branch.sign_sd)
                    {
                        objs = objs.Add(sign3Table);
                    }
                    if (Variables.Branch.sign_sr)
                    {
                        objs = objs.Add(sign4Table);
                    }
                }
            }
            else if (Current_PrintType == PrintType.WarehouseTransfer)
            {
                objs = objs.Add(sign1Table);
                objs = objs.Add(sign2Table);
            }

            parentTable.Rows.AddRowWithCells(objs);

            return parentTable;
        }

        /// <summary>
        /// Draws the signature line as an 80-wide one-cell table whose cell has only a 1-point
        /// black top border. The blank text gives the row content, so the border is drawn. It reads
        /// pdfFont, so fonts have to be set up beforehand.
        /// </summary>
        private static PdfFlowTableContent DrawSignImageBottomLine()
        {
            var table = new PdfFlowTableContent(1);
            table.MinRowHeight = 5;
            table.Columns[0].Width = 80;
            table.Columns[0].WidthIsRelativeToTable = false;
            var r = table.Rows.AddRowWithCells(" ");
            for (var c = 0; c < r.Cells.Count; c++)
            {
                if (r.Cells[c] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFont;
                    cell.Borders = new PdfFlowContentBorders() { Top = new PdfPen(PdfRgbColor.Black, 1d) };
                    cell.HorizontalAlign = PdfGraphicAlign.Center;
                }
            }
            return table;
        }

        /// <summary>
        /// Returns a centred square QR code image for the current document, or null when none
        /// applies.
        /// </summary>
        private static PdfFlowImageContent BuildQrCodeImageContent()
        {
            //Add QR code for cloud users only
            if (Options.options.ValnotecHM != "Cloud")
                return null;
            var guid = "";
            var blobType = "";
            var blobName = "";
            // Sale vouchers, credit and purchase payments, and warranties map to a blob type and a
            // file name built from the record id. Credit and purchase payments share the same blob
            // type. Any other print type leaves both strings empty.
            switch (Current_PrintType)
            {
                case PrintType.SaleVoucher:
                    blobType = "v";
                    blobName = $"{SaleVoucher.voucherid}.pdf";
                    break;
                case PrintType.CreditPayment:
                    blobType = "pp";
                    blobName = $"{SaleCashReceive.cash_receive_id}.pdf";
                    break;
                case PrintType.PurchasePayment:
                    blobType = "pp";
                    blobName = $"{PurchaseCashPaid.cash_paid_id}.pdf";
                    break;
                case PrintType.Warranty:
                    blobType = "w";
                    blobName = $"{Warranty.warrantyid}.pdf";
                    break;
            }
            if (Current_PrintType != PrintType.WarehouseTransfer)
            {
                // Online and offline paths build the URL through different helpers. Both append
                // the same query string, so the encoded link has the same shape either way.
                if (Functions.IsInternetAvailable())
                    guid = AzureBlobHelper.BlobStorage.GetBlobUrl(Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.Pdfs, blobType, blobName) + Variables.BlobQueryString;
                else
                    guid = AzureBlobHelper.BlobStorage.GetBlobUrlOffline(Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.Pdfs, blobType, blobName) + Variables.BlobQueryString;
            }
            else
            {
                // Transfers with sttype "A" get no QR code. Other transfers encode the plain
                // transfer id instead of a URL.
                if (WarehouseTransfer.sttype == "A")
                {
                    return null;
                }
                guid = WarehouseTransfer.stocktransferid.ToString();
            }

            // The barcode service encodes the text into a 150x150 image stream. The printed size
            // is then set separately from the paper size, with equal width and height.
            var ImageStream = DependencyService.Get<IBarcodeService>().ConvertImageStream(guid, 150, 150);
            PdfPngImage qrCodeImage = new PdfPngImage(ImageStream);

            var size = GetQrcodeWithByPaperSize();
            PdfFlowImageContent img = new PdfFlowImageContent(qrCodeImage, size, size);
            img.HorizontalAlign = PdfGraphicAlign.Center;
            img.VerticalAlign = PdfGraphicAlign.Center;

            return img;
        }
        /// <summary>
        /// Works out how many pages the content needs and how much room is left for the footer,
        /// storing the results in PageCount and FooterHeight and resetting CurrentPage. For
        /// example, paper 800 with margins 20+20 gives a usable page of 760. A totalHeight of 1000
        /// then needs ceil(1000/760)=2 pages, leaving 1520-1000=520 free.
        /// </summary>
        public static void CalculatePageCountAndFooterHeight(double totalHeight, double expectedFooterHeight, double topMargin, double bottomMargin)
        {
            CurrentPage = 0;

            double paperHeight = Functions.GetPaperHeightByPrintPaperSize();
            double actualPageHeight = paperHeight - (topMargin + bottomMargin);
            PageCount = Math.Ceiling(totalHeight / actualPageHeight);
            var estimatedFooterHeight = (actualPageHeight * PageCount) - totalHeight;

            // When the footer does not fit in the leftover space, a whole extra page is added and
            // the footer may use all of it. In the example above, an expected footer of 600 gives
            // PageCount 3 and FooterHeight 760.
            if (expectedFooterHeight > estimatedFooterHeight)
            {
                PageCount = PageCount + 1;
                FooterHeight = actualPageHeight;
            }
            else
            {
                // Otherwise, 15 is taken off for each page break, with a minimum deduction of 15.
                // Continuing the example, 520-15*(2-1)=505. For a single page with 260 free, the
                // result is 260-15=245.
                FooterHeight = estimatedFooterHeight - (PageCount > 1 ? (double)(15 * (PageCount - 1)) : 15);
            }
        }

        /// <summary>
        /// Renders only the first page of the PDF to a PNG file at 120 dpi, on a background thread.
        /// The input stream is not closed here, so the caller keeps ownership of it.
        /// </summary>
        public static async Task PdfToImage(Stream pdfFile, string imagePath)
        {
            await Task.Run(() =>
            {
                PdfFixedDocument fixedPdfDocument = new PdfFixedDocument(pdfFile);

                // create page renderer to render page #0
                PdfPageRenderer renderer = new PdfPageRenderer(fixedPdfDocument.Pages[0]);

                // render page to a PNG image with 120 dpi resolution
                FileStream imgStream = File.OpenWrite(imagePath);
                renderer.ConvertPageToImage(120, imgStream, PdfPageImageFormat.Png);
                imgStream.Flush();
                imgStream.Close();
            });
        }

        /// <summary>
        /// Sets PaperWidth, the base font size and every font object from the printer's paper size.
        /// If the paper size matches none of the cases, FontSize keeps its previous value.
        /// </summary>
        private static void SetPaperWidthAndFontSize()
        {
            PaperWidth = Functions.GetPaperWidthByPrintPaperSize();

            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":
                    FontSize = 14;
                    break;
                case "80 mm":
                    FontSize = 11;
                    break;
                case "58 mm":
                    FontSize = 9;
                    break;
                case "A4":
                case "A5":
                    FontSize = 11;
                    break;
            }
            //Create A fonts
            pdfFont = new PdfUnicodeTrueTypeFont(GetFont(), FontSize, true);
            // The bold font is a standard Helvetica face rather than the embedded font, sized to
            // match pdfFont.
            pdfBoldFont = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, pdfFont.Size);
            pdfFontPlus10 = new PdfUnicodeTrueTypeFont(pdfFont, (pdfFont.Size + 10));
            pdfFontPlus6 = new PdfUnicodeTrueTypeFont(pdfFont, (pdfFont.Size + 6));
            pdfFontPlus2 = new PdfUnicodeTrueTypeFont(pdfFont, (pdfFont.Size + 2));
            pdfFontPlus1 = new PdfUnicodeTrueTypeFont(pdfFont, (pdfFont.Size + 1));

        }

        /// <summary>
        /// Styles the text cells of a table body row: top alignment, wrapping, including of long
        /// words, and small inner margins. A null row is ignored, and cells that are not string
        /// cells are left untouched.
        /// </summary>
        private static void SetStyleToBodyRowCell(PdfFlowTableRow tableRow)
        {
            if (tableRow is null)
                return;
            for (var c = 0; c < tableRow.Cells.Count; c++)
            {
                if (tableRow.Cells[c] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFont;
                    cell.VerticalAlign = PdfGraphicAlign.Near;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 0);

                    // Borders are added only when the cell has none, so borders set by the caller
                    // are kept. The outermost cells get 2-point outer edges: with three cells,
                    // cell 0 has left 2 and right 1, cell 1 has 1 and 1, and cell 2 has left 1 and
                    // right 2. A single cell gets 2 on both sides.
                    if (cell.Borders == null)
                    {
                        cell.Borders = new PdfFlowContentBorders()
                        {
                            Left = new PdfPen(PdfRgbColor.Black, c == 0 ? 2 : 1)
                            ,
                            Right = new PdfPen(PdfRgbColor.Black, c == tableRow.Cells.Count - 1 ? 2 : 1)
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Centres and wraps each text cell of a signature caption row in pdfFont. Unlike the
        /// body-row helper, this one has no null check, so it expects a real row, which
        /// AddRowWithCells supplies at every call here.
        /// </summary>
        private static void SetStyleToSignFooterLabel(PdfFlowTableRow tableRow)
        {

            for (var c = 0; c < tableRow.Cells.Count; c++)
            {
                if (tableRow.Cells[c] is PdfFlowTableStringCell cell)
                {
                    cell.Font = pdfFont;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    cell.HorizontalAlign = PdfGraphicAlign.Center;
                    cell.InnerMargins = new PdfFlowContentMargins(0, 0, -10, 0);
                }
            }

        }

        /// <summary>
        /// Picks the caption under the first signature. A4 and A5 use the branch text, except on
        /// transfers. Slip sizes use fixed resource strings chosen by print type. Any unlisted
        /// paper size or print type, including purchase payments on slips, yields an empty string.
        /// </summary>
        private static string GetSign1Caption()
        {
            string signText = "";
            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                if (Current_PrintType == PrintType.WarehouseTransfer)
                    signText = AppResources.StockIssuer;
                else
                    signText = Variables.Branch.sign_sc_t;
            }
            else if (Variables.PrinterSettings.paper_size == "58 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "100 mm")
            {
                if (Current_PrintType == PrintType.SaleVoucher || Current_PrintType == PrintType.Warranty)
                {
                    signText = AppResources.Customer;
                }
                else if (Current_PrintType == PrintType.WarehouseTransfer)
                {
                    signText = AppResources.StockIssuer;
                }
                else if (Current_PrintType == PrintType.CreditPayment)
                {
                    // A credit payment with a positive receive_amount captions the first signer as
                    // payee. A zero, negative or missing receipt captions them as recipient
                    // instead.
                    if (SaleCashReceive != null && SaleCashReceive.receive_amount > 0)
                    {
                        signText = AppResources.CashPayee;
                    }
                    else
                    {
                        signText = AppResources.CashRecipient;
                    }
                }
            }
            return signText;
        }

        /// <summary>
        /// Picks the caption under the second signature, following the same paper-size split as
        /// GetSign1Caption. For credit payments, the payee and recipient roles are the reverse of
        /// the first caption.
        /// </summary>
        private static string GetSign2Caption()
        {
            string signText = "";
            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                if (Current_PrintType == PrintType.WarehouseTransfer)
                    signText = AppResources.StockReceiver;
                else
                    signText = Variables.Branch.sign_sp_t;
            }
            else if (Variables.PrinterSettings.paper_size == "58 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "100 mm")
            {
                if (Current_PrintType == PrintType.SaleVoucher || Current_PrintType == PrintType.Warranty)
                {
                    signText = AppResources.SalePerson;
                }
                else if (Current_PrintType == PrintType.WarehouseTransfer)
                {
                    signText = AppResources.StockReceiver;
                }
                else if (Current_PrintType == PrintType.CreditPayment)
                {
                    // With receive_amount above 0, this signer is the recipient. Otherwise the
                    // CashPayee2 text is used, which is also the purchase-payment caption below.
                    if (SaleCashReceive != null && SaleCashReceive.receive_amount > 0)
                    {
                        signText = AppResources.CashRecipient;
                    }
                    else
                    {
                        signText = AppResources.CashPayee2;
                    }
                }
                else if (Current_PrintType == PrintType.PurchasePayment)
                {
                    signText = AppResources.CashPayee2;
                }
            }
            return signText;
        }

        /// <summary>
        /// Builds the flow document page defaults and, as a side effect, sets ActualWidth to the
        /// usable width between the left and right margins. PaperWidth needs to be set beforehand
        /// by SetPaperWidthAndFontSize.
        /// </summary>
        private static PdfFlowDocumentDefaults GetPdfFlowDocumentDefaults()
        {
            var flowDefault = new PdfFlowDocumentDefaults
            {
                EnableAutomaticTagging = true
            };
            flowDefault.PageDefaults.Width = PaperWidth;
            // The print service name is matched exactly. Any other value keeps the library's
            // default margins, which then feed into ActualWidth unchanged.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                flowDefault.PageDefaults.Margins.Top = 0;
                flowDefault.PageDefaults.Margins.Bottom = 0;
                flowDefault.PageDefaults.Margins.Left = 0;
                flowDefault.PageDefaults.Margins.Right = 0;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // The top margin comes from the printer settings in inches. The other three are
                // fixed at 0.3 inch, and all are converted with ConvertInchToPixel.
                flowDefault.PageDefaults.Margins.Top = ConvertInchToPixel(Variables.PrinterSettings.top_margin);
                flowDefault.PageDefaults.Margins.Bottom = ConvertInchToPixel((double)0.3);
                flowDefault.PageDefaults.Margins.Left = ConvertInchToPixel((double)0.3);
                flowDefault.PageDefaults.Margins.Right = ConvertInchToPixel((double)0.3);
            }
            // Computed after the margins are chosen, so ActualWidth always reflects the
            // service-specific margins used on this page.
            ActualWidth = PaperWidth - flowDefault.PageDefaults.Margins.Left - flowDefault.PageDefaults.Margins.Right;
            return flowDefault;
        }

        /// <summary>
        /// Loads the font from an embedded resource by its exact manifest name. If that name does
        /// not match a resource, GetManifestResourceStream returns null.
        /// </summary>
        private static Stream GetFont()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("RalriVio.zawgyi.ttf");
        }
    }
}
