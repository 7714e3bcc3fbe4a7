// Sale jobs (issue 15) on the device stand-in, against the server stand-ins and Azurite; printouts read back with pdftotext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Azure.Storage.Blobs;
using DeviceStandIn;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>Sale jobs J37–J59 (invoices, payments, orders, delivery, warranty) on the device stand-in.</summary>
    [Collection("RalriVio core statics")]
    public class SaleJobsTests
    {
        static readonly Guid Customer = Guid.Parse("22222222-0000-0000-0000-000000000003");
        static readonly Guid Widget = Guid.Parse("22222222-0000-0000-0000-000000000011");
        static readonly Guid Gadget = Guid.Parse("22222222-0000-0000-0000-000000000012");
        static readonly Guid SalePerson = Guid.Parse("22222222-0000-0000-0000-000000000004");

        readonly ServerFixture servers;
        public SaleJobsTests(ServerFixture servers) => this.servers = servers;

        static string SaleSeed(string hosting = "Cloud", bool cloudStorage = false)
        {
            var branch = AppSession.BranchId;
            return AppSession.Seed(new[] { "MnuSaleToolStripMenuItem", "MnuSaleOrderToolStripMenuItem", "MnuSaleReturnToolStripMenuItem", "SaleVoucherListToolStripMenuItem", "CashReceiveToolStripMenuItem1", "lblTitleOfWarranty", "CustomerToolStripMenuItem", "allowToChangeSaleDiscount", "allowToChangeSaleTax", "allowToChangeFreightCharge", "mobileScanQrToDeliver", "mobileScanQrForDeliveryOrder" }, new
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

        /// <summary>The server stand-in's stored rows of a table (its store file).</summary>
        JsonArray ServerRows(string table)
        {
            var file = new DirectoryInfo(Path.GetDirectoryName(servers.Log)).GetFiles("store.json", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).Last();
            return JsonNode.Parse(File.ReadAllText(file.FullName))["tables"][table]?.AsArray() ?? new JsonArray();
        }

        /// <summary>The app's local rows, read on its main thread.</summary>
        static List<T> Local<T>() where T : new() => MainLoop.Invoke(() => Variables.SQLiteConn.Table<T>().ToListAsync().Result);

        /// <summary>The server goes away; the phone's network service notices it (as on a network change; an
        /// On-Premise business, whose probe asks the server itself).</summary>
        void GoOffline()
        {
            servers.Stop();
            Assert.True(MainLoop.Invoke(() => Xamarin.Forms.DependencyService.Get<Services.INetworkService>().UpdateIsConnectedWithServer(null)).Wait(AppSession.Wait));
            Assert.False(Variables.IsConnectedWithServer);
        }

        /// <summary>Logs in, opens a sale voucher page from the menu for Daw Mya and taps Widget twice and Gadget once.</summary>
        DeviceHost OpenVoucherWithTwoLines(string menu, string hosting = "Cloud", bool cloudStorage = false)
        {
            var host = AppSession.OpenLoginPage(servers, SaleSeed(hosting, cloudStorage));
            // the app reads the business's settings (cloud storage use) when the business is picked in the login page
            if (cloudStorage && !host.Screen.Show().Contains("\"Click Set Up Business\""))
            {
                AppSession.Do(host, "tap slServerIp", "tap Acme");
                Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            }
            AppSession.LogIn(host, servers);
            AppSession.Do(host, "tap Menu", "tap " + menu, "tap Daw Mya");
            Assert.True(host.Screen.WaitForText("Customer : C-001, Daw Mya", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap Widget/pcs | W1 | 1,500 MMK", "tap Widget/pcs | W1 | 1,500 MMK", "tap Gadget/pcs | G1 | 2,500 MMK");
            Assert.Contains("Description (Qty: 3)", host.Screen.Show());
            Assert.Contains("\"5,500\"", host.Screen.Show());
            return host;
        }

        static void AssertTwoLines(IEnumerable<(string name, decimal qty, decimal price, decimal amount)> lines)
        {
            Assert.Equal(new[] { ("Gadget", 1m, 2500m, 2500m), ("Widget", 2m, 1500m, 3000m) }, lines.OrderBy(l => l.name).ToArray());
        }

        [Fact]
        public void InvoiceOfTwoItemsIsSavedToTheServerWithItsTotals()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            AppSession.Do(host, "tap Save");

            var voucher = ServerRows("sale_voucher").Single().AsObject();
            Assert.Equal("s", (string)voucher["invtype"]);
            Assert.Equal("SVC1-" + DateTime.Now.ToString("yyMMdd") + "00001", (string)voucher["voucher_ref_id"]);
            Assert.Equal(5500m, (decimal)voucher["total"]);
            AssertTwoLines(voucher["sale_vouchers_details"].AsArray().Select(d => ((string)d["item_name"], (decimal)d["qty"], (decimal)d["price"], (decimal)d["lineamount"])));
            Assert.DoesNotContain(Local<SaleVoucherSync>(), v => v.voucherid == (Guid)voucher["voucherid"]);
        }

        [Theory]
        [InlineData("Proforma Invoice", "s", "SP", true)]    // J38
        [InlineData("Return", "r", "SR", false)]             // J39
        [InlineData("Order", "o", "SO", false)]              // J40
        public void VoucherKindsFromTheMenuAreSavedWithTheirTypeAndPrefix(string menu, string invtype, string prefix, bool remainingStock)
        {
            using var host = OpenVoucherWithTwoLines(menu);
            AppSession.Do(host, "tap Save");

            var voucher = ServerRows("sale_voucher").Single().AsObject();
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

            var parked = Local<SaleVoucherSync>().Single(v => v.invtype == "t");
            Assert.Equal(5500m, parked.total);
            Assert.Empty(ServerRows("sale_voucher"));
        }

        [Fact]
        public void InvoiceSavedWithoutTheServerIsKeptLocallyAsDirtyAndListed()
        {
            using var host = OpenVoucherWithTwoLines("Invoice", "On-Premise");
            GoOffline();
            var before = Local<SaleVoucherSync>().Select(v => v.voucherid).ToList();
            AppSession.Do(host, "tap Save");

            var voucher = Local<SaleVoucherSync>().Single(v => !before.Contains(v.voucherid));
            Assert.True(voucher.dirty);
            Assert.Equal(5500m, voucher.total);
            AssertTwoLines(Local<Models.SaleVoucherDetail>().Where(d => d.voucherid == voucher.voucherid).Select(d => (d.item_name, d.qty, d.price, d.lineamount)));

            // J47: the local invoice list shows it
            AppSession.Do(host, "tap Menu", "tap Invoice List", "tap Sale");
            Assert.True(host.Screen.WaitForText(voucher.voucher_ref_id, AppSession.Wait), host.Screen.Show());
        }

        static string PdfText(string path)
        {
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text;
        }

        static void AssertVoucherText(string text)
        {
            Assert.Matches(@"Widget +1,500 +2 +3,000", text);
            Assert.Matches(@"Gadget +2,500 +1 +2,500", text);
            Assert.Matches(@"Total Amount +5,500", text);
        }

        /// <summary>Picks the Android print service in the printer settings popup the first print opens, and closes it.</summary>
        static void ChooseAndroidPrintService(DeviceHost host)
        {
            Assert.True(host.Screen.WaitForText("-- popup PrinterSettingsPage", AppSession.Wait), host.Screen.Show());
            var items = host.Screen.Items.ToList();
            var radio = items.Last(i => i.Kind == "RadioButton" && i.Number < items.First(l => l.Text == "Android Print Service").Number);
            AppSession.Do(host, "tap " + radio.Number, "tap OK");
        }

        [Fact]
        public void PrintedInvoiceReachesThePrinterAndTheBlobStoreAndIsLocked()
        {
            using var host = OpenVoucherWithTwoLines("Invoice", cloudStorage: true);
            AppSession.Do(host, "tap Save", "tap Print");
            ChooseAndroidPrintService(host);
            var printed = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "print");
            Assert.True(host.Screen.WaitFor(_ => Directory.Exists(printed) && Directory.GetFiles(printed, "*.pdf").Length > 0, AppSession.Wait), host.Screen.Show());
            AssertVoucherText(PdfText(Directory.GetFiles(printed, "*.pdf").OrderBy(File.GetLastWriteTimeUtc).Last()));

            Assert.True(host.Screen.WaitFor(_ => (bool?)ServerRows("sale_voucher").Single()["lock"] == true, AppSession.Wait), host.Screen.Show());
            var voucher = ServerRows("sale_voucher").Single();
            Assert.Equal(1, (int)voucher["printed_count"]);
            var blob = new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName)
                .GetBlobs().Single(b => b.Name.EndsWith("v/" + (string)voucher["voucherid"] + ".pdf"));
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName).GetBlobClient(blob.Name).DownloadTo(pdf);
            AssertVoucherText(PdfText(pdf));
        }

        [Fact]
        public void FullPaymentIsSavedWithTheInvoice()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            AppSession.Do(host, "tap Payment", "tap Full Payment");
            AppSession.Do(host, "tap Save");

            var voucher = ServerRows("sale_voucher").Single();
            var receipt = voucher["sale_vouchers_cashreceives"].AsArray().Single();
            Assert.Equal(5500m, (decimal)receipt["receive"]);
            Assert.Equal(5500m, (decimal)voucher["total"]);
        }

        [Fact]
        public void VoucherDiscountLowersTheTotalShownAndSaved()
        {
            using var host = OpenVoucherWithTwoLines("Invoice");
            // the percent steps with its + button (a typed percent is not taken: the entry's binding is one-way)
            AppSession.Do(host, "tap 0 | Discount", "tap +", "tap +", "tap Continue");
            Assert.Contains("\"110 | Discount\"", host.Screen.Show());
            Assert.Contains("\"5,390\"", host.Screen.Show());
            AppSession.Do(host, "tap Save");

            var voucher = ServerRows("sale_voucher").Single();
            Assert.Equal(110m, (decimal)voucher["discount_amount"]);
            Assert.Equal(5390m, (decimal)voucher["total"]);
        }

        [Fact]
        public void CustomerReceiptBeyondTheOpenCreditIsRefused()
        {
            using var host = AppSession.LoginBehindGate(servers, SaleSeed());
            AppSession.Do(host, "tap Menu", "tap Credit/Payment", "tap Add");
            if (host.Screen.Show().Contains("Choose Customer"))
                AppSession.Do(host, "tap Daw Mya");
            Assert.True(host.Screen.WaitForText("== CreditPaymentEntryPage", AppSession.Wait), host.Screen.Show());
            var receive = host.Screen.Items.First(i => i.Kind == "NumericEntry" && i.Number > host.Screen.Items.First(l => l.Text == "Receive").Number);
            AppSession.Do(host, $"type {receive.Number} 3000", "tap Save");

            Assert.Contains("Credit Receive Warning", host.Screen.Show());
            Assert.Empty(ServerRows("sale_cash_receive"));
        }


        [Fact]
        public void QrScanHubOffersTheModesTheUserMayUse()
        {
            using var host = AppSession.LoginBehindGate(servers, SaleSeed());
            AppSession.Do(host, "tap Menu", "tap PrintQR");

            var screen = host.Screen.Show();
            Assert.Contains("#fDeliverToGate", screen);
            Assert.Contains("#fProformaSalesStockIssue", screen);
            Assert.DoesNotContain("#fSalesStockIssue", screen);  // no right to mobileScanQrToIssueStock
        }
    }
}
