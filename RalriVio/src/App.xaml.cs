/*
 * Bootstraps the Xamarin.Forms app. The constructor stores the license file path and a shared
 * lock, then builds separate HTTP handlers for licensing, general API calls and messaging; each
 * accepts a server certificate only when there are no SSL policy errors. It also sets the blob
 * storage settings. Each resume starts a fresh cancellable run of the usage, version and
 * hub-connection checks, and sleep cancels it. Tokens refreshed by the HTTP service are saved to
 * the current user in memory and in storage.
 */
using APIAccess.Shared;
using AzureBlobHelper;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Services;
using RalriVio.Views;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using RalriVio.DataAccess;
using RalriVio.Controls;
using System.IO;
using Variables = RalriVio.Globals.Variables;

namespace RalriVio
{
    public partial class App : Application
    {
        /// <summary>
        /// Replaced on every resume and cancelled on sleep; it stays null until the first resume,
        /// so OnSleep must allow for null.
        /// </summary>
        CancellationTokenSource tokenSource;

        public App()
        {
            Variables.LicFilePath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "License.dat");
            // An initial and maximum count of 1 makes this a single-entry lock shared through
            // Variables.
            Variables.semaphore = new SemaphoreSlim(1,1);

            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
            };

            // The licensing base address comes from the RALRIVIO_LICENSE_URL environment variable,
            // falling back to the default when it is unset.
            LicenseAPIAccess.Shared.Functions.Initialize(Environment.GetEnvironmentVariable("RALRIVIO_LICENSE_URL") ?? "https://license.vendor.example", false, handler,false,false);

            HttpClientService.Initialize(
                new StandardHandler()
                {
                    ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                }
            );

            // The service invokes this delegate with each new token so the token can be persisted.
            HttpClientService.TokenChanged = HandleTokenChanged;

            var temphandler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
            };

            MessagingWebAPI.client = new HttpClient(temphandler);
            MessagingWebAPI.client.Timeout = TimeSpan.FromMinutes(Variables.HttpTimeOutMinutes);

            InitializeComponent();
            BlobStorage.ConnectionString = Variables.BlobConnectionString;
            BlobStorage.ContainerName = Variables.BlobContainerName;
        }

        protected override void OnStart()
        {
            MainPage = new StartUpPage();
        }

        protected override void OnSleep()
        {
            // CancellationToken is a struct, so this test is false only when tokenSource itself is
            // null.
            if (tokenSource?.Token != null)
            {
                if(tokenSource.Token.CanBeCanceled)
                {
                    tokenSource?.Cancel();
                }
            }
        }

        protected override void OnResume()
        {
            // A new source is needed because a cancelled source cannot be reset for the next
            // resume.
            tokenSource = new CancellationTokenSource();

            CancellationToken ct = tokenSource.Token;
            // Passing ct to Task.Run means the delegate never starts if sleep has already
            // cancelled the source.
            Task.Run(() => DoSomeWork(ct), ct); //To aviod Handler.Post is called from a thread that has not called Looper.prepare error
        }

        private async Task HandleTokenChanged(string newToken)
        {
            try
            {
                // With no signed-in user, the new token is neither kept in memory nor saved.
                if(Variables.CurrentUserInfo == null)
                {
                    return;
                }

                Variables.CurrentUserInfo.token = newToken;
                await UserInfo.UpdateTokenAsync(Variables.CurrentUserInfo.userid, newToken);
            }
            catch(Exception ex)
            {
                // Failures are logged and shown as a toast, not rethrown to the HTTP service.
                Logger.Log(ex.Message,"Update Access Token");
                DependencyService.Get<IToast>().LongAlert("Can't save updated access token");
            }
           
        }

        private void DoSomeWork(CancellationToken ct)
        {
            // The checks run on the main thread so that dialogs can be shown; the background task
            // only queues this work and returns at once.
            Device.BeginInvokeOnMainThread(async()=> 
            {
                try
                {
                    //check if app usage Expired or not
                    var didAccessAppSuccessfully = await UserManager.CheckAppUseTimeLimit(ct);
                    // A failed usage-time check ends the sequence before the version check.
                    if(didAccessAppSuccessfully == false)
                    {
                        return;
                    }

                    //check if the version of app is oudated or not
                    var isUpdated = await UserManager.CheckAppVersionUpdated(ct);
                    // A true result ends the sequence, so no hub connection is made.
                    if (isUpdated == true)
                    {
                        return;
                    }

                    //connect sales track hub
                    if (Signalr.IsConnected() == false)
                    {
                        // Each hub connects only if it is down, so repeated resumes don't open
                        // duplicate connections.
                        await Signalr.CreateHubConnection(ct);
                    }

                    if (MessagingSignalr.IsConnected() == false)
                    {
                        await MessagingSignalr.CreateHubConnection(ct);
                    }
                }
                catch (TaskCanceledException)
                {
                    //nothing to do since tokenSource.Cancel();
                }
                catch (Exception ex)
                {
                    // Cancellation from OnSleep is ignored above; any other error is shown to the
                    // user.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                
            });
        }

    }
}
