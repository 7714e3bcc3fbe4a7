using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using RalriVio.Helpers;
using Plugin.Media.Abstractions;
using Plugin.Media;
using APIAccess;

namespace RalriVio.Views
{
    public partial class PurchaseRequestListPage : ContentPage
    {
    }
}
