/*
 * A XAML-compiled barcode scanner page that inherits all scanning behaviour from ZXingScannerPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScannerPage : ZXingScannerPage
    {
        public BarcodeScannerPage() : base()
        {
            // Builds the XAML-declared content once the base scanner page has been constructed.
            InitializeComponent();
        }
    }
}
