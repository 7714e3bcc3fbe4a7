// PdfHelper: vouchers printed through PdfHelper's own entry point, read back with pdftotext (poppler-utils).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DbAccess = RalriVio.DataAccess.DbAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using DeviceStandIn;
using SQLite;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// The collection attribute makes these tests run one after another with every other class
    /// tagged with the same name. Each test overwrites Variables.SQLiteConn,
    /// Variables.PrinterSettings and the DataManager caches, so tests running in parallel would
    /// read each other's state.
    /// </summary>
    [Collection("RalriVio core statics")] // the app keeps its state in statics
    public class PdfHelperTests
    {
        /// <summary>
        /// These item ids are random for each run. Voucher alternates its lines between them by row
        /// index, so even rows carry Coffee, whose seeded unit "bag" is what the Unit column
        /// assertions look for.
        /// </summary>
        static readonly Guid Coffee = Guid.NewGuid(), Tea = Guid.NewGuid();

        /// <summary>A fresh database with the shop's currency, option and items, and the printer set up.</summary>
        static async Task SetUp(string paperSize, string printingService)
        {
            // A database file with a new name on each call keeps one test's rows out of the next
            // test. The file is not deleted afterwards.
            Variables.SQLiteConn = new SQLiteAsyncConnection(Path.Combine(Path.GetTempPath(), $"ralrivio-pdf-{Guid.NewGuid():N}.db3"), DbAccess.Flags, true);
            await DbAccess.CreateRequiredTablesAsync();
            // EBSHM not Cloud: no QR code, which needs the phone's barcode service
            await Variables.SQLiteConn.InsertAsync(new ProgramOption { optionid = "EBSHM", value = "Local" });
            await Variables.SQLiteConn.InsertAsync(new Currency { currid = "MMK", dec_place = 0 });
            await Variables.SQLiteConn.InsertAllAsync(new[] { new ItemSync { itemid = Coffee, currid = "MMK", unit = "bag" }, new ItemSync { itemid = Tea, currid = "MMK" } });
            // The caches are cleared before InitializeSystemOption, so it loads options,
            // currencies and items from the new database instead of keeping the previous test's
            // entries. The assertion fails setup when that load returns false.
            DataManager.Program_Options.Clear(); DataManager.Currencies.Clear(); DataManager.Items.Clear(); DataManager.Item_Dict.Clear();
            Assert.True(await Functions.InitializeSystemOption());

            Variables.Language = Variables.Lang.English;
            Variables.Branch = new Branch { bname = "Ralri Test Shop" };
            // Paper size and printing service come from the test's arguments. The tests vary them
            // to get an 80 mm slip, an A4 page, or no printing service at all.
            Variables.PrinterSettings = new PrinterSettings { paper_size = paperSize, printing_service = printingService, invoice_footer_style = "None" };
        }

        /// <summary>
        /// Every line is one unit at 12,500, so total, total_payment and the single cash receive
        /// are all 12,500 times rows. For 2 rows that is 25,000, the figure the slip test looks for
        /// in the text.
        /// </summary>
        static SaleVoucherSync Voucher(int rows) => new SaleVoucherSync
        {
            voucherid = Guid.NewGuid(), voucher_ref_id = "SV-0042", invdate = DateTime.Today, invtype = "s", currid = "MMK",
            sale_vouchers_details = Enumerable.Range(0, rows).Select(i => new Model.sale_voucher_detail
            {
                detailno = i + 1, itemid = i % 2 == 0 ? Coffee : Tea, item_name = i % 2 == 0 ? "Coffee beans" : "Green tea", price = 12500, qty = 1, lineamount = 12500
            }).ToArray(),
            total = 12500m * rows, total_payment = 12500m * rows,
            sale_vouchers_cashreceives = new[] { new Model.sale_voucher_cashreceive { receive = 12500m * rows } }
        };

        /// <summary>Prints on the app's main thread as its pages do (PdfHelper holds a write lock across an await).</summary>
        static Task<string> OnMainThread(Func<Task<string>> print)
        {
            DeviceHost.StartMainLoop();
            // The completion source carries the posted lambda's result or exception back to the
            // test. Without the catch, an exception thrown on the main loop would leave the
            // returned task waiting forever.
            var done = new TaskCompletionSource<string>();
            MainLoop.Post(async () => { try { done.SetResult(await print()); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        static string PdfText(string path)
        {
            // -layout keeps each printed row on one text line, so regexes such as "Coffee
            // beans\s+1\s+bag" can match name, quantity and unit together. "-" sends the text to
            // standard output, which is read to the end before WaitForExit.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text;
        }

        [Fact]
        public async Task SaleVoucherSlipHoldsItemsAndTotalsAndItsPngIsTheSlipWide()
        {
            await SetUp("80 mm", "VALNOTEC Print Service");

            string png = await OnMainThread(() => PdfHelper.InitPrintImage(Voucher(2), 0));

            // With this printing service the returned path is the PNG, and the test reads the PDF
            // named voucher.pdf from the same folder.
            string text = PdfText(Path.Combine(Path.GetDirectoryName(png), "voucher.pdf"));
            Assert.Contains("SV-0042", text);
            Assert.Contains("Coffee beans", text);
            Assert.Contains("Green tea", text);
            Assert.Contains("25,000", text);
            // 80 mm paper is 330 points wide: 550 pixels at the 120 dpi PdfToImage renders with
            byte[] header = File.ReadAllBytes(png).Take(24).ToArray();
            // A PNG stores the image width big-endian in bytes 16 to 19: after the 8-byte
            // signature comes the IHDR chunk's 4-byte length and 4-byte type.
            Assert.Equal(550, (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19]);
        }

        [Fact]
        public async Task A4PrintOfMoreRowsThanAPageHoldsNumbersItsPages()
        {
            await SetUp("A4", "Android Print Service");

            string pdf = await OnMainThread(() => PdfHelper.InitPrintImage(Voucher(60), 0));

            string text = PdfText(pdf);
            // The page footer reads "Page 1 of N", which gives the page count. Sixty rows must
            // overflow one A4 page, and the last page must carry "Page N of N".
            int pages = int.Parse(Regex.Match(text, @"Page 1 of (\d+)").Groups[1].Value);
            Assert.True(pages > 1);
            Assert.Contains($"Page {pages} of {pages}", text);
            // the Unit column holds the item's unit
            Assert.Matches(@"Coffee beans\s+1\s+bag\s", text);
        }

        [Fact]
        public async Task A4PurchaseVoucherPrintsTheItemsUnit()
        {
            await SetUp("A4", "Android Print Service");

            string pdf = await OnMainThread(() => PdfHelper.InitPrintImageForPurchaseVoucher(new PurchaseVoucher { voucherid = Guid.NewGuid(), voucher_ref_id = "PV-0008", invdate = DateTime.Today, currid = "MMK",
                purchase_vouchers_details = new[] { new Model.purchase_voucher_detail { detailno = 1, itemid = Coffee, item_name = "Coffee beans", price = 9000, qty = 2, lineamount = 18000 } } }));

            Assert.Matches(@"Coffee beans\s+2\s+bag\s", PdfText(pdf));
        }

        [Fact]
        public async Task PrintWithNoPrintingServiceChosenLeavesTheNextPrintWorking()
        {
            // With no printing service the print is expected to return null. The second print,
            // after a service is chosen, must still produce a file, so the failed attempt must not
            // leave PdfHelper stuck.
            await SetUp("80 mm", null);

            Assert.Null(await OnMainThread(() => PdfHelper.InitPrintImageForPurchaseVoucher(new PurchaseVoucher { voucherid = Guid.NewGuid(), voucher_ref_id = "PV-0007", invdate = DateTime.Today, currid = "MMK" })));

            Variables.PrinterSettings.printing_service = "Android Print Service";
            Assert.True(File.Exists(await OnMainThread(() => PdfHelper.InitPrintImage(Voucher(1), 0))));
        }
    }
}
