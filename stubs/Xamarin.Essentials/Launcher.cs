// Stand-in for Xamarin.Essentials' Launcher and Map (package Xamarin.Essentials): there are no other
// apps here, so what the phone would open is printed.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>An absolute URI can be opened.</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            // This only checks that the text parses as an absolute URI, whereas Xamarin.Essentials
            // asks the platform whether an app can open it.
            return Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));
        }

        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[launcher] open {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[launcher] open file {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        None,
        Default
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine($"[map] open {location} (navigation: {options.NavigationMode})");
            return Task.CompletedTask;
        }
    }
}
