// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerPage (package ZXing.Net.Mobile.Forms, not served):
// a page filled by a scanner view with the default overlay above it.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// Fills the page with a scanner view under an overlay, passes IsScanning on to that view and
    /// re-raises its scan results.
    /// </summary>
    public class ZXingScannerPage : ContentPage
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerPage), false,
                propertyChanged: (b, o, n) => ((ZXingScannerPage)b).scannerView.IsScanning = (bool)n);

        private readonly ZXingScannerView scannerView;

        public ZXingScannerPage()
        {
            scannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scannerView.OnScanResult += result => OnScanResult?.Invoke(result);
            Content = new Grid { Children = { scannerView, new ZXingDefaultOverlay() } };
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }
    }
}
