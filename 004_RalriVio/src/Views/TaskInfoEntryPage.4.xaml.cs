using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class TaskInfoEntryPage : ContentPage
    {

    }
}
