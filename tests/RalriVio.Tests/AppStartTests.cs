using System;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RalriVio.Globals;
using RalriVio.Tests.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// The app's start on the device stand-in, against the licence stand-in that refuses every
    /// request, and the shell's menu. The app keeps its state in statics, so these run one at a time.
    /// </summary>
    [Collection("RalriVio core statics")]
    public class AppStartTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        readonly ServerFixture servers;
        public AppStartTests(ServerFixture servers) => this.servers = servers;

        [Fact]
        public void StartStopsAtTheLicenceGate()
        {
            // a new start: an earlier test's session may still hold hub connections, which reconnect when the servers restart
            MainLoop.Invoke(async () => { await Helpers.Signalr.Stop(); await Helpers.MessagingSignalr.Stop(); }).Wait(Wait);
            servers.Start(null);  // an earlier test may have left the servers stopped
            using var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());

            // No licence file and a refused server: the registration screen, then (trial refused) the key screen.
            Assert.True(host.Screen.WaitForText("#btnRegister", Wait), host.Screen.Show());
            host.Screen.Type("myenName", "Acme");
            host.Screen.Type("myenPhone", "0912345678");
            host.Screen.Type("myenEmail", "owner@acme.test");
            host.Screen.Tap("btnRegister");
            Assert.True(host.Screen.WaitForText("== LicensePage", Wait), host.Screen.Show());
            Assert.Null(host.Screen.Tap("Error Dialog Ok"));
            Assert.DoesNotContain("-- popup", host.Screen.Show());
            Assert.False(File.Exists(Variables.LicFilePath));
        }

        [Fact]
        public void StartPageShownAgainStopsAtTheLicenceGateAgain()
        {
            MainLoop.Invoke(async () => { await Helpers.Signalr.Stop(); await Helpers.MessagingSignalr.Stop(); }).Wait(Wait);
            servers.Start(null);
            using var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());
            Assert.True(host.Screen.WaitForText("#btnRegister", Wait), host.Screen.Show());

            // the start page runs its steps again, fonts and styles included
            MainLoop.Invoke(() => Application.Current.MainPage = new Views.StartUpPage());
            Assert.True(host.Screen.WaitForText("#btnRegister", Wait), host.Screen.Show());
            Assert.DoesNotContain("-- popup", host.Screen.Show());
        }

        [Fact]
        public void ShellMenuItemsOpenTheirPages()
        {
            using var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());

            // The shell comes after login, when a business has been chosen.
            Variables.CurrentBusiness = new Models.BusinessInfo { name = "Acme", url = "127.0.0.1" };
            MainLoop.Invoke(() =>
            {
                var shell = new AppShell();
                var items = shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).ToList();
                Assert.Equal(46, items.Count);
                foreach (var item in items)
                    Assert.IsAssignableFrom<Page>(((IShellContentController)item).GetOrCreateContent());
                Assert.Equal(typeof(Views.WarehouseTransferListPage), ((IShellContentController)items.Single(i => i.Route == "SaleDeliveryReturnPage")).GetOrCreateContent().GetType());
            });
            Variables.CurrentBusiness = null;
        }
    }
}
