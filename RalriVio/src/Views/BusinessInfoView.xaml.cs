/*
 * A code-behind view that edits and registers business details for a device licence, used either
 * as a full registration page or as a popup editor for already-saved details. The view is its own
 * binding context: the text properties raise change notifications for the XAML, and three
 * validation rules write PhoneWarning and EmailWarning as they run. Register creates a device
 * record, requests a trial licence and replaces the main page, while Save updates the existing
 * record and reports the change through ChangedDeviceInfo. When the view is not a popup,
 * PageAppearing must be called by its host to look for a licence file from another device id that
 * can be moved to this device.
 */
using System;
using RalriVio.Globals;
using RalriVio.Services;
using LicenseModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessInfoView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Guards TransferOld_Clicked against re-entry while its server call is still running.
        /// </summary>
        bool isBusy;
        bool IsTappedRegister;
        bool IsTappedSave;

        /// <summary>
        /// Licence read from the local licence file in PageAppearing, and null until then;
        /// TransferOld_Clicked rewrites its deviceId and saves it back.
        /// </summary>
        LicenseModel.Device oldLicense;

        string businessName;
        public string BusinessName
        {
            get { return businessName; }
            set
            {
                businessName = value;
                OnPropertyChanged("BusinessName");
            }
        }
        string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                OnPropertyChanged("Address");
            }
        }
        string city;
        public string City
        {
            get { return city; }
            set
            {
                city = value;
                OnPropertyChanged("City");
            }
        }
        string phone;
        public string Phone
        {
            get { return phone; }
            set
            {
                phone = value;
                OnPropertyChanged("Phone");
            }
        }
        string email;
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }

        string phonewarning;
        public string PhoneWarning
        {
            get { return phonewarning; }
            set
            {
                phonewarning = value;
                OnPropertyChanged("PhoneWarning");
            }
        }
        string emailwarning;
        public string EmailWarning
        {
            get { return emailwarning; }
            set
            {
                emailwarning = value;
                OnPropertyChanged("EmailWarning");
            }
        }

        LicenseModel.Device deviceInfo;
        public LicenseModel.Device DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                deviceInfo = value;
                // A null assignment still raises the notification but leaves the five text
                // properties holding their previous values.
                if (DeviceInfo != null)
                {
                    BusinessName = DeviceInfo.businessName;
                    Address = DeviceInfo.address;
                    City = DeviceInfo.city;
                    Phone = DeviceInfo.phone;
                    Email = DeviceInfo.email;
                }
                OnPropertyChanged("DeviceInfo");
            }
        }

        bool isPopup;
        public bool IsPopup
        {
            get { return isPopup; }
            set
            {
                isPopup = value;
                // The footer shows only in popup mode, while the header, register button and
                // version panel show only in page mode.
                slFooter.IsVisible = IsPopup;
                slHeader.IsVisible = btnRegister.IsVisible = slVersion.IsVisible = !IsPopup;
                OnPropertyChanged("IsPopup");
            }
        }

        /// <summary>
        /// Invoked by Save_Clicked with the updated clone after the server update and local save
        /// have both finished.
        /// </summary>
        public Action<LicenseModel.Device> ChangedDeviceInfo;

        public BusinessInfoView()
        {
            InitializeComponent();
            SetupValidation();
            lblVersionNo.Text = DependencyService.Get<IAppVersion>().GetAppVersion();
            lblDeviceId.Text = Variables.DeviceId;
            // Binding to itself lets the XAML read BusinessName, the warning texts and the other
            // properties declared here.
            BindingContext = this;
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it, and any exception after the first
        /// await surfaces outside the caller.
        /// </summary>
        public async void PageAppearing()
        {
            if (!IsPopup)
            {
                oldLicense = Helpers.Licensing.ReadLicenseFile();
                if (CheckLicenseTransferable())
                {
                    slTransferOld.IsVisible = true;
                    if (await Controls.AlertDialog.ShowConfirmationDialog(Helpers.Licensing.GetRemainDayString(oldLicense.installedDate, oldLicense.licenseDays) + " license found on this device.\nDo you want to recognize that license ?"))
                    {
                        // Runs the same handler as the button, so the busy guard and the stricter
                        // check that throws also apply here.
                        TransferOld_Clicked(btnTransfer, new EventArgs());
                    }
                }
            }
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // The flag is set before the first await, so a second tap during the network calls
            // returns at once; finally clears it on every path, including the early returns.
            if (IsTappedSave) return; IsTappedSave = true;
            try
            {
                // IsValidData returns true when any field fails, so this stops the save.
                if (IsValidData()) return;
                if (!await Functions.IsInternetAvailableAndShowAlert()) return;

                if (Variables.DeviceInfo != null)
                {
                    // Edits a clone so the shared Variables.DeviceInfo is not changed here; if
                    // Update throws, the local save and the callback are skipped and only the
                    // error dialog shows.
                    var newDeviceInfo = Functions.CloneObj(Variables.DeviceInfo);
                    {
                        newDeviceInfo.businessName = BusinessName;
                        newDeviceInfo.address = Address;
                        newDeviceInfo.city = City;
                        newDeviceInfo.phone = Phone;
                        newDeviceInfo.email = Email;
                    }
                    // The server update comes first, so the local licence file changes only after
                    // the server accepts the new details.
                    await LicenseAPIAccess.Device.Original.Update(newDeviceInfo);
                    Helpers.Licensing.SaveLicenseInfo(newDeviceInfo);

                    ChangedDeviceInfo(newDeviceInfo);
                    // Closes the popup only if one is open, so the same code also works when the
                    // view is not hosted in a popup.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        await PopupNavigation.Instance.PopAsync(true);
                }
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(RalriVio.Resources.AppResources.ErrorSaveBusInfo + "\n" + ex.Message);
            }
            finally
            {
                IsTappedSave = false;
            }
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync(true);
        }

        async void Register_Clicked(object sender, EventArgs e)
        {
            if (IsTappedRegister) return; IsTappedRegister = true;
            try
            {
                if (IsValidData()) return;
                if (!await Functions.IsInternetAvailableAndShowAlert()) return;

                // Null entries are replaced with empty strings before the insert.
                var newDevice = new LicenseModel.Device
                {
                    deviceId = Variables.DeviceId,
                    deviceType = "VALNOTEC Enterprise Mobile",
                    businessName = BusinessName ?? "",
                    address = Address ?? "",
                    city = City ?? "",
                    phone = Phone ?? "",
                    email = Email ?? "",
                    installedDate = DateTime.Now,
                };
                await LicenseAPIAccess.Device.Original.Insert(newDevice);
                // A null result leads to LicensePage instead of LoginPage; any exception from the
                // insert goes to the catch and leaves the current page in place.
                LicenseModel.Device license = Helpers.Licensing.RequestTrialLicenseAndShowErrMsg(newDevice);
                if (license != null)
                {
                    Helpers.Licensing.SaveLicenseInfo(license);
                    Application.Current.MainPage = new LoginPage();
                }
                else Application.Current.MainPage = new LicensePage();

            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(RalriVio.Resources.AppResources.ErrorRegisterDevice + "\n" + ex.Message);
            }
            finally
            {
                IsTappedRegister = false;
            }
        }

        async void TransferOld_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;
            isBusy = true;
            try
            {
                // Passing true turns each failed condition into an exception, so the catch shows
                // the reason to the user.
                if (!CheckLicenseTransferable(true)) return;

                // The server record is moved to the new id first, and the local copy is rewritten
                // only after that succeeds.
                await LicenseAPIAccess.Device.Original.UpdateDeviceId(Variables.DeviceId, oldLicense.deviceId, "VALNOTEC Enterprise Mobile");
                oldLicense.deviceId = Variables.DeviceId;
                Helpers.Licensing.SaveLicenseInfo(oldLicense);
                await Controls.AlertDialog.ShowInformationDialog("License Recognition Success !\nApplication need to restart to apply changes.");
                // The app closes after the dialog so that the rewritten licence file is read again
                // at the next start.
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Returns false for a missing licence, or for one whose deviceId already matches this
        /// device or whose deviceType differs from the one this view registers, or that fails
        /// IsLicenseValid; with throwExp set, the last two cases throw instead.
        /// </summary>
        bool CheckLicenseTransferable(bool throwExp = false)
        {
            if (oldLicense == null) return false;

            if (oldLicense.deviceId == Variables.DeviceId || oldLicense.deviceType != "VALNOTEC Enterprise Mobile")
            {
                if (throwExp) throw new Exception("Device type and license type are not the same.");
                else return false;
            }
            if (!Helpers.Licensing.IsLicenseValid(oldLicense))
            {
                if (throwExp) throw new Exception("License is not valid.");
                else return false;
            }

            return true;
        }

        #region ValidateData
        void SetupValidation()
        {
            myenName.Rules.Add(new Controls.ValidationRule { Rule = t => { return !string.IsNullOrWhiteSpace(t); } });
            myenPhone.Rules.Add(new Controls.ValidationRule { Rule = t => { return IsValidMobileNo(t); } });
            myenEmail.Rules.Add(new Controls.ValidationRule { Rule = t => { return IsValidEmail(t); } });
        }

        /// <summary>
        /// An empty or null value sets the WarningPhone text; a value such as "123456" (6
        /// characters) sets WarningMaxPhone; "1234567" passes. Only the length is checked.
        /// </summary>
        public bool IsValidMobileNo(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                PhoneWarning = RalriVio.Resources.AppResources.WarningPhone;
                return false;
            }
            else if (number.Length < 7)
            {
                PhoneWarning = RalriVio.Resources.AppResources.WarningMaxPhone;
                return false;
            }
            else return true;
        }
        public bool IsValidEmail(string email)
        {
            // Any exception thrown by the shared validator is treated as an invalid address, with
            // the same warning as a failed check.
            try
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    EmailWarning = RalriVio.Resources.AppResources.WarningEmail;
                    return false;
                }
                else if (!LicenseModel.Shared.Functions.IsEmailValid(email))
                {
                    EmailWarning = RalriVio.Resources.AppResources.WarningValidEmail;
                    return false;
                }
                else return true;
            }
            catch
            {
                EmailWarning = RalriVio.Resources.AppResources.WarningValidEmail;
                return false;
            }
        }

        bool IsValidData()
        {
            // All three Validate calls run before any result is combined, so every invalid field
            // shows its warning at once instead of stopping at the first.
            bool isInvalidName = !myenName.Validate();
            bool isInvalidPhone = !myenPhone.Validate();
            bool isInvalidEmail = !myenEmail.Validate();

            // The scroll calls are not awaited; each invalid field starts its own scroll, in name,
            // phone, email order.
            if (isInvalidName) scroll.ScrollToAsync(myenName, ScrollToPosition.Start, true);
            if (isInvalidPhone) scroll.ScrollToAsync(myenPhone, ScrollToPosition.Start, true);
            if (isInvalidEmail) scroll.ScrollToAsync(myenEmail, ScrollToPosition.Start, true);

            return (isInvalidName || isInvalidPhone || isInvalidEmail);
        }
        #endregion
    }
}
