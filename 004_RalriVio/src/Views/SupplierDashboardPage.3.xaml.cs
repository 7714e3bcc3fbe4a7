using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RalriVio.Globals.GlobalVariables;
using Model;
using System.Net.Http;
using APIAccess;
using Xamarin.CommunityToolkit.Extensions;
using Rg.Plugins.Popup.Services;
using RalriVio.Controls;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(SupplierId), nameof(SupplierId))]
    public partial class SupplierDashboardPage : ContentPage
    {
        /// <summary>
        /// Only builds the XAML tree. Shell applies the SupplierId query value after construction,
        /// so it is not available here.
        /// </summary>
        public SupplierDashboardPage()
        {
            InitializeComponent();
        }
    }
}
