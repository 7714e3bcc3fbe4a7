using APIAccess;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RalriVio.Controls;
using Microsoft.AspNetCore.SignalR.Client;

namespace RalriVio.Views
{

    public partial class PurchaseVoucherEntryPage : ContentPage
    {

    }
}
