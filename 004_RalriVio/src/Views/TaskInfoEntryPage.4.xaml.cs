using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(TaskId), nameof(TaskId))]
    [QueryProperty(nameof(RefType), nameof(RefType))]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    public partial class TaskInfoEntryPage : ContentPage
    {

    }
}
