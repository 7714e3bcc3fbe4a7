// Part of the device stand-in (stubs/Device): the phone's side of starting an app. It runs the main loop on its own
// thread and starts the launcher activity there as Android does (OnCreate, OnStart, OnResume).
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
    public sealed class DeviceHost : IDisposable
    {
        static Thread _mainThread;
        static CancellationTokenSource _stop;

        DeviceHost(Activity activity)
        {
            Activity = activity;
            Screen = new DeviceScreen(activity);
        }

        /// <summary>The launched activity.</summary>
        public Activity Activity { get; }

        /// <summary>The screen and its commands.</summary>
        public DeviceScreen Screen { get; }

        /// <summary>Set when the activity has finished (back from the root, the app closed itself).</summary>
        public bool IsFinished => Activity.IsFinishing;

        /// <summary>
        /// Starts the main loop (once per process) and launches the activity made by create on it:
        /// OnCreate, OnStart, OnResume. Returns once the launch and the work it posted have run.
        /// </summary>
        public static DeviceHost Launch(Func<Activity> create, TimeSpan? settle = null)
        {
            StartMainLoop();
            DeviceHost host = null;
            MainLoop.Invoke(() =>
            {
                // popups went with the previous activity's window
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAllAsync(false);
                var activity = create();
                activity.Intent ??= new Intent(Intent.ActionMain);
                host = new DeviceHost(activity);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            host.Screen.Settle(settle ?? TimeSpan.FromSeconds(10));
            return host;
        }

        /// <summary>The main thread: the main loop, with popups shown above the pages.</summary>
        public static void StartMainLoop()
        {
            lock (typeof(DeviceHost))
            {
                if (_mainThread != null)
                    return;
                Platform.Overlays = () => PopupNavigation.Instance.PopupStack;
                _stop = new CancellationTokenSource();
                var started = new ManualResetEventSlim();
                _mainThread = new Thread(() =>
                {
                    MainLoop.Post(started.Set);
                    MainLoop.Run(_stop.Token);
                })
                { Name = "main", IsBackground = true };
                _mainThread.Start();
                started.Wait();
            }
        }

        /// <summary>Finishes the activity (if it still runs) and lets the screen go; the main loop stays for the next launch.</summary>
        public void Dispose()
        {
            if (!Activity.IsFinishing)
                MainLoop.Invoke(Activity.Finish);
            Screen.Detach();
        }
    }
}
