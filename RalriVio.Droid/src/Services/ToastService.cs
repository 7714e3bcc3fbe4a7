/*
 * Shows a long Android toast with the given message.
 */
using RalriVio.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.ToastService))]
namespace RalriVio.Droid.Services
{
    public class ToastService : IToast
    {
        public void LongAlert(string message)
        {
            // The toast is posted to the main thread, so this can be called from background tasks
            // such as the network probes.
            Device.BeginInvokeOnMainThread(() =>
            {
                Android.Widget.Toast toast = Android.Widget.Toast.MakeText(Android.App.Application.Context,
                message,
                Android.Widget.ToastLength.Long);
                toast.Show();
            });
        }
    }
}
