/*
 * Launcher activity that hosts the Forms app. OnCreate initializes the plugins and Forms before
 * any DependencyService lookup or LoadApplication. It also forwards notification-tap intents from
 * launch and from OnNewIntent, and hands activity results to a one-shot callback. Permission
 * results are routed to the Essentials platform and the scanner handler. Back presses close popups
 * or Shell pages first, then redirect BusinessEntry to LoginPage, and otherwise require a second
 * press within two seconds to exit.
 */
using System;
using RalriVio.Services;
using RalriVio.Views;
using ZXing.Net.Mobile.Forms.Android;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class 
    XCTInitCaller
    {
        public void CallInit()
        {
            Xamarin.CommunityToolkit.Helpers.XCT.Init();
        }
    }
}

namespace RalriVio.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using RalriVio.Views;
    using Plugin.CurrentActivity;
    using Rg.Plugins.Popup;
    using Rg.Plugins.Popup.Services;
    using ZXing.Net.Mobile.Android;
    using Android.Widget;
    using Android.Runtime;

    [Activity(Label = "VALNOTEC Enterprise", Icon = "@drawable/valnotec_icon", Theme = "@style/splashscreen", MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Milliseconds (UtcNow ticks divided by ticks per millisecond) of the last back press that
        /// showed the exit toast; 0 until then.
        /// </summary>
        private long lastPress;
        /// <summary>
        /// Holds at most one pending result callback; StartActivity overwrites any earlier one.
        /// </summary>
        private Action<int, Result, Intent> _resultCallback;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Sets the theme by raw resource id before base.OnCreate builds the window, replacing
            // the splashscreen theme named in the attribute.
            base.SetTheme(2131755241);
            base.OnCreate(savedInstanceState);
            global::ZXing.Net.Mobile.Forms.Android.Platform.Init();
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Popup.Init(this);
            global::Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Handles a notification tap that launched the activity; DependencyService calls here
            // and below need Forms.Init to have run first.
            CreateNotificationFromIntent(this.Intent);
            global::Xamarin.Forms.DependencyService.Get<INetworkService>().StartListenNetwork();
            LoadApplication(new App());
        }

        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> resultCallback)
        {
            _resultCallback = resultCallback;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The callback is cleared after it runs, so it fires once; results with no pending
            // callback only reach the base class.
            if (_resultCallback != null)
            {
                _resultCallback(requestCode, resultCode, data);
                _resultCallback = null;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Essentials sees every result, but PermissionsHandler gets only request code 25 with
            // the first permission granted; the base call runs in all cases.
            if (requestCode == 25)
            {
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        public override void OnBackPressed()
        {
            // Open popups or a Shell stack deeper than one page let Popup.SendBackPressed handle
            // the press, with base.OnBackPressed as its fallback.
            var PopupRendererIsRunning = PopupNavigation.Instance.PopupStack.Count > 0;
            if (PopupRendererIsRunning || IsNavigationExist())
            {
                Popup.SendBackPressed(base.OnBackPressed);

            }
            else if (global::Xamarin.Forms.Application.Current.MainPage is BusinessEntry)
            {
                global::Xamarin.Forms.Application.Current.MainPage = new LoginPage();
            }
            else
            {
                // Example: with lastPress 0, a press at 10000 ms gives 10000 > 2000, so the toast
                // shows and lastPress becomes 10000. A press at 11500 gives 1500, so the activity
                // backs out.
                long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
                if (now - lastPress > 2000)
                {
                    Toast.MakeText(this, "Press back again to exit", ToastLength.Short).Show();
                    lastPress = now;
                }
                else
                {

                    base.OnBackPressed();

                }
            }
        }

        private bool IsNavigationExist()
        {
            // If Shell.Current or any link in the chain is null, the lifted comparison is false.
            return global::Xamarin.Forms.Shell.Current?.Navigation?.NavigationStack?.Count > 1;
        }


        /// <summary>
        /// With LaunchMode.SingleInstance, taps that reach the running activity arrive here instead
        /// of OnCreate; base.OnNewIntent is not called.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            CreateNotificationFromIntent(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // When the Android Print Service is the chosen printing service, resuming kills the
            // named package's background processes; any exception is ignored.
            if (Globals.Variables.PrinterSettings != null &&
                Globals.Variables.PrinterSettings.printing_service == "Android Print Service")
            {
                var activityManager = (ActivityManager) GetSystemService(ActivityService);
                if (activityManager != null)
                {
                    try
                    {
                        activityManager.KillBackgroundProcesses("com.nokoprint");
                    }
                    catch
                    { }
                }
            }
         
        }

        private void CreateNotificationFromIntent(Intent intent)
        {
            // Only intents whose "noti-tapped" extra equals "true" are passed on; title and
            // message may still be null.
            if (intent?.Extras != null)
            {
                string desc = intent.Extras.GetString("noti-tapped", null);
                if (desc != "true") {
                    return;
                }
                string title = intent.GetStringExtra("title");
                string message = intent.GetStringExtra("message");

                global::Xamarin.Forms.DependencyService.Get<IBackgroundService>().ReceiveNotification(title, message);
            }
        }
    }
}
