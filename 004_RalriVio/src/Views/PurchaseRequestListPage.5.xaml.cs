using RalriVio.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Popups;
using Model;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using RalriVio.Helpers;
using Plugin.Media.Abstractions;
using Plugin.Media;
using APIAccess;
using RalriVio.DelegatingHandlers;
using RalriVio.PageHandler;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseRequestListPage : ContentPage
    {
        #region CONSTRUCTOR

        public PurchaseRequestListPage()
        {
            InitializeComponent();
        }

        #endregion
        #region OTHERS

        /// <summary>
        /// Toggles the per-item view alone; the per-request view is not hidden here, so both views
        /// can be visible at once.
        /// </summary>
        private void ItemView_Clicked(object sender, System.EventArgs e)
        {
            if (slDataItemView.IsVisible)
            {
                slDataItemView.IsVisible = false;
                bvItemView.BackgroundColor = Color.White;
            }
            else
            {
                slDataItemView.IsVisible = true;
                // The underline takes the "Primary" resource while the view is shown and white
                // while it is hidden.
                bvItemView.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            }
            return;
        }

        /// <summary>
        /// Toggles the per-request view independently of the per-item view.
        /// </summary>
        private void ListView_Clicked(object sender, System.EventArgs e)
        {
            if (slDataListView.IsVisible)
            {
                slDataListView.IsVisible = false;
                bvListView.BackgroundColor = Color.White;
            }
            else
            {
                slDataListView.IsVisible = true;
                bvListView.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            }
            return;
        }

        private async void Plus_Clicked(object sender, System.EventArgs e)
        {
            // Opens the new-item page as a modal above this page.
            await Navigation.PushModalAsync(new PurchaseRequestNewItemPage());
        }

        #endregion
    }
}
