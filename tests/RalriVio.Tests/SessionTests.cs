using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Behind the licence gate: the business list and the business chosen, login, logout and
    /// the update check on resume, against the ERP stand-in with the seeded user u1.
    /// </summary>
    [Collection("RalriVio core statics")]
    public class SessionTests
    {
        readonly ServerFixture servers;
        public SessionTests(ServerFixture servers) { this.servers = servers; }

        int Mark() => File.ReadAllLines(servers.Log).Length;
        string RequestsSince(int mark) => string.Join("\n", File.ReadAllLines(servers.Log).Skip(mark));

        /// <summary>The number of the last item of this kind on screen (the top popup's, when one is open).</summary>
        static string Last(DeviceHost host, string kind, int fromEnd = 0)
        {
            // The dump is refreshed first so item numbers match what is on screen now.
            host.Screen.Show();
            // fromEnd 0 is the last item of the kind and 1 is the one before it; ElementAt throws
            // when there are too few such items.
            return host.Screen.Items.Where(i => i.Kind == kind).Reverse().ElementAt(fromEnd).Number.ToString();
        }

        /// <summary>BusinessEntry behind its set-up password: the set-up link on a phone without a business, else the
        /// business list's Settings button.</summary>
        static void OpenBusinessEntry(DeviceHost host, string password)
        {
            // A phone with no business shows the set-up link; otherwise the server field is
            // tapped.
            AppSession.Do(host, host.Screen.Show().Contains("\"Click Set Up Business\"") ? "tap Click Set Up Business" : "tap slServerIp");
            // If the tap opened the business list, Settings leads on to the password prompt.
            if (host.Screen.Show().Contains("ListView row")) AppSession.Do(host, "tap Settings");
            AppSession.Do(host, "type MyCustomEntry " + password, "tap OK");
        }

        static void AddBusiness(DeviceHost host, string name, string address)
        {
            // The add form's name field is the second-to-last EntryValid and its address field the
            // last, so both are found by counting from the end.
            AppSession.Do(host, "tap plus.png");
            AppSession.Do(host, $"type {Last(host, "EntryValid", 1)} {name}");
            AppSession.Do(host, $"type {Last(host, "EntryValid")} {address}", "tap Save");
        }

        [Fact]
        public void BusinessListTakesTypedAndScannedServersBehindItsPassword()
        {
            using var host = AppSession.OpenLoginPage(servers, AppSession.Seed());

            // A wrong password leaves the prompt open, so the retype below goes into the same
            // entry.
            OpenBusinessEntry(host, "wrong");
            Assert.Contains("\"Incorrect password.\"", host.Screen.Show());
            AppSession.Do(host, "type MyCustomEntry admin", "tap OK");
            Assert.True(host.Screen.WaitForText("-- popup BusinessEntry", AppSession.Wait), host.Screen.Show());

            // a business without a name is not saved
            AppSession.Do(host, "tap plus.png", "tap Save");
            Assert.Contains("\"Business Name Warning\"", host.Screen.Show());
            AppSession.Do(host, $"type {Last(host, "EntryValid", 1)} Beta");
            AppSession.Do(host, $"type {Last(host, "EntryValid")} 127.0.0.98", "tap Save");
            Assert.Contains("\"Beta | 127.0.0.98\"", host.Screen.Show());

            // the QR code of a server: the name is taken from its address
            AppSession.Do(host, "tap " + Last(host, "IconView"));
            AppSession.Do(host, "scan 127.0.0.99", "tap Save");
            // A bare scanned address becomes the name and is listed as an https address with port
            // 7300.
            Assert.Contains("\"127.0.0.99 | https://127.0.0.99:7300\"", host.Screen.Show());
            // The config file holds both entries, the typed one as typed and the scanned one
            // expanded, so the list is persisted.
            var kept = File.ReadAllText(RalriVio.Globals.Functions.GetConfigFilePath());
            Assert.Contains("127.0.0.98", kept);
            Assert.Contains("https://127.0.0.99:7300", kept);

            // the same server scanned again is refused
            AppSession.Do(host, "tap " + Last(host, "IconView"));
            AppSession.Do(host, "scan 127.0.0.98");
            Assert.Contains("127.0.0.98 Already Exist Business", host.Screen.Show());
        }

        [Fact]
        public void ChoosingABusinessSwitchesItsServerButNotOverUnsyncedData()
        {
            using var host = AppSession.OpenLoginPage(servers, AppSession.Seed());
            // A fresh phone is registered first, so the list already has the Acme entry that the
            // test switches back to at the end.
            if (host.Screen.Show().Contains("\"Click Set Up Business\"")) AppSession.RegisterBusiness(host, servers);
            OpenBusinessEntry(host, "admin");
            AddBusiness(host, "Acme Https", $"https://{servers.Host}:{servers.ErpPort}");
            AppSession.Do(host, "back");

            // The mark comes before the switch, so the version request can be attributed to it.
            var mark = Mark();
            AppSession.Do(host, "tap slServerIp", "tap Acme Https");
            Assert.True(host.Screen.WaitFor(s => !s.Contains("-- popup"), AppSession.Wait), host.Screen.Show());
            Assert.Contains("#slServerIp \"Acme Https\"", host.Screen.Show());
            Assert.Contains("GET /api/version/", RequestsSince(mark));
            Assert.Equal("APP1", RalriVio.Globals.Variables.AppId);

            // a record not yet sent keeps the phone on its business
            var expense = Guid.NewGuid();
            // A dirty row is inserted and awaited before the tap, so the guard sees it.
            RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("INSERT INTO Expense (expenseid, dirty) VALUES (?, 1)", expense).Wait();
            try
            {
                // With unsent data the tap shows an error instead of the business list.
                AppSession.Do(host, "tap slServerIp");
                Assert.Contains("\"Change Server Ip Address\"", host.Screen.Show());
                Assert.DoesNotContain("ListView row", host.Screen.Show());
            }
            finally
            {
                // The row is removed even on failure, because the connection is static and later
                // tests would otherwise inherit unsent data.
                RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("DELETE FROM Expense WHERE expenseid = ?", expense).Wait();
            }
            // With the row gone, the list opens again and the phone can switch back.
            AppSession.Do(host, "tap Error Dialog Ok", "tap slServerIp", "tap Acme");
            Assert.True(host.Screen.WaitForText("#slServerIp \"Acme\"", AppSession.Wait), host.Screen.Show());
        }

        [Fact]
        public void LoginAsSeededUserLandsOnDashboard()
        {
            var mark = Mark();
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed());
            Assert.Contains("== DashboardPage", host.Screen.Show());
            // the shell is set going: messaging login, task badge, foreground service
            host.Screen.Settle(TimeSpan.FromSeconds(5));
            var requests = RequestsSince(mark);
            Assert.Contains("POST /api/chatuseraccount/login", requests);
            Assert.Contains("GET /api/task/GetIncompleteCountByUser/u1", requests);
            Assert.True(RalriVio.Globals.Variables.IsStartedForegroundService);
        }

        [Fact]
        public void LoginWithAWrongPasswordStaysOnTheLoginPage()
        {
            using var host = AppSession.OpenLoginPage(servers, AppSession.Seed());
            if (host.Screen.Show().Contains("\"Click Set Up Business\"")) AppSession.RegisterBusiness(host, servers);
            AppSession.Do(host, "type entUserId " + AppSession.UserId, "type entPassword nope", "tap fLogin");
            Assert.True(host.Screen.WaitForText("\"In Valid Userand Pass\"", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Contains("== LoginPage", host.Screen.Show());
        }

        [Fact]
        public void OfflineLoginTakesTheLastUserOfThePhone()
        {
            // an On-Premise business (the phone asks the server itself whether it answers); its user logs in and out
            var tables = new { program_option = new[] { new { rowid = Guid.NewGuid(), optionid = "EBSHM", value = "On-Premise" } } };
            // Seeding the mobileLogout right lets this user log out without a supervisor, so the
            // login below ends with the phone's last user stored.
            using (var online = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "mobileLogout" }, tables)))
            {
                AppSession.Do(online, "tap Menu", "tap scLogout");
                Assert.True(online.Screen.WaitForText("== LoginPage", AppSession.Wait), online.Screen.Show());
            }

            // the next start finds the business's server gone (the start's business step, then LoginPage)
            using var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());
            // The start must reach registration or the licence page before the servers stop, so
            // the launch itself still had them.
            Assert.True(host.Screen.WaitFor(s => s.Contains("#btnRegister") || s.Contains("== LicensePage"), AppSession.Wait), host.Screen.Show());
            servers.Stop();
            // Run on the main loop with the servers down; the business step must still return
            // true.
            Assert.True(MainLoop.Invoke(() => RalriVio.Globals.Functions.CheckCurrentBusinessAndAssign()).Result);
            MainLoop.Invoke(() => Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage());
            host.Screen.Settle(TimeSpan.FromSeconds(5));

            // Offline, a wrong password is still rejected, which shows the check runs against the
            // stored user.
            AppSession.Do(host, "type entUserId " + AppSession.UserId, "type entPassword nope", "tap fLogin");
            Assert.Contains("\"In Valid Userand Pass\"", host.Screen.Show());
            AppSession.Do(host, "tap Error Dialog Ok", "type entPassword " + AppSession.Password, "tap fLogin");
            Assert.True(host.Screen.WaitForText("== DashboardPage", AppSession.Wait), host.Screen.Show());
            // The stored user is u1, the one who logged out above.
            Assert.Equal("u1", RalriVio.Globals.Variables.CurrentUser.userid);
        }

        [Fact]
        public void LogoutWithoutTheRightNeedsASupervisor()
        {
            // A Supervisor level holding mobileLogout, plus a user boss on it whose password boss1
            // is hashed as the app hashes it.
            var level = Guid.NewGuid();
            var tables = new
            {
                user_level = new[] { new { userlevelid = level, name = "Supervisor", permissions = new[] { new { userlevelid = level, formid = "mobileLogout", allow_to_read = true } } } },
                user_tbl = new[] { new { rowid = Guid.NewGuid(), userid = "boss", username = "Boss", pwd1 = RalriVio.Globals.Functions.GenerateHash("boss1"), userlevelid = level, branchid = AppSession.BranchId } }
            };
            // The seeded user gets no mobileLogout right, so logout asks for a supervisor login.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(null, tables));

            AppSession.Do(host, "tap Menu", "tap scLogout");
            Assert.Contains("\"Login Id\"", host.Screen.Show());
            // The login id field is the second-to-last entry and the password the last.
            AppSession.Do(host, $"type {Last(host, "EntryValid", 1)} boss");
            AppSession.Do(host, $"type {Last(host, "EntryValid")} wrong", "tap OK");
            Assert.Contains("\"In Valid Userand Pass\"", host.Screen.Show());
            AppSession.Do(host, "tap Error Dialog Ok");
            // Only the password is retyped; the id boss stays in its field.
            AppSession.Do(host, $"type {Last(host, "EntryValid")} boss1", "tap OK");
            Assert.True(host.Screen.WaitForText("== LoginPage", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Null(RalriVio.Globals.Variables.CurrentUser);
        }

        [Fact]
        public void LogoutWithUnsyncedDataGoesToSync()
        {
            // The user holds the logout right, so only the unsent expense can stop the logout.
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(new[] { "mobileLogout" }));
            // an expense recorded offline, not yet sent
            var expense = Guid.NewGuid();
            RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("INSERT INTO Expense (expenseid, dirty) VALUES (?, 1)", expense).Wait();
            try
            {
                AppSession.Do(host, "tap Menu");
                Assert.DoesNotContain("\"Offline Data\"", host.Screen.Show());
                AppSession.Do(host, "tap scLogout");
                Assert.Contains("Sync Offline Data Logout", host.Screen.Show());
                // Choosing the sync option leaves the user logged in and opens SyncPage.
                AppSession.Do(host, "answer Go To Offline Data");
                Assert.True(host.Screen.WaitForText("== SyncPage", AppSession.Wait), host.Screen.Show());
                Assert.NotNull(RalriVio.Globals.Variables.CurrentUser);
            }
            finally
            {
                // Cleanup runs even if an assert fails, for the same shared-connection reason as
                // above.
                RalriVio.Globals.Variables.SQLiteConn.ExecuteAsync("DELETE FROM Expense WHERE expenseid = ?", expense).Wait();
            }
        }

        [Fact]
        public void NewerVersionOnResumeOffersTheUpdate()
        {
            // The version reply advertises mobile version 2.0 with a download address.
            var replies = new { version = new { App = new { appid = "APP1", bname = "Acme Trading" }, Version = new { app_mobile = 2.0m, app_mobile_url = "https://127.0.0.1/none.apk" } } };
            using var host = AppSession.LoginBehindGate(servers, AppSession.Seed(null, null, replies));

            // the user leaves the app and comes back
            AppSession.Do(host, "home", "open");
            Assert.True(host.Screen.WaitForText("New version 2.0 is available.", AppSession.Wait), AppSession.Why(host, servers));
            Assert.Null(host.Screen.Tap("Cancel"));
            // Declining the update closes the app rather than returning to it.
            Assert.True(host.Screen.WaitForText("(the app has closed)", AppSession.Wait), host.Screen.Show());
        }
    }
}
