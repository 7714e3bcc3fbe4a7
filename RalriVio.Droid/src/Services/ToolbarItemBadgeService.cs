/*
 * Puts a text badge with chosen colors on one toolbar item of a Shell page. It finds the page's
 * native toolbar through the shell toolbar tracker and picks the native menu item by the item's
 * position in priority order. All of this runs on the main thread.
 */
using RalriVio.Droid.Renderers;
using RalriVio.Services;
using Plugin.CurrentActivity;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.ToolbarItemBadgeService))]
namespace RalriVio.Droid.Services
{
    public class ToolbarItemBadgeService : IToolbarItemBadgeService
    {
        public void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            // The native menu is touched only on the UI thread, so calls from any thread are safe
            // to make.
            Device.BeginInvokeOnMainThread(() =>
            {
                var renderer = MyShellToolbarAppearanceTracker.GetCurrentShellToolbar(page);
                // A null or empty value leaves the menu untouched.
                if (renderer != null && !string.IsNullOrEmpty(value))
                {
                    // Menu items are matched by their position in priority order, which assumes
                    // the native menu uses the same order.
                    var index = page.ToolbarItems.OrderBy(t => t.Priority).ToList().IndexOf(item);

                    // This skips items not on the page, which give -1, and positions past the
                    // native menu's size.
                    if (index >= 0 && renderer.Menu.Size() > index)
                    {
                        var menuItem = renderer.Menu.GetItem(index);

                        // Xamarin.Forms colors are converted to Android colors for the badge.
                        BadgeDrawable.SetBadgeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, menuItem, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }
            });
        }
    }
}
