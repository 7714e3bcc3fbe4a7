/*
 * Collects a license either as four four-character groups for activation or as two groups of an
 * old device's uninstall code for transfer, sends it to the license service, and on a valid reply
 * saves it and replaces the main page. Each entry's TextChanged handler first runs SetEntryText,
 * which filters and uppercases the text and recomputes both buttons' enabled state, then SetFocus,
 * which moves to the next group and hides the keyboard once the visible tab's button is enabled.
 * The two tab handlers switch which panel is visible, and that choice decides which button
 * SetFocus checks. Two flags block repeated taps while a request runs.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using RalriVio.Services;
using LicenseAPIAccess;
using LicenseModel;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : ContentPage
    {
        /// <summary>
        /// True while an activation request is running, so further taps return at once; cleared at
        /// the end of Activate_Clicked.
        /// </summary>
        bool IsTappedActivate = false;
        /// <summary>
        /// Same guard for the transfer request, cleared in its finally block.
        /// </summary>
        bool IsTappedTransfer = false;
        /// <summary>
        /// Public properties on a page that sets itself as its BindingContext, so they are
        /// reachable from bindings.
        /// </summary>
        public string BusinessName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }

        public LicensePage()
        {
            InitializeComponent();

            this.Title = AppResources.LicenseInfo;

            //Specific entries focus event
            SetEntryFocusUnfocu(entryFirst);
            SetEntryFocusUnfocu(entrySec);
            SetEntryFocusUnfocu(entryThird);
            SetEntryFocusUnfocu(entryFourth);

            // The transfer entries get the same iOS layout shift as the activation entries.
            SetEntryFocusUnfocu(enTransFirst);
            SetEntryFocusUnfocu(enTransSec);

            // The version text comes from the platform's IAppVersion implementation, resolved
            // through DependencyService.
            lblVersionNo.Text = DependencyService.Get<IAppVersion>().GetAppVersion();

            lblDeviceId.Text = Variables.DeviceId;
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance; recomputing the activate button keeps it enabled when the
            // entries are still filled from an earlier visit.
            slLicense.IsVisible = true;
            SetBtnActivate_Enabled();
            base.OnAppearing();
        }

        /// <summary>
        /// Subscribes anonymous lambdas, so each call adds a new pair of handlers to the entry.
        /// </summary>
        private void SetEntryFocusUnfocu(Entry entry)
        {
            entry.Focused += (object s, FocusEventArgs e) =>
            {
                SetLayoutPosition(true);
            };

            entry.Unfocused += (object s, FocusEventArgs e) =>
            {
                SetLayoutPosition(false);
            };
        }

        /// <summary>
        /// Only iOS moves the panel: up 100 units over 50 ms on focus and back to 0 on unfocus.
        /// TranslateTo is not awaited, so the handler returns while the animation runs.
        /// </summary>
        private void SetLayoutPosition(bool onFocus)
        {
            //set layout TranslationTo for iOS only
            //when several license entries are entered and the entry of these license entries is focused, the layout moves up
            if (onFocus)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    slLicense.TranslateTo(0, -100, 50);
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    slLicense.TranslateTo(0, 0, 50);
                }
            }
        }

        //set targetted Entry focus
        private void SetFocus(Entry currentEntry, Entry nextEntry)
        {
            // Focus advances only when the current group has exactly four characters and the next
            // entry exists and isn't already full. For example, typing the fourth character in
            // entryFirst while entrySec is empty focuses entrySec; if entrySec already holds four
            // characters, focus stays. A null next entry (the last group) never moves focus.
            if (currentEntry != null && !string.IsNullOrWhiteSpace(currentEntry.Text)
                    && (currentEntry.Text.Length) == 4
                    && nextEntry != null && (nextEntry == null || nextEntry.Text?.Length != 4))
                nextEntry.Focus();

            // Validate the entire form, activate / transfer button when the four entries in the form are filled
            if (IsCompletedEntry())
            {
                // Once the visible form is complete, focus is dropped and the keyboard is hidden
                // through the platform keyboard service.
                this.Unfocus();
                DependencyService.Get<IKeyboardService>()?.HideKeyboard();
            }
        }

        /// <summary>
        /// Reads the button state that SetEntryText has just refreshed, so each handler must call
        /// SetEntryText before SetFocus.
        /// </summary>
        private bool IsCompletedEntry()
        {
            if (slLicActivate.IsVisible)
                return btnAct.IsEnabled;
            else
                return btnLicTransfer.IsEnabled;
        }

        private void SetEntryText(string newValue, string oldValue, Entry currentEntry)
        {
            if (newValue != null)
            {
                // The whole new value is rejected if any character is not a letter or digit, and
                // the old value is restored. "AB-" reverts to "AB", while "ab" becomes "AB";
                // setting Text raises TextChanged again with the uppercased value, which then
                // passes unchanged. An empty string passes, because All is true on an empty
                // sequence.
                if (newValue.All(t => char.IsLetterOrDigit(t)))
                    currentEntry.Text = newValue?.ToUpper();
                else
                    currentEntry.Text = oldValue?.ToUpper();
            }

            // Both buttons are recomputed whichever entry changed, so state stays correct across
            // tab switches.
            SetBtnActivate_Enabled();
            SetBtnTransfer_Enabled();
        }

        //set Activate button is endable when entry boxes filled
        private void SetBtnActivate_Enabled()
        {
            // Every group needs exactly four characters; a longer group keeps the button disabled.
            btnAct.IsEnabled = !string.IsNullOrWhiteSpace(entryFirst.Text) && entryFirst.Text.Length == 4
                                && !string.IsNullOrWhiteSpace(entrySec.Text) && entrySec.Text.Length == 4
                                && !string.IsNullOrWhiteSpace(entryThird.Text) && entryThird.Text.Length == 4
                                && !string.IsNullOrWhiteSpace(entryFourth.Text) && entryFourth.Text.Length == 4;
        }

        private void SetBtnTransfer_Enabled()
        {
            btnLicTransfer.IsEnabled = !string.IsNullOrWhiteSpace(enTransFirst.Text) && enTransFirst.Text.Length == 4
                                && !string.IsNullOrWhiteSpace(enTransSec.Text) && enTransSec.Text.Length == 4;
        }

        private async void Activate_Clicked(object sender, EventArgs e)
        {
            //If User tapped on Icon, don't do anything next. 
            if (IsTappedActivate || !await Functions.IsInternetAvailableAndShowAlert())
                return;

            IsTappedActivate = true;

            // Disabled for the length of the request and re-enabled below.
            btnAct.IsEnabled = false;

            // The key is the four groups joined with hyphens, for example "AB12-CD34-EF56-GH78".
            AddLicense license = new AddLicense()
            {
                deviceId = Variables.DeviceId,
                deviceType = "VALNOTEC Enterprise Mobile",
                licenseKey = entryFirst.Text + "-" + entrySec.Text + "-" + entryThird.Text + "-" + entryFourth.Text
            };

            try
            {
                //add license
                LicenseModel.Device device = await LicenseAPIAccess.Device.Original.AddLicense(license);

                // A reply counts as accepted only if Licensing judges it valid; otherwise a
                // warning is shown and nothing is saved.
                if (Licensing.IsLicenseValid(device))
                {
                    //save license file
                    Licensing.SaveLicenseInfo(device);

                    await DisplayAlert(Variables.AppName, "Activation is successful.", "OK");

                    //display app shell if user has logged-in
                    if (await Functions.CheckCurrentBusinessAndAssign() && await UserManager.CheckLoggedInAndInit())
                    {
                        AppShell shell = new AppShell();
                        // The shell's data is loaded before it becomes the main page.
                        await shell.InitlaizeData();
                        Application.Current.MainPage = shell; 
                    }
                    else
                    {
                        //display Loginpage if user has already been Logged-out
                        Application.Current.MainPage = new LoginPage();
                    }
                }
                else
                {
                    await AlertDialog.ShowWarningDialog("License Key is invalid.", null);
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the request, the save or the navigation are shown with their
                // message.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }

            // Reached after success, an invalid key or a handled exception; the flag is cleared
            // last.
            btnAct.IsEnabled = true;

            IsTappedActivate = false;
        }

        private void EntryFirst_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryFirst);
            // Each activation group hands focus to the next one.
            SetFocus(entryFirst, entrySec);
        }

        private void EntrySec_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entrySec);
            SetFocus(entrySec, entryThird);
        }

        private void EntryThird_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryThird);
            SetFocus(entryThird, entryFourth);
        }

        private void EntryFourth_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, entryFourth);
            // The last group has no next entry, so only the completion check applies.
            SetFocus(entryFourth, null);
        }

        private async void LicTransfer_Clicked(object sender, EventArgs e)
        {
            //If User tapped on Icon, don't do anything next. 
            if (IsTappedTransfer || !await Functions.IsInternetAvailableAndShowAlert())
                return;

            IsTappedTransfer = true;

            btnLicTransfer.IsEnabled = false;

            // The transfer payload joins the two groups with one hyphen, for example "AB12-CD34".
            LicenseTransfer licenseTransfer = new LicenseTransfer()
            {
                newDeviceId = Variables.DeviceId,
                newDeviceType = "VALNOTEC Enterprise Mobile",
                oldDeviceUninstalledCode = enTransFirst.Text + "-" + enTransSec.Text
            };

            try
            {
                //transfer license
                LicenseModel.Device device = await LicenseAPIAccess.Device.Original.DeviceLicenseTransfer(licenseTransfer);

                if (Licensing.IsLicenseValid(device))
                {
                    //save license file
                    Licensing.SaveLicenseInfo(device);

                    await DisplayAlert(Variables.AppName, "Activation is successful.", "OK");

                    //display app shell if user has logged-in
                    if (await Functions.CheckCurrentBusinessAndAssign() && await UserManager.CheckLoggedInAndInit())
                    {
                        AppShell shell = new AppShell();
                        await shell.InitlaizeData();
                        Application.Current.MainPage = shell; 
                    }
                    else
                    {
                        //display Loginpage if user has already been Logged-out
                        Application.Current.MainPage = new LoginPage();
                    }
                }
                else
                {
                    await AlertDialog.ShowWarningDialog("License Key is invalid.", null);
                }

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs even if the error dialog itself throws, so the transfer button can never
                // stay locked.
                IsTappedTransfer = false;

                btnLicTransfer.IsEnabled = true;
            }

        }

        private void TabFrameLeft_Tapped(object sender, EventArgs e)
        {
            lblLeft.TextColor = Color.White;
            lblRight.TextColor = Color.Black;

            // The "Primary" resource must exist in the application resources and hold a Color for
            // this cast to work.
            fLeft.BackgroundColor = ((Color)Application.Current.Resources["Primary"]);
            fRight.BackgroundColor = Color.White;

            // Panel visibility decides which button IsCompletedEntry checks.
            slLicActivate.IsVisible = true;
            slLicTransfer.IsVisible = false;
        }

        private void TabFrameRight_Tapped(object sender, EventArgs e)
        {
            lblLeft.TextColor = Color.Black;
            lblRight.TextColor = Color.White;

            fLeft.BackgroundColor = Color.White;
            fRight.BackgroundColor = ((Color)Application.Current.Resources["Primary"]);

            slLicActivate.IsVisible = false;
            slLicTransfer.IsVisible = true;

            // Recomputes the transfer button when its tab is shown.
            SetBtnTransfer_Enabled();
        }

        private void EntryTransFirst_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, enTransFirst);
            SetFocus(enTransFirst, enTransSec);
        }

        private void EntryTransSec_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEntryText(e.NewTextValue, e.OldTextValue, enTransSec);
            // The second transfer group is the last, so no focus change follows.
            SetFocus(enTransSec, null);
        }

        protected override void OnDisappearing()
        {
            // Clears the shared IsTappedLicensePage flag when this page leaves the screen.
            Variables.IsTappedLicensePage = false;

            base.OnDisappearing();
        }
    }
}
