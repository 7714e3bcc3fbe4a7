/*
 * Reads this app's own package info from the Android PackageManager and returns either the
 * user-facing version name or the numeric build code as text. Each call queries afresh and keeps
 * no state.
 */
using Android.Content;
using RalriVio.Droid;
using RalriVio.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.AppVersionService))]
namespace RalriVio.Droid.Services
{
    class AppVersionService : IAppVersion
    {
        public string GetAppVersion()
        {
            var context = Android.App.Application.Context;
            var packageManager = context.PackageManager;
            var packageInfo = packageManager.GetPackageInfo(context.PackageName, 0);
            return packageInfo.VersionName;
        }

        public string GetAppBuild()
        {
            var context = Android.App.Application.Context;
            var packageManager = context.PackageManager;
            var packageInfo = packageManager.GetPackageInfo(context.PackageName, 0);
            // The build code is a long and is returned as its decimal text.
            return packageInfo.LongVersionCode.ToString();
        }
    }
}
