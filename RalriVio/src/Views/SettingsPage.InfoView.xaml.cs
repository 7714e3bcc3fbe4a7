/*
 * Builds and opens a small settings sub-page holding one tappable tile that reports this device as
 * active for the current user. Tapping the tile sends an active update through device.UpdateActive
 * and reports the outcome in a toast, or shows an error dialog if the call throws. Two flags
 * prevent repeats: IsTappedInform guards opening the page, and IsTappedBtnInform guards the
 * request while it is running.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Models;
using RalriVio.Services;
using static RalriVio.Globals.Variables;
using Rg.Plugins.Popup.Services;
using RalriVio.Controls;
using Plugin.Messaging;
using RalriVio.Helpers;
using RalriVio.Resources;
using ZXing.Net.Mobile.Forms;
using APIAccess;

namespace RalriVio.Views
{
    public partial class SettingsPage : ContentPage
    {
        private async void InitializeInformView()
        {
            // A repeat call returns here until the push below has completed and the flag is
            // cleared.
            if (IsTappedInform)
                return;
            IsTappedInform = true;

            Image img = new Image { Source = ImageSource.FromFile("inform.png") };
            img.WidthRequest = 60;
            img.HeightRequest = 60;

            Label lbl = new Label() { Text = AppResources.BtnInform, HorizontalTextAlignment = TextAlignment.Center };
            lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
            lbl.Style = (Style)Application.Current.Resources["BoldTextStyle"];

            Frame fInform = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        img,
                        lbl,
                    },
                    Padding = 0
                },
                Padding = 15,
                CornerRadius = 10,
                BackgroundColor = Color.FromHex("#f0f0f0"),
                WidthRequest = 130,
                HeightRequest = 130
            };
            TapGestureRecognizer tapInform = new TapGestureRecognizer();
            tapInform.Tapped += async (sd, er) =>
            {
                // This is a separate flag from the page-opening one, so the page can stay open
                // while requests run one at a time.
                if (IsTappedBtnInform) return;
                IsTappedBtnInform = true;

                // The tile stays highlighted for as long as the request is running.
                fInform.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];

                try
                {
                    // The update marks this device active and ties it to the current user's id.
                    int result = await device.UpdateActive(new Model.device
                    {
                        active = true,
                        deviceid = DeviceId,
                        license_type = "",
                        userid = CurrentUser.userid
                    });
                    // Any positive result counts as success, while zero or a negative value shows
                    // the failure toast.
                    if (result > 0)
                        DependencyService.Get<IToast>().LongAlert(AppResources.InformSuccess);
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.InformUnsuccess);
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions are shown here, because an async void handler has no caller to
                    // pass them to.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // This restores the tile's starting color and releases the flag on every
                    // outcome, which lets the tile be tapped again.
                    fInform.BackgroundColor = Color.FromHex("#f0f0f0");
                    IsTappedBtnInform = false;
                }
            };
            fInform.GestureRecognizers.Add(tapInform);

            StackLayout mainLayout = new StackLayout()
            {
                Children = {
                    fInform
                },
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // With BindingContext set to this, any bindings on the new page resolve against
            // SettingsPage.
            ContentPage dataPage = new ContentPage
            {
                Title = AppResources.Inform,
                Content = mainLayout,
                BindingContext = this
            };

            await Navigation.PushAsync(dataPage);

            // The flag is cleared only after the awaited push returns.
            IsTappedInform = false;
        }
    }
}
