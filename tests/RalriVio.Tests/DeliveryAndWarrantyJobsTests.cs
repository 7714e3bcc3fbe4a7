// Delivery and warranty jobs on the device stand-in, against the server stand-ins and Azurite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Azure.Storage.Blobs;
using DeviceStandIn;
using RalriVio.Globals;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>Sale delivery orders and returns, QR scans at the gate and warranty claims on the device stand-in.</summary>
    [Collection("RalriVio core statics")]
    public class DeliveryAndWarrantyJobsTests
    {
        /// <summary>
        /// Fixed ids used both in the seeded tables and in the assertions, so rows read back from
        /// the server or the device can be matched to what Seed wrote.
        /// </summary>
        static readonly Guid Customer = Guid.Parse("22222222-0000-0000-0000-000000000003");
        static readonly Guid Widget = Guid.Parse("22222222-0000-0000-0000-000000000011");
        static readonly Guid Gadget = Guid.Parse("22222222-0000-0000-0000-000000000012");
        static readonly Guid SalePerson = Guid.Parse("22222222-0000-0000-0000-000000000004");

        readonly ServerFixture servers;
        public DeliveryAndWarrantyJobsTests(ServerFixture servers) => this.servers = servers;

        /// <summary>
        /// Builds the seed for AppSession.Seed from a price type, two warranty items with prices,
        /// one credit customer, the EBSHM option set to the hosting argument, and a sale person,
        /// all in AppSession.BranchId. Tables in extra replace same-named seeded tables whole
        /// rather than merging. For example, the warranty print test passes its own program_option,
        /// so it must repeat EBSHM = Cloud. The "version" answer carries the app id, business name
        /// and the cloudstorage_use flag. Entries in replies add to or override the answers by key.
        /// </summary>
        static string Seed(string[] rights, object extra = null, bool cloudStorage = false, string hosting = "Cloud", Dictionary<string, object> replies = null)
        {
            var branch = AppSession.BranchId;
            // Serialized and parsed back into a JsonObject so that whole tables can be swapped by
            // key below.
            var tables = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(new
            {
                price_type = new[] { new { priceid = 1, price_name = "Retail", show_in_pos = true, public_price = true, currid = "MMK", rowid = Guid.NewGuid(), branches = new[] { branch } } },
                item = new[]
                {
                    new { itemid = Widget, item_name = "Widget", item_code = "W1", barcode = "111", unit = "pcs", package = 1m, warranty = true, branchid = branch },
                    new { itemid = Gadget, item_name = "Gadget", item_code = "G1", barcode = "222", unit = "pcs", package = 1m, warranty = true, branchid = branch }
                },
                item_price = new[]
                {
                    new { rowid = Guid.NewGuid(), itemid = Widget, priceid = 1, price = 1500m, discount = 0m, tax = 0m, branchid = branch },
                    new { rowid = Guid.NewGuid(), itemid = Gadget, priceid = 1, price = 2500m, discount = 0m, tax = 0m, branchid = branch }
                },
                sale_customer = new[] { new { customerid = Customer, customer_ref_id = "C-001", name = "Daw Mya", mobile = "0911111111", allowcredit = true, creditlimit_amount = 1000000m, priceid = 1, is_consign = true, branches = new[] { branch } } },
                program_option = new[] { new { optionid = "EBSHM", value = hosting } },
                sale_person = new[] { new { salepersonid = SalePerson, saleperson_ref_id = "SP1", name = "Ko Aung", branchid = branch } }
            })).AsObject();
            // DeepClone is needed because a System.Text.Json node that already has a parent cannot
            // be added to another object.
            if (extra != null)
                foreach (var t in JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(extra)).AsObject().ToList())
                    tables[t.Key] = t.Value?.DeepClone();
            var answers = new Dictionary<string, object> { ["version"] = new { App = new { appid = "APP1", bname = "Acme Trading", cloudstorage_use = cloudStorage }, Version = new { app_mobile = 1.0m } } };
            // A reply with the same key replaces the default one, e.g. ["warranty/Save"] = 0 in
            // the refused-claim test.
            foreach (var r in replies ?? new Dictionary<string, object>()) answers[r.Key] = r.Value;
            return AppSession.Seed(rights, tables, answers);
        }



        /// <summary>Gives the device a phone's screen for the test (pages are sized, so their OnSizeAllocated runs, as
        /// on a phone), and takes it away again afterwards, with the phone flag that the sized shell set.</summary>
        static void OnPhoneScreen(Action job)
        {
            MainLoop.Invoke(() => Platform.ScreenBounds = new Xamarin.Forms.Rectangle(0, 0, 411, 731));
            // The finally resets the screen and the isPhone flag even when an assertion throws, so
            // the next test in the collection does not start on a phone screen.
            try { job(); }
            finally { MainLoop.Invoke(() => { Platform.ScreenBounds = null; Variables.isPhone = false; }); }
        }

        /// <summary>Logs in; with cloud storage, the business is picked again in the login page so that the app reads its settings.</summary>
        DeviceHost LogIn(string seed, bool cloudStorage)
        {
            var host = AppSession.OpenLoginPage(servers, seed);
            // The business is picked again only when the login page is not already asking to set
            // one up. Login then waits until no popup is left over from that choice.
            if (cloudStorage && !host.Screen.Show().Contains("\"Click Set Up Business\""))
            {
                AppSession.Do(host, "tap slServerIp", "tap Acme");
                Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            }
            AppSession.LogIn(host, servers);
            return host;
        }

        /// <summary>The item numbered after the label with this text, of this kind (a control without a name of its own).</summary>
        static int After(DeviceHost host, string label, string kind)
        {
            host.Screen.Show();
            var items = host.Screen.Items;
            // Finds the label by its exact text, then returns the lowest-numbered item of the kind
            // that comes after it. First throws if the label or such an item is missing.
            // After(host, "Customer", "StackLayout") gives the number that the tests then tap as
            // "tap N".
            return items.First(i => i.Kind == kind && i.Number > items.First(l => l.Text == label).Number).Number;
        }

        static string PdfText(string path)
        {
            // Runs pdftotext with -layout and "-" as the output, so the text goes to standard
            // output with each printed row kept on one line. The single-line regexes in the
            // delivery test depend on that.
            var pdftotext = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true });
            // Output is read to the end before WaitForExit, so a full pipe buffer cannot leave
            // both processes waiting on each other.
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text;
        }

        /// <summary>The newest PDF the print service received, as text.</summary>
        static string PrintedText(DeviceHost host, DateTime since)
        {
            var printed = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "print");
            // Only PDFs written at or after since count, so a print left by an earlier test cannot
            // satisfy the wait.
            Assert.True(host.Screen.WaitFor(_ => Directory.Exists(printed) && Directory.GetFiles(printed, "*.pdf").Any(f => File.GetLastWriteTimeUtc(f) >= since), AppSession.Wait), host.Screen.Show());
            // When several PDFs qualify, the one with the latest write time is read.
            return PdfText(Directory.GetFiles(printed, "*.pdf").OrderBy(File.GetLastWriteTimeUtc).Last());
        }

        /// <summary>A PDF of the blob store, as text.</summary>
        static string BlobText(string nameEnd)
        {
            var container = new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName);
            // Single throws unless exactly one blob name ends with nameEnd, so a missing or
            // repeated upload fails the test here.
            var blob = container.GetBlobs().Single(b => b.Name.EndsWith(nameEnd));
            // The blob is downloaded to a new temp file because pdftotext reads from a path.
            var pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            container.GetBlobClient(blob.Name).DownloadTo(pdf);
            return PdfText(pdf);
        }

        [Fact]
        public void WarrantyClaimOfTwoItemsIsSavedListedAndPrinted() => OnPhoneScreen(() =>
        {
            // the sale person and the customer sign before the claim prints (the first print also asks for the printer)
            var options = new { program_option = new[] { new { optionid = "EBSHM", value = "Cloud" }, new { optionid = "MSSPS", value = "true" }, new { optionid = "MSCS", value = "true" } } };
            // cloudStorage is passed twice: to Seed, for the version reply's flag, and to LogIn,
            // so the business is picked again and its settings are read.
            using var host = LogIn(Seed(new[] { "lblTitleOfWarranty" }, options, cloudStorage: true), cloudStorage: true);
            AppSession.Do(host, "tap Menu", "tap Warranty", "tap Add");
            Assert.True(host.Screen.WaitForText("== WarrantyEntryPage", AppSession.Wait), host.Screen.Show());
            // The customer picker has no name of its own, so it is reached through After. Each
            // "tap Item" followed by an item name adds one line with quantity 1.
            AppSession.Do(host, "tap " + After(host, "Customer", "StackLayout"), "tap Daw Mya", "tap Item", "tap Widget", "tap Item", "tap Gadget");
            Assert.Contains("SwipeView \"Widget/pcs | W1 | 1\"", host.Screen.Show());
            Assert.Contains("SwipeView \"Gadget/pcs | G1 | 1\"", host.Screen.Show());
            AppSession.Do(host, "tap Save");

            // Single also checks that the save produced exactly one claim row on the server.
            var claim = servers.Rows("warranty").Single();
            Assert.Equal(Customer, (Guid)claim["customerid"]);
            Assert.StartsWith("WDC1-", (string)claim["warranty_ref_id"]);
            // The lines are sorted by name so the comparison does not depend on server order, and
            // each line must point back to the claim's warrantyid.
            var lines = servers.Rows("warranty_detail").Select(d => ((string)d["item_name"], (decimal)d["qty"], (Guid)d["warrantyid"])).OrderBy(d => d.Item1);
            Assert.Equal(new[] { ("Gadget", 1m, (Guid)claim["warrantyid"]), ("Widget", 1m, (Guid)claim["warrantyid"]) }, lines);
            // Once the server accepts the claim, the device copy is no longer dirty. Compare the
            // two On-Premise tests below, where it stays dirty.
            Assert.False(AppSession.Local<Models.Warranty>().Single(w => w.warrantyid == (Guid)claim["warrantyid"]).dirty);

            // Taken before printing, so PrintedText only accepts the PDF made by this print.
            var since = DateTime.UtcNow;
            AppSession.Do(host, "tap Sign Print");
            Assert.True(host.Screen.WaitForText("-- popup PopupSignaturePad", AppSession.Wait), host.Screen.Show());
            // Two signatures are drawn, with Next between them, before Save.
            // ChooseAndroidPrintService then answers the printer choice that the first print asks
            // for.
            AppSession.Do(host, "sign SignaturePadView", "tap Next", "sign SignaturePadView", "tap Save");
            AppSession.ChooseAndroidPrintService(host);
            var text = PrintedText(host, since);
            Assert.Contains("Daw Mya", text);
            Assert.Contains("Widget", text);
            Assert.Contains("Gadget", text);
            // the PDF goes to the blob store and its address to the server
            Assert.True(host.Screen.WaitFor(_ => File.ReadAllText(servers.Log).Contains("POST /api/warranty/UpdateUrlPdf"), AppSession.Wait), AppSession.Why(host, servers));
            // The uploaded blob is named after the claim's id under "w/", and its text must list
            // the second item too.
            Assert.Contains("Gadget", BlobText("w/" + (string)claim["warrantyid"] + ".pdf"));

            // back in the list, the claim is there
            AppSession.Do(host, "tap Back");
            Assert.True(host.Screen.WaitForText("CollectionView item \"" + (string)claim["warranty_ref_id"], AppSession.Wait), host.Screen.Show());
            Assert.Contains("\": 1\"", host.Screen.Show());
        });

        /// <summary>
        /// For a delivery (sttype B) the customer is the destination and the app's warehouse the
        /// source. For a return (sttype D) the two sides swap, which the last two arguments name.
        /// </summary>
        [Theory]
        [InlineData("Delivery Order(Sale)", "B", "to_warehouseid", "from_warehouseid")]
        [InlineData("Return(Sale)", "D", "from_warehouseid", "to_warehouseid")]
        public void SaleDeliveryOfTwoItemsIsSavedPrintedAndListed(string menu, string sttype, string customerSide, string warehouseSide) => OnPhoneScreen(() =>
        {
            using var host = LogIn(Seed(new[] { "cmdSaleDeliveryOrderList" }), false);
            AppSession.Do(host, "tap Menu", "tap " + menu, "tap Add");
            Assert.True(host.Screen.WaitForText("== WarehouseTransferDetailPage", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap " + After(host, "Customer", "StackLayout"), "tap Daw Mya", "tap Item", "tap Widget", "tap Item", "tap Gadget");
            // Tapping the Widget line and + raises its quantity to 2, as the next assertion
            // checks. This Save belongs to the line; the order is saved by the later Save.
            AppSession.Do(host, "tap 1 | Widget", "tap +", "tap Save");
            Assert.Contains("SwipeView \"1 | Widget/pcs | W1 | 2\"", host.Screen.Show());
            // Screen text kept from before saving, so the reference number shown then can be
            // compared with the one the server stored.
            var unsaved = host.Screen.Show();
            Assert.Contains("SwipeView \"2 | Gadget/pcs | G1 | 1\"", unsaved);
            AppSession.Do(host, "tap Save");

            var order = servers.Rows("warehouse_transfer").Single();
            Assert.Equal(sttype, (string)order["sttype"]);
            Assert.StartsWith("SDC1-", (string)order["stocktransfer_ref_id"]);
            // the number shown before saving is the one saved
            Assert.Contains("Entry \"" + (string)order["stocktransfer_ref_id"] + "\"", unsaved);
            Assert.Equal(Customer, (Guid)order[customerSide]);
            // The app's own warehouse must be on the side opposite the customer.
            Assert.Equal(AppSession.WarehouseId, (Guid)order[warehouseSide]);
            // Quantities reflect the + tap: Widget 2 and Gadget 1, sorted by name.
            Assert.Equal(new[] { ("Gadget", 1m), ("Widget", 2m) }, order["detail"].AsArray().Select(d => ((string)d["item_name"], (decimal)d["qty"])).OrderBy(d => d.Item1));

            var since = DateTime.UtcNow;
            AppSession.Do(host, "tap Print");
            AppSession.ChooseAndroidPrintService(host);
            var text = PrintedText(host, since);
            Assert.Contains((string)order["stocktransfer_ref_id"], text);
            // The dot does not match a line feed, so the item name and its quantity must stand on
            // the same printed row.
            Assert.Matches(@"Widget.* 2\b", text);
            Assert.Matches(@"Gadget.* 1\b", text);

            AppSession.Do(host, "tap Back");
            // After going back, the new order's number must appear in the list.
            Assert.True(host.Screen.WaitForText((string)order["stocktransfer_ref_id"], AppSession.Wait), host.Screen.Show());
        });

        /// <summary>A saved invoice on the server: Widget x2 and Gadget x1 for Daw Mya.</summary>
        static object Invoice(Guid id) => new
        {
            voucherid = id, voucher_ref_id = "SVC1-0001", invtype = "s", invdate = DateTime.Now, customerid = Customer, branchid = AppSession.BranchId,
            warehouseid = AppSession.WarehouseId, currid = "MMK", curr_rate = 1m, total = 5500m, is_remainingstock = false, isdelivered = false, isdelivered2 = false,
            dirtyat = DateTime.Now.AddMinutes(-5),
            sale_vouchers_details = new[]
            {
                new { voucherid = id, detailno = 1, itemid = Widget, item_name = "Widget", item_code = "W1", unit = "pcs", qty = 2m, price = 1500m, lineamount = 3000m, priceid = 1, warehouseid = AppSession.WarehouseId },
                new { voucherid = id, detailno = 2, itemid = Gadget, item_name = "Gadget", item_code = "G1", unit = "pcs", qty = 1m, price = 2500m, lineamount = 2500m, priceid = 1, warehouseid = AppSession.WarehouseId }
            }
        };

        /// <summary>
        /// mode is the PrintQR menu entry to open, deliver the toolbar button to tap, and flag the
        /// server column that must become true.
        /// </summary>
        [Theory]
        [InlineData("fSalesStockIssue", "tbiDeliver", "isdelivered")]          // take out stock
        [InlineData("fDeliverToGate", "tbiDeliverToGate", "isdelivered2")]     // deliver at the gate
        public void ScannedInvoiceIsDeliveredWithTheStockCheckersSignature(string mode, string deliver, string flag)
        {
            var invoiceId = Guid.NewGuid();
            // Seeds one unsent-to-stock invoice with the given id: Widget x2 and Gadget x1.
            using var host = LogIn(Seed(new[] { "mobileScanQrToIssueStock", "mobileScanQrToDeliver", "MnuSaleToolStripMenuItem" }, new { sale_voucher = new[] { Invoice(invoiceId) } }, cloudStorage: true), cloudStorage: true);
            AppSession.Do(host, "tap Menu", "tap PrintQR", "tap " + mode);
            // The scanned code is a link whose file name is the invoice id. The test below shows
            // that a file name that is not an id is refused.
            AppSession.Do(host, "scan https://cdn.example/APP1/v/" + invoiceId + ".pdf");
            Assert.True(host.Screen.WaitFor(s => s.StartsWith("== SaleVoucherEntryPage") && s.Contains("SVC1-0001"), AppSession.Wait), AppSession.Why(host, servers));
            // Qty 3 is 2 Widgets plus 1 Gadget, and 5,500 is 2 × 1500 + 2500.
            Assert.Contains("Description (Qty: 3)", host.Screen.Show());
            Assert.Contains("\"5,500\"", host.Screen.Show());

            AppSession.Do(host, "tap " + deliver);
            Assert.True(host.Screen.WaitForText("-- popup PopupSignaturePad", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "sign SignaturePadView", "tap Save");

            // The cast to bool? makes a missing or null flag count as not yet delivered instead of
            // throwing while the wait polls.
            Assert.True(host.Screen.WaitFor(_ => (bool?)servers.Rows("sale_voucher").Single()[flag] == true, AppSession.Wait), string.Join(", ", servers.Rows("sale_voucher")) + AppSession.Why(host, servers));
            var invoice = servers.Rows("sale_voucher").Single();
            // Delivery sets scheck to 1, leaves the total and both detail lines as they were, and
            // stores an address for the checker's signature.
            Assert.Equal(1, (int)invoice["scheck"]);
            Assert.Equal(5500m, (decimal)invoice["total"]);
            Assert.Equal(2, invoice["sale_vouchers_details"].AsArray().Count);
            Assert.False(string.IsNullOrEmpty((string)invoice["url_cs_sign"]));
        }

        [Fact]
        public void ScannedDeliveryOrderIsIssuedWithTheIssuersSignature() => OnPhoneScreen(() =>
        {
            var orderId = Guid.NewGuid();
            // A saved delivery order (sttype B) from the app's warehouse to the customer, with
            // scheck_i still 0, so it can be issued.
            var order = new
            {
                stocktransferid = orderId, stocktransfer_ref_id = "SDC1-0007", stocktransferdate = DateTime.Now, sttype = "B", from_warehouseid = AppSession.WarehouseId,
                to_warehouseid = Customer, branchid = AppSession.BranchId, scheck_i = 0, scheck_r = 0,
                detail = new[]
                {
                    new { stocktransferid = orderId, detailno = 1, itemid = Widget, item_name = "Widget", item_code = "W1", qty = 2m },
                    new { stocktransferid = orderId, detailno = 2, itemid = Gadget, item_name = "Gadget", item_code = "G1", qty = 1m }
                }
            };
            using var host = LogIn(Seed(new[] { "mobileScanQrForDeliveryOrder", "cmdSaleDeliveryOrderList" }, new { warehouse_transfer = new[] { order } }, cloudStorage: true), cloudStorage: true);
            AppSession.Do(host, "tap Menu", "tap PrintQR", "tap fProformaSalesStockIssue");
            // Here the scanned code is the bare order id, not a link.
            AppSession.Do(host, "scan " + orderId);
            Assert.True(host.Screen.WaitForText("SwipeView \"2 | Gadget | G1 | 1\"", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("SwipeView \"1 | Widget | W1 | 2\"", host.Screen.Show());
            Assert.Contains("\"SDC1-0007\"", host.Screen.Show());
            // The customer is shown as reference id, then name.
            Assert.Contains("\"C-001, Daw Mya\"", host.Screen.Show());

            AppSession.Do(host, "tap Issue");
            Assert.True(host.Screen.WaitForText("-- popup PopupSignaturePad", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "sign SignaturePadView", "tap Save");

            // The server row is polled until scheck_i turns 1. The cast to int? keeps a missing
            // value from throwing.
            Assert.True(host.Screen.WaitFor(_ => (int?)servers.Rows("warehouse_transfer").Single()["scheck_i"] == 1, AppSession.Wait), string.Join(", ", servers.Rows("warehouse_transfer")) + AppSession.Why(host, servers));
            var issued = servers.Rows("warehouse_transfer").Single();
            // Issuing records the logged-in user and a JPEG address under w/i/ named after the
            // order id. The detail lines are left unchanged.
            Assert.Equal(AppSession.UserId, (string)issued["scheck_i_by"]);
            Assert.Contains("w/i/" + orderId + ".jpeg", (string)issued["scheck_i_url"]);
            Assert.Equal(new[] { ("Gadget", 1m), ("Widget", 2m) }, issued["detail"].AsArray().Select(d => ((string)d["item_name"], (decimal)d["qty"])).OrderBy(d => d.Item1));
        });

        [Fact]
        public void ACodeThatIsNoInvoiceOrAProformaIsNotDelivered()
        {
            var proformaId = Guid.NewGuid();
            // The invoice is turned into a JsonNode so one field can be changed. Marking
            // is_remainingstock makes it a proforma.
            var proforma = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(Invoice(proformaId)));
            proforma["is_remainingstock"] = true;
            using var host = LogIn(Seed(new[] { "mobileScanQrToIssueStock" }, new { sale_voucher = new[] { proforma } }), false);
            AppSession.Do(host, "tap Menu", "tap PrintQR", "tap fSalesStockIssue");

            // Each code is refused with its own message: a file name that is no id, then an id
            // that belongs to the proforma.
            foreach (var (code, refusal) in new[] { ("https://cdn.example/APP1/v/receipt.pdf", "Sale invoice is invalid."), ("https://cdn.example/APP1/v/" + proformaId + ".pdf", "Could not deliver proforma sale invoice.") })
            {
                AppSession.Do(host, "scan " + code);
                Assert.True(host.Screen.WaitForText(refusal, AppSession.Wait), AppSession.Why(host, servers));
                AppSession.Do(host, "tap OK");
                // After OK the app stays on the scan page with no popup, so the next code can be
                // scanned.
                Assert.StartsWith("== ScanVoucherToDeliverPage", host.Screen.Show());
                Assert.DoesNotContain("-- popup", host.Screen.Show());
            }
            // Neither refused scan may have marked the seeded voucher delivered.
            Assert.False((bool)servers.Rows("sale_voucher").Single()["isdelivered"]);
        }

        [Fact]
        public void WarrantyClaimRefusedByTheServerKeepsItsLinesOnTheDevice() => OnPhoneScreen(() =>
        {
            // On-Premise hosting, with the server answering 0 to warranty/Save, the refusal this
            // test names.
            using var host = LogIn(Seed(new[] { "lblTitleOfWarranty" }, hosting: "On-Premise", replies: new Dictionary<string, object> { ["warranty/Save"] = 0 }), false);
            AppSession.Do(host, "tap Menu", "tap Warranty", "tap Add");
            Assert.True(host.Screen.WaitForText("== WarrantyEntryPage", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap " + After(host, "Customer", "StackLayout"), "tap Daw Mya", "tap Item", "tap Widget", "tap Save");

            // The refused claim and its single line stay on the device, both still dirty.
            var claim = AppSession.Local<Models.Warranty>().Single(w => w.dirty);
            var line = AppSession.Local<Models.WarrantyDetail>().Single(d => d.warrantyid == claim.warrantyid);
            Assert.Equal(("Widget", 1m, true), (line.item_name, line.qty, line.dirty));
            // Details are deleted before the claim, so no dirty rows from this test are left on
            // the device.
            MainLoop.Invoke(async () => { await DataAccess.WarrantyDetail.Delete(claim.warrantyid); await DataAccess.Warranty.DeleteAsync(claim.warrantyid); }).Wait(AppSession.Wait);
        });

        [Fact]
        public void WarrantyClaimSavedWithoutTheServerIsKeptOnTheDeviceAsDirtyAndListed() => OnPhoneScreen(() =>
        {
            using var host = LogIn(Seed(new[] { "lblTitleOfWarranty" }, hosting: "On-Premise"), false);
            AppSession.Do(host, "tap Menu", "tap Warranty", "tap Add");
            Assert.True(host.Screen.WaitForText("== WarrantyEntryPage", AppSession.Wait), host.Screen.Show());
            AppSession.Do(host, "tap " + After(host, "Customer", "StackLayout"), "tap Daw Mya", "tap Item", "tap Widget", "tap Item", "tap Gadget");
            // The number shown before saving is read now, because the lookup below matches on it.
            // The try/finally switches the network back on even if Save throws.
            var ref_id = host.Screen.Items.First(i => i.Kind == "Entry" && i.Text.StartsWith("WDC1-")).Text;
            // saved with the phone's network off (airplane mode)
            try { AppSession.Do(host, "network off", "tap Save"); }
            finally { host.Screen.Execute("network on"); }

            // With no network the claim is kept locally, still dirty, with the chosen customer.
            var claim = AppSession.Local<Models.Warranty>().Single(w => w.warranty_ref_id == ref_id);
            Assert.True(claim.dirty);
            Assert.Equal(Customer, claim.customerid);
            var lines = AppSession.Local<Models.WarrantyDetail>().Where(d => d.warrantyid == claim.warrantyid).ToList();
            Assert.Equal(new[] { "Gadget", "Widget" }, lines.Select(d => d.item_name).OrderBy(n => n));
            // Both lines stay dirty as well.
            Assert.All(lines, d => Assert.True(d.dirty));

            AppSession.Do(host, "tap Back");
            // The list shows the claim from the device's own data, by the number read before
            // saving.
            Assert.True(host.Screen.WaitForText("CollectionView item \"" + ref_id, AppSession.Wait), host.Screen.Show());
            // the phone keeps nothing unsynced for the next test
            MainLoop.Invoke(async () => { await DataAccess.WarrantyDetail.Delete(claim.warrantyid); await DataAccess.Warranty.DeleteAsync(claim.warrantyid); }).Wait(AppSession.Wait);
        });
    }
}
