/*
 * Starts and stops MainService through one kept intent, and raises NotificationReceived with a
 * title and message for shared-code subscribers. The service must be started through
 * StartForegroundServiceCompat before a stop has any effect.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using RalriVio.Droid.Services;
using RalriVio.Models;
using RalriVio.Services;
using System;
using System.Timers;
using Xamarin.Forms;

[assembly: Dependency(typeof(BackgroundService))]
namespace RalriVio.Droid.Services
{
    public class BackgroundService : IBackgroundService
    {
        //Event Declaration for NotificationReceived
        public event EventHandler NotificationReceived;

        private Intent ServiceIntent;

        public BackgroundService() { }

        public void StartForegroundServiceCompat()
        {
            ServiceIntent = new Intent(Android.App.Application.Context, typeof(MainService));
            ServiceIntent.SetAction("RalriVio.action.START_SERVICE");
            // From API 26, Android expects a foreground service to be started with
            // StartForegroundService.
            if ((int)Build.VERSION.SdkInt >= 26)
                Android.App.Application.Context.StartForegroundService(ServiceIntent);
            else
                Android.App.Application.Context.StartService(ServiceIntent);
        }

        public void StopForegroundServiceCompat()
        {
            // Nothing was started by this instance, so there is no intent to stop.
            if (ServiceIntent == null)
                return;
            Android.App.Application.Context.StopService(ServiceIntent);
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new Models.NotificationEventArgs()
            {
                Title = title,
                Message = message
            };
            // Subscribers get a null sender and must read everything they need from the arguments.
            NotificationReceived?.Invoke(null, args);
        }
    }
}
