/*
 * Builds and shows a popup with a live camera barcode scanner for the purchase voucher page. The
 * popup has a header with a title and a close icon, a divider line, and a grid where a default
 * overlay sits over the scanner view. Decoded results go to Handle_OnScanResult. The
 * isTappedScanner flag stops repeated taps from stacking several scanner popups while one is being
 * pushed.
 */
using System;

using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using RalriVio.Models;
using Rg.Plugins.Popup.Services;
using RalriVio.Services;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Plugin.Messaging;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        private async Task OpenBarcodeScannerPopup()
        {
            // A call made while another is still building or pushing the popup returns at once.
            if (isTappedScanner)
            {
                return;
            }

            // Set before the first await, so a second tap during the push sees the flag and is
            // ignored.
            isTappedScanner = true;
            var horLineImg = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var horLineImg2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var popupImageClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var popupImageCloseTap = new TapGestureRecognizer();
            // Tapping the page background is set not to close this popup, so the icon is the
            // on-screen way to dismiss it.
            popupImageCloseTap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            popupImageClose.GestureRecognizers.Add(popupImageCloseTap);

            var headerStkLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = "Barcode Scanner", FontSize=18,
                        Style = (Style)Application .Current.Resources["BoldTextStyle"]
                    },
                    popupImageClose
                }
            };

            // IsScanning is true, so the camera starts decoding as soon as the view appears.
            ZXingScannerView zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true
            };
            // Removing the handler before adding it means it is attached exactly once.
            zxing.OnScanResult -= Handle_OnScanResult;
            zxing.OnScanResult += Handle_OnScanResult;

            var zxingOverlay = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay();
            // Children added to a Grid without a row or column share one cell, so the overlay
            // added second draws over the camera view.
            var gridOverlay = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };            // overlaying Grid;
            gridOverlay.Children.Add(zxing);
            gridOverlay.Children.Add(zxingOverlay);

            var layout = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    Children =
                    {
                        headerStkLayout,
                        horLineImg,
                        gridOverlay,
                    }
                },
            };

            var popup = new PopupPage
            {
                Content = layout,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            popup.Disappearing += (sd, er) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(popup, false);


            // The flag is cleared once the push completes, not when the popup closes.
            isTappedScanner = false;
        }
 
    }
}
