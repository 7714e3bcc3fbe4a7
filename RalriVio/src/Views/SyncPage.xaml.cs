/*
 * Shows two tappable frames on the sync screen: one runs data sync and one downloads item images,
 * each by opening a popup page. Both tap handlers share one flag so that a second tap is ignored
 * while the first is still being handled. The image download frame is shown only while the
 * ValnotecHM option is "Cloud".
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RalriVio.Globals.Options;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncPage : ContentPage
    {
        /// <summary>
        /// Set before the first await in each handler and cleared in its finally block, so taps on
        /// either frame are dropped until the current popup push ends.
        /// </summary>
        private bool IsNavigating = false;

        public SyncPage()
        {
            InitializeComponent();
            lblDataSync.Text = AppResources.DataSync;
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            // This is re-evaluated on every appearance, so a change to ValnotecHM shows up when the
            // user returns to the page.
            fDownloadItemImage.IsVisible = options.ValnotecHM == "Cloud";
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private async void DataSync_Tapped(object sender, System.EventArgs e)
        {
            if (IsNavigating)
                return;
            try
            {
                IsNavigating = true;
                fSync.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FrameSelectedColor"];
                lblDataSync.Text = AppResources.Processing + "...";

                // Returning here still runs the finally block, so the label text and frame colour
                // are restored and the flag is cleared, even though no popup opens.
                if (!await Functions.IsValidSystemDateTimeAndShowAlert())
                    return;
                await PopupNavigation.Instance.PushAsync(new DataSyncPage(), true);
            }
            catch (System.Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsNavigating = false;
                lblDataSync.Text = AppResources.DataSync;
                fSync.BackgroundColor = Color.FromHex("#f0f0f0");
            }
        }

        private async void DownloadItemImage_Tapped(object sender, System.EventArgs e)
        {
            if (IsNavigating)
                return;
            try
            {
                IsNavigating = true;
                // The same highlight colour from the application resources is used by the data
                // sync handler.
                fDownloadItemImage.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["FrameSelectedColor"];

                await PopupNavigation.Instance.PushAsync(new DownloadItemImagePage(), true);

                fDownloadItemImage.BackgroundColor = Color.FromHex("#f0f0f0");
            }
            catch (System.Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsNavigating = false;
            }
        }
    }
}
