/*
 * Keeps one shared SignalR hub connection for the app and mirrors its state into SignalrManager
 * and the local data store. CreateHubConnection checks for a signed-in user and server
 * reachability, makes sure an access token exists, then builds, starts and verifies the connection
 * before recording success. The Closed handler rebuilds the connection unless Stop set forceClosed
 * first, and Send invokes the hub's SendMessage method on the shared connection.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RalriVio.Helpers
{
    public class Signalr
    {
        public static HubConnection hubConnection;
        /// <summary>
        /// Stop sets this just before StopAsync, so the Closed event that follows is not treated as
        /// a dropped connection; it is cleared by the handler or after a successful start.
        /// </summary>
        static bool forceClosed = false;
        public static async Task CreateHubConnection(CancellationToken cancellationToken = default)
        {
            if (Variables.CurrentUserInfo == null || ! await Functions.IsConnectedWithServer())
            {
                await ChangeSrConnectStatus(false);
                return;
            }

            try
            {
                // If the token is still blank after a refresh, a new one is generated from the
                // stored credentials, and the method gives up only if that also leaves it blank.
                await APIAccess.token.RefreshTokenAsync();
                if (string.IsNullOrWhiteSpace(Variables.CurrentUserInfo.token))
                {
                    await UserManager.GenerateUserAccessToken(Variables.CurrentUser.userid, Variables.CurrentUser.pwd1);
                }
                if (string.IsNullOrWhiteSpace(Variables.CurrentUserInfo.token))
                {
                    await ChangeSrConnectStatus(false);
                    return;
                }

                var uri = Functions.GetValidUrl(APIAccess.Shared.HttpClientService.AbsoluteUrl);

                hubConnection = new HubConnectionBuilder()
                .WithUrl(uri + "/ebshub", options =>
                {
                    // The provider reads the current token on every call, so a token refreshed
                    // later is picked up without rebuilding the connection.
                    options.AccessTokenProvider = () => Task.FromResult(Variables.CurrentUserInfo.token);
                })
                .WithAutomaticReconnect()
                .Build();

                // With automatic reconnect enabled, Closed is raised once the client stops
                // retrying or the connection is stopped, and the handler then builds a new
                // connection.
                hubConnection.Closed += HubConnection_Closed;
                await hubConnection.StartAsync(cancellationToken);
                forceClosed = false;
                // A start that returns without reaching the Connected state is turned into an
                // exception, so the status is not set to true; any exception in this block is
                // caught and ignored.
                if (!IsConnected())
                {
                    throw new Exception("Hub Connection is not connected.");
                }
                await ChangeSrConnectStatus(true);
            }
            catch
            {
            }
        }

        private static async Task HubConnection_Closed(Exception arg)
        {
            if (forceClosed)
            {
                forceClosed = false;
                return;
            }
            await ChangeSrConnectStatus(false);
            await CreateHubConnection();
        }
        public static async Task Send(Model.HubMessage srgMsg)
        {
            try
            {
                await hubConnection.InvokeAsync("SendMessage", srgMsg);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        public static bool IsConnected() =>
            hubConnection != null && hubConnection.State == HubConnectionState.Connected;

        public static bool IsReconnecting() =>
            hubConnection != null && hubConnection.State == HubConnectionState.Reconnecting;

        public static async Task Stop()
        {
            if (hubConnection != null)
            {
                forceClosed = true;
                await hubConnection.StopAsync();
                hubConnection = null;
            }
        }
        
        /// <summary>
        /// The flag is saved as the text True or False under the key SignalrStatus.
        /// </summary>
        private static async Task ChangeSrConnectStatus(bool status)
        {
            SignalrManager.srmanager.IsConnected = status;
            await DataAccess.DataStore.SaveAsync(new Models.DataStore() { dataId = "SignalrStatus", data = SignalrManager.srmanager.IsConnected.ToString() });
        }
    }
}
