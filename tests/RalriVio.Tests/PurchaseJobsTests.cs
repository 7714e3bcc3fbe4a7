/*
 * Runs the app's purchase, supplier and customer screens on a DeviceHost against the fake servers
 * held by ServerFixture, and checks both what the screen shows and the rows the servers received.
 * PurchaseSeed gives the logged-in user a set of menu rights and seeds two items, two suppliers,
 * two customers and one price type, all in the session branch. VoucherWithLines builds the
 * purchase voucher most tests start from, a 2,750 total from two bolts at 1,200 and one nut at
 * 350. Tests drive the screen by tapping and typing on item text, names or numbers taken from
 * Screen.Items. Tests that turn the network off, add local payments or switch cloud storage on
 * undo this in finally blocks, since app statics are shared through the collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Collections.Generic;
using Azure.Storage.Blobs;
using DeviceStandIn;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>Customer, purchase and supplier jobs on the device stand-in.</summary>
    [Collection("RalriVio core statics")]
    public class PurchaseJobsTests
    {
        /// <summary>
        /// Fixed GUIDs let the seed rows and the assertions name the same suppliers, customers and
        /// items.
        /// </summary>
        static readonly Guid Alpha = Guid.Parse("33333333-0000-0000-0000-000000000021");
        static readonly Guid Beta = Guid.Parse("33333333-0000-0000-0000-000000000022");
        static readonly Guid Mya = Guid.Parse("33333333-0000-0000-0000-000000000031");
        static readonly Guid Hla = Guid.Parse("33333333-0000-0000-0000-000000000032");
        static readonly Guid Bolt = Guid.Parse("33333333-0000-0000-0000-000000000011");
        static readonly Guid Nut = Guid.Parse("33333333-0000-0000-0000-000000000012");

        /// <summary>
        /// Gives access to the server rows that assertions read (Rows) and lets a test stop the
        /// servers.
        /// </summary>
        readonly ServerFixture servers;
        public PurchaseJobsTests(ServerFixture servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// replies adds answers for extra server paths, keyed by path, on top of the seeded tables.
        /// </summary>
        static string PurchaseSeed(object replies = null)
        {
            // Every seeded row carries this branch id, so the branch filter of the logged-in
            // session shows them all.
            var branch = AppSession.BranchId;
            return AppSession.Seed(new[] { "MnuPurchaseToolStripMenuItem", "MnuPurchaseOrderToolStripMenuItem", "MnuPurchaseReturnToolStripMenuItem", "SupplierToolStripMenuItem",
                "PurchaseListToolStripMenuItem", "CashPaymentToolStripMenuItem", "PurchaseRequisition", "CustomerToolStripMenuItem", "lblTitleOfSaleCustomerActivity",
                "cmdExpenseAndOthersIncome", "allowToSeeCustomerFixedDiscount", "TaskList" }, new
            {
                item = new[]
                {
                    new { itemid = Bolt, item_name = "Bolt", item_code = "B1", barcode = "111", unit = "pcs", package = 0m, branchid = branch },
                    new { itemid = Nut, item_name = "Nut", item_code = "N1", barcode = "222", unit = "pcs", package = 0m, branchid = branch }
                },
                purchase_supplier = new[]
                {
                    new { supplierid = Alpha, supplier_ref_id = "S-001", name = "Alpha Trading", phone = "0922222222", city = "Yangon", address = "1 Strand Rd", suptype = "Local", branches = new[] { branch } },
                    new { supplierid = Beta, supplier_ref_id = "S-002", name = "Beta Metals", phone = "0933333333", city = "Mandalay", address = "2 Main Rd", suptype = "Import", branches = new[] { branch } }
                },
                sale_customer = new[]
                {
                    new { customerid = Mya, customer_ref_id = "C-001", name = "Daw Mya", mobile = "0911111111", priceid = 1, branches = new[] { branch } },
                    new { customerid = Hla, customer_ref_id = "C-002", name = "U Hla", mobile = "0944444444", priceid = 1, branches = new[] { branch } }
                },
                price_type = new[] { new { priceid = 1, price_name = "Retail", show_in_pos = true, public_price = true, currid = "MMK", rowid = Guid.NewGuid(), branches = new[] { branch } } }
            }, replies);
        }


        /// <summary>
        /// Logs in with the items' last purchase prices (and the business's cloud storage on or off), opens a new purchase
        /// voucher from the flyout item for Alpha Trading, adds Bolt twice and Nut once and, if asked, saves it.
        /// </summary>
        DeviceHost VoucherWithLines(string menu, bool save, bool cloudStorage = false)
        {
            // The last-purchase-price replies give the voucher lines their prices, 1,200 a bolt
            // and 350 a nut. The version reply carries the app id (later the first segment of the
            // blob path) and the cloud storage flag.
            var host = AppSession.OpenLoginPage(servers, PurchaseSeed(new Dictionary<string, object>
            {
                ["item/GetLastPurchasePrice/" + Bolt] = 1200m, ["item/GetLastPurchasePrice/" + Nut] = 350m,
                ["version"] = new { App = new { appid = "APP1", bname = "Acme Trading", cloudstorage_use = cloudStorage }, Version = new { app_mobile = 1.0m } }
            }));
            // the app reads the business's settings (cloud storage use) when the business is picked in the login page
            if (cloudStorage && !host.Screen.Show().Contains("\"Click Set Up Business\""))
            {
                // Picking the business again on the login page makes the app reread the version
                // reply. The popup closing shows the pick is done.
                AppSession.Do(host, "tap slServerIp", "tap Acme");
                Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            }
            // The supplier picker opens when the menu item is tapped, so picking the first
            // supplier is what opens the entry page.
            AppSession.LogIn(host, servers);
            host.Screen.Tap("Menu");
            host.Screen.Tap(menu);
            Assert.True(host.Screen.WaitForText("Alpha Trading", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Alpha Trading");
            Assert.True(host.Screen.WaitForText("Supplier : S-001, Alpha Trading", AppSession.Wait), host.Screen.Show());
            // The pause lets the entry page load its items before the first item is tapped.
            host.Screen.Settle(TimeSpan.FromSeconds(3));
            // Bolt is tapped twice and the two taps make one line of quantity 2, so the lines come
            // to 2 × 1,200 = 2,400 and 350, a total of 2,750.
            foreach (var item in new[] { "Bolt/pcs | B1", "Nut/pcs | N1", "Bolt/pcs | B1" })
            {
                host.Screen.Tap(item);
                // Each tap is given time to add its line before the next one.
                host.Screen.Settle(TimeSpan.FromSeconds(1));
            }
            if (save)
                Save(host);
            return host;
        }

        /// <summary>Saves the voucher on the entry page; a saved voucher offers Lock.</summary>
        static void Save(DeviceHost host)
        {
            host.Screen.Tap("Save");
            // The Lock toolbar item is the sign that the save finished.
            Assert.True(host.Screen.WaitForText("ToolbarItem \"Lock\"", AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void PurchaseInvoiceIsSavedToTheServerWithItsTotal()
        {
            using var host = VoucherWithLines("scCreatePurchaseVoucher", save: false);
            var screen = host.Screen.Show();
            // A line reads "item/unit | amount | qty |  x  | price currency"; the first line, for
            // the bolt, shows 2,400 for two units at 1,200.
            Assert.True(screen.Contains("Bolt/pcs | 2,400 | 2 |  x  | 1,200 MMK"), screen);
            Assert.Contains("Nut/pcs | 350 | 1 |  x  | 350 MMK", screen);
            Assert.Contains("Label \"2,750\"", screen);
            Save(host);
            // Single also checks that the save sent exactly one voucher row.
            var saved = servers.Rows("purchase_voucher").Single();
            Assert.Equal("p", (string)saved["invtype"]);
            Assert.Equal(Alpha.ToString(), (string)saved["supplierid"]);
            // An invoice has invtype "p" and a reference starting "PVC1-"; orders and returns get
            // their own pair in the test below.
            Assert.StartsWith("PVC1-", (string)saved["voucher_ref_id"]);
            Assert.Equal(2750m, (decimal)saved["total"]);
            // Sorting the line amounts makes the comparison independent of the order in which the
            // lines were sent.
            Assert.Equal(new[] { 2400m, 350m }, saved["purchase_vouchers_details"].AsArray().Select(d => (decimal)d["lineamount"]).OrderByDescending(a => a));
        }

        [Theory]
        [InlineData("scCreatePurchaseOrderVoucher", "o", "POC1-")]
        [InlineData("scCreatePurchaseReturnVoucher", "r", "PRC1-")]
        public void PurchaseOrdersAndReturnsAreSavedWithTheirOwnType(string menu, string invtype, string prefix)
        {
            // The reference prefix is checked on the page as well as on the server row.
            using var host = VoucherWithLines(menu, save: true);
            Assert.Contains(prefix, host.Screen.Show());
            var saved = servers.Rows("purchase_voucher").Single();
            Assert.Equal(invtype, (string)saved["invtype"]);
            Assert.StartsWith(prefix, (string)saved["voucher_ref_id"]);
            Assert.Equal(2750m, (decimal)saved["total"]);
        }

        [Fact]
        public void PaymentOfAPurchaseInvoiceIsSavedWithIt()
        {
            using var host = VoucherWithLines("scCreatePurchaseVoucher", save: false);
            host.Screen.Tap("Payment");
            Assert.True(host.Screen.WaitForText("Cash Payable", AppSession.Wait), host.Screen.Show());
            // The tick takes the whole amount as the cash payment, and MyButton then saves the
            // voucher along with it.
            host.Screen.Tap("tick.png");
            host.Screen.Settle(TimeSpan.FromSeconds(1));
            host.Screen.Tap("MyButton");
            Assert.True(host.Screen.WaitForText("ToolbarItem \"Lock\"", AppSession.Wait), host.Screen.Show());
            var saved = servers.Rows("purchase_voucher").Single();
            Assert.Equal(2750m, (decimal)saved["total"]);
            // The cash-receive lines must add up to the full 2,750 and be booked on the session's
            // account.
            Assert.Equal(2750m, saved["purchase_vouchers_cashreceives"].AsArray().Sum(c => (decimal)c["receive"]));
            Assert.Equal(AppSession.AccountId.ToString(), (string)saved["purchase_vouchers_cashreceives"][0]["accid"]);
        }

        [Fact]
        public void EditingALineQuantityChangesTheTotalShownAndSaved()
        {
            using var host = VoucherWithLines("scCreatePurchaseVoucher", save: false);
            // Tapping a line opens its edit panel; two "+" taps raise the nut from 1 to 3, so 3 ×
            // 350 = 1,050 and the total becomes 2,400 + 1,050 = 3,450.
            host.Screen.Tap("Nut/pcs | 350 | 1 |  x  | 350 MMK");
            Assert.True(host.Screen.WaitForText("Label \"Edit\"", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("+");
            host.Screen.Tap("+");
            Assert.Contains("Entry \"1,050\"", host.Screen.Show());
            host.Screen.Tap("save.png");
            Assert.True(host.Screen.WaitForText("Nut/pcs | 1,050 | 3 |  x  | 350 MMK", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \"3,450\"", host.Screen.Show());
            Save(host);
            Assert.Equal(3450m, (decimal)servers.Rows("purchase_voucher").Single()["total"]);
        }

        [Fact]
        public void AttachmentOfASavedPurchaseGoesToTheBlobStoreAndTheVoucher()
        {
            // the phone's file picker answers with the file the user picks: a scanned delivery note
            var file = Path.Combine(Path.GetTempPath(), "delivery-note-" + Guid.NewGuid().ToString("N") + ".pdf");
            // A unique temp name keeps runs apart; the file text is compared later with the blob's
            // content.
            File.WriteAllText(file, "%PDF-1.4 delivery note of Alpha Trading");
            var photo = Path.ChangeExtension(file, ".png");
            try
            {
                using var host = VoucherWithLines("scCreatePurchaseVoucher", save: true, cloudStorage: true);
                // the attachment tab (its layout, unnamed, just above its image), "+", then File
                AppSession.Do(host, "tap " + (host.Screen.Items.Single(i => i.Name == "imgAttachment").Number - 1), "tap Frame", "file " + file, "tap File");
                Assert.True(host.Screen.WaitForText("FilePickerFrame", AppSession.Wait), host.Screen.Show());
                // saved again with its attachment (the page shows Lock before and after)
                host.Screen.Tap("Save");
                // The row is read again until its attachments appear, because the upload happens
                // after the page already shows Lock.
                Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_voucher").Single()["purchase_attachments"].AsArray().Count > 0, AppSession.Wait), AppSession.Why(host, servers));
                var attachment = servers.Rows("purchase_voucher").Single()["purchase_attachments"].AsArray().Single();
                Assert.Equal(Path.GetFileName(file), (string)attachment["avalue"]);
                Assert.Equal("A", (string)attachment["atype"]);
                // The blob path starts with the app id from the version reply and ends with the
                // attachment's aid plus the file's extension.
                var blob = new BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName).GetBlobClient("APP1/p/p/" + (string)attachment["aid"] + ".pdf");
                Assert.EndsWith(blob.Name, (string)attachment["url_att"]);
                // The blob holds the same bytes as the picked file.
                Assert.Equal(File.ReadAllText(file), blob.DownloadContent().Value.Content.ToString());

                // a photo of the goods as well: both are shown and kept with the invoice
                File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
                AppSession.Do(host, "tap Frame", "file " + photo, "tap File");
                // A second frame on screen and a second attachment on the server show the photo
                // was added to both.
                Assert.True(host.Screen.WaitFor(_ => host.Screen.Items.Count(i => i.Kind == "FilePickerFrame") == 2, AppSession.Wait), host.Screen.Show());
                Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_voucher").Single()["purchase_attachments"].AsArray().Count == 2, AppSession.Wait), AppSession.Why(host, servers));
                // the photo deleted again (the delete strip of its frame, then Yes): the invoice keeps the delivery note
                AppSession.Do(host, "tap " + (host.Screen.Items.Last(i => i.Kind == "IconView").Number - 1), "tap Yes");
                Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_voucher").Single()["purchase_attachments"].AsArray().Count == 1, AppSession.Wait), AppSession.Why(host, servers));
                // The remaining attachment's JSON matches the one read before the photo was added,
                // so deleting the photo left the delivery note unchanged.
                Assert.Equal(attachment.ToJsonString(), servers.Rows("purchase_voucher").Single()["purchase_attachments"][0].ToJsonString());
                // the invoice opened again from the server, as Edit in a list of the server's invoices opens it
                var voucherid = (string)servers.Rows("purchase_voucher").Single()["voucherid"];
                // The supplier list is opened first so that the next navigation starts from a list
                // page.
                AppSession.Do(host, "tap Menu", "tap scSupplierlist");
                // Shell navigation has to run on the UI loop. The query opens the voucher by its
                // server id, as Edit in a list does.
                MainLoop.Invoke(() => Xamarin.Forms.Shell.Current.GoToAsync("PurchaseVoucherEntryPage?From=list&ServerDataVoucherId=" + voucherid));
                Assert.True(host.Screen.WaitForText("Supplier : S-001, Alpha Trading", AppSession.Wait), AppSession.Why(host, servers));
                AppSession.Do(host, "tap " + (host.Screen.Items.Single(i => i.Name == "imgAttachment").Number - 1));
                // The reloaded voucher shows the PDF icon and exactly one picker frame, so the
                // server's single attachment came back.
                Assert.True(host.Screen.WaitForText("pdf.png", AppSession.Wait), AppSession.Why(host, servers));
                Assert.Single(host.Screen.Items, i => i.Kind == "FilePickerFrame");
            }
            finally
            {
                // the business's cloud storage off again, as the other tests expect
                File.Delete(file);
                File.Delete(photo);
                // Both the in-memory flag and the stored CloudStorageUse entry are reset; Wait
                // blocks until the store has saved.
                RalriVio.Globals.Variables.IsCloudStorageUse = false;
                MainLoop.Invoke(() => RalriVio.DataAccess.DataStore.SaveAsync(new RalriVio.Models.DataStore { dataId = "CloudStorageUse", data = false.ToString() })).Wait();
            }
        }

        [Fact]
        public void APurchaseSavedOfflineIsListedOnTheDevice()
        {
            using var host = VoucherWithLines("scCreatePurchaseVoucher", save: false);
            // With the network off the save cannot reach the server, so the voucher is kept on the
            // device.
            AppSession.Do(host, "network off");
            try
            {
                Save(host);
                // a task kept on the phone too: it holds logout back for the sync below, as a purchase alone does not
                AppSession.Do(host, "tap Menu", "tap Task", "tap Add", "type veDescription Count the bolts", "tap Save", "back");
            }
            finally { host.Screen.Execute("network on"); }
            // The finally block has already turned the network back on, but the server still has
            // no voucher until the sync.
            host.Screen.Tap("Menu");
            host.Screen.Tap("scPurchaseVoucherList");
            // A count of 1 and the 2,750 total show the list reads the voucher kept on the device.
            Assert.True(host.Screen.WaitForText("Label \": 1\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("2,750", host.Screen.Show());
            Assert.Empty(servers.Rows("purchase_voucher"));
            // the row's popup, then Edit: the voucher opens again on the entry page
            host.Screen.Tap(host.Screen.Items.First(x => x.Text != null && x.Text.Contains("2,750")).Number.ToString());
            Assert.True(host.Screen.WaitForText("MyButton \"Edit\"", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Edit");
            Assert.True(host.Screen.WaitForText("Nut/pcs | 350 | 1 |  x  | 350 MMK", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Supplier : S-001, Alpha Trading", host.Screen.Show());
            Assert.Contains("Label \"2,750\"", host.Screen.Show());

            // the sync sends it up, and the list lets it go
            AppSession.Do(host, "back");
            // After the sync the server holds the voucher, and the list stops showing it as a
            // device-only voucher.
            AppSession.SyncOfflineData(host, servers);
            Assert.Single(servers.Rows("purchase_voucher"));
            host.Screen.Tap("Menu");
            host.Screen.Tap("scPurchaseVoucherList");
            Assert.True(host.Screen.WaitFor(s => !s.Contains("2,750"), AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void SupplierListIsSearchedAndASupplierOpens()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            host.Screen.Tap("Menu");
            host.Screen.Tap("scSupplierlist");
            // Both seeded suppliers show first; typing "Beta" leaves only the Beta supplier.
            Assert.True(host.Screen.WaitForText("Label \": 2\"", AppSession.Wait), host.Screen.Show());
            host.Screen.Type("sbSearch", "Beta");
            Assert.True(host.Screen.WaitForText("Label \": 1\"", AppSession.Wait), host.Screen.Show());
            Assert.DoesNotContain("Alpha Trading", host.Screen.Show());
            host.Screen.Tap("Beta Metals");
            Assert.True(host.Screen.WaitForText("== PurchaseSupplierDetailPage \" Beta Metals\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \"2 Main Rd\"", host.Screen.Show());
            Assert.Contains("Label \"Import\"", host.Screen.Show());
        }

        [Fact]
        public void CustomerListIsSearchedAndACustomerOpens()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            host.Screen.Tap("Menu");
            host.Screen.Tap("scCustomerlist");
            // Both seeded customers show first; typing "Hla" leaves only the customer in the Hla
            // field.
            Assert.True(host.Screen.WaitForText("Label \": 2\"", AppSession.Wait), host.Screen.Show());
            host.Screen.Type("ceSearch", "Hla");
            Assert.True(host.Screen.WaitForText("Label \": 1\"", AppSession.Wait), host.Screen.Show());
            Assert.DoesNotContain("Daw Mya", host.Screen.Show());
            host.Screen.Tap("U Hla");
            Assert.True(host.Screen.WaitForText("== SaleCustomerDetailPage \" U Hla\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \"0944444444\"", host.Screen.Show());
            Assert.True(host.Screen.WaitForText("Label \"Retail\"", AppSession.Wait), host.Screen.Show());

            // the phone's position fix is saved as the customer's location
            AppSession.Do(host, "location 16.8 96.15", "tap imgBlackLocation");
            // The row is polled until lat is set; the red icon afterwards shows the customer now
            // has a location.
            Assert.True(host.Screen.WaitFor(_ => servers.Rows("sale_customer").Single(r => (string)r["customerid"] == Hla.ToString())["lat"] != null, AppSession.Wait), AppSession.Why(host, servers));
            var located = servers.Rows("sale_customer").Single(r => (string)r["customerid"] == Hla.ToString());
            Assert.Equal(16.8, (double)located["lat"], 4);
            Assert.Equal(96.15, (double)located["lng"], 4);
            Assert.Contains("#imgRedLocation", host.Screen.Show());
        }

        [Fact]
        public void CustomerActivityIsRecordedAndListed()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            host.Screen.Tap("Menu");
            host.Screen.Tap("scCustomerActivity");
            Assert.True(host.Screen.WaitForText("== SaleCustomerActivityListPage", AppSession.Wait), host.Screen.Show());
            // The pause lets the list page finish loading before Add is tapped.
            host.Screen.Settle(TimeSpan.FromSeconds(3));
            host.Screen.Tap("Add");
            // The new activity opens with the first seeded customer, C-001, already picked.
            Assert.True(host.Screen.WaitForText("C-001, Daw Mya", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("ppAtype");
            host.Screen.Settle(TimeSpan.FromSeconds(1));
            host.Screen.Tap("Visit");
            host.Screen.Settle(TimeSpan.FromSeconds(1));
            host.Screen.Type("eDescription", "Showed the new price list");
            // SMS as the used media makes saving also send a text to the customer's mobile.
            AppSession.Do(host, "tap ppUsedMedia", "tap SMS", "tap Save", "tap Yes");
            // The entry page closing (no Save toolbar item left) shows the save finished.
            Assert.True(host.Screen.WaitFor(t => !t.Contains("ToolbarItem \"Save\""), AppSession.Wait), host.Screen.Show());
            var saved = servers.Rows("sale_customer_activity").Single();
            Assert.Equal("visit", (string)saved["atype"]);
            // the text went to the customer's phone and the activity says so
            Assert.Equal("0911111111", (string)servers.Rows("sms").Single()["PhoneNos"][0]);
            Assert.True((bool)saved["issent"]);
            Assert.Equal(Mya.ToString(), (string)saved["customerid"]);
            host.Screen.Back();
            Assert.True(host.Screen.WaitForText("Visit", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \": 1\"", host.Screen.Show());
        }

        [Fact]
        public void SupplierPaymentIsSavedOnTheServer()
        {
            // Alpha owes 2,000 on one credit invoice
            var invoice = Guid.NewGuid();
            // The reply gives the Alpha supplier one unpaid credit invoice of 2,000, dated ten
            // days back.
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed(new Dictionary<string, object>
            {
                ["purchase_voucher/GetCreditVouchersOfSupplier"] = new[] { new { voucherid = invoice, voucher_ref_id = "PV-0001", invtype = "p", supplierid = Alpha, currid = "MMK", curr_rate = 1m,
                    total_lineamount = 2000m, total = 2000m, total_payment = 0m, total_balance = 2000m, invdate = DateTime.Today.AddDays(-10), branchid = AppSession.BranchId } }
            }));
            host.Screen.Tap("Menu");
            host.Screen.Tap("scOfflinePurchasePaymentList");
            Assert.True(host.Screen.WaitForText("== OfflinePurchasePaymentListPage", AppSession.Wait), host.Screen.Show());
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            host.Screen.Tap("Add");
            // with no supplier in the filter (the device keeps the last one chosen) the picker asks for one; its title
            // shows before its list has loaded
            Assert.True(host.Screen.WaitFor(s => s.Contains("Alpha Trading") || s.Contains("== PurchasePaymentEntryPage"), AppSession.Wait), host.Screen.Show());
            if (host.Screen.Show().Contains("Choose Supplier"))
                AppSession.Do(host, "tap Alpha Trading");
            Assert.True(host.Screen.WaitFor(s => s.Contains("== PurchasePaymentEntryPage") && s.Contains("NumericEntry"), AppSession.Wait), host.Screen.Show());
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            // 5,000 against the 2,000 owed leaves 3,000, which the confirmation shows as paid in
            // advance.
            host.Screen.Type(host.Screen.Items.First(i => i.Kind == "NumericEntry").Number.ToString(), "5000");
            host.Screen.Tap("Save");
            Assert.True(host.Screen.WaitForText("Paid In Advance : 3,000", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Yes");
            Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_cash_paid").Count > 0, AppSession.Wait), AppSession.Why(host, servers));
            // a payment beyond the credit invoices is kept as an advance ("o")
            var saved = servers.Rows("purchase_cash_paid").Single();
            // The whole 5,000 is saved as one payment of type "o".
            Assert.Equal(5000m, (decimal)saved["paid_amount"]);
            Assert.Equal("o", (string)saved["invtype"]);
            Assert.Equal(Alpha.ToString(), (string)saved["supplierid"]);

            // a payment kept on the device without the server goes up through Cash Receive, by a user with
            // supplier payment rights (CashPaymentToolStripMenuItem) only
            try
            {
                // With the network off, the new payment is saved only in the device's local store.
                AppSession.Do(host, "back", "network off", "tap Add");
                Assert.True(host.Screen.WaitFor(s => s.Contains("== PurchasePaymentEntryPage") && s.Contains("NumericEntry"), AppSession.Wait), host.Screen.Show());
                host.Screen.Settle(TimeSpan.FromSeconds(2));
                AppSession.Do(host, $"type {host.Screen.Items.First(i => i.Kind == "NumericEntry").Number} 1500", "tap Save");
                // The local store must hold exactly the one payment.
                Assert.True(host.Screen.WaitFor(_ => AppSession.Local<RalriVio.Models.PurchaseCashPaid>().Count == 1, AppSession.Wait), host.Screen.Show());
                Assert.True(host.Screen.WaitForText("\"Cash Receive\"", AppSession.Wait), host.Screen.Show());
                Assert.Contains("ToolbarItem \"Delete\"", host.Screen.Show());
                AppSession.Do(host, "network on", "tap Cash Receive");
                // the invoice takes the whole payment and still owes 500
                Assert.True(host.Screen.WaitForText("\"0 | 1,500 | 500\"", AppSession.Wait), host.Screen.Show());
                AppSession.Do(host, "tap Save", "tap Yes");
                // A second server row with the 1,500 payment shows the upload went through.
                Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_cash_paid").Count == 2, AppSession.Wait), AppSession.Why(host, servers));
                var paid = servers.Rows("purchase_cash_paid").Single(r => (decimal)r["paid_amount"] == 1500m);
                Assert.Equal(("p", Alpha.ToString()), ((string)paid["invtype"], (string)paid["supplierid"]));
                var line = paid["voucher_payments"].AsArray().Single();
                // The payment's single voucher line points at the seeded invoice and takes all
                // 1,500 of it.
                Assert.Equal((invoice, 1500m), ((Guid)line["voucherid"], (decimal)line["receive"]));
                // Once uploaded, the payment is removed from the device.
                Assert.Empty(AppSession.Local<RalriVio.Models.PurchaseCashPaid>());
            }
            finally
            {
                host.Screen.Execute("network on");
                // Deletes any payment still held on the device, so later tests start with an empty
                // local store.
                foreach (var payment in AppSession.Local<RalriVio.Models.PurchaseCashPaid>())
                    MainLoop.Invoke(() => RalriVio.DataAccess.PurchaseCashPaid.DeleteAsync(payment.cash_paid_id)).Wait();
            }

            // the supplier dashboard offers an "other transaction" for the supplier too, saved with its remark
            AppSession.Do(host, "back", "tap Menu", "tap Supplier Dashboard", "tap Add", "tap Other Transaction");
            Assert.True(host.Screen.WaitForText("== PurchasePaymentEntryPage \"Other Transaction\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("\"Alpha Trading\"", host.Screen.Show());
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            AppSession.Do(host, $"type {host.Screen.Items.First(i => i.Kind == "NumericEntry").Number} 750",
                $"type {host.Screen.Items.First(i => i.Kind == "MyEditor").Number} Rent of the yard", "tap Save");
            Assert.Contains("Purchase Payment : 750⏎Do you want to save data?", host.Screen.Show());
            AppSession.Do(host, "tap Yes");
            // A third row of type "t" holds the amount and the remark typed in.
            Assert.True(host.Screen.WaitFor(_ => servers.Rows("purchase_cash_paid").Count == 3, AppSession.Wait), AppSession.Why(host, servers));
            var other = servers.Rows("purchase_cash_paid").Single(r => (string)r["invtype"] == "t");
            Assert.Equal((750m, "Rent of the yard", Alpha.ToString()), ((decimal)other["paid_amount"], (string)other["remark"], (string)other["supplierid"]));
        }

        [Fact]
        public void PurchaseRequestIsSavedAndListed()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            host.Screen.Tap("Menu");
            host.Screen.Tap("scPurchaseRequestList");
            Assert.True(host.Screen.WaitForText("== PurchaseRequestListPage", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Add");
            Assert.True(host.Screen.WaitForText("== PurchaseRequestEntryPage", AppSession.Wait), host.Screen.Show());
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            // The Item button opens the item picker; picking Bolt adds a request line for it.
            host.Screen.Tap("Item");
            Assert.True(host.Screen.WaitForText("Choose Item", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Bolt/pcs | B1");
            Assert.True(host.Screen.WaitForText("Bolt/pcs | ", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Save");
            // There is no on-screen sign of the save to wait for, so a fixed pause comes before
            // the server row is read.
            host.Screen.Settle(TimeSpan.FromSeconds(4));
            var saved = servers.Rows("purchase_request").Single();
            Assert.True(saved.ToJsonString().Contains(Bolt.ToString()), saved.ToJsonString());
            host.Screen.Back();
            // The list shows the request under its PQC1- reference, with a count of 1.
            Assert.True(host.Screen.WaitForText("PQC1-", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \": 1\"", host.Screen.Show());
            // by item: the request's line, from the server
            AppSession.Do(host, "tap slItemView");
            Assert.True(host.Screen.WaitForText("Bolt", AppSession.Wait), host.Screen.Show());
            Assert.Contains("Label \": 1\"", host.Screen.Show());
        }

        [Fact]
        public void NewCustomerFromThePickerIsSavedOnTheServer()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            host.Screen.Tap("Menu");
            host.Screen.Tap("scCustomerDashboard");
            Assert.True(host.Screen.WaitForText("== SaleCustomerDashboardPage", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("search.png");
            Assert.True(host.Screen.WaitForText("Choose Customer", AppSession.Wait), host.Screen.Show());
            // The title's number marks where the picker's own items begin.
            var title = host.Screen.Items.Single(x => x.Text == "Choose Customer").Number;
            // the picker's frames: QR scan, then "+"
            host.Screen.Tap(host.Screen.Items.Where(x => x.Kind == "Frame" && x.Number > title).Skip(1).First().Number.ToString());
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            // Only uncovered EntryValid fields are the form's; at least three are needed, taken in
            // order as id, name and mobile.
            var fields = host.Screen.Items.Where(x => x.Kind == "EntryValid" && !x.Covered).ToList();
            Assert.True(fields.Count >= 3, host.Screen.Show());
            host.Screen.Type(fields[0].Number.ToString(), "C-001");
            host.Screen.Type(fields[1].Number.ToString(), "Ma Khin");
            host.Screen.Type(fields[2].Number.ToString(), "0966666666");
            host.Screen.Tap("MyButton");
            // C-001 already belongs to a seeded customer, so the form refuses it; C-003 is new and
            // is saved.
            Assert.True(host.Screen.WaitForText("Customer id is duplicate.", AppSession.Wait), host.Screen.Show());
            host.Screen.Type(fields[0].Number.ToString(), "C-003");
            host.Screen.Tap("MyButton");
            // The customer picked on the dashboard is the one just created.
            Assert.True(host.Screen.WaitForText("C-003, Ma Khin", AppSession.Wait), host.Screen.Show());
            var saved = servers.Rows("sale_customer").Single(r => (string)r["customer_ref_id"] == "C-003");
            Assert.Equal("0966666666", (string)saved["mobile"]);
        }

        [Fact]
        public void ExpenseOfASavedPurchaseIsLinkedToIt()
        {
            using var host = VoucherWithLines("scCreatePurchaseVoucher", save: true);
            // The expense tab's frame opens a new expense linked to this voucher.
            host.Screen.Tap("slTabExpense");
            host.Screen.Settle(TimeSpan.FromSeconds(2));
            host.Screen.Tap("Frame");
            Assert.True(host.Screen.WaitForText("#eType \"Purchase Voucher\"", AppSession.Wait), host.Screen.Show());
            var screen = host.Screen.Show();
            // The expense page shows the voucher's server reference and its supplier.
            Assert.Contains((string)servers.Rows("purchase_voucher").Single()["voucher_ref_id"], screen);
            Assert.Contains("#eSupName \"S-001, Alpha Trading\"", screen);
        }

        /// <summary>The supplier picker of the flyout's purchase invoice, its "+" and the new-supplier form filled in.</summary>
        static void FillNewSupplier(DeviceHost host, string id, string name)
        {
            // The menu item opens the supplier picker, whose frame is the "+" for a new supplier.
            host.Screen.Tap("Menu");
            host.Screen.Tap("scCreatePurchaseVoucher");
            Assert.True(host.Screen.WaitForText("Choose Supplier", AppSession.Wait), host.Screen.Show());
            host.Screen.Tap("Frame");
            Assert.True(host.Screen.WaitForText("New Supplier", AppSession.Wait), host.Screen.Show());
            // The form's fields are taken in order as id, name and phone.
            var fields = host.Screen.Items.Where(i => i.Kind == "EntryValid").ToList();
            host.Screen.Type(fields[0].Number.ToString(), id);
            host.Screen.Type(fields[1].Number.ToString(), name);
            host.Screen.Type(fields[2].Number.ToString(), "0955555555");
        }

        [Fact]
        public void NewSupplierIsSavedOnTheServerAndOpensTheInvoice()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            FillNewSupplier(host, "S-003", "Gamma Tools");
            host.Screen.Tap("MyButton");
            // After saving, the new supplier is picked and the purchase invoice opens for it.
            Assert.True(host.Screen.WaitForText("Supplier : S-003, Gamma Tools", AppSession.Wait), host.Screen.Show());
            var saved = servers.Rows("purchase_supplier").Single(r => (string)r["supplier_ref_id"] == "S-003");
            Assert.Equal("Gamma Tools", (string)saved["name"]);
            // The new supplier is saved with the session branch among its branches.
            Assert.Contains(AppSession.BranchId.ToString(), saved["branches"].AsArray().Select(b => (string)b));
        }

        [Fact]
        public void SupplierIdsMustBeNewAndOfflineSuppliersStayOnTheDevice()
        {
            using var host = AppSession.LoginBehindGate(servers, PurchaseSeed());
            FillNewSupplier(host, "S-001", "Copy Of Alpha");
            host.Screen.Tap("MyButton");
            // S-001 belongs to a seeded supplier, so the form refuses it before the servers are
            // stopped.
            Assert.True(host.Screen.WaitForText("Supplier id is duplicate.", AppSession.Wait), host.Screen.Show());

            // With the servers stopped, the next save cannot reach them.
            servers.Stop();
            // The first EntryValid is the id field; only the id is changed, so the name stays
            // "Copy Of Alpha".
            host.Screen.Type(host.Screen.Items.First(i => i.Kind == "EntryValid").Number.ToString(), "S-009");
            host.Screen.Tap("MyButton");
            Assert.True(host.Screen.WaitForText("Supplier : S-009, Copy Of Alpha", AppSession.Wait), host.Screen.Show());
            // The supplier is read from the device store on the UI loop; its dirty flag and its
            // absence on the server show it is kept on the device only.
            var local = Xamarin.Forms.Platform.Android.MainLoop.Invoke(() => DataAccess.PurchaseSupplier.GetByNaturalId("S-009")).Result;
            Assert.True(local.dirty);
            Assert.DoesNotContain(servers.Rows("purchase_supplier"), r => (string)r["supplier_ref_id"] == "S-009");
        }
    }
}
