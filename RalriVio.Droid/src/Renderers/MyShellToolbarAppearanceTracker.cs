using AndroidX.AppCompat.Widget;
using Xamarin.Forms;

namespace RalriVio.Droid.Renderers
{
    /// <summary>
    /// Finds the app bar that the shell shows for a page, so that services can reach its menu items.
    /// </summary>
    public class MyShellToolbarAppearanceTracker
    {
        /// <summary>
        /// The toolbar of the page when it is the shell's current page; null for a page that is not
        /// on screen.
        /// </summary>
        public static Toolbar GetCurrentShellToolbar(Page page)
        {
            if (page == null || Shell.Current?.CurrentPage != page)
            {
                return null;
            }
            return Xamarin.Forms.Platform.Android.Platform.GetToolbar(page);
        }
    }
}
