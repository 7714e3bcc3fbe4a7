// Stand-in for Android.App of Mono.Android: the members RalriVio.Droid calls. Activities and services get their lifecycle
// calls on the main loop (Xamarin.Forms.Platform.Android.MainLoop) as Android delivers them; notifications and
// dialogs of the system are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    public class Application : ContextWrapper
    {
        static readonly Application Instance = new Application();

        /// <summary>The application context.</summary>
        public static Context Context => Instance;

        /// <summary>The installed app: the assembly of the launched activity (set when an activity is created).</summary>
        internal static Assembly AppAssembly { get; set; }

        internal static string AppPackageName => (AppAssembly?.GetName().Name ?? "app").ToLowerInvariant();
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public int ThemeResId { get; private set; }

        public void SetTheme(int resid) => ThemeResId = resid;
    }

    public class Activity : ContextThemeWrapper
    {
        static readonly List<Activity> Running = new List<Activity>();

        public Activity()
        {
            Application.AppAssembly ??= GetType().Assembly;
            Window = new Window(this);
        }

        /// <summary>The intent the activity was started with.</summary>
        public Intent Intent { get; set; }

        public Window Window { get; }

        /// <summary>The focused view of the window; the phone's forms have no native focus, so null.</summary>
        public View CurrentFocus => null;

        public bool IsFinishing { get; private set; }

        /// <summary>Raised when the activity finishes (back from the root, FinishAndRemoveTask).</summary>
        public event EventHandler Finished;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            lock (Running) Running.Add(this);
        }

        protected virtual void OnRestart() { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnDestroy()
        {
            lock (Running) Running.Remove(this);
        }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnBackPressed() => Finish();

        // The system side of the lifecycle (what ActivityThread does on Android); the device calls these.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformRestart() => OnRestart();
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();

        /// <summary>Another app would answer (file chooser, camera): the phone prints the request.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // The request is only printed, so OnActivityResult is never called back, whereas
            // Android starts the matching activity and later delivers its result to
            // OnActivityResult.
            Console.WriteLine("[intent] for result " + requestCode + ": " + intent);
        }

        public void RunOnUiThread(Action action)
        {
            if (MainLoop.IsMainThread)
                action();
            else
                MainLoop.Post(action);
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            // The pause, stop and destroy callbacks run at once inside this call, even for an
            // activity that was never started or resumed; Android's finish only schedules the
            // teardown, and the callbacks arrive later from the system.
            OnPause();
            OnStop();
            OnDestroy();
            Console.WriteLine("[activity] " + GetType().Name + " finished");
            Finished?.Invoke(this, EventArgs.Empty);
        }

        public void FinishAndRemoveTask() => Finish();

        /// <summary>An intent addressed to a running single-instance activity arrives through OnNewIntent.</summary>
        internal static void Deliver(Intent intent)
        {
            Activity target;
            lock (Running) target = Running.LastOrDefault(a => intent.ComponentType.IsInstanceOfType(a));
            if (target == null)
            {
                Console.WriteLine("[intent] " + intent);
                return;
            }
            MainLoop.Post(() => target.OnNewIntent(intent));
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>Only the phone's own processes could be killed; nothing of another package runs here.</summary>
        public void KillBackgroundProcesses(string packageName)
        {
        }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public abstract class Service : ContextWrapper
    {
        static readonly Dictionary<Type, Service> Started = new Dictionary<Type, Service>();
        int _lastStartId;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate() { }

        public virtual void OnDestroy() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            // This only prints: the notification is not added to NotificationManager.Active,
            // whereas Android posts it in the status bar for as long as the service runs in the
            // foreground.
            Console.WriteLine("[notification] foreground service " + GetType().Name + " (" + id + ")" + notification.Describe());
        }

        /// <summary>
        /// The foreground flag is ignored here; on Android a service started through
        /// StartForegroundService must call StartForeground within a few seconds, or the system
        /// treats it as an error and stops the app.
        /// </summary>
        internal static ComponentName Start(Context context, Intent intent, bool foreground)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Service).IsAssignableFrom(type))
            {
                Console.WriteLine("[intent] service " + intent);
                return null;
            }
            MainLoop.Post(() =>
            {
                Service service;
                bool created = false;
                lock (Started)
                {
                    if (!Started.TryGetValue(type, out service))
                    {
                        service = (Service)Activator.CreateInstance(type);
                        Started[type] = service;
                        created = true;
                    }
                }
                if (created)
                    service.OnCreate();
                service.OnStartCommand(intent, 0, ++service._lastStartId);
            });
            return new ComponentName(context.PackageName, type.FullName);
        }

        internal static bool Stop(Intent intent)
        {
            Service service;
            lock (Started)
            {
                if (intent.ComponentType == null || !Started.TryGetValue(intent.ComponentType, out service))
                    return false;
                Started.Remove(intent.ComponentType);
            }
            MainLoop.Post(service.OnDestroy);
            return true;
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4,
        Max = 5,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; set; }
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal PendingIntent ContentIntent { get; set; }

        internal string Describe() =>
            (Title == null && Text == null) ? string.Empty : ": " + Title + (string.IsNullOrEmpty(Text) ? string.Empty : " - " + Text);
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
            Name = name?.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        /// <summary>
        /// The light, vibration, badge and vibration pattern settings are discarded, whereas
        /// Android stores them on the channel and applies them to its notifications.
        /// </summary>
        public void EnableLights(bool lights) { }
        public void EnableVibration(bool vibration) { }
        public void SetShowBadge(bool showBadge) { }
        public void SetVibrationPattern(long[] vibrationPattern) { }
    }

    /// <summary>The status bar: a shown notification prints a line; the last ones are kept for the device screen.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, Notification> _shown = new SortedDictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels) _channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            // A notification is kept and printed whatever its channel id, even one never created;
            // Android 8 and later does not show a notification posted to a channel that does not
            // exist.
            lock (_shown) _shown[id] = notification;
            Console.WriteLine("[notification] " + id + notification.Describe());
        }

        public void CancelAll()
        {
            lock (_shown) _shown.Clear();
        }

        /// <summary>The notifications in the status bar, by id.</summary>
        public IReadOnlyList<KeyValuePair<int, Notification>> Active
        {
            get { lock (_shown) return _shown.ToList(); }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        Immutable = 0x04000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        internal Context Context { get; }
        internal Intent Intent { get; }

        /// <summary>
        /// The request code and flags are ignored, so each call builds a new pending intent;
        /// Android uses them to find, reuse or update a matching pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, intent);

        /// <summary>The user taps the notification: the intent goes to its activity.</summary>
        public void Send() => Context.StartActivity(Intent);
    }

    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1,
    }

    /// <summary>The system download manager: fetches the file into the public folder it was given.</summary>
    public class DownloadManager : Java.Lang.Object
    {
        long _lastId;

        public long Enqueue(Request request)
        {
            var id = ++_lastId;
            var target = Path.Combine(Android.Runtime.DeviceStorage.ExternalStorage, request.DirType ?? string.Empty, request.SubPath ?? ("download-" + id));
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    using var client = new System.Net.Http.HttpClient();
                    using var message = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, request.Uri.ToString());
                    foreach (var header in request.Headers)
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using var response = await client.SendAsync(message);
                    response.EnsureSuccessStatusCode();
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    await File.WriteAllBytesAsync(target, await response.Content.ReadAsByteArrayAsync());
                    Console.WriteLine("[notification] " + request.Title + " - Download complete");
                }
                catch (Exception e)
                {
                    Console.WriteLine("[notification] " + request.Title + " - Download unsuccessful (" + e.Message + ")");
                }
            });
            return id;
        }

        public class Request : Java.Lang.Object
        {
            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            internal Android.Net.Uri Uri { get; }
            internal List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();
            internal string Title { get; private set; }
            internal string DirType { get; private set; }
            internal string SubPath { get; private set; }

            /// <summary>
            /// The MIME type, description, media scanning and notification visibility are dropped,
            /// whereas Android's download manager records them for the download and its
            /// notification; Enqueue also sends no download-complete broadcast.
            /// </summary>
            public Request SetMimeType(string mimeType) => this;
            public Request AddRequestHeader(string header, string value)
            {
                if (value != null)
                    Headers.Add(new KeyValuePair<string, string>(header, value));
                return this;
            }
            public Request SetDescription(string description) => this;
            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }
            public void AllowScanningByMediaScanner() { }
            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;
            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                DirType = dirType;
                SubPath = subPath;
                return this;
            }
        }
    }

    /// <summary>A native dialog: printed, and open for the device to answer (AlertDialog.Showing).</summary>
    public class AlertDialog : Java.Lang.Object
    {
        static readonly List<AlertDialog> Open = new List<AlertDialog>();

        AlertDialog(string message, (string Text, EventHandler<DialogClickEventArgs> Handler)[] buttons)
        {
            Message = message;
            Buttons = buttons;
        }

        public string Message { get; }

        internal (string Text, EventHandler<DialogClickEventArgs> Handler)[] Buttons { get; }

        public IReadOnlyList<string> ButtonTexts => Buttons.Select(b => b.Text).ToList();

        /// <summary>The native dialog on top, if any.</summary>
        public static AlertDialog Showing
        {
            get { lock (Open) return Open.LastOrDefault(); }
        }

        /// <summary>The user taps a button (by its text): the dialog closes and the button's handler runs.</summary>
        public bool Click(string text)
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (string.Equals(Buttons[i].Text, text, StringComparison.OrdinalIgnoreCase))
                {
                    lock (Open) Open.Remove(this);
                    Buttons[i].Handler?.Invoke(this, new DialogClickEventArgs(i == 0 ? -1 : -2));
                    return true;
                }
            }
            return false;
        }

        public class Builder : Java.Lang.Object
        {
            string _message;
            (string, EventHandler<DialogClickEventArgs>) _positive;
            (string, EventHandler<DialogClickEventArgs>) _negative;

            public Builder(Context context)
            {
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            /// <summary>
            /// The cancelable setting is dropped, so the dialog closes only through Click; Android
            /// lets the user cancel a cancelable dialog with back or by tapping outside it.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _positive = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _negative = (text, handler);
                return this;
            }

            public AlertDialog Show()
            {
                var buttons = new[] { _positive, _negative }.Where(b => b.Item1 != null).ToArray();
                var dialog = new AlertDialog(_message, buttons);
                lock (Open) Open.Add(dialog);
                Console.WriteLine("[dialog] " + _message + " " + string.Join(" ", buttons.Select(b => "[" + b.Item1 + "]")));
                return dialog;
            }
        }
    }

    /// <summary>The phone's system services, one of each, as Context.GetSystemService hands them out.</summary>
    internal static class SystemServices
    {
        static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();

        public static Java.Lang.Object Get(string name)
        {
            lock (Services)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = Create(name);
                    if (service != null)
                        Services[name] = service;
                }
                return service;
            }
        }

        static Java.Lang.Object Create(string name) => name switch
        {
            Context.ActivityService => new ActivityManager(),
            Context.BluetoothService => new Android.Bluetooth.BluetoothManager(),
            Context.ConnectivityService => new Android.Net.ConnectivityManager(),
            Context.DownloadService => new DownloadManager(),
            Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            Context.NotificationService => new NotificationManager(),
            Context.PowerService => new PowerManager(),
            Context.PrintService => new Android.Print.PrintManager(),
            Context.TelephonyService => new Android.Telephony.TelephonyManager(),
            _ => null,
        };
    }
}
