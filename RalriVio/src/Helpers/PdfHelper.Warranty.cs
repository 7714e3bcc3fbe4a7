/*
 * Builds a warranty print as an Xfinium flow PDF and returns a file path suited to the configured
 * print service. InitPrintImageForWarranty stores the warranty, its detail lines and the
 * customer's city in static fields of the partial PdfHelper class. It then calls
 * InitializePDFViewForWarranty, which picks a layout by paper size: paged A4/A5 output whose
 * footer is sized by CalculatePageCountAndFooterHeight, or a single tall slip for 100, 80 or 58 mm
 * rolls. The Build* methods read those static fields rather than parameters, so they are only
 * valid after InitPrintImageForWarranty has set them. The PDF is written to local app data while
 * locker's write lock is held, then it may be rendered to PNG and copied into a folder named after
 * the warranty id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using Xfinium.Pdf.Rendering;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        #region Print Warranty

        /// <summary>
        /// Builds the warranty PDF, saves it under the app's local data folder and returns what the
        /// configured print service needs: the PNG path for "VALNOTEC Print Service", the PDF path
        /// for "Android Print Service", or null for any other service or a null warranty.
        /// </summary>
        public static async System.Threading.Tasks.Task<string> InitPrintImageForWarranty(Models.Warranty warranty, List<Models.WarrantyDetail> warrantyDetails)
        {
            // A null warranty returns before any static field is assigned, so the fields still
            // hold whatever the previous print left in them.
            if (warranty == null)
            {
                return null;
            }

            // Every builder below reads these fields instead of taking arguments, so they must be
            // assigned before InitializePDFViewForWarranty runs.
            Warranty = warranty;
            WarrantyDetailList = warrantyDetails;
            Current_PrintType = PrintType.Warranty;

            // The city is fetched only when the customer has a city id. Otherwise it is reset to
            // null, so a city left in the static field by an earlier print cannot appear on this
            // one.
            if (Warranty.sale_customer != null && Warranty.sale_customer.cityid.HasValue)
            {
                SaleCustomer_City = await Globals.ObjectDataManager.GetCity(Warranty.sale_customer.cityid.Value);
            }
            else
            {
                SaleCustomer_City = null;
            }

            // This is called before any content is built, because the builders size their columns
            // and fonts from PaperWidth, ActualWidth and the pdfFont fields.
            SetPaperWidthAndFontSize();

            string printLocalPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // The file names are fixed, so each print overwrites the previous warranty.pdf and
            // warranty.png in the same folder.
            string pdfPath = Path.Combine(printLocalPath, "warranty.pdf");
            string imgPath = Path.Combine(printLocalPath, "warranty.png");

            // The document is also kept in the static warrantyPdf field. A null result means
            // paper_size matched none of the supported sizes, and in that case no file is written.
            warrantyPdf = InitializePDFViewForWarranty();
            if (warrantyPdf == null)
            {
                return null;
            }

            //save pdf to local file
            locker.EnterWriteLock();
            // FileMode.Create truncates any existing warranty.pdf. The write lock taken just above
            // is released separately inside each branch below.
            var fStream = File.Open(pdfPath, FileMode.Create);
            warrantyPdf.Save(fStream);
            fStream.Flush();
            fStream.Close();

            // The printing_service value is compared exactly and case-sensitively. Any other
            // value, including null, falls through to the last branch.
            if (Globals.Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                // render pdf page and save to image file
                var pdfStream = File.OpenRead(pdfPath);
                // The lock is released only after PdfToImage has finished reading the PDF and
                // writing the PNG; the read stream is closed afterwards.
                await PdfToImage(pdfStream, imgPath);
                locker.ExitWriteLock();
                pdfStream.Flush();
                pdfStream.Close();

                //save pdf to local pdf folder
                var pdfStreamPrint = File.OpenRead(pdfPath);
                // The copy is named from the id, so warrantyid 57 is saved as "57.pdf" in the
                // folder that GetFolderNameByFileExtension returns for that name. The caller still
                // receives the PNG path.
                Globals.Functions.SaveFileToLocal(Globals.Functions.GetFolderNameByFileExtension(Warranty.warrantyid + ".pdf"), Warranty.warrantyid + ".pdf", pdfStreamPrint, false, false);

                //return image path
                return imgPath;
            }
            else if (Globals.Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                //save pdf to local pdf folder
                var pdfStreamPrint = File.OpenRead(pdfPath);
                // In this branch the lock is released after the copy, and the caller gets the path
                // of warranty.pdf, not the path of the copy.
                Globals.Functions.SaveFileToLocal(Globals.Functions.GetFolderNameByFileExtension(Warranty.warrantyid + ".pdf"), Warranty.warrantyid + ".pdf", pdfStreamPrint, false, false);
                locker.ExitWriteLock();
                return pdfPath;
            }
            else
            {
                // For any other service the PDF has still been written to disk, but the caller
                // gets null.
                locker.ExitWriteLock();
                return null;
            }

        }

        /// <summary>
        /// Chooses a layout from paper_size: a paged A4/A5 document, a single-page slip for "100
        /// mm", "80 mm" or "58 mm", or null for any other value. The static fields and widths set
        /// by InitPrintImageForWarranty must already be in place.
        /// </summary>
        private static PdfFlowDocument InitializePDFViewForWarranty()
        {
            PdfFlowDocumentDefaults flowDocumentDefaults = GetPdfFlowDocumentDefaults();

            // All parts are built and measured before the document exists, because the footer
            // height has to be known before the document is created.
            if (Globals.Variables.PrinterSettings.paper_size == "A5" || Globals.Variables.PrinterSettings.paper_size == "A4")
            {
                PdfFlowContent printHeaderContent = BuildPrintHeaderForA4A5();
                PdfFlowContent warrantyBodyHeaderContent = BuildWarrantyBodyHeaderForA4A5Print();
                PdfFlowContent itemsContent = BuildWarrantyBodyForA4A5Print();
                PdfFlowContent signImgContent = BuildSignImageContentForA4A5("cus_" + Warranty.warrantyid + ".png", Warranty.warrantyid + ".png");
                PdfFlowContent footerContent = BuildFooterForA4A5();
                //MainFooterMinRowHeight
                flowDocumentDefaults.PageDefaults.Margins.Bottom = flowDocumentDefaults.PageDefaults.Margins.Bottom + MainFooterMinRowHeight;

                // This chained assignment gives the page height and the global PrintImageHeight
                // the same paper height.
                flowDocumentDefaults.PageDefaults.Height = Globals.Variables.PrintImageHeight = Globals.Functions.GetPaperHeightByPrintPaperSize();
                // The print header is dropped only when both conditions hold: the Android service
                // is selected and top_margin is positive. The same flag removes the header from
                // the height sum below and from the document further down.
                bool IsAndroidPrintingService = Globals.Variables.PrinterSettings.printing_service == "Android Print Service" && Globals.Variables.PrinterSettings.top_margin > 0;

                // The sign image can be null, in which case it counts as 0. For example, a 60-unit
                // sign image plus a 40-unit footer gives a last-page footer height of 100.
                double lastpageFooterHeight = ((signImgContent == null ? 0 : signImgContent.GetContentHeight(PaperWidth)) + footerContent.GetContentHeight(PaperWidth));
                // The body height passed in is the header (when it is kept) plus the info block
                // plus the items, all measured at PaperWidth, together with both page margins. The
                // method's FooterHeight result is read on the next step.
                CalculatePageCountAndFooterHeight((IsAndroidPrintingService ? 0 : printHeaderContent.GetContentHeight(PaperWidth)) + warrantyBodyHeaderContent.GetContentHeight(PaperWidth) + itemsContent.GetContentHeight(PaperWidth),
                    lastpageFooterHeight, flowDocumentDefaults.PageDefaults.Margins.Top, flowDocumentDefaults.PageDefaults.Margins.Bottom);

                // The sign image and footer are wrapped into one block of height FooterHeight,
                // which is added after the items so it closes the last page.
                PdfFlowContent mainFooterContent = BuildPrintFooterForA4A5(FooterHeight, signImgContent, footerContent);

                PdfFlowDocument pdf = new PdfFlowDocument(flowDocumentDefaults);
                pdf.Language = "en-US";
                pdf.XmpMetadata = new PdfXmpMetadata();

                // The handler is attached before any AddContent call, so it also runs for the
                // first page that the content creates.
                pdf.PageCreated += FlowDocument_PageCreated;
                // The main footer is built against the document itself, before any body content is
                // added.
                BuildMainPrintFooterForA4A5(pdf);
                if (!IsAndroidPrintingService)
                {
                    pdf.AddContent(printHeaderContent);
                }

                pdf.AddContent(warrantyBodyHeaderContent);
                pdf.AddContent(itemsContent);
                pdf.AddContent(mainFooterContent);
                return pdf;
            }
            else if (Globals.Variables.PrinterSettings.paper_size == "100 mm" || Globals.Variables.PrinterSettings.paper_size == "80 mm" ||
                Globals.Variables.PrinterSettings.paper_size == "58 mm")
            {
                // The slip layout has no paging. All four parts are stacked onto one page whose
                // height is computed from those same parts.
                PdfFlowContent printHeaderContent = BuildPrintHeader();
                PdfFlowContent warrantyBodyHeaderContent = BuildWarrantyBodyHeader();
                PdfFlowContent itemsContent = BuildWarrantyBody();
                PdfFlowContent footerContent = BuildWarrantyFooter();

                // The slip height is the sum of the measured parts plus 35. For example, 120 + 200
                // + 300 + 150 + 35 gives a single page 805 units tall, and PrintImageHeight
                // records the same value.
                Globals.Variables.PrintImageHeight = printHeaderContent.GetContentHeight(PaperWidth) + warrantyBodyHeaderContent.GetContentHeight(PaperWidth) + itemsContent.GetContentHeight(PaperWidth) + footerContent.GetContentHeight(PaperWidth) + 35;
                flowDocumentDefaults.PageDefaults.Height = Globals.Variables.PrintImageHeight;
                PdfFlowDocument pdf = new PdfFlowDocument(flowDocumentDefaults);
                pdf.Language = "en-US";
                pdf.XmpMetadata = new PdfXmpMetadata();
                pdf.AddContent(printHeaderContent);
                pdf.AddContent(warrantyBodyHeaderContent);
                pdf.AddContent(itemsContent);
                pdf.AddContent(footerContent);
                return pdf;
            }
            else
            {
                // Any other paper size produces no document, and the caller then writes nothing.
                return null;
            }
        }

        /// <summary>
        /// Builds the label/value table for slip prints. The label column is fixed per roll width
        /// and the value column takes the remainder of ActualWidth.
        /// </summary>
        private static PdfFlowContent BuildWarrantyBodyHeader()
        {
            PdfFlowTableContent warrantyBodyHeaderTable = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            // The label column is 10 units wider for non-English text. For example, an 80 mm roll
            // in English gives widths of 80 and ActualWidth − 80. Sizes not listed here leave
            // column 0 as the table created it.
            switch (Globals.Variables.PrinterSettings.paper_size)
            {
                case "80 mm":
                    warrantyBodyHeaderTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 80 : 90;
                    break;
                case "58 mm":
                    warrantyBodyHeaderTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 60 : 70;
                    break;
                case "100 mm":
                    warrantyBodyHeaderTable.Columns[0].Width = Globals.Variables.Language == Globals.Variables.Lang.English ? 100 : 110;
                    break;
                default:
                    break;
            }

            warrantyBodyHeaderTable.Columns[0].WidthIsRelativeToTable = false;
            warrantyBodyHeaderTable.Columns[1].Width = ActualWidth - warrantyBodyHeaderTable.Columns[0].Width;
            warrantyBodyHeaderTable.Columns[1].WidthIsRelativeToTable = false;

            // Both cells of the id row get the larger font and a 2-point top rule, which marks the
            // start of the header block.
            var headerRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.WarrantyId), Warranty.warranty_ref_id);
            for (int i = 0; i < headerRow.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = headerRow.Cells[i] as PdfFlowTableStringCell;
                cell.Font = pdfFontPlus1;
                PdfFlowContentBorders borders = new PdfFlowContentBorders
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };
                cell.Borders = borders;
            }

            // DateTimeFormat is used as a composite format string, with wdate as its only
            // argument.
            var dateRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Date), ConvertUniToZg(string.Format(Globals.Variables.DateTimeFormat, Warranty?.wdate)));
            SetPdfFontPlus1(dateRow);

            // Customer rows appear only when there is a customer. Address and mobile rows are
            // skipped when the value is blank or whitespace, and the city row appears only when
            // the lookup found a city.
            if (Warranty.sale_customer != null)
            {
                var customerRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Customer), ConvertUniToZg(Warranty.sale_customer.customer_ref_id + ", " + Warranty.sale_customer.name));
                SetPdfFontPlus1(customerRow);

                if (!string.IsNullOrWhiteSpace(Warranty.sale_customer.address))
                {
                    var addressRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(Warranty.sale_customer.address));
                    SetPdfFontPlus1(addressRow);
                }

                if (!string.IsNullOrWhiteSpace(Warranty.sale_customer.mobile))
                {
                    var mobileRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(Warranty.sale_customer.mobile));
                    SetPdfFontPlus1(mobileRow);
                }

                if (SaleCustomer_City != null)
                {
                    var cityRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.City), ConvertUniToZg(SaleCustomer_City.name));
                    SetPdfFontPlus1(cityRow);
                }
            }

            if (Warranty.sale_person != null)
            {
                var saleControlRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.SalePerson), ConvertUniToZg(Warranty.sale_person.name));
                SetPdfFontPlus1(saleControlRow);
            }

            if (Warranty.route != null)
            {
                var saleRouteRow = warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.SaleRoute), ConvertUniToZg(Warranty.route.name));
                SetPdfFontPlus1(saleRouteRow);
            }

            return warrantyBodyHeaderTable;
        }

        /// <summary>
        /// Builds the items grid for slip prints. The quantity column is fixed and right-aligned,
        /// and the item column takes the rest of ActualWidth.
        /// </summary>
        private static PdfFlowContent BuildWarrantyBody()
        {
            PdfFlowTableContent warrantyBodyTable = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            warrantyBodyTable.Columns[1].HorizontalAlign = PdfGraphicAlign.Far;
            warrantyBodyTable.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            // The quantity column is 120 for 100 mm, 100 for 80 mm, and 80 for anything else,
            // which covers 58 mm.
            warrantyBodyTable.Columns[1].Width = Globals.Variables.PrinterSettings.paper_size == "100 mm" ? 120 : Globals.Variables.PrinterSettings.paper_size == "80 mm" ? 100 : 80;
            warrantyBodyTable.Columns[1].WidthIsRelativeToTable = false;

            warrantyBodyTable.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTable.Columns[0].Width = ActualWidth - warrantyBodyTable.Columns[1].Width;
            warrantyBodyTable.Columns[0].WidthIsRelativeToTable = false;

            var headerRow = warrantyBodyTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.ItemName), ConvertUniToZg(Resources.AppResources.PrintQty));

            // The outer margins are set on the whole table, reached here through the header row.
            headerRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);
            for (int i = 0; i < headerRow.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = headerRow.Cells[i] as PdfFlowTableStringCell;
                if (cell != null)
                {
                    cell.Font = pdfFont;
                    cell.VerticalAlign = PdfGraphicAlign.Near;
                    cell.Multiline = true;
                    cell.ForceLongWordsWrap = true;
                    // The outer edges get 2-point pens and the inner edges 1-point pens, so the
                    // grid has a heavier frame. The first column's left edge and the last column's
                    // right edge are the outer edges.
                    cell.Borders = new PdfFlowContentBorders
                    {
                        Top = new PdfPen(PdfRgbColor.Black, 2),
                        Bottom = new PdfPen(PdfRgbColor.Black, 1),
                        Left = new PdfPen(PdfRgbColor.Black, (i == 0 ? 2 : 1)),
                        Right = new PdfPen(PdfRgbColor.Black, (i == headerRow.Cells.Count - 1 ? 2 : 1))
                    };

                    cell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            decimal totalQty = 0;

            if (WarrantyDetailList != null && WarrantyDetailList.Count > 0)
            {
                for (int i = 0; i < WarrantyDetailList.Count; i++)
                {
                    Models.WarrantyDetail warrantyDetail = WarrantyDetailList[i];
                    // Color and size are appended only when they are not blank. For example, item
                    // "Shirt" with color "Red" and an empty size gives "Shirt, Red".
                    string itemDetails = warrantyDetail.item_name + (string.IsNullOrWhiteSpace(warrantyDetail.color) ? "" : ", " + warrantyDetail.color)
                        + (string.IsNullOrWhiteSpace(warrantyDetail.size) ? "" : ", " + warrantyDetail.size);

                    // The item text goes through ConvertUniToZg, while the quantity is only
                    // formatted with QtDecFormat.
                    var itemRow = warrantyBodyTable.Rows.AddRowWithCells(ConvertUniToZg(itemDetails), string.Format(Globals.Options.options.QtDecFormat, warrantyDetail.qty));
                    for (int j = 0; j < itemRow.Cells.Count; j++)
                    {
                        PdfFlowTableStringCell cell = itemRow.Cells[j] as PdfFlowTableStringCell;
                        if (cell != null)
                        {
                            cell.Font = pdfFont;
                            cell.VerticalAlign = PdfGraphicAlign.Near;
                            cell.Multiline = true;
                            cell.ForceLongWordsWrap = true;
                            cell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 3);
                            cell.Borders = new PdfFlowContentBorders
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, (j == 0 ? 2 : 1)),
                                Right = new PdfPen(PdfRgbColor.Black, (j == itemRow.Cells.Count - 1 ? 2 : 1)),
                                Bottom = new PdfPen(PdfRgbColor.Black, 1)
                            };
                        }

                    }

                    // The total is summed as a decimal over every listed detail, in the same loop
                    // that builds its row.
                    totalQty += warrantyDetail.qty;
                }
            }

            // The total row is always added. With a null or empty detail list it shows 0 in
            // QtDecFormat. It has no borders, so it sits below the framed grid.
            var totalRow = warrantyBodyTable.Rows.AddRowWithCells(" ", string.Format(Globals.Options.options.QtDecFormat, totalQty));

            for (int i = 0; i < totalRow.Cells.Count; i++)
            {
                ((totalRow.Cells[i] as PdfFlowTableStringCell)).Font = pdfFont;
            }

            return warrantyBodyTable;
        }

        /// <summary>
        /// Builds the slip footer: QR code, signature image and the print footer. The QR column
        /// width comes from GetQrcodeWithByPaperSize, and the signature image is sized to the
        /// remaining column.
        /// </summary>
        private static PdfFlowContent BuildWarrantyFooter()
        {
            PdfFlowTableContent warrantyFooterTable = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize(),
                InnerMargins = new PdfFlowContentMargins(0, 0, 10, 0)
            };

            warrantyFooterTable.Columns[0].Width = GetQrcodeWithByPaperSize();
            warrantyFooterTable.Columns[0].WidthIsRelativeToTable = false;
            warrantyFooterTable.Columns[1].Width = ActualWidth - warrantyFooterTable.Columns[0].Width;
            warrantyFooterTable.Columns[1].WidthIsRelativeToTable = false;

            warrantyFooterTable.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyFooterTable.Columns[0].VerticalAlign = PdfGraphicAlign.Center;

            warrantyFooterTable.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyFooterTable.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            var qrcodeImage = BuildQrCodeImageContent();
            var footerContent = BuildPrintFooterForSlip();
            var signImg = BuildSignImageContentForSlip("cus_" + Warranty.warrantyid + ".png", Warranty.warrantyid + ".png", warrantyFooterTable.Columns[1].Width);

            // Without a signature, the QR code alone spans both columns, if it exists. On 58 mm
            // paper, the QR code and the signature are stacked in separate spanning rows. On wider
            // paper they sit side by side, or the signature spans alone when there is no QR code.
            if (signImg == null)
            {
                if (qrcodeImage != null)
                {
                    var row = warrantyFooterTable.Rows.AddRowWithCells(qrcodeImage);
                    row.Cells[0].ColSpan = 2;
                }
            }
            else
            {
                if (Globals.Variables.PrinterSettings.paper_size == "58 mm")
                {

                    if (qrcodeImage != null)
                    {
                        var qrCodeRow = warrantyFooterTable.Rows.AddRowWithCells(qrcodeImage);
                        qrCodeRow.Cells[0].ColSpan = 2;
                    }
                    var signRow = warrantyFooterTable.Rows.AddRowWithCells(signImg);
                    signRow.Cells[0].ColSpan = 2;
                }
                else
                {
                    if (qrcodeImage != null)
                    {
                        warrantyFooterTable.Rows.AddRowWithCells(qrcodeImage, signImg);
                    }
                    else
                    {
                        var signRow = warrantyFooterTable.Rows.AddRowWithCells(signImg);
                        signRow.Cells[0].ColSpan = 2;

                    }
                }
            }

            // The print footer row is always added last and spans both columns, whatever rows came
            // before it.
            var materialPartnerRow = warrantyFooterTable.Rows.AddRowWithCells(footerContent);
            materialPartnerRow.Cells[0].ColSpan = 2;

            return warrantyFooterTable;
        }

        #endregion

        #region create warranty print for A4/A5

        /// <summary>
        /// Builds the A4/A5 body header: a title row spanning the full width, then the info table
        /// beside a QR column whose width comes from GetQrcodeWithByPaperSize.
        /// </summary>
        private static PdfFlowContent BuildWarrantyBodyHeaderForA4A5Print()
        {
            PdfFlowTableContent warrantyBodyTable = new PdfFlowTableContent(2);
            warrantyBodyTable.Columns[1].Width = GetQrcodeWithByPaperSize();
            warrantyBodyTable.Columns[1].WidthIsRelativeToTable = false;

            warrantyBodyTable.Columns[0].Width = ActualWidth - warrantyBodyTable.Columns[1].Width;
            warrantyBodyTable.Columns[0].WidthIsRelativeToTable = false;

            PdfFlowContent pdfFlowTitleContent = BuildTitleHeaderForA4A5(Resources.AppResources.Warranty);
            PdfFlowContent qrCodeContent = BuildQrCodeImageContent();
            // The info table is sized to column 0 only, leaving space for the QR code in column 1.
            var receiptNoContentTable = BuildWarrantyInfoHeaderForA4A5Print(warrantyBodyTable.Columns[0].Width);

            // The second cell is a single-space placeholder, because the title cell spans both
            // columns.
            warrantyBodyTable.Rows.AddRowWithCells(pdfFlowTitleContent, " ").Cells[0].ColSpan = 2;
            if (qrCodeContent != null)
            {
                warrantyBodyTable.Rows.AddRowWithCells(receiptNoContentTable, qrCodeContent);
            }
            else
            {
                // Without a QR code, the info table spans both columns, but its own column widths
                // were still computed from column 0's width.
                warrantyBodyTable.Rows.AddRowWithCells(receiptNoContentTable, " ").Cells[0].ColSpan = 2;
            }

            return warrantyBodyTable;
        }

        /// <summary>
        /// Four columns hold two label/value pairs per row. Each label column gives up width to its
        /// value column. For example, an actualWidth of 400 gives widths of 50, 150, 70 and 130,
        /// which still add up to 400.
        /// </summary>
        private static PdfFlowContent BuildWarrantyInfoHeaderForA4A5Print(double actualWidth)
        {
            PdfFlowTableContent warrantyBodyHeaderTable = new PdfFlowTableContent(4)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            warrantyBodyHeaderTable.Columns[0].Width = (actualWidth / 4) - 50;
            warrantyBodyHeaderTable.Columns[0].WidthIsRelativeToTable = false;
            warrantyBodyHeaderTable.Columns[1].Width = (actualWidth / 4) + 50;
            warrantyBodyHeaderTable.Columns[1].WidthIsRelativeToTable = false;
            warrantyBodyHeaderTable.Columns[2].Width = (actualWidth / 4) - 30;
            warrantyBodyHeaderTable.Columns[2].WidthIsRelativeToTable = false;
            warrantyBodyHeaderTable.Columns[3].Width = (actualWidth / 4) + 30;
            warrantyBodyHeaderTable.Columns[3].WidthIsRelativeToTable = false;

            // Unlike the slip header, all four rows are always emitted. Missing data leaves an
            // empty value, so a warranty with no customer shows ": , " in the customer cell.
            SetPdfFontPlus1(warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.WarrantyId), ConvertUniToZg(": " + Warranty.warranty_ref_id),
                ConvertUniToZg(Resources.AppResources.Date), ": " + ConvertUniToZg(string.Format(Globals.Variables.DateTimeFormat, Warranty.wdate))));

            SetPdfFontPlus1(warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Customer), ConvertUniToZg(": " + Warranty.sale_customer?.customer_ref_id + ", " + Warranty.sale_customer?.name),
                ConvertUniToZg(Resources.AppResources.SalePerson), ConvertUniToZg(": " + Warranty.sale_person?.name)));

            SetPdfFontPlus1(warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Address), ConvertUniToZg(": " + Warranty.sale_customer?.address),
                ConvertUniToZg(Resources.AppResources.SaleRoute), ConvertUniToZg(": " + Warranty.route?.name)));

            SetPdfFontPlus1(warrantyBodyHeaderTable.Rows.AddRowWithCells(ConvertUniToZg(Resources.AppResources.Phone), ConvertUniToZg(": " + Warranty.sale_customer?.mobile),
                ConvertUniToZg(Resources.AppResources.City), ConvertUniToZg(": " + SaleCustomer_City?.name)));

            return warrantyBodyHeaderTable;
        }

        #endregion
    }
}
