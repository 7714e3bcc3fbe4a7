using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(ExpenseId), nameof(ExpenseId))]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [QueryProperty(nameof(Type), nameof(Type))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseEntryPage : ContentPage
    {
        /// <summary>
        /// Receives ExpenseId, VoucherId and Type as Shell query parameters through the
        /// QueryProperty attributes above.
        /// </summary>
        public ExpenseEntryPage()
        {
            InitializeComponent();
        }
    }
}
