// Stand-in for Xamarin.CommunityToolkit's XCT helper (package Xamarin.CommunityToolkit, not served).
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        /// <summary>The toolkit's platform start-up; the views here need no platform part, so there is nothing to set up.</summary>
        public static void Init()
        {
        }
    }
}
