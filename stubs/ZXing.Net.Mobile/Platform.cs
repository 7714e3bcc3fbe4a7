// Stand-in for the Android start-up and permission hand-over of ZXing.Net.Mobile(.Forms) (packages
// ZXing.Net.Mobile and ZXing.Net.Mobile.Forms, not served). The scanner here gets its pictures from the
// device stand-in, not from a camera, so it has nothing to start and no permission request to wait for.
using Android.Content.PM;

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
