/*
 * Lays out a warehouse transfer as a PDF, either as A4/A5 pages or as one long page for 100, 80 or
 * 58 mm roll paper, then writes it under local application data and returns a path for printing.
 * InitPrintImageForWarehouseTransfer stores its arguments in shared static fields, and only then
 * builds the document, because every section builder reads those fields instead of taking
 * parameters. GetWarehouseTransferType turns the transfer's sttype, and for type "A" the current
 * user's default warehouse, into a category. The label helpers and the roll-paper body choice
 * depend on that category. BuildTaskBodyForA4A5Print fills a similar label/value table from the
 * static TaskInfo.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Messaging;
using Xfinium.Pdf;
using Xfinium.Pdf.FlowDocument;
using Xfinium.Pdf.Graphics;
using static RalriVio.Globals.Variables;
using Xamarin.CommunityToolkit.UI.Views;
using Microsoft.AspNetCore.SignalR.Client;

namespace RalriVio.Helpers
{
    public partial class PdfHelper
    {
        /// <summary>
        /// Builds a four-column table of label/value pairs from the static TaskInfo, four rows in
        /// all, each holding two pairs, with every row set one font step larger.
        /// </summary>
        private static PdfFlowContent BuildTaskBodyForA4A5Print()
        {
            PdfFlowTableContent tbl = new PdfFlowTableContent(4)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            // Each column starts at a quarter of ActualWidth, with label columns 50 narrower and
            // value columns 50 wider, so the total is still ActualWidth. For example, 500 gives
            // 75, 175, 75 and 175. Turning off relative width makes these absolute sizes.
            tbl.Columns[0].Width = ActualWidth / 4d - 50;
            tbl.Columns[0].WidthIsRelativeToTable = false;
            tbl.Columns[1].Width = ActualWidth / 4d + 50;
            tbl.Columns[1].WidthIsRelativeToTable = false;
            tbl.Columns[2].Width = ActualWidth / 4d - 50;
            tbl.Columns[2].WidthIsRelativeToTable = false;
            tbl.Columns[3].Width = ActualWidth / 4d + 50;
            tbl.Columns[3].WidthIsRelativeToTable = false;

            // When sale_customer is null, the customer cell keeps this empty string. When the
            // customer object exists but customerid is null, it shows "-".
            string customerValue = "";

            if (TaskInfo.sale_customer != null)
            {
                if (TaskInfo.customerid == null)
                {
                    customerValue = "-";
                }
                else
                {
                    customerValue = TaskInfo.sale_customer.customer_ref_id + ", " + TaskInfo.sale_customer.name;
                }
            }

            SetPdfFontPlus1(tbl.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Id), ConvertUniToZg(": " + TaskInfo.manualid),
                ConvertUniToZg(AppResources.Customer), ": " + ConvertUniToZg(customerValue)
            ));

            SetPdfFontPlus1(tbl.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Description), ConvertUniToZg(": " + TaskInfo.description),
                ConvertUniToZg(AppResources.AppointmentDate), ": " + ConvertUniToZg(string.Format(Variables.DateTimeFormat, TaskInfo.schedule_date))
            ));

            // If assign_user is null, both null-conditional parts are empty and the cell reads ":
            // , ".
            SetPdfFontPlus1(tbl.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.AssignTo), ConvertUniToZg(": " + TaskInfo.assign_user?.userid + ", " + TaskInfo.assign_user?.username),
                ConvertUniToZg(AppResources.Remark), ConvertUniToZg(": " + TaskInfo.note)
            ));


            // The status name is looked up by id in variables._task_status. If no entry matches,
            // status is null and the cell shows only ": ".
            IDAndNameString status = variables._task_status.FirstOrDefault(d => d.id == TaskInfo.status);

            // Single spaces keep the fourth row at four cells when there is no reference. The
            // reference appears only when ref_id is set and ref_type is not blank, and its value
            // comes from VoucherRefId.
            string refIdLabel = " ";
            string refIdValue = " ";

            if (TaskInfo.ref_id != null && !string.IsNullOrWhiteSpace(TaskInfo.ref_type))
            {
                refIdLabel = ConvertUniToZg(AppResources.RefID);
                refIdValue = ConvertUniToZg(VoucherRefId);
            }

            SetPdfFontPlus1(tbl.Rows.AddRowWithCells(
                ConvertUniToZg(AppResources.Status), ConvertUniToZg(": " + status?.name),
                refIdLabel, refIdValue
            ));

            return tbl;
        }

        /// <summary>
        /// Returns null for a null transfer, for a paper size with no layout, or for an
        /// unrecognised printing service. Otherwise it returns the PNG path or the PDF path,
        /// depending on the service.
        /// </summary>
        public static async Task<string> InitPrintImageForWarehouseTransfer(WarehouseTransfer warehouseTransfer, WarehouseTransferDetail[] warehouseTransferDetails, List<StockAdjustment> stockAdjustments)
        {
            if (warehouseTransfer == null)
            {
                return null;
            }

            // These static assignments must come before InitializeWarehouseTransferPDFView,
            // because the builders it calls read WarehouseTransfer and SaleCustomer_City rather
            // than taking arguments.
            WarehouseTransfer = warehouseTransfer;
            StockAdjustmentList = stockAdjustments;
            WarehouseTransferList = warehouseTransferDetails;

            Current_PrintType = PrintType.WarehouseTransfer;

            // The city is fetched only when the customer and its cityid both exist. In every other
            // case the field is reset to null, so a city from an earlier call cannot reach the
            // City row of the header.
            if (WarehouseTransfer.sale_customer != null)
            {
                if (WarehouseTransfer.sale_customer.cityid != null)
                {
                    SaleCustomer_City = await ObjectDataManager.GetCity((Guid)WarehouseTransfer.sale_customer.cityid);
                }
                else
                {
                    SaleCustomer_City = null;
                }
            }
            else
            {
                SaleCustomer_City = null;
            }

            // Runs before any content is built, so the sizing it sets is in place when the
            // builders measure content.
            SetPaperWidthAndFontSize();

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // The file names are fixed, and FileMode.Create truncates an existing file, so each
            // call overwrites the previous print's PDF.
            string pdfPath = Path.Combine(folder, "warehousetransfer.pdf");
            string imgPath = Path.Combine(folder, "warehousetransfer.png");

            // A null result here comes from an unsupported paper_size, and it returns before the
            // lock is taken.
            warehouseTransferPdf = InitializeWarehouseTransferPDFView();
            if (warehouseTransferPdf == null)
            {
                return null;
            }

            // The write lock is taken before the PDF file is created and is held until the file
            // has been read back; each printing-service branch releases it itself. When the
            // service is neither known one, it is released before the method returns null.
            locker.EnterWriteLock();

            var pdfStreamToSave = File.Open(pdfPath, FileMode.Create);

            warehouseTransferPdf.Save(pdfStreamToSave);

            pdfStreamToSave.Flush();
            pdfStreamToSave.Close();

            // In the image branch, the saved PDF is converted to a PNG at imgPath while the lock
            // is held. A copy of the PDF is then stored, and the image path is returned.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                var pdfStream = File.OpenRead(pdfPath);

                await PdfToImage(pdfStream, imgPath);

                locker.ExitWriteLock();

                pdfStream.Flush();
                pdfStream.Close();

                // The PDF is reopened because the first stream was closed. The copy is named after
                // stocktransferid, and its folder is chosen from the ".pdf" extension.
                var pdfStream2 = File.OpenRead(pdfPath);
                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(WarehouseTransfer.stocktransferid.ToString() + ".pdf"),
                    WarehouseTransfer.stocktransferid.ToString() + ".pdf", pdfStream2, false, false);

                return imgPath;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // In the Android branch, no image is produced. Only the PDF copy is stored, and
                // the PDF path itself is returned.
                var pdfStream = File.OpenRead(pdfPath);

                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(WarehouseTransfer.stocktransferid.ToString() + ".pdf"),
                    WarehouseTransfer.stocktransferid.ToString() + ".pdf", pdfStream, false, false);

                locker.ExitWriteLock();

                return pdfPath;
            }
            locker.ExitWriteLock();
            return null;
        }

        /// <summary>
        /// Chooses the layout from paper_size. A4 and A5 get paged content with a computed footer,
        /// the three roll widths get a single page sized to fit, and any other value yields null.
        /// </summary>
        private static PdfFlowDocument InitializeWarehouseTransferPDFView()
        {
            PdfFlowDocumentDefaults pdfDefaults = GetPdfFlowDocumentDefaults();

            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                PdfFlowContent printHeaderContent = BuildPrintHeaderForA4A5();
                PdfFlowContent warehouseTransferBodyHeaderContent = BuildWarehouseTransferBodyHeaderForA4A5Print();
                PdfFlowContent warehouseTransferBodyContent = BuildWarehouseTransferBodyForA4A5Print();
                // The sign image names are built from the transfer id. The result may be null,
                // which the height sum below treats as zero.
                PdfFlowContent saleSignImageContent = BuildSignImageContentForA4A5("scheck_i_" + WarehouseTransfer.stocktransferid.ToString() + ".png", "scheck_r_" + WarehouseTransfer.stocktransferid.ToString() + ".png");
                PdfFlowContent footerContent = BuildFooterForA4A5();

                // Extends the bottom margin by MainFooterMinRowHeight, so content flowed onto each
                // page stops that much higher.
                pdfDefaults.PageDefaults.Margins.Bottom = pdfDefaults.PageDefaults.Margins.Bottom + MainFooterMinRowHeight;

                pdfDefaults.PageDefaults.Height = PrintImageHeight = Functions.GetPaperHeightByPrintPaperSize();

                // When the Android service is used with a positive top margin, the print header is
                // left out. It is dropped both from the height measured below and from the
                // document.
                var androidPrint = (Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0);

                // The footer height is the sign image height, or 0 when there is no image, plus
                // the footer content height, both measured at PaperWidth.
                double totalFooterContentHeight = 
                    (saleSignImageContent == null ? 0 : saleSignImageContent.GetContentHeight(PaperWidth)) +
                    footerContent.GetContentHeight(PaperWidth);

                // Gets the body height (header included unless androidPrint), the footer height
                // and both margins. FooterHeight, passed on the next line, is read only after this
                // call.
                CalculatePageCountAndFooterHeight(
                    (androidPrint ? 0 : printHeaderContent.GetContentHeight(PaperWidth)) +
                    warehouseTransferBodyHeaderContent.GetContentHeight(PaperWidth) +
                    warehouseTransferBodyContent.GetContentHeight(PaperWidth),
                    totalFooterContentHeight,
                    pdfDefaults.PageDefaults.Margins.Top,
                    pdfDefaults.PageDefaults.Margins.Bottom
                    );

                PdfFlowContent printFooterContent = BuildPrintFooterForA4A5(FooterHeight, saleSignImageContent, footerContent);

                PdfFlowDocument flowDoc = new PdfFlowDocument(pdfDefaults)
                {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };

                // The page-created handler and the main footer are attached before any content is
                // added.
                flowDoc.PageCreated += FlowDocument_PageCreated;

                BuildMainPrintFooterForA4A5(flowDoc);

                if (!androidPrint) flowDoc.AddContent(printHeaderContent);

                flowDoc.AddContent(warehouseTransferBodyHeaderContent);
                flowDoc.AddContent(warehouseTransferBodyContent);

                // The print footer is added last, after the body.
                flowDoc.AddContent(printFooterContent);

                return flowDoc;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "58 mm")
            {
                // Roll paper has no fixed page height, so it is set further down from the measured
                // heights of these sections.
                PdfFlowContent printHeaderContent = BuildPrintHeader();
                PdfFlowContent transferNoHeaderContent = BuildTransferNoHeader();
                PdfFlowContent warehouseTransferBodyHeaderContent = BuildWarehouseTransferBodyHeader();
                PdfFlowContent warehouseTransferFooterContent = BuildWarehouseTransferFooter();
                PdfFlowContent warehouseTransferBodyContent = BuildWarehouseTransferBody();

                // For an incoming transfer, the general body built just above is replaced by the
                // incoming-specific body.
                if (GetWarehouseTransferType() == "in")
                {
                    warehouseTransferBodyContent = BuildWarehouseTransferInBody();
                }

                // The page height is the sum of the section heights plus 35. For example, heights
                // of 120, 30, 90, 200 and 60 give 535.
                PrintImageHeight =
                    printHeaderContent.GetContentHeight(PaperWidth) +
                    transferNoHeaderContent.GetContentHeight(PaperWidth) +
                    warehouseTransferBodyHeaderContent.GetContentHeight(PaperWidth) +
                    warehouseTransferBodyContent.GetContentHeight(PaperWidth) +
                    warehouseTransferFooterContent.GetContentHeight(PaperWidth) + 35; // 35 is for printing footer

                pdfDefaults.PageDefaults.Height = PrintImageHeight;

                PdfFlowDocument flowDoc = new PdfFlowDocument(pdfDefaults)
                {
                    Language = "en-US",
                    XmpMetadata = new PdfXmpMetadata()
                };

                flowDoc.AddContent(printHeaderContent);
                flowDoc.AddContent(transferNoHeaderContent);
                flowDoc.AddContent(warehouseTransferBodyHeaderContent);
                flowDoc.AddContent(warehouseTransferBodyContent);
                flowDoc.AddContent(warehouseTransferFooterContent);

                return flowDoc;
            }

            // Paper sizes other than the five handled give no document, and the caller then
            // returns null.
            return null;
        }

        /// <summary>
        /// For type "A", the direction is relative to the current user's default warehouse. The
        /// destination is checked first, so a transfer whose two warehouses both equal the default
        /// counts as "in". Types "B" and "D" map to "sdo" and "sdr", and anything else gives "".
        /// </summary>
        private static string GetWarehouseTransferType()
        {
            if (WarehouseTransfer.sttype == "A")
            {
                if (WarehouseTransfer.to_warehouseid == CurrentUser.default_warehouseid)
                {
                    return "in";
                }
                else if (WarehouseTransfer.from_warehouseid == CurrentUser.default_warehouseid)
                {
                    return "out";
                }
                else
                {
                    return "";
                }
            }
            else if (WarehouseTransfer.sttype == "B")
            {
                return "sdo";
            }
            else if (WarehouseTransfer.sttype == "D")
            {
                return "sdr";
            }

            return "";

        }
        /// <summary>
        /// Maps the transfer category to its number label. An empty category gives an empty label.
        /// </summary>
        private static string GetWarehouseTransferNoLabelByType()
        {
            string type = GetWarehouseTransferType();

            if (type == "in")
            {
                return AppResources.WarehouseInNo;
            }

            if (type == "out")
            {
                return AppResources.WarehouseOutNo;
            }

            if (type == "sdo")
            {
                return AppResources.DeliveryNo;
            }

            if (type == "sdr")
            {
                return AppResources.DeliveryReturnNo;
            }

            return "";
        }

        /// <summary>
        /// Uses the delivery date labels for "sdo" and "sdr", and TransferDate for every other
        /// category, including an empty one.
        /// </summary>
        private static string GetWarehouseTransferDateLabelByType()
        {
            string type = GetWarehouseTransferType();

            if (type == "in" || type == "out")
            {
                return AppResources.TransferDate;
            }

            if (type == "sdo")
            {
                return AppResources.DeliveryDate;
            }

            if (type == "sdr")
            {
                return AppResources.DeliveryReturnDate;
            }

            return AppResources.TransferDate;
        }

        /// <summary>
        /// Builds the two-column row holding the transfer number. The label column width depends on
        /// paper width and language, and the value column gets the rest of ActualWidth. For
        /// example, 80 mm in English gives 130 and ActualWidth − 130.
        /// </summary>
        private static PdfFlowContent BuildTransferNoHeader()
        {
            PdfFlowTableContent tbl = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 150;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 180;
                    }

                    break;

                case "80 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 130;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 160;
                    }

                    break;

                case "58 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 110;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 120;
                    }

                    break;
            }

            tbl.Columns[0].WidthIsRelativeToTable = false;
            tbl.Columns[1].Width = ActualWidth - tbl.Columns[0].Width;
            tbl.Columns[1].WidthIsRelativeToTable = false;

            // Only the label goes through ConvertUniToZg. The stocktransfer_ref_id value is placed
            // as it is.
            PdfFlowTableRow r1 = tbl.Rows.AddRowWithCells(ConvertUniToZg(GetWarehouseTransferNoLabelByType()), WarehouseTransfer.stocktransfer_ref_id);

            // Each cell gets the larger font and a 2-point black top border, which draws a rule
            // above the number row.
            for (int i = 0; i < r1.Cells.Count; i++)
            {
                PdfFlowTableStringCell cell = r1.Cells[i] as PdfFlowTableStringCell;
                cell.Font = pdfFontPlus1;

                PdfFlowContentBorders borders = new PdfFlowContentBorders
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2)
                };

                cell.Borders = borders;
            }

            return tbl;
        }

        /// <summary>
        /// Builds the two-column details table for roll paper. The party and warehouse rows depend
        /// on sttype, and date, remark and vehicle rows follow.
        /// </summary>
        private static PdfFlowContent BuildWarehouseTransferBodyHeader()
        {
            PdfFlowTableContent tbl = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };

            // Label column widths here are narrower than in the number header, by paper width and
            // language. For example, 58 mm gives 70 in English and 80 otherwise.
            switch (Variables.PrinterSettings.paper_size)
            {
                case "100 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 100;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 110;
                    }

                    break;

                case "80 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 80;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 100;
                    }

                    break;

                case "58 mm":

                    if (Variables.Language == Lang.English)
                    {
                        tbl.Columns[0].Width = 70;
                    }
                    else
                    {
                        tbl.Columns[0].Width = 80;
                    }

                    break;
            }


            tbl.Columns[0].WidthIsRelativeToTable = false;
            tbl.Columns[1].Width = ActualWidth - tbl.Columns[0].Width;
            tbl.Columns[1].WidthIsRelativeToTable = false;

            // For type "A", the destination and source warehouse rows are each added only when
            // that warehouse object is present, destination first.
            if (WarehouseTransfer.sttype == "A")
            {
                if (WarehouseTransfer.to_warehouse != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.WarehouseIn), ConvertUniToZg(WarehouseTransfer.to_warehouse.name)));
                }
                if (WarehouseTransfer.from_warehouse != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.WarehouseOut), ConvertUniToZg(WarehouseTransfer.from_warehouse.name)));
                }
            }
            else if (WarehouseTransfer.sttype == "B")
            {
                // For type "B", the customer row shows ref id and name. Address, phone and city
                // rows are added only when present, followed by the source warehouse.
                if (WarehouseTransfer.sale_customer != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Customer), ConvertUniToZg(WarehouseTransfer.sale_customer.customer_ref_id + ", " + WarehouseTransfer.sale_customer.name)));
                    
                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.sale_customer.address))
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Address), ConvertUniToZg(WarehouseTransfer.sale_customer.address)));
                    }

                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.sale_customer.mobile))
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Phone), ConvertUniToZg(WarehouseTransfer.sale_customer.mobile)));
                    }
                    
                    if (SaleCustomer_City != null)
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.City), ConvertUniToZg(SaleCustomer_City.name)));
                    }

                }
                if (WarehouseTransfer.from_warehouse != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.PrintFromWarehouse), ConvertUniToZg(WarehouseTransfer.from_warehouse.name)));
                }
            }
            else if (WarehouseTransfer.sttype == "D")
            {
                // For type "D", the customer row shows the name only. The optional contact rows
                // follow, and the destination warehouse is labelled WarehouseIn.
                if (WarehouseTransfer.sale_customer != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Customer), ConvertUniToZg(WarehouseTransfer.sale_customer.name)));
                    
                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.sale_customer.address))
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Address), ConvertUniToZg(WarehouseTransfer.sale_customer.address)));
                    }

                    if (!string.IsNullOrWhiteSpace(WarehouseTransfer.sale_customer.mobile))
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Phone), ConvertUniToZg(WarehouseTransfer.sale_customer.mobile)));
                    }

                    if (SaleCustomer_City != null)
                    {
                        SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.City), ConvertUniToZg(SaleCustomer_City.name)));
                    }
                }
                if (WarehouseTransfer.to_warehouse != null)
                {
                    SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.WarehouseIn), ConvertUniToZg(WarehouseTransfer.to_warehouse.name)));
                }
            }

            // The date row is always added, and its label follows the transfer category.
            SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(GetWarehouseTransferDateLabelByType()), ConvertUniToZg(string.Format(Variables.DateTimeFormat, WarehouseTransfer.stocktransferdate))));

            // Remark and vehicle number rows are added only when their text is not blank.
            if (!string.IsNullOrWhiteSpace(WarehouseTransfer.remark))
            {
                SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Remark), ConvertUniToZg(WarehouseTransfer.remark)));
            }

            if (!string.IsNullOrWhiteSpace(WarehouseTransfer.carno))
            {
                SetPdfFontPlus1(tbl.Rows.AddRowWithCells(ConvertUniToZg(AppResources.VehicleNo), ConvertUniToZg(WarehouseTransfer.carno)));
            }

            return tbl;
        }
    }
}
