/*
 * Keeps one static connection to the chat hub. CreateHubConnection stops any old connection, then
 * builds and starts a new one with automatic reconnect. When a connection closes without Stop, the
 * Closed handler builds a fresh one. Stop marks the close as wanted, so no reconnect follows it.
 */
using RalriVio.Globals;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalriVio.Helpers
{
    /// <summary>
    /// The messaging (chat) hub at {Variables.MessagingURL}/chathub, signed in with the chat user's
    /// token (Variables.CurrentChatResponseResult). Whoever uses it subscribes "ReceiveMessage".
    /// </summary>
    public class MessagingSignalr
    {
        public static HubConnection hubConnection;
        /// <summary>
        /// Set by Stop so that the Closed event raised by its StopAsync is not taken as a drop; the
        /// handler clears it again.
        /// </summary>
        static bool forceClosed = false;

        public static async Task CreateHubConnection(CancellationToken cancellationToken = default)
        {
            // No chat sign-in yet (or not the cloud mode): nothing to connect with.
            if (Variables.CurrentChatResponseResult == null || string.IsNullOrWhiteSpace(Variables.CurrentChatResponseResult.token))
                return;

            try
            {
                // Stopping first sets forceClosed, so the old connection's Closed handler does not
                // start a second connection.
                if (hubConnection != null)
                    await Stop();

                hubConnection = new HubConnectionBuilder()
                .WithUrl(Variables.MessagingURL.TrimEnd('/') + "/chathub", options =>
                {
                    // The token is read at each connect, so a renewed chat sign-in is used on
                    // later reconnects.
                    options.AccessTokenProvider = () => Task.FromResult(Variables.CurrentChatResponseResult?.token);
                })
                .WithAutomaticReconnect()
                .Build();

                hubConnection.Closed += HubConnection_Closed;
                await hubConnection.StartAsync(cancellationToken);
                forceClosed = false;
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown; callers learn the outcome from IsConnected.
                Logger.Log(ex, nameof(MessagingSignalr) + "." + nameof(CreateHubConnection));
            }
        }

        private static async Task HubConnection_Closed(Exception arg)
        {
            if (forceClosed)
            {
                forceClosed = false;
                return;
            }
            // Reached when automatic reconnect gives up, or when the connection ends without Stop.
            await CreateHubConnection();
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
                // Cleared after stopping, so IsConnected and IsReconnecting both report false.
                hubConnection = null;
            }
        }
    }
}
