using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Tests.Infrastructure;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// The licence jobs against the licence stand-in, which refuses every request: each ends in the
    /// app's own refusal. Behind the gate, a test writes a licence file the way Licensing does only to reach
    /// LicenseInfoPage, and only one that has run out (it never passes the start's check).
    /// </summary>
    [Collection("RalriVio core statics")]
    public class LicenceJobsTests : IDisposable
    {
        readonly ServerFixture servers;
        public LicenceJobsTests(ServerFixture servers) { this.servers = servers; }

        /// <summary>
        /// Resets the statics these tests change, so the next test in the collection launches at
        /// the gate with no licence file, no device info and a Trial licence type.
        /// </summary>
        public void Dispose()
        {
            // The null check matters because File.Delete throws on a null path, while it does
            // nothing when the file is simply missing.
            if (Variables.LicFilePath != null) File.Delete(Variables.LicFilePath);
            Variables.DeviceInfo = null;
            Variables.LicenseType = Variables.LicType.Trial;
        }

        /// <summary>
        /// The servers print one log line per request, so the line count is a mark. RequestsSince
        /// skips that many lines and joins the rest. For example, with a mark of 40 and a log now
        /// 43 lines long, it returns the last 3 requests.
        /// </summary>
        int Mark() => File.ReadAllLines(servers.Log).Length;
        string RequestsSince(int mark) => string.Join("\n", File.ReadAllLines(servers.Log).Skip(mark));

        /// <summary>This device's full licence of a year that ran out 35 days ago.</summary>
        static LicenseModel.Device RunOutLicence() => new LicenseModel.Device
        {
            deviceId = Variables.DeviceId, deviceType = Variables.DeviceType, businessName = "Acme Trading", address = "1 Main St",
            city = "Yangon", phone = "0912345678", email = "owner@acme.test", installedDate = DateTime.Today.AddDays(-400), licenseDays = 365
        };

        /// <summary>Logs in (with the licence file written first, if one is given) and opens Settings, License.</summary>
        DeviceHost OpenLicenceInformation(bool withLicenceFile)
        {
            // The seed gives u1 every right on these two form ids as well as on mobileAllowToUse.
            var host = AppSession.OpenLoginPage(servers, AppSession.Seed(new[] { "mobileAllowManageLicense", "mobileAllowSetting" }));
            // The file is written only after OpenLoginPage has left the app at the gate. The
            // start's check has already run, so the run-out licence is read only by the pages
            // opened after login.
            if (withLicenceFile) Licensing.SaveLicenseInfo(RunOutLicence());
            AppSession.LogIn(host, servers);
            AppSession.Do(host, "tap Menu", "tap scSettings");
            Assert.True(host.Screen.WaitForText("\"App Settings\"", AppSession.Wait), AppSession.Why(host, servers));
            AppSession.Do(host, "tap App Settings", "tap slLicense");
            Assert.True(host.Screen.WaitForText("== LicenseInfoPage", AppSession.Wait), host.Screen.Show());
            return host;
        }

        [Fact]
        public void RegistrationChecksItsFieldsThenEndsAtTheRefusedTrial()
        {
            // Restarts the servers with a fresh store and no seed, since this test never logs in.
            servers.Start(null);
            APIAccess.Shared.HttpClientService._token = null;  // the last test's session was on servers now gone
            using var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());
            Assert.True(host.Screen.WaitForText("#btnRegister", AppSession.Wait), host.Screen.Show());
            // Before anything is typed, the gate must show no popup, so the commands reach the
            // registration form itself.
            Assert.True(!host.Screen.Show().Contains("-- popup"), host.Screen.Show());

            var mark = Mark();
            // A five-digit phone number is refused by the app itself.
            AppSession.Do(host, "type myenName Acme", "type myenPhone 12345", "type myenEmail owner@acme.test", "tap btnRegister");
            Assert.Contains("\"Warning Max Phone\"", host.Screen.Show());
            // The refusal above happens before any request is sent: nothing for /api/Device
            // appears after the mark.
            Assert.DoesNotContain("/api/Device", RequestsSince(mark));

            AppSession.Do(host, "type myenPhone 0912345678", "tap btnRegister");
            Assert.True(host.Screen.WaitForText("== LicensePage", AppSession.Wait), host.Screen.Show());
            Assert.Contains("\"No valid trial license for this device.\"", host.Screen.Show());
            var requests = RequestsSince(mark);
            // The accepted phone number leads to a refused PUT and then a trial request. Both are
            // in the log before LicensePage shows the refusal, and no licence file is written.
            Assert.Contains("PUT /api/Device -> 403", requests);
            Assert.Contains("POST /api/Device/RequestTrialLicenseByDeviceType/", requests);
            Assert.False(File.Exists(Variables.LicFilePath));
        }

        [Fact]
        public void ActivatingAKeyOnATrialEndsAtTheInvalidKey()
        {
            using var host = OpenLicenceInformation(false);
            AppSession.Do(host, "tap Activate");
            Assert.True(host.Screen.WaitForText("== LicensePage", AppSession.Wait), host.Screen.Show());

            // a key takes letters and digits only, in four full parts
            AppSession.Do(host, "type entryFirst AB!D");
            // A part containing a character other than a letter or digit leaves the whole entry
            // empty, not just the bad character.
            Assert.Contains("#entryFirst \"\"", host.Screen.Show());
            AppSession.Do(host, "type entryFirst abcd", "type entrySec EFGH", "type entryThird 1234");
            // Lower-case letters are shown in upper case.
            Assert.Contains("#entryFirst \"ABCD\"", host.Screen.Show());
            // With only three parts filled, the activate button stays disabled.
            Assert.Matches("#btnAct \"Activate\" \\[[^]]*disabled", host.Screen.Show());

            var mark = Mark();
            AppSession.Do(host, "type entryFourth 5678", "tap btnAct");
            Assert.True(host.Screen.WaitForText("\"License Key is invalid.\"", AppSession.Wait), host.Screen.Show());
            // The refused AddLicense shows as an invalid key, and the trial keeps no licence file.
            Assert.Contains("POST /api/Device/AddLicense -> 403", RequestsSince(mark));
            Assert.False(File.Exists(Variables.LicFilePath));
        }

        [Fact]
        public void TransferringAnUninstalledLicenceEndsAtTheInvalidKey()
        {
            using var host = OpenLicenceInformation(false);
            AppSession.Do(host, "tap Activate");
            Assert.True(host.Screen.WaitForText("== LicensePage", AppSession.Wait), host.Screen.Show());

            var mark = Mark();
            AppSession.Do(host, "tap License Transfer", "type enTransFirst AB12");
            // With only the first transfer part filled, the button is disabled. It becomes usable
            // once the second part is typed.
            Assert.Matches("#btnLicTransfer \"Activate\" \\[[^]]*disabled", host.Screen.Show());
            AppSession.Do(host, "type enTransSec CD34", "tap btnLicTransfer");
            Assert.True(host.Screen.WaitForText("\"License Key is invalid.\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("POST /api/Device/LicenseTransfer -> 403", RequestsSince(mark));
            Assert.False(File.Exists(Variables.LicFilePath));
        }

        [Fact]
        public void LicenceInformationShowsTheLicensedBusiness()
        {
            using var host = OpenLicenceInformation(true);
            var screen = host.Screen.Show();
            // The installed date is compared in the current culture's short date form, so the
            // check holds whatever the machine's locale is.
            foreach (var value in new[] { "Acme Trading", "1 Main St", "Yangon", "0912345678", "owner@acme.test", DateTime.Today.AddDays(-400).ToShortDateString() })
                Assert.Contains("\"" + value + "\"", screen);
            // a full licence: uninstall, no activation
            Assert.Contains("MyButton \"Uninstall\"", screen);
            Assert.DoesNotContain("\"Activate\"", screen);
        }

        [Fact]
        public void EditingTheBusinessDetailsChecksTheNameAndSendsThemToTheLicenceServer()
        {
            using var host = OpenLicenceInformation(true);
            // A name typed as blank is refused. The popup stays open and the file still holds the
            // old name.
            AppSession.Do(host, "tap Edit", "type myenName  ", "tap btnSave");
            Assert.Contains("-- popup", host.Screen.Show());
            Assert.Equal("Acme Trading", Licensing.ReadLicenseFile().businessName);

            var mark = Mark();
            AppSession.Do(host, "type myenName Acme Trading Co", "type myenCity Mandalay", "tap btnSave");
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            Assert.Contains("\"Acme Trading Co\"", host.Screen.Show());
            // Even though the licence server answers 403, the new details are shown and written to
            // the licence file, as the city check below confirms.
            Assert.Contains("POST /api/Device -> 403", RequestsSince(mark));
            Assert.Equal("Mandalay", Licensing.ReadLicenseFile().city);
        }

        [Fact]
        public void UninstallRefusedByTheLicenceServerKeepsTheLicence()
        {
            using var host = OpenLicenceInformation(true);
            // A wrong password shows "Invalid Password" and sends nothing. The second attempt,
            // with 0000, goes on to the server.
            AppSession.Do(host, "tap Uninstall", "tap Yes", "type MyCustomEntry 1234", "tap OK");
            Assert.Contains("\"Invalid Password\"", host.Screen.Show());
            var mark = Mark();
            AppSession.Do(host, "type MyCustomEntry 0000", "tap OK");
            Assert.True(host.Screen.WaitForText("\"Not Connect Server\"", AppSession.Wait), host.Screen.Show());
            Assert.Contains("POST /api/Device/Uninstall -> 403", RequestsSince(mark));
            // After the refusal the licence file still holds the business, and the activity is not
            // finished.
            Assert.Equal("Acme Trading", Licensing.ReadLicenseFile()?.businessName);
            Assert.False(host.IsFinished);
        }
    }
}
