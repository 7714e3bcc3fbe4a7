// Sale jobs on the device stand-in, against the server stand-ins and Azurite; printouts read back with pdftotext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.SignalR.Client;
using DeviceStandIn;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>Sale jobs (invoices, payments, orders, delivery, warranty) on the device stand-in.</summary>
    [Collection("RalriVio core statics")]
    public class SaleJobsTests
    {
        /// <summary>
        /// These ids are fixed, so rows in the seed, lines on the screen and rows read back from
        /// the servers can be matched by value.
        /// </summary>
        static readonly Guid Customer = Guid.Parse("22222222-0000-0000-0000-000000000003");
        static readonly Guid Widget = Guid.Parse("22222222-0000-0000-0000-000000000011");
        static readonly Guid Gadget = Guid.Parse("22222222-0000-0000-0000-000000000012");
        static readonly Guid SalePerson = Guid.Parse("22222222-0000-0000-0000-000000000004");

        /// <summary>
        /// xUnit supplies the server fixture through the constructor. The tests read saved rows
        /// from it with Rows, and one test stops it with Stop.
        /// </summary>
        readonly ServerFixture servers;
        public SaleJobsTests(ServerFixture servers) => this.servers = servers;

        /// <summary>
        /// The seed lists the menu and permission names granted to the user, plus the seeded
        /// tables: one retail price type, Widget at 1,500 and Gadget at 2,500, the customer with
        /// credit allowed, the EBSHM hosting option and a sale person. The business record's
        /// cloudstorage_use follows the argument. Tests pass "On-Premise" for hosting when they
        /// save without the server.
        /// </summary>
        static string SaleSeed(string hosting = "Cloud", bool cloudStorage = false)
        {
            var branch = AppSession.BranchId;
            return AppSession.Seed(new[] { "MnuSaleToolStripMenuItem", "MnuSaleOrderToolStripMenuItem", "MnuSaleReturnToolStripMenuItem", "SaleVoucherListToolStripMenuItem", "CashReceiveToolStripMenuItem1", "lblTitleOfWarranty", "CustomerToolStripMenuItem", "allowToChangeSaleDiscount", "allowToChangeSaleTax", "allowToChangeFreightCharge", "mobileScanQrToDeliver", "mobileScanQrForDeliveryOrder", "allowToUseOrderConfirmation" }, new
            {
                price_type = new[] { new { priceid = 1, price_name = "Retail", show_in_pos = true, public_price = true, currid = "MMK", rowid = Guid.NewGuid(), branches = new[] { branch } } },
                item = new[]
                {
                    new { itemid = Widget, item_name = "Widget", item_code = "W1", barcode = "111", unit = "pcs", package = 1m, branchid = branch },
                    new { itemid = Gadget, item_name = "Gadget", item_code = "G1", barcode = "222", unit = "pcs", package = 1m, branchid = branch }
                },
                item_price = new[]
                {
                    new { rowid = Guid.NewGuid(), itemid = Widget, priceid = 1, price = 1500m, discount = 0m, tax = 0m, branchid = branch },
                    new { rowid = Guid.NewGuid(), itemid = Gadget, priceid = 1, price = 2500m, discount = 0m, tax = 0m, branchid = branch }
                },
                sale_customer = new[] { new { customerid = Customer, customer_ref_id = "C-001", name = "Daw Mya", mobile = "0911111111", allowcredit = true, creditlimit_amount = 1000000m, priceid = 1, branches = new[] { branch } } },
                program_option = new[] { new { optionid = "EBSHM", value = hosting } },
                sale_person = new[] { new { salepersonid = SalePerson, saleperson_ref_id = "SP1", name = "Ko Aung", branchid = branch } }
            }, new { version = new { App = new { appid = "APP1", bname = "Acme Trading", cloudstorage_use = cloudStorage }, Version = new { app_mobile = 1.0m } } });
        }



        /// <summary>The phone's network goes off (airplane mode) and the phone's network service hears it; the test turns it on again in a finally.</summary>
        static void GoOffline(DeviceHost host)
        {
            // The assertion confirms the app's connection flag has already dropped. Without it,
            // the next save could still race a live request instead of taking the offline path.
            AppSession.Do(host, "network off");
            Assert.False(Variables.IsConnectedWithServer);
        }

        /// <summary>Logs in with the seed; with cloud storage the business is picked first.</summary>
        DeviceHost LogIn(string seed, bool cloudStorage)
        {
            // The login page opens with the seed already loaded on the servers. The business, if
            // needed, and the user are chosen afterwards.
            var host = AppSession.OpenLoginPage(servers, seed);
            // the app reads the business's settings (cloud storage use) when the business is picked in the login page
            if (cloudStorage && !host.Screen.Show().Contains("\"Click Set Up Business\""))
            {
                AppSession.Do(host, "tap slServerIp", "tap Acme");
                Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            }
            AppSession.LogIn(host, servers);
            return host;
        }

        /// <summary>Logs in, opens a sale voucher page from the menu for Daw Mya and taps Widget twice and Gadget once.</summary>
        DeviceHost OpenVoucherWithTwoLines(string menu, string hosting = "Cloud", bool cloudStorage = false)
        {
            // Logging in goes through LogIn, so the cloud storage case also picks the business
            // before the menu is used.
            var host = LogIn(SaleSeed(hosting, cloudStorage), cloudStorage);
            AppSession.Do(host, "tap Menu", "tap " + menu, "tap Daw Mya");
            Assert.True(host.Screen.WaitForText("Customer : C-001, Daw Mya", AppSession.Wait), host.Screen.Show());
            // Two taps on Widget and one on Gadget give quantity 3 and a total of 2 × 1,500 +
            // 2,500 = 5,500. The two assertions below check both figures before the page is handed
            // back.
            AppSession.Do(host, "tap Widget/pcs | W1 | 1,500 MMK", "tap Widget/pcs | W1 | 1,500 MMK", "tap Gadget/pcs | G1 | 2,500 MMK");
            Assert.Contains("Description (Qty: 3)", host.Screen.Show());
            Assert.Contains("\"5,500\"", host.Screen.Show());
            return host;
        }

        static void AssertTwoLines(IEnumerable<(string name, decimal qty, decimal price, decimal amount)> lines)
        {
            // The lines are sorted by name, so the order in which the server or the local table
            // returns them does not matter. Gadget sorts before Widget.
            Assert.Equal(new[] { ("Gadget", 1m, 2500m, 2500m), ("Widget", 2m, 1500m, 3000m) }, lines.OrderBy(l => l.name).ToArray());
        }

        [Fact]
        public void InvoiceOfTwoItemsIsSavedToTheServerWithItsTotals()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            AppSession.Do(host, "tap Save");

            var voucher = servers.Rows("sale_voucher").Single().AsObject();
            Assert.Equal("s", (string)voucher["invtype"]);
            // The reference is the prefix SVC1-, the day as yyMMdd, and a five-digit sequence.
            // 00001 is the day's first invoice, since each test starts with an empty server table.
            Assert.Equal("SVC1-" + DateTime.Now.ToString("yyMMdd") + "00001", (string)voucher["voucher_ref_id"]);
            Assert.Equal(5500m, (decimal)voucher["total"]);
            AssertTwoLines(voucher["sale_vouchers_details"].AsArray().Select(d => ((string)d["item_name"], (decimal)d["qty"], (decimal)d["price"], (decimal)d["lineamount"])));
            // After an online save the voucher must not stay in the phone's local voucher table.
            Assert.DoesNotContain(AppSession.Local<SaleVoucherSync>(), v => v.voucherid == (Guid)voucher["voucherid"]);
        }

        /// <summary>
        /// Each menu entry saves its own type code and reference prefix. Only the proforma invoice
        /// is saved with is_remainingstock true.
        /// </summary>
        [Theory]
        [InlineData("Proforma Invoice", "s", "SP", true)]
        [InlineData("Return", "r", "SR", false)]
        [InlineData("Order", "o", "SO", false)]
        public void VoucherKindsFromTheMenuAreSavedWithTheirTypeAndPrefix(string menu, string invtype, string prefix, bool remainingStock)
        {
            using var host = OpenVoucherWithTwoLines(menu);
            AppSession.Do(host, "tap Save");

            var voucher = servers.Rows("sale_voucher").Single().AsObject();
            Assert.Equal(invtype, (string)voucher["invtype"]);
            Assert.Equal(remainingStock, (bool)voucher["is_remainingstock"]);
            Assert.StartsWith(prefix + "C1-", (string)voucher["voucher_ref_id"]);
            Assert.Equal(5500m, (decimal)voucher["total"]);
        }

        [Fact]
        public void TemporaryInvoiceIsParkedLocally()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            AppSession.Do(host, "tap Temporary");

            // A temporary invoice is kept only on the phone with invtype "t", so the server's
            // voucher table stays empty.
            var parked = AppSession.Local<SaleVoucherSync>().Single(v => v.invtype == "t");
            Assert.Equal(5500m, parked.total);
            Assert.Empty(servers.Rows("sale_voucher"));
        }

        [Fact]
        public void InvoiceSavedWithoutTheServerIsKeptLocallyAsDirtyAndListed()
        {
            using var host = OpenVoucherWithTwoLines("Invoice", "On-Premise");
            // The ids already stored are captured first, so the new voucher is found as the only
            // unknown id, whatever earlier tests left behind.
            var before = AppSession.Local<SaleVoucherSync>().Select(v => v.voucherid).ToList();
            // The network is turned back on in finally, so a failed save does not leave the phone
            // offline for the rest of the test or the next one.
            try { GoOffline(host); AppSession.Do(host, "tap Save"); }
            finally { host.Screen.Execute("network on"); }

            var voucher = AppSession.Local<SaleVoucherSync>().Single(v => !before.Contains(v.voucherid));
            // The dirty flag is what the later sync looks for. The lines are checked from the
            // local detail table because nothing reached the server.
            Assert.True(voucher.dirty);
            Assert.Equal(5500m, voucher.total);
            AssertTwoLines(AppSession.Local<Models.SaleVoucherDetail>().Where(d => d.voucherid == voucher.voucherid).Select(d => (d.item_name, d.qty, d.price, d.lineamount)));

            // the local invoice list shows it
            AppSession.Do(host, "tap Menu", "tap Invoice List", "tap Sale");
            // The finally block deletes the local voucher even if the list or sync assertions
            // fail.
            try
            {
                Assert.True(host.Screen.WaitForText(voucher.voucher_ref_id, AppSession.Wait), host.Screen.Show());
                // the sync sends it up, and the list lets it go
                AppSession.SyncOfflineData(host, servers);
                // After the sync the server holds exactly this one voucher, and the list no longer
                // shows its reference.
                Assert.Single(servers.Rows("sale_voucher"));
                AppSession.Do(host, "tap Menu", "tap Invoice List");
                Assert.True(host.Screen.WaitFor(s => !s.Contains(voucher.voucher_ref_id), AppSession.Wait), host.Screen.Show());
            }
            finally
            {
                // an unsynced invoice would keep the next test's login from choosing its business
                MainLoop.Invoke(() => RalriVio.DataAccess.SaleVoucher.DeleteAsync(voucher.voucherid)).Wait();
            }
        }

        static string PdfText(string path)
        {
            // This is the same text extraction the PDF helper tests use. Layout mode keeps each
            // printed row on one line for the regexes in AssertVoucherText.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text;
        }

        static void AssertVoucherText(string text)
        {
            // The columns are name, price, quantity and amount, separated by spaces: 1,500 × 2 =
            // 3,000 and 2,500 × 1 = 2,500, for a total of 5,500.
            Assert.Matches(@"Widget +1,500 +2 +3,000", text);
            Assert.Matches(@"Gadget +2,500 +1 +2,500", text);
            Assert.Matches(@"Total Amount +5,500", text);
        }

        [Fact]
        public void PrintedInvoiceReachesThePrinterAndTheBlobStoreAndIsLocked()
        {
            // Cloud storage is on, so besides going to the printer the printed PDF is also
            // expected in the blob container.
            using var host = OpenVoucherWithTwoLines("Invoice", cloudStorage: true);
            AppSession.Do(host, "tap Save", "tap Print");
            AppSession.ChooseAndroidPrintService(host);
            var printed = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "print");
            // The print folder may not exist until the first print. Checking that it exists inside
            // the predicate keeps GetFiles from throwing while the wait polls.
            Assert.True(host.Screen.WaitFor(_ => Directory.Exists(printed) && Directory.GetFiles(printed, "*.pdf").Length > 0, AppSession.Wait), host.Screen.Show());
            // The newest PDF is taken because earlier tests may have left printouts in the same
            // folder.
            AssertVoucherText(PdfText(Directory.GetFiles(printed, "*.pdf").OrderBy(File.GetLastWriteTimeUtc).Last()));

            // Printing marks the server row as locked. The wait polls until lock is true, and the
            // cast to bool? keeps a missing field from throwing.
            Assert.True(host.Screen.WaitFor(_ => (bool?)servers.Rows("sale_voucher").Single()["lock"] == true, AppSession.Wait), host.Screen.Show());
            var voucher = servers.Rows("sale_voucher").Single();
            Assert.Equal(1, (int)voucher["printed_count"]);
            // The blob is found by its name ending in v/ plus the voucher id and .pdf. Single
            // fails if the upload is missing or doubled.
            var blob = new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName)
                .GetBlobs().Single(b => b.Name.EndsWith("v/" + (string)voucher["voucherid"] + ".pdf"));
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName).GetBlobClient(blob.Name).DownloadTo(pdf);
            AssertVoucherText(PdfText(pdf));
        }

        [Fact]
        public void InvoicePrintedOnTheBluetoothPrinterReachesItInWholeStrips()
        {
            // The file name is the printer address with dashes for colons. Its length before the
            // test is recorded so only the bytes this print appends are parsed.
            var file = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "bluetooth", "00-00-00-00-00-01.bin");
            var before = File.Exists(file) ? new System.IO.FileInfo(file).Length : 0;
            using var host = OpenVoucherWithTwoLines("Invoice");
            // PrinterSettings is static. The previous value is kept and restored in finally, so
            // later tests print with their own settings.
            var printer = Variables.PrinterSettings;
            Variables.PrinterSettings = new PrinterSettings { printing_service = "VALNOTEC Print Service", printer_type = "Bluetooth", selected_printer = new BDevice { Name = "Printer", Address = "00:00:00:00:00:01" }, paper_size = "58 mm", copy_count = 1, invoice_footer_style = "None" };
            try
            {
                AppSession.Do(host, "tap Save", "tap Print");
                Assert.True(host.Screen.WaitFor(_ => (bool?)servers.Rows("sale_voucher").Single()["lock"] == true, AppSession.Wait), host.Screen.Show());
                // Only the bytes added after the recorded length are taken, so output from earlier
                // prints to the same printer is not counted.
                var sent = File.ReadAllBytes(file).Skip((int)before).ToArray();
                // each strip is GS v 0, its width in bytes and its rows, that many rows of dots, then a line feed
                int i = Array.IndexOf(sent, (byte)0x1d), strips = 0;
                while (i >= 0 && i + 8 <= sent.Length && sent[i] == 0x1d && sent[i + 1] == 0x76)
                {
                    // The data length is width × rows. For example, width bytes 48 and 0 with 24
                    // rows moves i forward by 8 + 48 × 24 = 1160, onto the strip's closing byte.
                    i += 8 + (sent[i + 4] + 256 * sent[i + 5]) * sent[i + 6];
                    // A line feed must follow each strip's data. Any other byte there means the
                    // strip arrived cut short or with extra bytes.
                    Assert.Equal(0x0a, sent[i++]);
                    strips++;
                }
                // More than one whole strip shows that the image was split into strips and every
                // strip arrived complete.
                Assert.True(strips > 1, strips.ToString());
            }
            finally
            {
                Variables.PrinterSettings = printer;
            }
        }

        [Fact]
        public void FullPaymentIsSavedWithTheInvoice()
        {
            // the business uses SmartPay, and the server asks the phone to sync: the sync brings it down;
            // the business stores files in the cloud and wants the sale person's and the customer's signatures
            var options = new[] { new { optionid = "EBSHM", value = "Cloud" }, new { optionid = "MSSPS", value = "true" }, new { optionid = "MSCS", value = "true" } };
            // With replaces top-level tables, so this program_option array takes the place of the
            // seed's. It therefore repeats EBSHM "Cloud" next to the two signature options. The
            // GetPleaseSync reply, dated tomorrow, is what makes the phone sync.
            var seed = With(SaleSeed(cloudStorage: true), new { smart_pay = new[] { new { rowid = Guid.NewGuid(), payname = "MSP" } }, program_option = options },
                new Dictionary<string, object> { ["program_option/GetPleaseSync"] = DateTime.Now.AddDays(1) });
            using var host = LogIn(seed, cloudStorage: true);
            // "Go To Offline Data" starts the sync that brings down the smart pay row. The test
            // waits for its Close button before it builds the invoice.
            AppSession.Do(host, "tap Menu", "tap Invoice", "tap Go To Offline Data");
            Assert.True(host.Screen.WaitForText("MyButton \"Close\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap Close", "tap Daw Mya", "tap Widget/pcs | W1 | 1,500 MMK", "tap Widget/pcs | W1 | 1,500 MMK", "tap Gadget/pcs | G1 | 2,500 MMK", "tap Payment");
            Assert.True(host.Screen.WaitForText("MyButton \"Smart Pay\"", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap Full Payment");
            // The first signature is the sale person's and the second is the customer's.
            // "Signature Next" moves between them, and Save finishes the printed invoice.
            AppSession.Do(host, "tap Sign Print", "sign SignaturePadView", "tap Signature Next", "sign SignaturePadView", "tap Save");
            AppSession.ChooseAndroidPrintService(host);
            // SingleOrDefault with ?. yields null until the voucher row exists, so the wait keeps
            // polling instead of throwing.
            Assert.True(host.Screen.WaitFor(_ => (int?)servers.Rows("sale_voucher").SingleOrDefault()?["printed_count"] == 1, AppSession.Wait), host.Screen.Show());

            var voucher = servers.Rows("sale_voucher").Single();
            var receipt = voucher["sale_vouchers_cashreceives"].AsArray().Single();
            // The one cash receive equals the 5,500 total, which is what a full payment records.
            Assert.Equal(5500m, (decimal)receipt["receive"]);
            Assert.Equal(5500m, (decimal)voucher["total"]);
        }

        [Fact]
        public void PaymentDiscountAboveWhatIsOwedIsRefused()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            AppSession.Do(host, "tap Payment");
            Assert.True(host.Screen.WaitForText("Full Payment", AppSession.Wait), host.Screen.Show());
            // a discount of 6,000 on an invoice of 5,500
            var discount = host.Screen.Items.First(i => i.Kind == "EntryValid" && i.Number > host.Screen.Items.First(l => l.Text == "Discount" && l.Kind == "Label").Number);
            AppSession.Do(host, $"type {discount.Number} 6000");
            // Last picks the highest-numbered Save, the payment page's, not the voucher page's
            // Save beneath it.
            AppSession.Do(host, "tap " + host.Screen.Items.Last(i => i.Text == "Save" && i.Kind == "MyButton").Number);
            Assert.True(host.Screen.WaitForText(AppResources.PaymentDiscountWarning, AppSession.Wait), host.Screen.Show());
            // The refusal stops the save entirely, so nothing reaches the server.
            Assert.Empty(servers.Rows("sale_voucher"));
        }

        [Fact]
        public void VoucherDiscountLowersTheTotalShownAndSaved()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            // the popup's entries: the amount, then the percent
            string Entry(int n) => "type " + host.Screen.Items.Where(i => i.Kind == "NumericEntry" && !i.Covered).ElementAt(n).Number;
            // an amount typed
            AppSession.Do(host, "tap 0 | Discount");
            // 110 off 5,500 leaves 5,390 on screen.
            AppSession.Do(host, Entry(0) + " 110", "tap Continue");
            Assert.Contains("\"110 | Discount\"", host.Screen.Show());
            Assert.Contains("\"5,390\"", host.Screen.Show());
            // a percent typed, and one step of its + button
            AppSession.Do(host, "tap 110 | Discount");
            // Typing 3 and one + step gives 4 percent, and 4 % of 5,500 is 220. That replaces the
            // earlier 110 and leaves a saved total of 5,280.
            AppSession.Do(host, Entry(1) + " 3", "tap +", "tap Continue");
            Assert.Contains("\"220 | Discount\"", host.Screen.Show());
            AppSession.Do(host, "tap Save");

            var voucher = servers.Rows("sale_voucher").Single();
            Assert.Equal(220m, (decimal)voucher["discount_amount"]);
            Assert.Equal(5280m, (decimal)voucher["total"]);
        }

        /// <summary>A seed with more tables and route replies added.</summary>
        static string With(string seed, object tables, object replies = null)
        {
            // For each top-level key of tables and replies, the added value replaces the seed's
            // entry of the same name rather than merging into it. A null argument adds nothing.
            var root = JsonNode.Parse(seed);
            foreach (var (part, added) in new[] { ("tables", tables), ("replies", replies) })
                foreach (var entry in System.Text.Json.JsonSerializer.SerializeToNode(added ?? new { }).AsObject().ToList())
                    root[part][entry.Key] = entry.Value?.DeepClone();
            return root.ToJsonString();
        }

        static readonly Guid OldInvoice = Guid.Parse("22222222-0000-0000-0000-000000000021"), NewInvoice = Guid.Parse("22222222-0000-0000-0000-000000000022");

        /// <summary>The sale seed with two open credit invoices of Daw Mya (balances 2,000 and 3,000, the older first).</summary>
        static string SeedWithCreditInvoices() => With(SaleSeed(), new
        {
            sale_voucher = new[]
            {
                new { voucherid = NewInvoice, voucher_ref_id = "SVC1-0002", invtype = "s", invdate = DateTime.Today.AddDays(-10), customerid = Customer, branchid = AppSession.BranchId, currid = "MMK", curr_rate = 1m, total = 3000m, total_payment = 0m, total_balance = 3000m },
                new { voucherid = OldInvoice, voucher_ref_id = "SVC1-0001", invtype = "s", invdate = DateTime.Today.AddDays(-20), customerid = Customer, branchid = AppSession.BranchId, currid = "MMK", curr_rate = 1m, total = 2000m, total_payment = 0m, total_balance = 2000m }
            }
        });

        [Fact]
        public void ReturnOffsetAgainstOpenInvoicesIsSavedWithItsReceipt()
        {
            // a return of 1,500 offsets the customer's open invoices, oldest first
            using var host = LogIn(SeedWithCreditInvoices(), false);
            AppSession.Do(host, "tap Menu", "tap Return", "tap Daw Mya");
            Assert.True(host.Screen.WaitForText("Customer : C-001, Daw Mya", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap Widget/pcs | W1 | 1,500 MMK", "tap Payment", "tap Offset", "tap Continue");
            Assert.True(host.Screen.WaitForText("Choose Invoice To Offset", AppSession.Wait), host.Screen.Show());
            // The highest-numbered Save is the one on the invoice chooser shown on top.
            AppSession.Do(host, "tap " + host.Screen.Items.Last(i => i.Text == "Save").Number);
            // The wait is on the receipt row, and AppSession.Why explains a timeout.
            Assert.True(host.Screen.WaitFor(_ => servers.Rows("sale_cash_receive").Count == 1, AppSession.Wait), AppSession.Why(host, servers));

            var voucher = servers.Rows("sale_voucher").Single(v => (string)v["invtype"] == "r");
            Assert.Equal(1500m, (decimal)voucher["total"]);
            var receipt = servers.Rows("sale_cash_receive").Single();
            // The receipt is type "f" for the full 1,500. Its offsetid points at the return
            // voucher saved just before it.
            Assert.Equal(("f", 1500m, (string)voucher["voucherid"]), ((string)receipt["invtype"], (decimal)receipt["receive_amount"], (string)receipt["offsetid"]));
            // Reference pattern: CRC1-, six date digits, then 00001 as the day's first receipt.
            Assert.Matches(@"^CRC1-\d{6}00001$", (string)receipt["cash_receive_ref_id"]);
            var line = receipt["voucher_payments"].AsArray().Single();
            // Only one payment line exists, and it covers the older invoice.
            Assert.Equal((OldInvoice, 1500m), ((Guid)line["voucherid"], (decimal)line["receive"]));
        }

        /// <summary>"+" with Daw Mya: the receipt entry page.</summary>
        static void OpenNewReceipt(DeviceHost host)
        {
            AppSession.Do(host, "tap Menu", "tap Credit/Payment", "tap Add");
            // The customer chooser only sometimes appears after Add, so Daw Mya is tapped only
            // when it does. Both paths must end on the entry page.
            if (host.Screen.Show().Contains("Choose Customer"))
                AppSession.Do(host, "tap Daw Mya");
            Assert.True(host.Screen.WaitForText("== CreditPaymentEntryPage", AppSession.Wait), host.Screen.Show());
        }

        /// <summary>
        /// The receive entry is the first NumericEntry numbered after the "Receive" label.
        /// </summary>
        static ScreenItem ReceiveEntry(DeviceHost host) =>
            host.Screen.Items.First(i => i.Kind == "NumericEntry" && i.Number > host.Screen.Items.First(l => l.Text == "Receive").Number);

        [Fact]
        public void ReceiptIsSpreadOverTheOldestInvoicesAndSaved()
        {
            using var host = AppSession.LoginBehindGate(servers, SeedWithCreditInvoices());
            OpenNewReceipt(host);
            // more than the 5,000 the two invoices still owe is refused
            AppSession.Do(host, $"type {ReceiveEntry(host).Number} 6000", "tap Save");
            Assert.Contains(AppResources.CreditReceiveWarning, host.Screen.Show());
            Assert.Empty(servers.Rows("sale_cash_receive"));
            // 2,500 pays the older invoice's 2,000 in full, and the remaining 500 goes to the
            // newer one, leaving 3,000 − 500 = 2,500 owed.
            AppSession.Do(host, "tap Error Dialog Ok", $"type {ReceiveEntry(host).Number} 2500");
            // the older invoice is paid off, the rest goes to the next one: discount | payment | balance
            var screen = host.Screen.Show();
            Assert.Contains("\"0 | 2,000 | 0\"", screen);
            Assert.Contains("\"0 | 500 | 2,500\"", screen);
            Assert.Contains("NumericEntry \"2,500\" [read-only", screen);  // balance after the receipt
            AppSession.Do(host, "tap Save");
            // Before saving, the confirmation repeats the amount and the number of invoices it
            // touches.
            Assert.Contains("Payment : 2,500⏎Number Of Vouchers : 2", host.Screen.Show());
            AppSession.Do(host, "tap Yes");

            var receipt = servers.Rows("sale_cash_receive").Single();
            Assert.Equal(2500m, (decimal)receipt["receive_amount"]);
            Assert.Equal("s", (string)receipt["invtype"]);
            // The receipt carries the logged-in session's account id.
            Assert.Equal(AppSession.AccountId.ToString(), (string)receipt["accid"]);
            // Voucher ids are mapped back to their references and sorted, so the comparison reads
            // by reference and does not depend on line order.
            Assert.Equal(new[] { ("SVC1-0001", 2000m), ("SVC1-0002", 500m) }, receipt["voucher_payments"].AsArray()
                .Select(l => ((Guid)l["voucherid"] == OldInvoice ? "SVC1-0001" : "SVC1-0002", (decimal)l["receive"])).OrderBy(l => l.Item1).ToArray());
            // Every payment line must carry its parent receipt's cash_receive_id.
            Assert.All(receipt["voucher_payments"].AsArray(), l => Assert.Equal((string)receipt["cash_receive_id"], (string)l["cash_receive_id"]));
        }

        static readonly Guid Order1 = Guid.Parse("22222222-0000-0000-0000-000000000031"), Order2 = Guid.Parse("22222222-0000-0000-0000-000000000032");

        /// <summary>
        /// lineamount is qty × price, and qtyx is the quantity as text. The line editor test also
        /// uses this helper for invoice lines.
        /// </summary>
        static object OrderLine(Guid order, int no, Guid item, string name, decimal qty, decimal price) =>
            new { voucherid = order, detailno = no, itemid = item, item_name = name, qty, qtyx = qty.ToString(), price, lineamount = qty * price, priceid = 1, warehouseid = AppSession.WarehouseId };

        /// <summary>The sale seed with two unconfirmed orders of Daw Mya in the main store (the first of Widget x2 and
        /// Gadget x3) and the store's balances of the two items.</summary>
        static string SeedWithOrders() => With(SaleSeed(), new
        {
            sale_voucher = new[]
            {
                new { voucherid = Order1, voucher_ref_id = "SOC1-0001", invtype = "o", scheck = 0, invdate = DateTime.Today.AddDays(-2), customerid = Customer, salepersonid = SalePerson, branchid = AppSession.BranchId, warehouseid = AppSession.WarehouseId, currid = "MMK", curr_rate = 1m, total = 10500m, total_balance = 10500m, dirtyat = DateTime.Now.AddDays(-2),
                      sale_vouchers_details = new[] { OrderLine(Order1, 1, Widget, "Widget", 2, 1500m), OrderLine(Order1, 2, Gadget, "Gadget", 3, 2500m) } },
                new { voucherid = Order2, voucher_ref_id = "SOC1-0002", invtype = "o", scheck = 0, invdate = DateTime.Today.AddDays(-1), customerid = Customer, salepersonid = SalePerson, branchid = AppSession.BranchId, warehouseid = AppSession.WarehouseId, currid = "MMK", curr_rate = 1m, total = 1500m, total_balance = 1500m, dirtyat = DateTime.Now.AddDays(-1),
                      sale_vouchers_details = new[] { OrderLine(Order2, 1, Widget, "Widget", 1, 1500m) } }
            }
        }, new Dictionary<string, object>
        {
            ["item/GetItemsBalanceByWarehouse"] = new[] { new { itemid = Widget, warehouseid = AppSession.WarehouseId, stock_balance = 5m }, new { itemid = Gadget, warehouseid = AppSession.WarehouseId, stock_balance = 1m } },
            ["item/GetItemBalanceByBranchWarehouse"] = new[] { new { itemid = Widget, stock_balance = 8m }, new { itemid = Gadget, stock_balance = 4m } }
        });

        [Fact]
        public void ConfirmedOrderIsSavedWithItsCheckAndLeavesTheList()
        {
            using var host = AppSession.LoginBehindGate(servers, SeedWithOrders());
            AppSession.Do(host, "tap Menu", "tap Sale Order Confirmation");
            Assert.True(host.Screen.WaitForText("SOC1-0002", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("\"SOC1-0001 | C-001, Daw Mya | 10,500\"", host.Screen.Show());
            // The list's total is 10,500 + 1,500 = 12,000.
            Assert.Contains("\"12,000\"", host.Screen.Show());  // the orders' total
            AppSession.Do(host, "tap SOC1-0001");
            // each line with the ordered quantity, the main store's and all warehouses' balance
            Assert.True(host.Screen.WaitForText("\"Widget/pcs | Order Qty: 2 | 5 | 8 | 2\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("\"Gadget/pcs | Order Qty: 3 | 1 | 4 | 3\"", host.Screen.Show());
            // "No" to the question leaves the order as it was
            AppSession.Do(host, "tap Yes", "tap No");
            Assert.Equal(0, (int)servers.Rows("sale_voucher").Single(o => (Guid)o["voucherid"] == Order1)["scheck"]);
            // Yes to both steps sets scheck to 1 on Order1 only. Total and both lines stay as
            // ordered.
            AppSession.Do(host, "tap Yes", "tap Yes");

            var orders = servers.Rows("sale_voucher");
            var confirmed = orders.Single(o => (Guid)o["voucherid"] == Order1);
            Assert.Equal(1, (int)confirmed["scheck"]);
            Assert.Equal(10500m, (decimal)confirmed["total"]);
            Assert.Equal(2, confirmed["sale_vouchers_details"].AsArray().Count);
            Assert.Equal(0, (int)orders.Single(o => (Guid)o["voucherid"] == Order2)["scheck"]);
            // back at the list, which now holds only the other order
            Assert.True(host.Screen.WaitFor(s => s.Contains("== SaleOrderListPage") && s.Contains("SOC1-0002") && !s.Contains("SOC1-0001"), AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void EditedAndDeletedLinesChangeTheTotalShownAndSaved()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            // The row text is name/unit, amount and quantity, so this tap opens Widget's line
            // editor.
            AppSession.Do(host, "tap Widget/pcs | 3,000 | 2");
            Assert.True(host.Screen.WaitForText("Label \"Edit\"", AppSession.Wait), host.Screen.Show());
            // a negative quantity is refused by the editor's rule
            var qty = host.Screen.Items.First(i => i.Kind == "EntryValid" && i.Number > host.Screen.Items.First(l => l.Text == "Quantity").Number);
            AppSession.Do(host, $"type {qty.Number} -1", "tap save.png");
            Assert.Contains(AppResources.VoucherDetailQtyWarning, host.Screen.Show());
            // 2 then one + step makes 3, and 3 × 1,500 = 4,500 shows in the read-only amount.
            AppSession.Do(host, $"type {qty.Number} 2", "tap +");
            Assert.Contains("Entry \"4,500\" [read-only]", host.Screen.Show());  // the line's amount in the editor
            AppSession.Do(host, "tap save.png");
            // After saving the line: quantity 3 + 1 = 4, and total 4,500 + 2,500 = 7,000.
            Assert.True(host.Screen.WaitForText("\"Widget/pcs | 4,500 | 3 |  x 1,500 MMK\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Description (Qty: 4)", host.Screen.Show());
            Assert.Contains("Label \"7,000\"", host.Screen.Show());
            // the Gadget line swiped away: its delete item, listed under its row
            var gadget = host.Screen.Items.First(i => i.Text?.StartsWith("Gadget/pcs") == true).Number;
            AppSession.Do(host, "tap " + host.Screen.Items.First(i => i.Kind == "SwipeItemView" && i.Number > gadget).Number);
            Assert.DoesNotContain("\"Gadget/pcs | 2,500", host.Screen.Show());
            Assert.Contains("Description (Qty: 3)", host.Screen.Show());
            // With Gadget removed, quantity drops to 3 and the total to 4,500, and only the Widget
            // line is saved.
            Assert.Contains("Label \"4,500\"", host.Screen.Show());
            AppSession.Do(host, "tap Save");

            var voucher = servers.Rows("sale_voucher").Single();
            Assert.Equal(4500m, (decimal)voucher["total"]);
            Assert.Equal(new[] { ("Widget", 3m, 4500m) }, voucher["sale_vouchers_details"].AsArray()
                .Select(d => ((string)d["item_name"], (decimal)d["qty"], (decimal)d["lineamount"])).ToArray());
        }

        [Fact]
        public void LineEditorCopesWithNoCustomerAnItemNotOnThePhoneAndALostServer()
        {
            var id = Guid.NewGuid();
            // The invoice has no customer, and its Gizmo line uses a new item id that is not among
            // the seeded items. The expiry report route answers with an empty list.
            var seed = JsonNode.Parse(With(SaleSeed(), new { sale_voucher = new[] { new { voucherid = id, voucher_ref_id = "SVC1-0001", invtype = "s", invdate = DateTime.Now,
                branchid = AppSession.BranchId, currid = "MMK", curr_rate = 1m, total = 3000m, sale_vouchers_details = new[] { OrderLine(id, 1, Widget, "Widget", 2, 1500m), OrderLine(id, 2, Guid.NewGuid(), "Gizmo", 1, 500m) } } } },
                new Dictionary<string, object> { ["report/Get_Item_Expire_By_Item_Warehouse"] = new object[0] }));
            // Widget is the first seeded item. Marking it expire brings the expiry-date actions
            // into its line editor.
            seed["tables"]["item"][0]["expire"] = true;  // Widget
            using var host = AppSession.LoginBehindGate(servers, seed.ToJsonString());
            // The scanned address ends in the invoice id plus .pdf, and delivering it opens that
            // invoice with its two lines.
            AppSession.Do(host, "tap Menu", "tap PrintQR", "tap fDeliverToGate", "scan https://cdn.example/APP1/v/" + id + ".pdf");
            Assert.True(host.Screen.WaitForText("\"Widget/pcs | 3,000 | 2 |  x 1,500 MMK\"", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("Label \"Customer : \"", host.Screen.Show());
            // a line whose item is not on the phone opens too
            AppSession.Do(host, "tap Gizmo");
            Assert.True(host.Screen.WaitForText("Label \"Edit\"", AppSession.Wait), host.Screen.Show());
            // The back icon is the last IconView numbered before the "Edit" label.
            AppSession.Do(host, "tap " + host.Screen.Items.Last(i => i.Kind == "IconView" && i.Number < host.Screen.Items.First(l => l.Text == "Edit").Number).Number);  // back
            AppSession.Do(host, "tap Widget/pcs | 3,000 | 2");
            Assert.True(host.Screen.WaitForText("Label \"Edit\"", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap +");
            Assert.Contains("Entry \"4,500\" [read-only]", host.Screen.Show());
            // the automatic expiry dates fail with the server gone: the error is shown and a date can still be added by hand
            servers.Stop();
            AppSession.Do(host, "tap " + AppResources.AddAutoExpireDate, "tap Error Dialog Ok", "tap " + AppResources.AddExpireDate);
            Assert.Contains("DatePicker", host.Screen.Show());
        }

        /// <summary>A photo as the phone's camera leaves it: a 300x200 JPEG, red on its left half.</summary>
        internal static string TakePhoto()
        {
            // A random name keeps parallel or repeated runs from sharing one file.
            var path = Path.Combine(Path.GetTempPath(), "IMG_" + Guid.NewGuid().ToString("N") + ".jpg");
            using var bitmap = new SkiaSharp.SKBitmap(300, 200);
            using (var canvas = new SkiaSharp.SKCanvas(bitmap))
            {
                canvas.Clear(SkiaSharp.SKColors.White);
                // The red rectangle covers x 0 to 150 across the full 200 height, so pixel (20,
                // 100) is red and (280, 100) stays white.
                canvas.DrawRect(0, 0, 150, 200, new SkiaSharp.SKPaint { Color = SkiaSharp.SKColors.Red });
            }
            using var file = File.Create(path);
            // At quality 90 the JPEG is lossy. That is why the stored-image checks use thresholds
            // rather than exact colours.
            bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
            return path;
        }

        [Fact]
        public void PhotoTakenForASavedInvoiceReachesTheBlobStoreAndTheInvoice()
        {
            using var host = OpenVoucherWithTwoLines("Invoice", cloudStorage: true);
            var photo = TakePhoto();
            try
            {
                // an invoice not saved yet takes no attachment
                AppSession.Do(host, "tap slTabAttachment");
                // Before the invoice is saved, the attachment tab only shows an error.
                Assert.Contains("It is need to save before attachment adding.", host.Screen.Show());
                AppSession.Do(host, "tap Error Dialog Ok", "tap Save", "tap slTabAttachment");
                Assert.Contains("-- popup PopupPage", host.Screen.Show());
                // The photo is handed to the camera first, so tapping Camera returns that file as
                // the taken picture.
                AppSession.Do(host, "camera " + photo, "tap Camera");
            }
            finally
            {
                // The temporary photo is deleted even when a tap or assertion fails.
                File.Delete(photo);
            }

            var url = (string)servers.Rows("sale_voucher").Single()["url_attach"];
            // url_attach ends in /APP1/i/i/, a 36-character id and .jpeg.
            Assert.Matches("/APP1/i/i/[0-9a-f-]{36}\\.jpeg$", url);
            // the page shows the photo from its address in the blob store, with edit and delete
            var frame = host.Screen.Items.Single(i => i.Kind == "AttachFrame");
            // The attachment frame's image source is that same URL, so the page shows the stored
            // copy rather than the local file.
            Assert.Equal(url, ((Xamarin.Forms.UriImageSource)((RalriVio.Controls.AttachFrame)frame.Element).JustShowImageSource).Uri.ToString());
            Assert.Contains("Image \"edit.png\"", host.Screen.Show());
            var container = new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName);
            // The blob is found by the URL ending with its name. Single fails if none or several
            // match.
            var blob = container.GetBlobs().Single(b => url.EndsWith(b.Name));
            using var stored = SkiaSharp.SKBitmap.Decode(container.GetBlobClient(blob.Name).DownloadContent().Value.Content.ToArray());
            // The stored image keeps its 300×200 size, and its halves keep their colours.
            Assert.Equal((300, 200), (stored.Width, stored.Height));
            Assert.True(stored.GetPixel(20, 100).Red > 200 && stored.GetPixel(20, 100).Green < 60, "the photo's red half");
            Assert.True(stored.GetPixel(280, 100).Green > 200, "the photo's white half");
        }

        [Fact]
        public void ReceiptsTakenWithoutTheServerAreKeptAndListed()
        {
            // a receipt taken online holds the day's first number on the server
            var online = new { cash_receive_id = Guid.NewGuid(), cash_receive_ref_id = "CRC1-" + DateTime.Now.ToString("yyMMdd") + "00001", invtype = "s", customerid = Customer, receive_amount = 1000m };
            using var host = AppSession.LoginBehindGate(servers, With(SaleSeed("On-Premise"), new { sale_cash_receive = new[] { online } }));
            try
            {
                // The network goes off after login, so both receipts are saved only on the phone.
                GoOffline(host);
                foreach (var amount in new[] { "2000", "500" })
                {
                    OpenNewReceipt(host);
                    AppSession.Do(host, $"type {ReceiveEntry(host).Number} {amount}", "tap Save");
                    // The Print toolbar item appears once the receipt is saved, which marks the
                    // moment to go back.
                    Assert.True(host.Screen.WaitForText("ToolbarItem \"Print\"", AppSession.Wait), host.Screen.Show());  // saved: now printable
                    AppSession.Do(host, "back");
                }

                // Sorting by reference puts the 2,000 receipt first, and the amount assertion
                // confirms that order.
                var kept = AppSession.Local<SaleCashReceive>().OrderBy(r => r.cash_receive_ref_id).ToList();
                Assert.Equal(new[] { 2000m, 500m }, kept.Select(r => r.receive_amount));
                // Each offline receipt is type "o", dirty, on the session's account and for Daw
                // Mya.
                Assert.All(kept, r => Assert.Equal(("o", true, AppSession.AccountId, (Guid?)Customer), (r.invtype, r.dirty, r.accid.Value, r.customerid)));
                var screen = host.Screen.Show();
                Assert.Contains($"\"{kept[0].cash_receive_ref_id} | ", screen);
                Assert.Contains("\"2,500\"", screen);  // the receipts' total
                // The list shows a count of 2 and a total of 2,000 + 500 = 2,500.
                Assert.Contains("\": 2\"", screen);
                // a row opens its receipt
                AppSession.Do(host, "tap " + kept[1].cash_receive_ref_id);
                Assert.True(host.Screen.WaitForText("== CreditPaymentEntryPage", AppSession.Wait), host.Screen.Show());
                Assert.Contains($"Entry \"{kept[1].cash_receive_ref_id}\"", host.Screen.Show());
                Assert.Contains("NumericEntry \"500\"", host.Screen.Show());

                // with the network back, the sync sends them under numbers no other receipt has, and the list lets them go
                host.Screen.Execute("network on");
                AppSession.Do(host, "back");
                AppSession.SyncOfflineData(host, servers);
                var numbers = servers.Rows("sale_cash_receive").Select(r => (string)r["cash_receive_ref_id"]).ToList();
                // Three distinct numbers means neither synced receipt reused 00001 or each other's
                // number.
                Assert.Equal(3, numbers.Distinct().Count());
                AppSession.Do(host, "tap Menu", "tap Credit/Payment");
                // After the sync the list no longer shows the local receipts.
                Assert.True(host.Screen.WaitFor(s => !s.Contains($"\"{kept[0].cash_receive_ref_id} | "), AppSession.Wait), host.Screen.Show());
            }
            finally
            {
                // Turning the network on is repeated here so a failure before the earlier call
                // still restores it.
                host.Screen.Execute("network on");
                // unsynced receipts would keep the next test's login from choosing its business
                foreach (var receipt in AppSession.Local<SaleCashReceive>())
                    MainLoop.Invoke(() => RalriVio.DataAccess.SaleCashReceive.DeleteAsync(receipt.cash_receive_id)).Wait();
            }
        }

        [Fact]
        public void OtherTransactionReceiptIsSavedWithoutInvoices()
        {
            // the server refuses every receipt delete (0 rows)
            using var host = AppSession.LoginBehindGate(servers, With(SeedWithCreditInvoices(), new { }, new Dictionary<string, object> { ["sale_cash_receive/Delete"] = 0 }));
            AppSession.Do(host, "tap Menu", "tap Customer Dashboard");
            // Settle lets the dashboard finish loading before Add is tapped.
            host.Screen.Settle(TimeSpan.FromSeconds(3));
            AppSession.Do(host, "tap Add", "tap Other Transaction");
            Assert.True(host.Screen.WaitForText("== CreditPaymentEntryPage \"Other Transaction\"", AppSession.Wait), host.Screen.Show());
            // no amount: refused
            AppSession.Do(host, "tap Save");
            Assert.Contains(AppResources.OtherTransactionReceiveWarning, host.Screen.Show());
            // more than the customer's open invoices: an other transaction is not spread over them
            AppSession.Do(host, "tap Error Dialog Ok", $"type {ReceiveEntry(host).Number} 7000", "tap Save");
            Assert.Contains("Payment : 7,000⏎Do you want to save data?", host.Screen.Show());
            AppSession.Do(host, "tap Yes");

            var receipt = servers.Rows("sale_cash_receive").Single();
            // The receipt is type "t" for the customer, with no payment lines.
            Assert.Equal(("t", 7000m, Customer), ((string)receipt["invtype"], (decimal)receipt["receive_amount"], (Guid)receipt["customerid"]));
            Assert.Empty(receipt["voucher_payments"].AsArray());
            // a delete the server refused leaves the page open
            AppSession.Do(host, "tap Delete", "tap Yes");
            Assert.Contains("== CreditPaymentEntryPage \"Other Transaction\"", host.Screen.Show());
            // the day's next receipt takes the next number
            AppSession.Do(host, "back", "tap Add", "tap Other Transaction");
            Assert.True(host.Screen.WaitForText("== CreditPaymentEntryPage \"Other Transaction\"", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, $"type {ReceiveEntry(host).Number} 300", "tap Save", "tap Yes");
            Assert.True(host.Screen.WaitFor(_ => servers.Rows("sale_cash_receive").Count == 2, AppSession.Wait), AppSession.Why(host, servers));
            var numbers = servers.Rows("sale_cash_receive").OrderBy(r => (decimal)r["receive_amount"]).Select(r => (string)r["cash_receive_ref_id"]).ToArray();
            // The later 300 receipt gets OTC1-…00002, and the first one at 7,000 keeps 00001.
            Assert.Matches(@"^OTC1-\d{6}00002$", numbers[0]);
            Assert.Matches(@"^OTC1-\d{6}00001$", numbers[1]);
        }

        [Fact]
        public void DigitalPaymentClaimForTheChosenInvoicesEndsInSuccess()
        {
            // The claim route answers ResponseCode 1, which lets the claim go on to the waiting
            // state.
            var seed = With(SeedWithCreditInvoices(), null, new Dictionary<string, object> { ["payment/RequestClaimPayment"] = new { ResponseCode = 1, ResponseMessage = "" } });
            using var host = AppSession.LoginBehindGate(servers, seed);
            AppSession.Do(host, "tap Menu", "tap Customer Dashboard");
            host.Screen.Settle(TimeSpan.FromSeconds(3));
            AppSession.Do(host, "tap Add", "tap Claim With Digital Payment");
            Assert.True(host.Screen.WaitForText("\"SVC1-0002\"", AppSession.Wait), host.Screen.Show());
            // no phone: refused
            AppSession.Do(host, "type veMobile ", "tap Save");
            Assert.Contains("Please fill mobile.", host.Screen.Show());
            Assert.Empty(servers.Rows("sale_cash_receive"));
            AppSession.Do(host, "type veMobile 0922222222");
            // no invoice chosen: refused
            AppSession.Do(host, "tap Save");
            Assert.Contains("Please select invoice.", host.Screen.Show());
            Assert.Empty(servers.Rows("sale_cash_receive"));
            AppSession.Do(host, "tap Error Dialog Ok");
            // Each invoice's CheckBox is the first one numbered after its reference label.
            foreach (var invoice in new[] { "SVC1-0001", "SVC1-0002" })
                AppSession.Do(host, "tap " + host.Screen.Items.First(i => i.Kind == "CheckBox" && i.Number > host.Screen.Items.First(l => l.Text == invoice).Number).Number);
            // The read-only amount becomes 2,000 + 3,000 = 5,000 for the two chosen invoices.
            Assert.Contains("NumericEntry \"5,000\" [read-only", host.Screen.Show());
            AppSession.Do(host, "tap Save");
            // the claim waits for the payment provider, with what it asked for
            Assert.True(host.Screen.WaitForText("Waiting Payment...", AppSession.Wait), host.Screen.Show());
            var screen = host.Screen.Show();
            Assert.Contains("Label \"0922222222\"", screen);
            Assert.Contains("Label \"5,000 MMK\"", screen);
            Assert.Contains("Label \"SVC1-0001, SVC1-0002\"", screen);
            var receipt = servers.Rows("sale_cash_receive").Single();
            // The receipt row exists while the claim is still waiting. It is type "o" with the
            // paytype shown, for the customer.
            Assert.Equal((5000m, "AYAPAY", "o", Customer), ((decimal)receipt["receive_amount"], (string)receipt["paytype"], (string)receipt["invtype"], (Guid)receipt["customerid"]));

            // the ERP server tells the branch's phones that the claim was paid
            var hub = new HubConnectionBuilder().WithUrl(servers.ErpUrl + "/ebshub").Build();
            hub.StartAsync().Wait(AppSession.Wait);
            try
            {
                // A message for the session's branch with action "claim payment success" turns the
                // waiting page to Success.
                hub.SendAsync("SendMessage", new Model.HubMessage { UserId = "system", BranchId = AppSession.BranchId, ActionName = "claim payment success", ActionType = Model.ActionType.Update }).Wait(AppSession.Wait);
                Assert.True(host.Screen.WaitForText("Label \"Success\"", AppSession.Wait), host.Screen.Show());
                Assert.DoesNotContain("Waiting Payment...", host.Screen.Show());
            }
            finally
            {
                // The hub connection is disposed in finally, so a failed wait does not leave it
                // open.
                hub.DisposeAsync().AsTask().Wait();
            }
            AppSession.Do(host, "tap Close");
        }

        [Fact]
        public void QrScanHubOffersTheModesTheUserMayUse()
        {
            using var host = AppSession.LoginBehindGate(servers, SaleSeed());
            AppSession.Do(host, "tap Menu", "tap PrintQR");

            var screen = host.Screen.Show();
            Assert.Contains("#fDeliverToGate", screen);
            Assert.Contains("#fProformaSalesStockIssue", screen);
            // fSalesStockIssue is missing because the seed's rights lack mobileScanQrToIssueStock,
            // while the other two modes have their rights granted.
            Assert.DoesNotContain("#fSalesStockIssue", screen);  // no right to mobileScanQrToIssueStock
        }
    }
}
