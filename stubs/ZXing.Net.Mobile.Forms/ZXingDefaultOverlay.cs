// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay (package ZXing.Net.Mobile.Forms, not served):
// the frame drawn over the camera picture, a grid that holds whatever the page puts on it.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public ZXingDefaultOverlay()
        {
            BackgroundColor = Color.Transparent;
        }
    }
}
