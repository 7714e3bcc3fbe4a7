/*
 * Checks the app's core rules against its shared statics: permission checks, currency number
 * formats, the licence file, local vouchers and their numbering, stock balances, customer totals,
 * branch accounts, and deleting files from blob storage. Each test sets the statics it needs, such
 * as the current user, the currency list or the licence path, and opens a new SQLite database in
 * its own temporary folder when it needs one. Dispose resets those statics and removes the folder,
 * so the next test in the collection starts clean. The blob test runs against the storage named by
 * the RALRIVIO_BLOB_CONNECTION_STRING setting, which ServerFixture points at Azurite.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using SQLite;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Rules of the app's core (RalriVio Globals, Helpers, DataAccess) that the jobs rest on. The app
    /// keeps its state in statics (Variables, DataManager), so these run one at a time.
    /// </summary>
    [Collection("RalriVio core statics")]
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, named with
        /// a new GUID.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ralrivio-core-" + Guid.NewGuid().ToString("N"));

        public CoreTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Resets every static a test here may set. The database connection is closed before
            // the folder that holds its file is deleted.
            Variables.CurrentUser = null;
            Variables.DeviceInfo = null;
            DataManager.Currencies.Clear();
            Variables.SQLiteConn?.CloseAsync().Wait();
            Variables.SQLiteConn = null;
            // A folder that cannot be removed is left behind rather than failing the test.
            try { Directory.Delete(dir, true); } catch { }
        }

        /// <summary>The app's local database, new in this test's folder, with its tables.</summary>
        async Task OpenNewDatabase()
        {
            // The third argument stores DateTime values as ticks. The database file lives in this
            // test's folder, so no earlier data is seen.
            Variables.SQLiteConn = new SQLiteAsyncConnection(Path.Combine(dir, DataAccess.DbAccess.DatabaseFilename), DataAccess.DbAccess.Flags, true);
            await DataAccess.DbAccess.CreateRequiredTablesAsync();
        }

        /// <summary>
        /// A user with new row and branch ids whose level holds only the given permission rows.
        /// With no arguments, the user has no permissions at all.
        /// </summary>
        static UserSync UserWith(params UserPermission[] permissions) => new UserSync
        {
            rowid = Guid.NewGuid(),
            branchid = Guid.NewGuid(),
            userLevel = new UserLevel { permissions = permissions }
        };

        [Fact]
        public void PermissionChecksFollowTheUserLevelRow()
        {
            // With no current user set, every form is refused.
            Assert.False("MnuSaleToolStripMenuItem".IsAccessPermission());

            // The row allows read and delete but not add, so each kind of check can be seen to
            // follow its own flag.
            Variables.CurrentUser = UserWith(new UserPermission { formid = "MnuSaleToolStripMenuItem", allow_to_read = true, allow_to_add = false, allow_to_delete = true });

            Assert.True("MnuSaleToolStripMenuItem".IsAccessPermission());
            Assert.True(Functions.IsAccessPermission("MnuSaleToolStripMenuItem", PermissionStatus.READ));
            // Add and New are both refused by this row.
            Assert.False("MnuSaleToolStripMenuItem".IsAccessPermission(PermissionStatus.Add));
            Assert.False("MnuSaleToolStripMenuItem".IsAccessPermission(PermissionStatus.New));
            Assert.True("MnuSaleToolStripMenuItem".IsAccessPermission(PermissionStatus.Delete));
            // A form with no permission row is refused, even though the user has rows for other
            // forms.
            Assert.False("MnuSaleReturnToolStripMenuItem".IsAccessPermission());
        }

        [Fact]
        public void NumberFormatsFollowTheCurrencyDecimalPlaces()
        {
            // Decimal places come from DataManager.Currencies, looked up by currid.
            DataManager.Currencies.Add(new Currency { currid = "MMK", dec_place = 0 });
            DataManager.Currencies.Add(new Currency { currid = "USD", dec_place = 2 });

            // With 0 places, 1234.56 rounds to "1,235". With 2 places, 1234.5 gives "1,234.5", so
            // no trailing zero is added.
            Assert.Equal("1,235", string.Format(CultureInfo.InvariantCulture, "MMK".GetDecFormat(), 1234.56m));
            Assert.Equal("1,234.5", string.Format(CultureInfo.InvariantCulture, "USD".GetDecFormat(), 1234.5m));
            // A currency not in the list gets the whole-number format.
            Assert.Equal("{0:#,##0}", Functions.GetDecFormat("EUR"));
        }

        [Fact]
        public void LicenceFileDecidesValidityAndRemainingDays()
        {
            // Points the licence path at this test's folder, where no file exists yet, so reading
            // it yields null.
            Variables.LicFilePath = Path.Combine(dir, "License.dat");
            Assert.Null(Licensing.ReadLicenseFile());
            Assert.False(Licensing.IsLicenseValid(null));

            // Installed 10 days ago with 30 licence days: 30 − 10 leaves 20 days, and the licence
            // counts as valid.
            var valid = new LicenseModel.Device { deviceId = "dev-1", deviceType = Variables.DeviceType, installedDate = DateTime.Now.AddDays(-10), licenseDays = 30 };
            Licensing.SaveLicenseInfo(valid);
            // Saving also sets Variables.DeviceInfo to the same object.
            Assert.Same(valid, Variables.DeviceInfo);
            var read = Licensing.ReadLicenseFile();
            Assert.Equal("dev-1", read.deviceId);
            Assert.True(Licensing.IsLicenseValid(read));
            Assert.Equal(20, Licensing.CalcRemainDays(read.installedDate, read.licenseDays));
            Assert.Equal("20 days", Licensing.GetRemainDayString(read.installedDate, read.licenseDays));

            // Overwriting the file with an install 40 days ago: 30 − 40 gives −10, so the licence
            // is expired.
            Licensing.SaveLicenseInfo(new LicenseModel.Device { deviceId = "dev-1", deviceType = Variables.DeviceType, installedDate = DateTime.Now.AddDays(-40), licenseDays = 30 });
            var expired = Licensing.ReadLicenseFile();
            Assert.False(Licensing.IsLicenseValid(expired));
            Assert.Equal(-10, Licensing.CalcRemainDays(expired.installedDate, expired.licenseDays));
            // A record with only today's install date, its other fields left at their defaults, is
            // refused.
            Assert.False(Licensing.IsLicenseValid(new LicenseModel.Device { installedDate = DateTime.Now }));
        }

        [Fact]
        public async Task LocalVouchersAreStoredAndNumberedPerDay()
        {
            await OpenNewDatabase();
            Variables.CurrentUser = UserWith();
            Variables.CounterId = "C1";
            // Ids are "SV", then the counter id, a dash, yyMMdd and a five-digit number.
            var prefix = "SVC1-" + DateTime.Now.ToString("yyMMdd");

            // An empty table starts the day's numbering at 00001.
            Assert.Equal(prefix + "00001", await DataAccess.SaleVoucher.GetNewVoucherId("s", false));

            var voucher = new SaleVoucherSync { voucherid = Guid.NewGuid(), voucher_ref_id = prefix + "00001", invtype = "s", invdate = DateTime.Now, dirty = true };
            voucher.sale_vouchers_details = new[] { new Model.sale_voucher_detail { voucherid = voucher.voucherid, detailno = 1, itemid = Guid.NewGuid(), qty = 2 } };
            Assert.True(await DataAccess.SaleVoucher.InsertAsync(voucher));
            // The second voucher's id carries a leading "@". The next id is still 00003, so this
            // "@" id counts as number 00002. This voucher is not marked dirty.
            Assert.True(await DataAccess.SaleVoucher.InsertAsync(new SaleVoucherSync { voucherid = Guid.NewGuid(), voucher_ref_id = "@" + prefix + "00002", invtype = "s", invdate = DateTime.Now }));

            Assert.Equal(prefix + "00003", await DataAccess.SaleVoucher.GetNewVoucherId("s", false));
            // Returns ("r") use an "SR" prefix and start their own sequence at 00001.
            Assert.Equal("SRC1-" + DateTime.Now.ToString("yyMMdd") + "00001", await DataAccess.SaleVoucher.GetNewVoucherId("r", false));

            // Only the dirty voucher comes back, and it comes back with its detail rows.
            var unsynced = await DataAccess.SaleVoucher.GetUnsync();
            var stored = Assert.Single(unsynced);
            Assert.Equal(voucher.voucherid, stored.voucherid);
            Assert.Equal(2, Assert.Single(stored.sale_vouchers_details).qty);
        }

        [Fact]
        public async Task OfflineStockBalanceCountsOnlySalesBeforeTheDate()
        {
            await OpenNewDatabase();
            Guid warehouse = Guid.NewGuid(), item = Guid.NewGuid();
            // One sale two days before today (qty 3) and one a day after (qty 5), both in the same
            // warehouse and item.
            foreach (var (day, qty) in new[] { (-2, 3m), (1, 5m) })
            {
                var voucher = new SaleVoucherSync { voucherid = Guid.NewGuid(), invtype = "s", invdate = DateTime.Today.AddDays(day) };
                await Variables.SQLiteConn.InsertAsync(voucher);
                await Variables.SQLiteConn.InsertAsync(new SaleVoucherDetail { voucherid = voucher.voucherid, detailno = 1, itemid = item, qty = qty, warehouseid = warehouse });
            }

            // As of today only the earlier sale counts, and a sale lowers stock: 0 − 3 = −3.
            var balance = Assert.Single(await DataAccess.Item.GetItemBalancesAsync(warehouse, DateTime.Today));
            Assert.Equal(-3m, balance.stock_balance);
        }

        [Fact]
        public async Task CustomerCreditAndPointsAddUpTheirUnsyncedInvoices()
        {
            await OpenNewDatabase();
            Guid customer = Guid.NewGuid(), branch = Guid.NewGuid();
            // Two dirty invoices for one customer and branch. Credit adds up to 1500 + 2500 =
            // 4000, and points add up to 2 + 3 = 5.
            await Variables.SQLiteConn.InsertAllAsync(new[]
            {
                new SaleVoucherSync { voucherid = Guid.NewGuid(), invtype = "s", customerid = customer, branchid = branch, dirty = true, total_balance = 1500, point_amount = 2 },
                new SaleVoucherSync { voucherid = Guid.NewGuid(), invtype = "s", customerid = customer, branchid = branch, dirty = true, total_balance = 2500, point_amount = 3 }
            });

            Assert.Equal(4000m, await DataAccess.SaleVoucher.GetCreditVoucherBalanceByCustomerBranch(customer, branch));
            Assert.Equal(5m, await DataAccess.SaleVoucher.GetPointsByCustomer(customer));
        }

        [Fact]
        public async Task AccountsFollowTheBranchOfTheUserWhoLogsInNext()
        {
            await OpenNewDatabase();
            Guid cash1 = Guid.NewGuid(), cash2 = Guid.NewGuid(), branch1 = Guid.NewGuid(), branch2 = Guid.NewGuid();
            // Each account is linked to a different branch.
            await Variables.SQLiteConn.InsertAllAsync(new[] { new Account { accid = cash1 }, new Account { accid = cash2 } });
            await Variables.SQLiteConn.InsertAllAsync(new[] { new AccountBranch { accid = cash1, branchid = branch1 }, new AccountBranch { accid = cash2, branchid = branch2 } });
            // DataManager's lists are cleared before each user, as at a new login.
            DataManager.ClearAllDataList();

            // The user is allowed both accounts, but only the one linked to the user's branch is
            // returned.
            Variables.CurrentUser = new UserSync { rowid = Guid.NewGuid(), branchid = branch1, accounts = new[] { cash1, cash2 } };
            Assert.Equal(cash1, Assert.Single(await DataManager.GetAccountsByBranchAndPermission()).accid);

            DataManager.ClearAllDataList();
            Variables.CurrentUser = new UserSync { rowid = Guid.NewGuid(), branchid = branch2, accounts = new[] { cash1, cash2 } };
            Assert.Equal(cash2, Assert.Single(await DataManager.GetAccountsByBranchAndPermission()).accid);
        }

        [Fact]
        public async Task DeletingAllFilesOfABlobFolderKeepsFoldersWhoseNamesItBegins()
        {
            // Uses the storage that ServerFixture set up for this run.
            AzureBlobHelper.BlobStorage.ConnectionString = Environment.GetEnvironmentVariable("RALRIVIO_BLOB_CONNECTION_STRING");
            AzureBlobHelper.BlobStorage.ContainerName = Variables.BlobContainerName;
            // A random top folder keeps these blobs apart from any others in the container.
            // Names() lists only blobs under it.
            string app = Guid.NewGuid().ToString("N");
            var pdf = AzureBlobHelper.BlobStorage.MediaType.PDF;
            await AzureBlobHelper.BlobStorage.UploadFileAsync(new MemoryStream(new byte[] { 1 }), app, pdf, "p", "attachment.pdf");
            await AzureBlobHelper.BlobStorage.UploadFileAsync(new MemoryStream(new byte[] { 2 }), app, pdf, "pp", "receipt.pdf");
            var container = new Azure.Storage.Blobs.BlobContainerClient(AzureBlobHelper.BlobStorage.ConnectionString, AzureBlobHelper.BlobStorage.ContainerName);
            string[] Names() => container.GetBlobs().Select(b => b.Name).Where(n => n.StartsWith(app)).ToArray();

            // Deleting folder "p" removes attachment.pdf but keeps receipt.pdf, whose folder "pp"
            // begins with "p".
            Assert.True(await AzureBlobHelper.BlobStorage.DeleteAllFilesAsync(app, pdf, "p"));
            Assert.Equal(new[] { app + "/p/pp/receipt.pdf" }, Names());
            // a folder given with its trailing slash is emptied too
            Assert.True(await AzureBlobHelper.BlobStorage.DeleteAllFilesAsync(app, pdf, "pp/"));
            Assert.Empty(Names());
        }
    }
}
