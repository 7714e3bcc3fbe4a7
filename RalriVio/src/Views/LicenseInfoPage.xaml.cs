/*
 * Builds a page in code that shows the current device's license details in a two-column grid and
 * offers buttons to edit business details, open activation, or uninstall the license. Value labels
 * bind to DeviceInfo with the page as binding context, so replacing DeviceInfo (which the edit
 * popup does through its ChangedDeviceInfo event) refreshes them. The date labels get plain text
 * once and don't follow later changes. Variables.LicenseType decides which rows and buttons show.
 * Uninstall checks connectivity, asks for confirmation and a password, finds the license locally
 * or on the server, uninstalls it there, deletes the local file, stops services and shows the
 * returned code in a popup whose OK button closes the app.
 */
#nullable enable
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using LicenseAPIAccess;
using LicenseModel;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoPage : ContentPage
    {
        /// <summary>
        /// Guard against repeated Edit taps; ShowBusinessInfoPage sets it and the popup's
        /// Disappearing handler clears it, so only one business-info popup is open at a time.
        /// </summary>
        private bool IsTappedEdit = false;
        private LicenseModel.Device? deviceInfo;
        /// <summary>
        /// The setter raises PropertyChanged even when the same instance is assigned again, so
        /// every binding whose path starts with DeviceInfo rereads its value.
        /// </summary>
        public LicenseModel.Device? DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                deviceInfo = value;
                OnPropertyChanged(nameof(DeviceInfo));
            }
        }

        public LicenseInfoPage()
        {
            // Assigned before InitializeLicenseView because the installation and expiry labels
            // read DeviceInfo only once, while they are being built.
            DeviceInfo = Variables.DeviceInfo;
            // The Resources["lblTextStyle"] and Resources["lblTextInfo"] lookups in
            // InitializeLicenseView read the page's resource dictionary, so component
            // initialisation has to come first.
            InitializeComponent();
            InitializeLicenseView();
            // Setting the page as binding context lets the paths created with SetBinding resolve
            // against the DeviceInfo property.
            BindingContext = this;
        }

        /// <summary>
        /// Creates every caption and value label, places them in a seven-row grid, builds the three
        /// action buttons and their handlers, then sets the page title and content.
        /// </summary>
        void InitializeLicenseView()
        {
            Label lblBusinessName = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.BusinessName + " : " };
            Label lblAddress = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.Address + " : " };
            Label lblCity = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.City + " : " };
            Label lblPhone = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.Phone + " : " };
            Label lblEmail = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.EmailAddress + " : " };
            Label lblInstalledDate = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.InstallationDate + " : " };
            // The expiry caption shows only for a trial license, matching the expiry value label
            // and the seventh row height.
            Label lblLicenseExpire = new Label() { Style = (Style)Resources["lblTextStyle"], Text = AppResources.ExpireDate + " : " ,IsVisible = Variables.LicenseType == Variables.LicType.Trial};

            Label lblBusinessNameInfo = new Label() { Style = (Style)Resources["lblTextInfo"]};
            // nameof on a member access yields only the last identifier, so the path becomes
            // "DeviceInfo.businessName"; a null DeviceInfo leaves the text empty.
            lblBusinessNameInfo.SetBinding(Label.TextProperty, $"{nameof(DeviceInfo)}.{nameof(DeviceInfo.businessName)}");
            Label lblAddressInfo = new Label() { Style = (Style)Resources["lblTextInfo"]};
            lblAddressInfo.SetBinding(Label.TextProperty, $"{nameof(DeviceInfo)}.{nameof(DeviceInfo.address)}");
            Label lblCityInfo = new Label() { Style = (Style)Resources["lblTextInfo"]};
            lblCityInfo.SetBinding(Label.TextProperty, $"{nameof(DeviceInfo)}.{nameof(DeviceInfo.city)}");
            Label lblPhoneInfo = new Label() { Style = (Style)Resources["lblTextInfo"] };
            lblPhoneInfo.SetBinding(Label.TextProperty, $"{nameof(DeviceInfo)}.{nameof(DeviceInfo.phone)}");
            Label lblEmailInfo = new Label() { Style = (Style)Resources["lblTextInfo"] };
            lblEmailInfo.SetBinding(Label.TextProperty, $"{nameof(DeviceInfo)}.{nameof(DeviceInfo.email)}");
            // Not bound, so it shows "-" when DeviceInfo is null and keeps its first text even if
            // the edit popup replaces DeviceInfo.
            Label lblInstalledDateInfo = new Label() { Style = (Style)Resources["lblTextInfo"], Text = DeviceInfo?.installedDate.ToShortDateString() ?? "-" };
            // The expiry date is today plus the remaining days from CalcRemainDays; if that
            // returns 10, the label shows the date ten days from now, and it shows "-" when
            // DeviceInfo is null.
            Label lblLicenseExpireInfo = new Label() { Style = (Style)Resources["lblTextInfo"], Text = DeviceInfo == null ? "-" : DateTime.Now.AddDays(Licensing.CalcRemainDays(DeviceInfo.installedDate, DeviceInfo.licenseDays)).ToShortDateString(),IsVisible = Variables.LicenseType == Variables.LicType.Trial };
            
            Grid gridInfo = new Grid() { Padding = 0,HorizontalOptions = LayoutOptions.CenterAndExpand,VerticalOptions = LayoutOptions.CenterAndExpand };
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // A zero height collapses the expiry row for non-trial licenses, so its hidden labels
            // leave no gap.
            gridInfo.RowDefinitions.Add(new RowDefinition { Height = Variables.LicenseType == Variables.LicType.Trial ? new GridLength(1, GridUnitType.Auto) : 0 });

            // Two equal star columns split the width evenly between captions and values.
            gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // This Children.Add overload takes the column before the row, so captions go in column
            // 0 and values in column 1.
            gridInfo.Children.Add(lblBusinessName, 0, 0);
            gridInfo.Children.Add(lblBusinessNameInfo, 1, 0);
            
            gridInfo.Children.Add(lblAddress, 0, 1);
            gridInfo.Children.Add(lblAddressInfo, 1, 1);
            
            gridInfo.Children.Add(lblCity, 0, 2);
            gridInfo.Children.Add(lblCityInfo, 1, 2);
            
            gridInfo.Children.Add(lblPhone, 0, 3);
            gridInfo.Children.Add(lblPhoneInfo, 1, 3);
            
            gridInfo.Children.Add(lblEmail, 0, 4);
            gridInfo.Children.Add(lblEmailInfo, 1, 4);
            
            gridInfo.Children.Add(lblInstalledDate, 0, 5);
            gridInfo.Children.Add(lblInstalledDateInfo, 1, 5);

            gridInfo.Children.Add(lblLicenseExpire, 0, 6);
            gridInfo.Children.Add(lblLicenseExpireInfo, 1, 6);


            // Uninstall is offered only for a full license, not a trial.
            var btnUninstall = new Controls.MyButton()
            {
                Text = AppResources.Uninstall,
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                Padding = 0,
                WidthRequest = 110,
                BackgroundColor = Color.IndianRed,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = Variables.LicenseType == Variables.LicType.License
            };
            btnUninstall.Clicked += async (sd, er) =>
            {
                // Disabling the button stops a second uninstall from starting while awaits are
                // pending; the finally block re-enables it on every exit, early returns included.
                btnUninstall.IsEnabled = false;
                try
                {
                    // The || short-circuits, so the confirmation dialog appears only when the
                    // connection check passes.
                    if (!await Globals.Functions.IsInternetAvailableAndShowAlert() || !await Controls.AlertDialog.ShowConfirmationDialog(AppResources.UninstallLicense)) { return; }

                    // CheckUninstallPassword validates input inside the dialog; a null result
                    // means the dialog was dismissed without a valid password.
                    var resultPassword = await Controls.AlertDialog.ShowInput(AppResources.Password, null, true, true, CheckUninstallPassword, $"{AppResources.Checking}...");
                    if (resultPassword == null) { return; }
                    // The local license file is tried first, and the server is queried by
                    // Variables.DeviceId only when the file yields nothing.
                    var deviceInfo = Licensing.ReadLicenseFile();
                    if(deviceInfo == null) { deviceInfo = await LicenseAPIAccess.Device.Original.GetById(Variables.DeviceId, "VALNOTEC Enterprise Mobile"); }
                    if(deviceInfo == null)
                    {
                        await Controls.AlertDialog.ShowInformationDialog("Current license information not found.");
                        return;
                    }
                    // A null result from the server uninstall is reported as a connection failure,
                    // and local state is left untouched.
                    var deviceMaster = await LicenseAPIAccess.Device.Original.DeviceUnInstall(deviceInfo);
                    if (deviceMaster == null)
                    {
                        await Controls.AlertDialog.ShowInformationDialog(AppResources.NotConnectServer);
                        return;
                    }
                    //デバイス情報を削除
                    if (System.IO.File.Exists(Variables.LicFilePath))
                    {
                        // A failed delete is ignored so that services still stop and the uninstall
                        // code is still shown.
                        try { System.IO.File.Delete(Variables.LicFilePath); }
                        catch { }
                    }
                    await Functions.StopServices();
                    // ShowUninstallLicCode is async void and is not awaited, so the finally block
                    // runs as soon as it first yields, and its later exceptions don't reach this
                    // catch.
                    ShowUninstallLicCode(deviceMaster.uninstalledCode);
                }
                catch (Exception ex)
                {
                    // Any exception thrown by the steps above is shown to the user by its message
                    // alone.
                    await Controls.AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    btnUninstall.IsEnabled = true;
                }
            };

            // Despite its name, this is the Edit button; it opens the business-info popup.
            var btnSubmit = new Controls.MyButton()
            {
                Text = AppResources.Edit,
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Padding = 0,
                WidthRequest = 110,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            btnSubmit.Clicked += (sd, er) =>
            {
                ShowBusinessInfoPage();
            };
            // Activate shows only for a trial license and navigates to the route registered as
            // "LicensePage".
            var btnActive = new Controls.MyButton()
            {
                Text = "Activate",
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["ActiveColor"],
                Padding = 0,
                WidthRequest = 110,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = Variables.LicenseType == Variables.LicType.Trial
            };
            btnActive.Clicked += async (sd, er) =>
            {
                // Variables.IsTappedLicensePage is shared through Variables and blocks repeated
                // navigation; this handler only sets it.
                if (Variables.IsTappedLicensePage) { return; }
                Variables.IsTappedLicensePage = true;
                await Shell.Current.GoToAsync("LicensePage");
            };

            // Buttons run left to right as Activate, Edit, Uninstall, and hidden ones take up no
            // space.
            StackLayout stackActions = new StackLayout { Children = { btnActive, btnSubmit, btnUninstall }, Margin = new Thickness(17), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            StackLayout stack = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { gridInfo, stackActions }
            };
            Title = AppResources.SoftwareLicense;
            Content = stack;
        }
        /// <summary>
        /// Builds and pushes a popup that hosts BusinessInfoView for the current DeviceInfo,
        /// guarded by IsTappedEdit.
        /// </summary>
        async void ShowBusinessInfoPage()
        {
            // A tap that arrives while the popup is already open returns here without building a
            // second one.
            if (IsTappedEdit) { return; }
            IsTappedEdit = true;
            Label lblTitle = new Label { Text = AppResources.BusinessInfo, FontSize = 18, Margin = 5, Style = (Style)Application.Current.Resources["BoldTextStyle"] };

            Image imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapClose = new TapGestureRecognizer();
            // Tapping the close image pops the topmost popup, which is this one while it is
            // showing.
            tapClose.Tapped += async (sd, er) => { await PopupNavigation.Instance.PopAsync(true); };
            imgClose.GestureRecognizers.Add(tapClose);

            StackLayout slHead = new StackLayout
            {
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Children = { lblTitle, imgClose }
            };
            BoxView lineTop = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            // The view starts from the page's DeviceInfo; its ChangedDeviceInfo event writes the
            // new value back through the setter, refreshing the bound labels on this page.
            var contentInfo = new BusinessInfoView() { DeviceInfo = DeviceInfo, IsPopup = true };
            contentInfo.ChangedDeviceInfo += (LicenseModel.Device? deviceinfo) =>
            {
                DeviceInfo = deviceinfo;
            };


            StackLayout slContent = new StackLayout { Children = { contentInfo } };
            var innerFrame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children = {
                        slHead,lineTop,slContent
                    }
                }
            };
            var page = new Rg.Plugins.Popup.Pages.PopupPage
            {
                WidthRequest = 300,
                Content = innerFrame
            };
            page.BindingContext = this;
            // Background taps don't close the popup, so the close image or the view itself must
            // end it.
            page.CloseWhenBackgroundIsClicked = false;
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            page.Disappearing += (sd, er) =>
            {
                // Resetting the flag on Disappearing lets Edit open the popup again however the
                // popup was closed.
                IsTappedEdit = false;
            };
            await PopupNavigation.Instance.PushAsync(page, true);
        }

        /// <summary>
        /// Shows the code returned by the server uninstall in a modal popup; its OK button closes
        /// the whole application.
        /// </summary>
        async void ShowUninstallLicCode(string uninstalledCode)
        {
            Label lblTop = new Label { Text = "Uninstalled Code", FontSize = 18, Margin = 5, Style = (Style)Application.Current.Resources["BoldTextStyle"] };

            StackLayout slHead = new StackLayout { Padding = 0, Orientation = StackOrientation.Horizontal, Children = { lblTop } };

            BoxView line = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            // The code is drawn at size 35 so it can be read and copied down easily.
            var lblCode = new Label { Text = uninstalledCode, FontSize = 35, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.Black };
            var lblBottom = new Label { Text = $"Note: Keep this code for device activation.", FontSize = 18, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, TextColor = Color.Black, Margin = new Thickness(0,0,0,10) };

            // The note comes first in Children, so it appears above the code.
            StackLayout slContent = new StackLayout { Padding = 15, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { lblBottom, lblCode } };


            var btnOk = new Controls.MyButton()
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 5
            };
            btnOk.Clicked += (sd, er) =>
            {
                // The app is closed through the platform's ICloseApplicationService rather than
                // returning to the page, because the license has just been removed.
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
            };

            var innerFrame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children = {
                        slHead,line2,slContent,line,btnOk
                    }
                }
            };

            // With background taps disabled and no close image, the OK button is the only way out
            // of this popup.
            var page = new Controls.Popup(false)
            {
                WidthRequest = 300,
                Content = innerFrame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            page.Disappearing += (sd, er) =>
            {
            };
            await PopupNavigation.Instance.PushAsync(page, true);
        }


        /// <summary>
        /// Validator for the password dialog: empty or whitespace input gets the enter-password
        /// message, input not exactly equal to the fixed literal is invalid, and an exact match is
        /// valid.
        /// </summary>
        private Task<Validity> CheckUninstallPassword(string password)
        {
            // This initial value is replaced in every branch below.
            var result = new Validity();
            if (string.IsNullOrWhiteSpace(password))
            {
                result = new Validity { isValid = false, errMsg = $"{AppResources.EnterPassword}!" };
            }
            else if (password != "0000")
            {
                result = new Validity { isValid = false, errMsg = AppResources.InvalidPassword };
            }
            else
            {
                result = new Validity { isValid = true, errMsg = "" };
            }
            // The check is synchronous, and Task.FromResult only fits the asynchronous signature
            // the dialog expects.
            return Task.FromResult(result);
        }

        protected override void OnDisappearing()
        {
            // Clears the shared Variables.IsTappedPage flag whenever this page leaves the screen,
            // before the base handler runs.
            Variables.IsTappedPage = false;
            base.OnDisappearing();
        }
    }
}
