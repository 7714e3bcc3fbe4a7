using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;
using System.Net.Http;
using APIAccess;
using Rg.Plugins.Popup.Services;
using RalriVio.Controls;
using RalriVio.Resources;

namespace RalriVio.Views
{
    public partial class SupplierDashboardPage : ContentPage
    {
    }
}
