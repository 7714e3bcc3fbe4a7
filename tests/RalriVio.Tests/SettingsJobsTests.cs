using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using DeviceStandIn;
using RalriVio.Resources;
using RalriVio.Tests.Infrastructure;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>Settings and printing, behind the licence gate after login as the seeded user.</summary>
    [Collection("RalriVio core statics")]
    public class SettingsJobsTests
    {
        /// <summary>
        /// Fixed ids, so seeded rows can be linked to each other and compared in assertions; the
        /// customer points at Route2, and the user gets North and both routes.
        /// </summary>
        static readonly Guid North = Guid.Parse("11111111-0000-0000-0000-0000000000b2");
        static readonly Guid Route1 = Guid.Parse("11111111-0000-0000-0000-0000000000c1");
        static readonly Guid Route2 = Guid.Parse("11111111-0000-0000-0000-0000000000c2");
        /// <summary>
        /// Shared servers from the fixture, used for login, the business address and the request
        /// log file.
        /// </summary>
        readonly ServerFixture servers;
        public SettingsJobsTests(ServerFixture servers) { this.servers = servers; }

        /// <summary>
        /// Logs in as u1 (counter id as given), who may use the settings and choose a branch, with branches Main and
        /// North, routes A and B and the given program options, and opens Settings from the flyout.
        /// </summary>
        DeviceHost OpenSettings(string counterId, params (string id, string value)[] options)
        {
            // The seed grants the three permissions and adds the extra tables; each (id, value)
            // pair becomes one program_option row.
            var seed = JsonNode.Parse(AppSession.Seed(new[] { "mobileAllowSetting", "mobileAllowManageLicense", "allowToSelectBranch" }, new
            {
                branch = new[] { new { branchid = North, branchname = "North", bname = "Acme North", warehouses = new[] { AppSession.WarehouseId } } },
                route = new[] { new { routeid = Route1, name = "Route A", branchid = AppSession.BranchId }, new { routeid = Route2, name = "Route B", branchid = AppSession.BranchId } },
                sale_customer = new[] { new { customerid = Guid.NewGuid(), name = "Ko Aung", routeid = Route2, branches = new[] { AppSession.BranchId, North } } },
                program_option = options.Select(o => new { optionid = o.id, value = o.value }).ToArray(),
            }));
            // The last user_tbl row is taken as the one that logs in. These edits must come before
            // LoginBehindGate, because the seed is turned into a string only then.
            var user = seed["tables"]["user_tbl"].AsArray().Last();
            user["counterid"] = counterId;
            user["branches"] = JsonSerializer.SerializeToNode(new[] { AppSession.BranchId, North });
            user["routes"] = JsonSerializer.SerializeToNode(new[] { Route1, Route2 });
            // The last branch row is renamed so the tests can find "Main" and "Acme Trading" on
            // screen.
            var main = seed["tables"]["branch"].AsArray().Last();
            main["branchname"] = "Main";
            main["bname"] = "Acme Trading";
            var host = AppSession.LoginBehindGate(servers, seed.ToJsonString());
            AppSession.Do(host, "tap ☰", "tap scSettings");
            // On timeout, AppSession.Why builds the failure message from the host and the servers.
            Assert.True(host.Screen.WaitForText("== SettingsPage", AppSession.Wait), AppSession.Why(host, servers));
            return host;
        }

        /// <summary>The number of the last thing on the screen whose line holds the text, plus the offset.</summary>
        static string Num(DeviceHost host, string text, int offset = 0) =>
            (int.Parse(host.Screen.Show().Split('\n').Last(l => l.Contains(text)).Trim().Split(' ')[0]) + offset).ToString();

        /// <summary>
        /// Blocks on the async read with .Result.
        /// </summary>
        static string Stored(string key) => DataAccess.DataStore.GetDataAsync(key).Result;

        /// <summary>The phone keeps its printer for the whole run: a printer test leaves the one it found (or none).</summary>
        static void RestorePrinter(string saved)
        {
            // A null saved value means no printer was stored before the test, so the key is
            // deleted rather than saved.
            if (saved == null)
                DataAccess.PrinterDataStore.DeleteAsync("PrinterSettings").Wait();
            else
                DataAccess.PrinterDataStore.SaveAsync(new Models.PrinterDataStore { dataId = "PrinterSettings", data = saved }).Wait();
        }

        [Fact]
        public void SettingsShowTheCurrentSetup()
        {
            using var host = OpenSettings("C1", ("EBSHM", "On-Premise"));
            var screen = host.Screen.Show();
            // The Main branch, its store, the cash entry, Route A and the version must all appear
            // on the first Settings screen.
            foreach (var shown in new[] { "\"Acme Trading\"", "EntryValid \"Main\"", "\"Main Store\"", "\"Cash\"", "EntryValid \"Route A\"", "\"Version 1.0\"" })
                Assert.Contains(shown, screen);
            AppSession.Do(host, "tap App Settings");
            // With On-Premise hosting, the App Settings page lists the server address the session
            // logged in with.
            Assert.Contains("\"Server IP Address | " + servers.BusinessAddress + "\"", host.Screen.Show());
        }

        [Fact] // a user with no short code and a stock option that matches nothing; Cloud hosting hides the address
        public void SystemOptionsShowTheProgramOptions()
        {
            using var host = OpenSettings("", ("EBSHM", "Cloud"), ("TAXPS", "5"), ("SBOIS", "Z"));
            AppSession.Do(host, "tap App Settings");
            Assert.DoesNotContain("Server IP Address", host.Screen.Show());
            AppSession.Do(host, "tap slSysOption");
            var screen = host.Screen.Show();
            Assert.Contains("== ContentPage \"System Options\"", screen);
            Assert.Contains("\"Cloud\"", screen);
            // The TAXPS value of 5 is shown with a percent sign.
            Assert.Contains("\"5 %\"", screen);
            Assert.Contains("\"Stock balance calculation in sales\"", screen);
        }

        [Fact] // the font is shown, not chosen (the app uses Pyidaungsu); the language applies at the next start
        public void LanguageChoiceIsSavedAndTakesEffectAtTheNextStart()
        {
            using (var host = OpenSettings("C1"))
            {
                AppSession.Do(host, "tap App Settings", "tap slSysLanguage");
                Assert.Contains("Entry \"Pyidaungsu\" [read-only]", host.Screen.Show());
                // Offset 1 picks the element listed after the "Myanmar Unicode" line.
                AppSession.Do(host, "tap " + Num(host, "\"Myanmar Unicode\"", 1), "tap English", "tap OK");
                host.Screen.Execute("tap Yes");
                // Answering Yes closes the app, and the host reports that on screen.
                Assert.True(host.Screen.WaitForText("(the app has closed)", AppSession.Wait), host.Screen.Show());
            }
            // The language is a static in this process, so without this reset the check below
            // could pass on the leftover value and not on what was stored.
            Globals.Variables.Language = Globals.Variables.Lang.MyanmarUnicode;  // a new process begins with the default
            using var again = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());
            // The relaunched app may show either the register button or the licence page; both
            // mean it started.
            Assert.True(again.Screen.WaitFor(s => s.Contains("#btnRegister") || s.Contains("== LicensePage"), AppSession.Wait), again.Screen.Show());
            Assert.Equal(Globals.Variables.Lang.English, Globals.Variables.Language);
        }

        [Fact]
        public void SwitchingBranchMovesTheUserAndSyncsItsData()
        {
            using var host = OpenSettings("C1");
            AppSession.Do(host, "tap ppBranch");
            AppSession.Do(host, "tap North", "tap Yes");
            Assert.True(host.Screen.WaitForText("\"Acme North\"", AppSession.Wait), AppSession.Why(host, servers));
            // The server's request log shows that the branch change was sent.
            Assert.Contains("POST /api/user_tbl/UpdateCurrentBranchId", File.ReadAllText(servers.Log));
            Assert.Equal(North, Globals.Variables.CurrentUser.branchid);
        }

        [Fact]
        public void DefaultRouteIsSavedWithItsCustomers()
        {
            using var host = OpenSettings("C1");
            AppSession.Do(host, "tap ppRoute");
            AppSession.Do(host, "tap Route B");
            // Waits until the route popup has closed before checking the entry.
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("EntryValid \"Route B\"", host.Screen.Show());
            Assert.Contains(Route2.ToString(), Stored("DefaultRoute"));
            // Ko Aung is on Route B, so his presence shows customers were loaded for the chosen
            // route.
            Assert.Contains("Ko Aung", Globals.DataManager.Sale_Customers.Select(c => c.name));
        }

        [Fact]
        public void ServerAddressChangeIsSavedAndSyncs()
        {
            using var host = OpenSettings("C1", ("EBSHM", "On-Premise"));
            AppSession.Do(host, "tap App Settings", "tap Server IP Address | " + servers.BusinessAddress);
            AppSession.Do(host, "type " + Num(host, "EntryValid") + " https://" + servers.BusinessAddress);
            // Both Save buttons are tapped in turn; the second one triggers the sync popup.
            AppSession.Do(host, "tap " + Num(host, "MyButton \"Save\""), "tap btnSave");
            Assert.True(host.Screen.WaitForText("-- popup DataSyncPage", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("\"https://" + servers.BusinessAddress + "\"", Stored("CurrentBusiness"));
        }

        [Fact]
        public void WifiPrinterSetupIsSavedAndShown()
        {
            using var host = OpenSettings("C1");
            // Saved before changing anything, so the printer can be put back at the end.
            var before = DataAccess.PrinterDataStore.GetDataAsync("PrinterSettings").Result;
            AppSession.Do(host, "tap App Settings");
            AppSession.Do(host, "tap " + Num(host, "StackLayout \"Printer"), "tap Wifi Printer");
            AppSession.Do(host, "type " + Num(host, "Label \"IP Address\"", 1) + " 127.0.0.1", "tap " + Num(host, "MyButton \"OK\""));
            Assert.Contains("\"Printer | 127.0.0.1\"", host.Screen.Show());
            var saved = DataAccess.PrinterDataStore.GetDataAsync("PrinterSettings").Result;
            Assert.Contains("\"ip_address\":\"127.0.0.1\"", saved);
            Assert.Contains("\"printer_type\":\"Wifi\"", saved);
            RestorePrinter(before);
        }

        [Fact] // the paired Bluetooth printer gets the test page; a Wi-Fi printer without an address is refused, then gets it
        public void TestPrintReachesTheBluetoothAndWifiPrinters()
        {
            var (printer, ip) = WifiPrinter();
            using var host = OpenSettings("C1");
            var saved = DataAccess.PrinterDataStore.GetDataAsync("PrinterSettings").Result;
            var file = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "bluetooth", "00-00-00-00-00-01.bin");
            // Only the bytes written during this test are checked, so the file's earlier length is
            // recorded; 0 if it does not exist yet.
            var before = File.Exists(file) ? new FileInfo(file).Length : 0;
            AppSession.Do(host, "tap App Settings");
            AppSession.Do(host, "tap " + Num(host, "StackLayout \"Printer"), "tap Bluetooth Printer");
            AppSession.Do(host, "tap " + Num(host, "StackLayout \"Printer\""), "tap " + Num(host, "MyButton \"OK\""), "tap Print Test");
            Assert.True(new FileInfo(file).Length > before, host.Screen.Show());
            // Skip(before) drops the output of earlier runs before decoding.
            Assert.StartsWith("Print Test\n", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file).Skip((int)before).ToArray()), StringComparison.Ordinal);

            AppSession.Do(host, "tap Printer | Printer", "tap Wifi Printer");
            // An empty address is typed, so the test print shows the printer setup message instead
            // of printing.
            AppSession.Do(host, "type " + Num(host, "Label \"IP Address\"", 1) + " ", "tap " + Num(host, "MyButton \"OK\""), "tap Print Test");
            Assert.Contains(AppResources.PrinterSetUp, host.Screen.Show());
            Assert.Null(host.Screen.Answer(AppResources.OK));
            AppSession.Do(host, "tap " + Num(host, "StackLayout \"Printer"));
            AppSession.Do(host, "type " + Num(host, "Label \"IP Address\"", 1) + " " + ip, "tap " + Num(host, "MyButton \"OK\""), "tap Print Test");
            // Blocks until the app connects to the listener opened before Settings.
            using var client = printer.AcceptTcpClient();
            // Keeps the read below from waiting more than 5000 ms if nothing arrives.
            client.ReceiveTimeout = 5000;
            var received = new byte[4096];
            // A single read of up to 4096 bytes; only the start of the data is checked.
            int count = client.GetStream().Read(received, 0, 4096);
            Assert.True(count > 0);
            Assert.StartsWith("Print Test", System.Text.Encoding.ASCII.GetString(received, 0, count), StringComparison.Ordinal);
            printer.Stop();
            RestorePrinter(saved);
        }

        /// <summary>A Wi-Fi printer stand-in: a listener on the printer port of the first loopback address where it is free.</summary>
        static (TcpListener, string) WifiPrinter()
        {
            for (int i = 21; ; i++)
                try
                {
                    var listener = new TcpListener(IPAddress.Parse("127.0.0." + i), Globals.Variables.Port);
                    listener.Start();
                    return (listener, "127.0.0." + i);
                }
                catch (SocketException) when (i < 60) { }
        }

        [Fact]
        public void InformTellsTheServerThisDeviceIsActive()
        {
            using var host = OpenSettings("C1");
            // Taps the inform button on the active device page.
            AppSession.Do(host, "tap App Settings", "tap slActiveDevice", "tap Btn Inform");
            Assert.Contains("POST /api/device/UpdateActive", File.ReadAllText(servers.Log));
            // Both the server log entry and the recent toast must confirm it.
            Assert.Contains(AppResources.InformSuccess, Android.Widget.Toast.Recent);
        }
    }
}
