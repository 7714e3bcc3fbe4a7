using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(WarrantyId), nameof(WarrantyId))]
    [QueryProperty(nameof(ServerWarrantyId), nameof(ServerWarrantyId))]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    [QueryProperty(nameof(SalepersonId), nameof(SalepersonId))]
    public partial class WarrantyEntryPage : ContentPage
    {
    }
}
