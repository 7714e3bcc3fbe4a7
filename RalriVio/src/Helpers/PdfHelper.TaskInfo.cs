/*
 * Builds the printable task sheet as a PDF and, for one printing service, also a PNG. It also
 * holds a warranty-detail table builder for A4/A5 pages. InitPrintImageForTaskInfo is the entry
 * point. It stores the task, option strings and voucher reference in static members, applies paper
 * and font settings, then calls InitializePDFViewForTask. That method picks a paged A4/A5 layout
 * or a single-page slip layout and stacks the content blocks built by the other methods. The
 * builders take no parameters and read the shared static state, so it must be set before any of
 * them run. The finished PDF is written under a write lock and then either rendered to an image or
 * saved as a copy, depending on the printing service setting.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using System;
using System.IO;
using System.Linq;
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
        // สร้าง PdfFlowContent ที่ใช้สำหรับสร้างใบรับประกัน สำหรับเอกสาร A4 A5
        private static PdfFlowContent BuildWarrantyBodyForA4A5Print()
        {
            // Eight columns, matching the header labels below: list number, barcode, item name,
            // quantity, unit, returned mark, returned date and remark. Every width is absolute.
            // Column 2 (item name) is sized last and takes whatever width the other seven leave.
            PdfFlowTableContent warrantyBodyTableContent = new PdfFlowTableContent(8);
            warrantyBodyTableContent.Columns[0].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[0].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[0].Width = 30;
            warrantyBodyTableContent.Columns[0].WidthIsRelativeToTable = false;

            // The fixed first column is taken off and the rest is split into seven base shares.
            // Columns 1, 5, 6 and 7 are then sized from this share, with adjustments of -30, +25
            // and +15.
            double widthExceptFirstColumn = (ActualWidth - warrantyBodyTableContent.Columns[0].Width) / 7;
            warrantyBodyTableContent.Columns[1].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[1].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[1].Width = widthExceptFirstColumn;
            warrantyBodyTableContent.Columns[1].WidthIsRelativeToTable = false;

            warrantyBodyTableContent.Columns[3].HorizontalAlign = PdfGraphicAlign.Far;
            warrantyBodyTableContent.Columns[3].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[3].Width = 40;
            warrantyBodyTableContent.Columns[3].WidthIsRelativeToTable = false;

            warrantyBodyTableContent.Columns[4].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[4].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[4].Width = 50;
            warrantyBodyTableContent.Columns[4].WidthIsRelativeToTable = false;

            warrantyBodyTableContent.Columns[5].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[5].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[5].Width = widthExceptFirstColumn - 30;
            warrantyBodyTableContent.Columns[5].WidthIsRelativeToTable = false;

            warrantyBodyTableContent.Columns[6].HorizontalAlign = PdfGraphicAlign.Far;
            warrantyBodyTableContent.Columns[6].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[6].Width = widthExceptFirstColumn + 25;
            warrantyBodyTableContent.Columns[6].WidthIsRelativeToTable = false;

            warrantyBodyTableContent.Columns[7].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[7].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[7].Width = widthExceptFirstColumn + 15;
            warrantyBodyTableContent.Columns[7].WidthIsRelativeToTable = false;

            // Worked example for ActualWidth 590: the share is (590-30)/7 = 80. Columns 0, 1, 3,
            // 4, 5, 6 and 7 are 30, 80, 40, 50, 50, 105 and 95, which sum to 450. Column 2
            // therefore gets 590-450 = 140.
            double calculatedColumnWidths = warrantyBodyTableContent.Columns[0].Width +
                warrantyBodyTableContent.Columns[1].Width +
                warrantyBodyTableContent.Columns[3].Width +
                warrantyBodyTableContent.Columns[4].Width +
                warrantyBodyTableContent.Columns[5].Width +
                warrantyBodyTableContent.Columns[6].Width +
                warrantyBodyTableContent.Columns[7].Width;
            warrantyBodyTableContent.Columns[2].HorizontalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[2].VerticalAlign = PdfGraphicAlign.Center;
            warrantyBodyTableContent.Columns[2].Width = ActualWidth - calculatedColumnWidths;
            warrantyBodyTableContent.Columns[2].WidthIsRelativeToTable = false;

            PdfFlowTableRow warrantyBodyTableHeaderRow = warrantyBodyTableContent.Rows.AddRowWithCells(
                        ConvertUniToZg(AppResources.ListNo),
                        ConvertUniToZg(AppResources.Barcode),
                        ConvertUniToZg(AppResources.ItemName),
                        ConvertUniToZg(AppResources.PrintQty),
                        ConvertUniToZg(AppResources.Unit),
                        ConvertUniToZg(AppResources.Returned),
                        ConvertUniToZg(AppResources.ReturnedDate),
                        ConvertUniToZg(AppResources.Remark));

            // This sets the outer margins of the whole table, reached through the row's Table, not
            // of the header row alone.
            warrantyBodyTableHeaderRow.Table.OuterMargins = new PdfFlowContentMargins(0, 0, 8, 0);

            SetTableHeaderCell(warrantyBodyTableHeaderRow);

            // The sum of every detail's qty, printed in the quantity column of the closing total
            // row. With no details the total row is still added and shows zero in the quantity
            // format.
            decimal totalQty = 0;
            if (WarrantyDetailList != null && WarrantyDetailList.Count > 0)
            {
                for (int detailIndex = 0; detailIndex < WarrantyDetailList.Count; detailIndex++)
                {
                    var detail = WarrantyDetailList[detailIndex];

                    // Colour and size are appended only when not blank. For example, item "Shirt"
                    // with colour "Red" and a blank size gives "Shirt, Red".
                    string itemName = detail.item_name + (string.IsNullOrWhiteSpace(detail.color) ? "" : ", " + detail.color) + (string.IsNullOrWhiteSpace(detail.size) ? "" : ", " + detail.size);

                    var rowIndex = 1;

                    // The list number is the position of the first detail with the same
                    // warrantydetailid, plus one. Two details sharing an id would print the same
                    // number.
                    PdfFlowTableRow warrantyRow = warrantyBodyTableContent.Rows.AddRowWithCells(
                        (WarrantyDetailList.IndexOf(d => d.warrantydetailid == detail.warrantydetailid) + 1),
                        ConvertUniToZg(detail.item_code),
                        ConvertUniToZg(itemName),
                        string.Format(Options.options.QtDecFormat, detail.qty),
                        ConvertUniToZg(detail.item?.unit ?? ""),
                        ConvertUniToZg(detail.returned_cus ? "√" : ""),
                        string.Format(Variables.DateTimeFormat, detail.returned_cus_date),
                        ConvertUniToZg(detail.remark ?? "")
                    );

                    // Styles the main row of this detail: top-aligned wrapping text, plus top,
                    // left and right borders. The first cell's left border and the last cell's
                    // right border are 2 thick, so the table's outer edges look heavier. No bottom
                    // border is drawn here; it goes only on the last row of the detail's group.
                    for (int i = 0; i < warrantyRow.Cells.Count; i++)
                    {
                        var stringCell = warrantyRow.Cells[i] as PdfFlowTableStringCell;
                        if (stringCell != null)
                        {
                            stringCell.Font = pdfFont;
                            stringCell.VerticalAlign = PdfGraphicAlign.Near;
                            stringCell.Multiline = true;
                            stringCell.ForceLongWordsWrap = true;
                            stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 3, 0);
                            stringCell.Borders = new PdfFlowContentBorders
                            {
                                Top = new PdfPen(PdfRgbColor.Black, 1),
                                Left = new PdfPen(PdfRgbColor.Black, (i == 0 ? 2 : 1)),
                                Right = new PdfPen(PdfRgbColor.Black, (i == warrantyBodyTableHeaderRow.Cells.Count - 1 ? 2 : 1)),
                            };
                        }
                    }

                    // Tracks the final row of this detail's group. It moves to each continuation
                    // row as that row is added, so the closing bottom border lands under the whole
                    // group.
                    var lastWarrantyRow = warrantyRow;

                    if (detail.warranty_detail_product_codes != null && detail.warranty_detail_product_codes.Length > 0)
                    {
                        string productCodesString = "";
                        // Joins the product codes with ", ". The separator is added only once the
                        // accumulated text is non-blank, so codes "A" and "B" give "A, B".
                        for (int j = 0; j < detail.warranty_detail_product_codes.Length; j++)
                        {
                            productCodesString += (string.IsNullOrWhiteSpace(productCodesString) ? "" : ", ") + detail.warranty_detail_product_codes[j].product_code;
                        }

                        if (!string.IsNullOrWhiteSpace(productCodesString))
                        {
                            // A continuation row that carries text only in the item-name column.
                            // The other seven cells hold a single space.
                            var productCodeRow = warrantyBodyTableContent.Rows.AddRowWithCells(
                                " ",
                                " ",
                                productCodesString,
                                " ",
                                " ",
                                " ",
                                " ",
                                " "
                            );

                            SetStyleToBodyRowCell(productCodeRow);

                            lastWarrantyRow = productCodeRow;
                            rowIndex++;
                        }

                    }

                    if (detail.warranty_detail_expires != null && detail.warranty_detail_expires.Length > 0)
                    {
                        string warrantyDateString = "";
                        // Each expiry date uses DateFormat, and its quantity is added in
                        // parentheses only when greater than 1. For example, one expiry of qty 1
                        // and another of qty 3 give "date1, date2 ( 3 )".
                        for (int j = 0; j < detail.warranty_detail_expires.Length; j++)
                        {
                            warrantyDateString += (string.IsNullOrWhiteSpace(warrantyDateString) ? "" : ", ") + string.Format(Variables.DateFormat, detail.warranty_detail_expires[j].expire)
                                + (detail.warranty_detail_expires[j].qty > 1 ? " ( " + string.Format(Options.options.QtDecFormat, detail.warranty_detail_expires[j].qty) + " )" : "");
                        }

                        if (!string.IsNullOrWhiteSpace(warrantyDateString))
                        {
                            var warrantyRow2 = warrantyBodyTableContent.Rows.AddRowWithCells(
                                " ",
                                " ",
                                warrantyDateString,
                                " ",
                                " ",
                                " ",
                                " ",
                                " "
                            );

                            SetStyleToBodyRowCell(warrantyRow2);

                            lastWarrantyRow = warrantyRow2;
                            rowIndex++;
                        }

                    }

                    // กำหนดเส้นขอบเฉพาะบรรทัดสุดท้าย
                    for (int i = 0; i < lastWarrantyRow.Cells.Count; i++)
                    {
                        // This changes the existing Borders and InnerMargins objects in place. It
                        // expects each string cell to have them already, set either in the styling
                        // loop above or by SetStyleToBodyRowCell.
                        var stringCell = lastWarrantyRow.Cells[i] as PdfFlowTableStringCell;
                        if (stringCell != null)
                        {
                            stringCell.Borders.Bottom = new PdfPen(PdfRgbColor.Black, 1);
                            stringCell.InnerMargins.Bottom = 5;
                        }
                    }

                    // รวมยอด
                    totalQty += detail.qty;
                }
            }

            // Places the total in column 3, under the quantity header. The other cells stay blank.
            var totalRow = warrantyBodyTableContent.Rows.AddRowWithCells(" ", " ", " ", string.Format(Options.options.QtDecFormat, totalQty), " ", " ", " ", " ");

            for (int i = 0; i < totalRow.Cells.Count; i++)
            {
                var stringCell = totalRow.Cells[i] as PdfFlowTableStringCell;
                if (stringCell != null)
                {
                    stringCell.Font = pdfFont;
                    // The total row gets only a font and margins, with no borders, so it sits
                    // below the table's last bottom line.
                    stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                }
            }

            return warrantyBodyTableContent;
        }

        /// <summary>
        /// Returns null when taskInfo is null, when the paper size is not one the builder handles,
        /// or when the printing service matches neither name checked below. Otherwise it returns
        /// the PNG path or the PDF path.
        /// </summary>
        public static async Task<string> InitPrintImageForTaskInfo(TaskInfo taskInfo, string[] options, string voucher_ref_id)
        {
            if (taskInfo == null)
            {
                return null;
            }

            // These static members are what the body and options builders read, so they must be
            // assigned before the document is built. VoucherRefId falls back to an empty string so
            // the reference row never gets null.
            TaskInfo = taskInfo;

            OptionStrings = options;

            VoucherRefId = voucher_ref_id ?? "";

            Current_PrintType = PdfHelper.PrintType.Task;

            // Runs before any content is built, so its paper and font settings are in place when
            // the builders measure and lay out their tables.
            SetPaperWidthAndFontSize();

            string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            // Fixed file names in local application data: each call overwrites the previous task
            // PDF and PNG.
            string pdfPath = System.IO.Path.Combine(appDataPath, "taskinfo.pdf");
            string imgPath = System.IO.Path.Combine(appDataPath, "taskinfo.png");

            taskInfoPdf = InitializePDFViewForTask();
            if (taskInfoPdf == null)
            {
                return null;
            }

            // The write lock is held from saving the PDF until the output for the chosen service
            // is ready. Each of the three exit paths below releases it once before returning.
            locker.EnterWriteLock();
            // FileMode.Create truncates any existing file, so no bytes from an older, longer PDF
            // remain.
            var fileStream = System.IO.File.Open(pdfPath, System.IO.FileMode.Create);
            taskInfoPdf.Save(fileStream);
            fileStream.Flush();
            fileStream.Close();

            // Image branch: reopens the saved PDF and awaits its rendering to a PNG at imgPath,
            // then releases the lock. It then reopens the PDF once more to save a copy named after
            // the task id, and returns the PNG path.
            if (Variables.PrinterSettings.printing_service == "VALNOTEC Print Service")
            {
                var pdfStream = System.IO.File.OpenRead(pdfPath);

                await PdfToImage(pdfStream, imgPath);

                locker.ExitWriteLock();

                pdfStream.Flush();
                pdfStream.Close();

                var pdfStream2 = System.IO.File.OpenRead(pdfPath);

                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(TaskInfo.taskid.ToString() + ".pdf"), TaskInfo.taskid.ToString() + ".pdf", pdfStream2, false, false);

                return imgPath;
            }
            else if (Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                // Saves a copy of the PDF, named after the task id, into the folder chosen for the
                // ".pdf" extension. The lock is released only afterwards, and the PDF path is
                // returned.
                var pdfStream = System.IO.File.OpenRead(pdfPath);

                Functions.SaveFileToLocal(Functions.GetFolderNameByFileExtension(TaskInfo.taskid.ToString() + ".pdf"), TaskInfo.taskid.ToString() + ".pdf", pdfStream, false, false);

                locker.ExitWriteLock();

                return pdfPath;
            }
            // Any other printing service produces no output path, but the lock is still released.
            locker.ExitWriteLock();
            return null;
        }

        //travel print style
        private static PdfFlowDocument InitializePDFViewForTask()
        {
            // Chooses a layout from the paper size setting. A4 and A5 give a paged document with a
            // repeating footer; the slip sizes give one page tall enough for all the content.
            PdfFlowDocumentDefaults flowDocumentDefaults = GetPdfFlowDocumentDefaults();

            if (Variables.PrinterSettings.paper_size == "A5" || Variables.PrinterSettings.paper_size == "A4")
            {
                PdfFlowContent taskInfoPrintHeader = BuildPrintHeaderForA4A5();
                PdfFlowContent taskInfoTitleHeader = BuildTitleHeaderForA4A5(AppResources.Task);
                PdfFlowContent taskInfoBody = BuildTaskBodyForA4A5Print();
                PdfFlowContent taskInfoOptions = BuildTaskOptions();
                PdfFlowContent taskInfoPrintFooter = BuildFooterForA4A5();

                // padding page bottom margin 
                flowDocumentDefaults.PageDefaults.Margins.Bottom = flowDocumentDefaults.PageDefaults.Margins.Bottom + MainFooterMinRowHeight;
                // The page height is fixed by the paper size and also stored in
                // Variables.PrintImageHeight.
                flowDocumentDefaults.PageDefaults.Height = Variables.PrintImageHeight = Functions.GetPaperHeightByPrintPaperSize();

                // With the Android service and a positive top margin, the print header is left out
                // of both the height measurement and the document content, so the two stay
                // consistent.
                bool is_android_service_and_exist_top_margin = Variables.PrinterSettings.printing_service == "Android Print Service" && Variables.PrinterSettings.top_margin > 0;

                var actualHeightFooter = taskInfoPrintFooter.GetContentHeight(PaperWidth);
                // Passes the measured height of all non-footer content, the footer height and the
                // page margins. This call runs before FooterHeight is read below to build the
                // sized footer.
                CalculatePageCountAndFooterHeight(
                    (is_android_service_and_exist_top_margin ? 0 : taskInfoPrintHeader.GetContentHeight(PaperWidth))
                    + taskInfoTitleHeader.GetContentHeight(PaperWidth)
                    + taskInfoBody.GetContentHeight(PaperWidth)
                    + (taskInfoOptions != null ? taskInfoOptions.GetContentHeight(PaperWidth) : 0),
                    actualHeightFooter,
                    flowDocumentDefaults.PageDefaults.Margins.Top,
                    flowDocumentDefaults.PageDefaults.Margins.Bottom
                );

                PdfFlowContent taskInfoFooterWithHeight = BuildPrintFooterForA4A5(FooterHeight, null, taskInfoPrintFooter);

                PdfFlowDocument resultFlowDocument = new PdfFlowDocument(flowDocumentDefaults);
                resultFlowDocument.Language = "en-US";
                resultFlowDocument.XmpMetadata = new PdfXmpMetadata();
                // The page-created handler is attached before any content is added, so it sees
                // every page the document creates. Only the A4/A5 layout attaches it.
                resultFlowDocument.PageCreated += FlowDocument_PageCreated;

                // Receives the document itself and is called before any content is added.
                BuildMainPrintFooterForA4A5(resultFlowDocument);

                if (!is_android_service_and_exist_top_margin)
                {
                    resultFlowDocument.AddContent(taskInfoPrintHeader);
                }

                resultFlowDocument.AddContent(taskInfoTitleHeader);
                resultFlowDocument.AddContent(taskInfoBody);

                if (taskInfoOptions != null)
                {
                    resultFlowDocument.AddContent(taskInfoOptions);
                }

                resultFlowDocument.AddContent(taskInfoFooterWithHeight);

                return resultFlowDocument;
            }
            else if (Variables.PrinterSettings.paper_size == "100 mm" || Variables.PrinterSettings.paper_size == "80 mm" || Variables.PrinterSettings.paper_size == "58 mm")
            {
                // Slip layout: the header uses the slip builder, and a bordered status title
                // replaces the A4/A5 title header.
                PdfFlowContent taskInfoPrintHeader = BuildPrintHeader();
                PdfFlowContent taskInfoStatus = BuildTaskStatus();
                PdfFlowContent taskInfoBody = BuildTaskBody();
                PdfFlowContent taskInfoOptions = BuildTaskOptions();
                PdfFlowContent taskInfoPrintFooter = BuildPrintFooterForSlip();

                // The single page is exactly as tall as all the blocks plus 35. For example,
                // header 100, status 40, body 200, no options and footer 60 give 435.
                var printContentHeight = (
                    taskInfoPrintHeader.GetContentHeight(PaperWidth)
                    + taskInfoStatus.GetContentHeight(PaperWidth)
                    + taskInfoBody.GetContentHeight(PaperWidth)
                    + (taskInfoOptions != null ? taskInfoOptions.GetContentHeight(PaperWidth) : 0)
                    + taskInfoPrintFooter.GetContentHeight(PaperWidth)
                    + 35);

                Variables.PrintImageHeight = printContentHeight;
                flowDocumentDefaults.PageDefaults.Height = printContentHeight;

                PdfFlowDocument resultFlowDocument = new PdfFlowDocument(flowDocumentDefaults);
                resultFlowDocument.Language = "en-US";
                resultFlowDocument.XmpMetadata = new PdfXmpMetadata();

                resultFlowDocument.AddContent(taskInfoPrintHeader);
                resultFlowDocument.AddContent(taskInfoStatus);
                resultFlowDocument.AddContent(taskInfoBody);

                if (taskInfoOptions != null)
                {
                    resultFlowDocument.AddContent(taskInfoOptions);
                }
                

                resultFlowDocument.AddContent(taskInfoPrintFooter);

                return resultFlowDocument;
            }
            else
            {
                // An unrecognised paper size yields no document, which makes
                // InitPrintImageForTaskInfo return null.
                return null;
            }
        }

        /// <summary>
        /// A one-cell title row showing the Task label in the larger font, between 2-thick top and
        /// bottom rules. It is 15 taller than the paper's default minimum row height.
        /// </summary>
        private static PdfFlowContent BuildTaskStatus()
        {
            PdfFlowTableContent taskStatusTableContent = new PdfFlowTableContent(1)
            {
                MinRowHeight = GetMinRowHeightByPaperSize() + 15
            };

            PdfFlowTableRow taskStatusRow = taskStatusTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Task));

            for (int i = 0; i < taskStatusRow.Cells.Count; i++)
            {
                var stringCell = taskStatusRow.Cells[i] as PdfFlowTableStringCell;
                stringCell.Font = pdfFontPlus10;

                var border = new PdfFlowContentBorders
                {
                    Top = new PdfPen(PdfRgbColor.Black, 2),
                    Bottom = new PdfPen(PdfRgbColor.Black, 2)
                };

                stringCell.Borders = border;
            }

            return taskStatusTableContent;
        }

        /// <summary>
        /// A two-column label/value table. The label column is fixed at 150 and the value column
        /// takes the rest of ActualWidth.
        /// </summary>
        private static PdfFlowContent BuildTaskBody()
        {
            PdfFlowTableContent taskBodyTableContent = new PdfFlowTableContent(2)
            {
                MinRowHeight = GetMinRowHeightByPaperSize()
            };
            taskBodyTableContent.Columns[0].Width = 150;
            taskBodyTableContent.Columns[0].WidthIsRelativeToTable = false;
            taskBodyTableContent.Columns[1].Width = ActualWidth - taskBodyTableContent.Columns[0].Width;
            taskBodyTableContent.Columns[1].WidthIsRelativeToTable = false;

            // The manual id row is added only when the id is not blank.
            if (!string.IsNullOrWhiteSpace(TaskInfo.manualid))
            {
                SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Id), ConvertUniToZg(TaskInfo.manualid)));
            }

            // The customer row is added only when a customer object is present. It shows "-" when
            // customerid has no value; otherwise it shows the reference id and name joined by ",
            // ".
            if (TaskInfo.sale_customer != null)
            {
                string customerName = "";
                if (!TaskInfo.customerid.HasValue)
                {
                    customerName = "-";
                }
                else
                {
                    customerName = TaskInfo.sale_customer.customer_ref_id + ", " + TaskInfo.sale_customer.name;
                }
                SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Customer), ConvertUniToZg(customerName)));
            }

            SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Description), TaskInfo.description));

            SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.AppointmentDate), ConvertUniToZg(string.Format(Variables.DateTimeFormat, TaskInfo?.schedule_date))));

            // The reference row needs both a ref_id value and a non-blank ref_type. It prints the
            // VoucherRefId passed to InitPrintImageForTaskInfo, not ref_id itself.
            if (TaskInfo.ref_id.HasValue && !string.IsNullOrWhiteSpace(TaskInfo.ref_type))
            {
                SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.RefID), ConvertUniToZg(VoucherRefId)));
            }

            // When assign_user is null, both parts are null and the cell shows just ", ".
            SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.AssignTo), ConvertUniToZg(TaskInfo.assign_user?.userid + ", " + TaskInfo.assign_user?.username)));

            SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Remark), ConvertUniToZg(TaskInfo.note)));

            // Looks up the status name by id in the shared task status list. With no match the row
            // shows an empty value.
            var status = Model.variables._task_status.FirstOrDefault(d => d.id == TaskInfo.status);

            SetPdfFontPlus1(taskBodyTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Status), ConvertUniToZg(status?.name ?? "")));

            return taskBodyTableContent;
        }

        /// <summary>
        /// Returns null when there are no option strings. Both layouts check for null and then skip
        /// this block in the height total and in the content.
        /// </summary>
        private static PdfFlowContent BuildTaskOptions()
        {
            if (OptionStrings == null || OptionStrings.Length < 1)
            {
                return null;
            }

            PdfFlowTableContent taskOptionTableContent = new PdfFlowTableContent(2)
            {
                OuterMargins = new PdfFlowContentMargins(0, 0, 5, 15)
            };

            // The check-mark column is fixed at 50, and the option text column takes the rest of
            // ActualWidth.
            taskOptionTableContent.Columns[1].Width = 50;
            taskOptionTableContent.Columns[1].WidthIsRelativeToTable = false;
            taskOptionTableContent.Columns[0].Width = ActualWidth - taskOptionTableContent.Columns[1].Width;
            taskOptionTableContent.Columns[0].WidthIsRelativeToTable = false;

            PdfFlowTableRow optionHeaderRow = taskOptionTableContent.Rows.AddRowWithCells(ConvertUniToZg(AppResources.Options), " ");

            for (int i = 0; i < optionHeaderRow.Cells.Count; i++)
            {
                var stringCell = optionHeaderRow.Cells[i] as PdfFlowTableStringCell;

                // The header row uses a font 4 points larger than the base PDF font, with every
                // border drawn.
                stringCell.Font = new PdfUnicodeTrueTypeFont(pdfFont, pdfFont.Size + 4);
                stringCell.Multiline = true;
                stringCell.ForceLongWordsWrap = true;
                stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                stringCell.HorizontalAlign = PdfGraphicAlign.Center;
                stringCell.VerticalAlign = PdfGraphicAlign.Center;
                stringCell.Borders = new PdfFlowContentBorders(new PdfPen(PdfRgbColor.Black, 1));
            }

            if (OptionStrings != null && OptionStrings.Length > 0)
            {
                foreach (var option in OptionStrings)
                {
                    // Each option gets its own row with a check mark in the second column, fully
                    // bordered and centred.
                    PdfFlowTableRow optionRow = taskOptionTableContent.Rows.AddRowWithCells(ConvertUniToZg(option), "√");

                    for (int i = 0; i < optionRow.Cells.Count; i++)
                    {
                        var stringCell = optionRow.Cells[i] as PdfFlowTableStringCell;

                        stringCell.Font = pdfFontPlus1;
                        stringCell.InnerMargins = new PdfFlowContentMargins(5, 5, 0, 5);
                        stringCell.Multiline = true;
                        stringCell.ForceLongWordsWrap = true;
                        stringCell.HorizontalAlign = PdfGraphicAlign.Center;
                        stringCell.VerticalAlign = PdfGraphicAlign.Center;
                        stringCell.Borders = new PdfFlowContentBorders(new PdfPen(PdfRgbColor.Black, 1));
                    }
                }
            }

            return taskOptionTableContent;
        }
    }
}
