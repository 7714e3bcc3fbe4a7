/*
 * Runs an Android foreground service that keeps the app connected in the background. Each start
 * command makes sure the notification channel exists and enters the foreground. For the start
 * action or a system restart, it then connects two SignalR hubs, registers their ReceiveMessage
 * handlers and starts location listening. Hub messages either become local chat notifications
 * through SendNotification and Show or are passed to SignalrManager callbacks. A network-state
 * callback reconnects the hubs or stops them. A partial wake lock is held from OnCreate until
 * OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using RalriVio.Droid.Services;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Droid.Services
{
    /// <summary>
    /// Declared as both a data-sync and a location foreground service type, matching the SignalR
    /// connections and location listening it keeps running.
    /// </summary>
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeDataSync | Android.Content.PM.ForegroundService.TypeLocation)]
    public class MainService : Service
    {
        /// <summary>
        /// Fetched again on every CreateNotificationChannel call. Show needs it set, which
        /// SendNotification ensures first.
        /// </summary>
        public NotificationManager manager;
        public bool channelInitialized = false;
        /// <summary>
        /// Incremented for every shown notification, so each one gets its own ID and doesn't
        /// replace an earlier one.
        /// </summary>
        private int messageId = 0;
        /// <summary>
        /// Used as the PendingIntent request code and incremented each time. This gives every
        /// notification a distinct PendingIntent carrying its own title and message extras, instead
        /// of matching an earlier one.
        /// </summary>
        private int pendingIntentId = 0;
        private Android.OS.PowerManager.WakeLock wakeLock;
        public override IBinder OnBind(Intent intent)
        {
            Logger.LogFile("OnBind", nameof(MainService));

            // Binding isn't supported; the service is only started.
            return null;
        }
        public override void OnCreate()
        {
            //fix lost GPS when the phone on doze mode
            var powerManager = (PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);
            // A partial lock keeps the CPU running while the screen is off. It is held for the
            // service's whole life and released in OnDestroy.
            wakeLock = powerManager.NewWakeLock(Android.OS.WakeLockFlags.Partial, "MyWakeLock");
            wakeLock.Acquire();

            base.OnCreate();
        }

        public override void OnDestroy()
        {
            Logger.LogFile("OnDestroy", nameof(MainService));
            Variables.IsStartedForegroundService = false;
            // Dropping the network callback stops it from reconnecting hubs for a destroyed
            // service. OnStartCommand installs a new one.
            DependencyService.Get<INetworkService>().ConnectionWithServerChanged = null;
            wakeLock.Release();
            base.OnDestroy();
        }
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                // Runs on every start command, including ones with other actions, and puts the
                // service in the foreground with its blank notification.
                CreateNotificationChannel();

                // Only this action opens connections; any other intent just keeps the foreground
                // notification. A null intent, sent when the system recreates the sticky service,
                // opens them too.
                if (intent == null || intent.Action == "RalriVio.action.START_SERVICE")
                {
                    Logger.Log("Started", nameof(MainService) + ".OnStartCommand");
                    Variables.IsStartedForegroundService = true;
                    // Hub setup runs on a worker thread because it awaits network calls.
                    // OnStartCommand returns without waiting for it.
                    Task.Run(async () =>
                    {
                        // The chat user info is loaded first when missing, because the messaging
                        // handler compares sender IDs with CurrentChatResponseResult.userid.
                        if (Variables.CurrentChatResponseResult == null)
                        {
                            await UserManager.GenerateMessagingUserInfomation();
                        }
                        await GenerateMessagingSignalr();
                        await GenerateVALNOTECSignalr();
                        // Clearing the callback before adding it keeps a single handler when start
                        // commands repeat. Otherwise each repeat would add another reconnect
                        // handler.
                        DependencyService.Get<INetworkService>().ConnectionWithServerChanged = null;
                        DependencyService.Get<INetworkService>().ConnectionWithServerChanged += async (connected) =>
                        {
                            // Each hub is recreated only if it isn't connected, and its handler is
                            // registered again.
                            if (connected)
                            {
                                await GenerateVALNOTECSignalr();
                                await GenerateMessagingSignalr();
                            }
                            else
                            {
                                // Stopping and nulling each hub that is connected or still
                                // reconnecting lets the next connected event build a fresh
                                // connection.
                                if (Signalr.IsConnected() || Signalr.IsReconnecting())
                                {
                                    await Signalr.hubConnection.StopAsync();
                                    Signalr.hubConnection = null;
                                }

                                if (MessagingSignalr.IsConnected() || MessagingSignalr.IsReconnecting())
                                {
                                    await MessagingSignalr.hubConnection.StopAsync();
                                    MessagingSignalr.hubConnection = null;
                                }
                            }
                        };

                        // Uses the same clear-then-add pattern. Opening the chat page cancels the
                        // notifications shown through this manager.
                        Globals.SignalrManager.ChattingPageOnAppearing = null;
                        Globals.SignalrManager.ChattingPageOnAppearing += () =>
                        {
                            manager?.CancelAll();
                        };

                    });

                    // Location listening starts without being awaited and runs alongside the hub
                    // setup.
                    _ = StartLocationService();
                }

                // Sticky asks the system to restart the service after killing it. A failed start
                // returns NotSticky, so the service isn't restarted into the same failure.
                return StartCommandResult.Sticky;
            }
            catch (Exception e)
            {
                Logger.Log(e, nameof(MainService) + ".OnStartCommand");
                Toast.MakeText(Android.App.Application.Context, e.Message, ToastLength.Long).Show();

                return StartCommandResult.NotSticky;
            }
        }
        private async Task GenerateVALNOTECSignalr()
        {
            // Connects only when needed and registers the handler only if the connection is up. If
            // connecting fails, no handler is added until the next connected event.
            if (!Signalr.IsConnected())
            {
                await Signalr.CreateHubConnection();
            }
            if (Signalr.IsConnected())
            {
                // Removing any earlier ReceiveMessage handler first means a reconnect doesn't add
                // a second one that would handle every message twice.
                Signalr.hubConnection.Remove("ReceiveMessage");
                Signalr.hubConnection.On<HubMessage>("ReceiveMessage",
                (hubMessage) =>
                {
                    if (hubMessage == null)
                    {
                        return;
                    }

                    switch (hubMessage.ActionName)
                    {
                        case "login":
                            {
                                if (hubMessage.ActionType == ActionType.login)
                                {
                                    var loginObj = JsonHelper.Deserialize<LoginCredential>(hubMessage.Value);
                                    if (loginObj == null || Variables.CurrentUser == null)
                                    {
                                        return;
                                    }
                                    // A login by the same user ID from another device, with a
                                    // non-blank device ID, logs this device out. This happens
                                    // after the warning dialog is dismissed and the logout check
                                    // passes, and the app is then closed.
                                    if (!string.IsNullOrWhiteSpace(loginObj.DeviceId) && loginObj.DeviceId != Variables.DeviceId && loginObj.UserID == Variables.CurrentUser.userid)
                                    {
                                        // The dialog and logout run on the main thread because the
                                        // hub callback doesn't arrive there.
                                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await Controls.AlertDialog.ShowCustomDialog(AppResources.LogoutWarning, AppResources.ErrorDialogOk);

                                            //Notify : sometime the application can call Break point when not connect to place that have internet, 
                                            //So i need to add more one function to prevent like this
                                            Variables.IsLogoutFromBroadcastWorking = true;
                                            bool isValid = await UserManager.IsValidToLogout();

                                            if (isValid)
                                            {
                                                //Has these two flow to prevent case if the session in server is still keep the log out, it cant broadcast to other device
                                                //in this case, device1 have session in server , when device2 log in radom, the service on device 1 will recieve and log out
                                                await Functions.Logout();
                                                Variables.IsLogoutFromBroadcastWorking = false;
                                                DependencyService.Get<ICloseApplicationService>().CloseApplication();
                                            }
                                        });
                                    }
                                }
                                break;
                            }
                        case "claim payment success":
                        case "claim payment pending":
                            {
                                // Claim updates count only as Update actions sent by the "system"
                                // user. Success raises ClaimPaymentChanged(true) and pending
                                // raises it with false.
                                if (hubMessage.ActionType != ActionType.Update)
                                {
                                    return;
                                }
                                // Claim updates from other branches are ignored; CurrentUser is
                                // read without a null check here.
                                if (hubMessage.BranchId == null || hubMessage.BranchId != Variables.CurrentUser.branchid)
                                {
                                    return;
                                }
                                if (hubMessage.UserId != "system")
                                {
                                    return;
                                }
                                if (hubMessage.ActionName == "claim payment success")
                                {
                                    SignalrManager.ClaimPaymentChanged?.Invoke(true);
                                }
                                else if (hubMessage.ActionName == "claim payment pending")
                                {
                                    SignalrManager.ClaimPaymentChanged?.Invoke(false);
                                }
                            }
                            break;
                        case "task":
                            {
                                if (hubMessage.BranchId == null || hubMessage.BranchId != Variables.CurrentUser.branchid)
                                {
                                    return;
                                }
                                // The payload only gates the event. TaskChanged is raised without
                                // it, and only when it deserializes to a non-null value.
                                var task = JsonHelper.Deserialize<task>(hubMessage.Value);
                                if (task == null)
                                {
                                    return;
                                }
                                SignalrManager.TaskChanged?.Invoke();
                            }

                            break;
                    }

                    return;
                });
            }
        }
        private async Task GenerateMessagingSignalr()
        {
            //Messaging
            if (!MessagingSignalr.IsConnected())
            {
                await MessagingSignalr.CreateHubConnection();
            }
            if (MessagingSignalr.IsConnected())
            {
                MessagingSignalr.hubConnection.Remove("ReceiveMessage");
                // Uses the same remove-then-add registration as the other hub.
                MessagingSignalr.hubConnection.On<RalriVio.Models.ChatHubMessage>("ReceiveMessage",
                async (hubMessage) =>
                {
                    if (hubMessage == null)
                    {
                        return;
                    }
                    try
                    {
                        if (hubMessage.ActName == "chatmessage" && hubMessage.Value != null)
                        {
                            var chatmsgObj = JsonHelper.Deserialize<RalriVio.Models.ChatMessage>(hubMessage.Value);
                            string userId = null;
                            // For reactions the sender comes from the hub message; for inserts,
                            // updates and deletes it comes from the chat message itself. Any other
                            // action type is ignored.
                            if (hubMessage.ActType == "reactionsaved")
                            {
                                userId = hubMessage.UserId;
                            }
                            else if (hubMessage.ActType == "inserted" || hubMessage.ActType == "updated" || hubMessage.ActType == "deleted")
                            {
                                userId = chatmsgObj.UserId.ToString();
                            }
                            else return;

                            // Actions by the current chat user are skipped, so users aren't
                            // notified of their own messages.
                            if (chatmsgObj == null || userId == Variables.CurrentChatResponseResult.userid)
                            {
                                return;
                            }
                            // The sender's account is fetched for its display name. If none comes
                            // back, the title is null and becomes an empty string in the
                            // notification.
                            var user = await MessagingWebAPI.GetDataAsync<RalriVio.Models.ChatUserAccount>("ChatUserAccount/byuserid", userId);

                            if (hubMessage.ActType == "reactionsaved")
                            {
                                SendNotification(user?.name, $"reacted a message");
                            }
                            else if (hubMessage.ActType == "inserted" || hubMessage.ActType == "updated")
                            {
                                // Text messages show their content, while audio, image and file
                                // messages show a fixed phrase. Other message types post nothing.
                                switch (chatmsgObj.MsgType)
                                {
                                    case "T":
                                        SendNotification(user?.name, chatmsgObj?.Msg);
                                        break;
                                    case "A":
                                        SendNotification(user?.name, $"sent an audio");
                                        break;
                                    case "I":
                                        SendNotification(user?.name, $"sent an image");
                                        break;
                                    case "F":
                                        SendNotification(user?.name, $"sent a file");
                                        break;
                                }
                            }
                            else if (hubMessage.ActType == "deleted")
                            {
                                SendNotification(user?.name, $"deleted a message");
                            }
                        }
                        if (hubMessage.ActName == "chatgroupmember" && hubMessage.ActType == "seenupdated" && hubMessage.Value != null)
                        {
                            // For a seen update the value holds a user ID. Only the current user's
                            // own seen update raises MessageSeenUpdated.
                            string userId = hubMessage.Value.ToString();
                            if (userId == Variables.CurrentChatResponseResult.userid)
                            {
                                SignalrManager.MessageSeenUpdated?.Invoke();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while handling a message is shown as a toast with the
                        // exception message and goes no further.
                        Toast.MakeText(Android.App.Application.Context, e.Message, ToastLength.Long).Show();
                    }
                });
            }
        }
        private async Task StartLocationService()
        {
            await LocationHelper.StartListening();
        }
        public void SendNotification(string title, string message)
        {
            // Creates the channel and manager on first use, since Show calls manager.Notify
            // directly.
            if (!channelInitialized)
            {
                CreateNotificationChannel();
            }

            Show(title, message);
        }
        public void Show(string title, string message)
        {
            // Passing isShowNoti as true builds a full notification with content and icons and
            // skips StartForeground, so the foreground notification stays as it is.
            var notification = CreateNotificationAndStartForeground(title, message, true);
            manager.Notify(messageId++, notification);
        }
        void CreateNotificationChannel()
        {
            // Fetched on every call, so the manager is set even below Android 8, where no channel
            // is created.
            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.O)
            {
                var channelName = "Default";
                var channelDescription = "The default channel for notifications.";
                // The channel ID must match the "default" ID used in
                // CreateNotificationAndStartForeground.
                var channel = new NotificationChannel("default", new Java.Lang.String(channelName), NotificationImportance.Default)
                {
                    Description = channelDescription
                };

                // Durations in milliseconds that alternate between off and on, starting with a 100
                // ms wait.
                var vibratePattern = new long[] { 100, 200, 300, 400, 500, 400, 300, 200, 400 };

                // Raised to Max before registration, so the channel is created at Max rather than
                // Default.
                channel.Importance = NotificationImportance.Max;

                channel.EnableLights(true);
                channel.EnableVibration(true);
                channel.SetShowBadge(true);
                channel.SetVibrationPattern(vibratePattern);
                manager.CreateNotificationChannel(channel);
            }

            //Start foreground
            CreateNotificationAndStartForeground();

            channelInitialized = true;
        }
        private Notification CreateNotificationAndStartForeground(string title = null, string message = null, bool isShowNoti = false)
        {
            const string channelId = "default";

            var uiIntent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // A null or blank title or message becomes an empty string in the extras, and every
            // intent carries noti-tapped set to "true" for the launched MainActivity.
            uiIntent.PutExtra("title", string.IsNullOrWhiteSpace(title) ? string.Empty : title);
            uiIntent.PutExtra("message", string.IsNullOrWhiteSpace(message) ? string.Empty : message);
            uiIntent.PutExtra("noti-tapped", "true");
            PendingIntentFlags pendingIntentFlags;
            // Android 12 and later require each PendingIntent to declare its mutability, so
            // Immutable is used there; older versions use UpdateCurrent.
            if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.S)
            {
                pendingIntentFlags = PendingIntentFlags.Immutable;
            }
            else
            {
                pendingIntentFlags = PendingIntentFlags.UpdateCurrent;
            }

            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId++, uiIntent, pendingIntentFlags);

            var builder = new NotificationCompat.Builder(Android.App.Application.Context, channelId)

                .SetContentIntent(pendingIntent);

            if (isShowNoti)
            {
                // Only shown notifications get a title, text, icons, sound and vibration. They are
                // marked ongoing, and auto-cancel removes them when tapped.
                builder.SetContentTitle(string.IsNullOrWhiteSpace(title) ? string.Empty : title)
                .SetContentText(string.IsNullOrWhiteSpace(message) ? string.Empty : message)
               .SetLargeIcon(Android.Graphics.BitmapFactory.DecodeResource(Android.App.Application.Context.Resources, Resource.Drawable.imgMsg))
               .SetSmallIcon(Resource.Drawable.imgMsg)
               .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                 .SetAutoCancel(true)
                 .SetOngoing(true);
            }

            var notification = builder.Build();
            if (!isShowNoti)
            {
                // The bare notification requested by CreateNotificationChannel becomes the
                // foreground notification under the fixed ID 10000.
                StartForeground(10000, notification);
            }
            return notification;
        }
    }
}
