// Stand-in for Xamarin.Essentials' Vibration, Clipboard and Android Platform entry points (package
// Xamarin.Essentials). The Platform calls take the activity, bundle and results as object so that
// this assembly, which the shared app uses, needs no Android reference.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static void Vibrate(double duration)
        {
            Console.WriteLine($"[vibrate] {duration} ms");
        }
    }

    public static class Clipboard
    {
        /// <summary>The text last copied.</summary>
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        /// <summary>Nothing to set up: the calls here answer from this machine, not through the activity.</summary>
        public static void Init(object activity, object bundle)
        {
        }

        /// <summary>Permissions are granted at once, so no request is left waiting for this result.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
