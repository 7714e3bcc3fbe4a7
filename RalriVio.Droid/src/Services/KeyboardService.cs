/*
 * Hides the soft keyboard for whichever view has focus in the current activity. It then clears
 * focus from the activity's window so no view keeps it.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using RalriVio.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.KeyboardService))]
namespace RalriVio.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        public void HideKeyboard()
        {
            var context = Android.App.Application.Context;
            var inputMethodManager = context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
            if (inputMethodManager != null)
            {
                // The token is null when no view in the current activity has focus.
                var windowToken = CrossCurrentActivity.Current.Activity.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);

                CrossCurrentActivity.Current.Activity.Window.DecorView.ClearFocus();
            }
        }
    }
}
