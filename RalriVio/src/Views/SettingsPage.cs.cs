/*
 * Loads the data the settings page shows and exposes it as properties that raise change
 * notifications, with the page as its own binding context. The constructor seeds empty lists and
 * default printer settings before the XAML is built. OnAppearing loads data through
 * GetRequiredData on the first appearance, or whenever the shared refresh flag is set, and then
 * reapplies permission-based visibility on every appearance. GetRequiredData resolves the selected
 * route and branch, reloads the user's branch list from the server when it is missing locally, and
 * reads decimal places, default warehouse and account names, and the current branch and business
 * names. Any exception during loading stops the remaining steps and is shown in an error dialog.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Services;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.Json;
using RalriVio.Controls;
using APIAccess;
using Model;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private List<Route> routeList;
        private List<Branch> branchList;
        private List<BDevice> deviceList;
        private List<string> paperSizes;
        private PrinterSettings printerSettings;
        private BusinessInfo businessInfo;
        private bool isSelectedAppSetting;
        private bool isCheckedVALNOTECPrintService;
        private string currentBusiness;
        private string currentBranch;
        private string currentIpAddress;
        private string defaultWarehouse;
        private string defaultAccount;
        public Picker psPicker;
        private bool IsTappedPopup;
        private bool IsDataDamage;
        private bool IsTappedTownshipDelivery;
        private bool IsTappedInform;
        private bool IsTappedBtnInform;
        private bool isInitialized;
        private bool IsTappedSave;
        private string printerName;
        /// <summary>
        /// Assigned in the same statement as SelectedRoute on each load, so both start at the same
        /// route; Previous_SelectedBranch is paired with SelectedBranch in the same way.
        /// </summary>
        private Route Previous_SelectedRoute;
        private Route selectedRoute;
        private Branch Previous_SelectedBranch;
        private Branch selectedBranch;
        private string selectedLanguage;
        private string selectedFont;

        /// <summary>
        /// Each setter raises OnPropertyChanged, so bindings refresh when a whole list is replaced;
        /// changing a List&lt;T&gt; in place, as with RouteList.Insert, raises no notification by
        /// itself.
        /// </summary>
        public List<Route> RouteList { get { return routeList; } set { routeList = value;  OnPropertyChanged(nameof(RouteList)); } }
        public List<Branch> BranchList { get { return branchList; } set { branchList = value; OnPropertyChanged(nameof(BranchList)); } }
        public List<BDevice> DeviceList { get { return deviceList; } set { deviceList = value; OnPropertyChanged(nameof(DeviceList)); } }
        public List<string> PaperSizes { get { return paperSizes; } set { paperSizes = value; OnPropertyChanged(nameof(PaperSizes)); } }
        public PrinterSettings PrinterSettings { get { return printerSettings; } set { printerSettings = value; OnPropertyChanged(nameof(PrinterSettings)); } }
        public BusinessInfo BusinessInfo { get { return businessInfo; } set { businessInfo = value; OnPropertyChanged(nameof(BusinessInfo)); } }
        public bool IsSelectedAppSetting { get { return isSelectedAppSetting; } set { isSelectedAppSetting = value; OnPropertyChanged(nameof(IsSelectedAppSetting)); } }
        public bool IsCheckedVALNOTECPrintService { get { return isCheckedVALNOTECPrintService; } set { isCheckedVALNOTECPrintService = value; OnPropertyChanged(nameof(IsCheckedVALNOTECPrintService)); } }
        public string CurrentBusiness { get { return currentBusiness; } set { currentBusiness = value; OnPropertyChanged(nameof(CurrentBusiness)); } }
        public string CurrentBranch { get { return currentBranch; } set { currentBranch = value; OnPropertyChanged(nameof(CurrentBranch)); } }
        public string CurrentIpAddress { get { return currentIpAddress; } set { currentIpAddress = value; OnPropertyChanged(nameof(CurrentIpAddress)); } }
        public string DefaultWarehouse { get { return defaultWarehouse; } set { defaultWarehouse = value; OnPropertyChanged(nameof(DefaultWarehouse)); } }
        public string DefaultAccount { get { return defaultAccount; } set { defaultAccount = value; OnPropertyChanged(nameof(DefaultAccount)); } }
        /// <summary>
        /// Field initializers run before the constructor body, so Application.Current must already
        /// hold a "Primary" resource when the page is created; the cast throws if that resource is
        /// not a Color.
        /// </summary>
        private Color default_setting_imgColor = (Color)Application.Current.Resources["Primary"];
        private Color default_setting_txtColor = (Color)Application.Current.Resources["Primary"];
        public Color Default_Setting_ImgColor { get { return default_setting_imgColor; } set { default_setting_imgColor = value; OnPropertyChanged(nameof(Default_Setting_ImgColor)); } }
        public Color Default_Setting_TxtColor { get { return default_setting_txtColor; } set { default_setting_txtColor = value; OnPropertyChanged(nameof(Default_Setting_TxtColor)); } }
        private Color app_setting_imgColor = Color.Black;
        private Color app_setting_txtColor = Color.Black;
        public Color App_Setting_ImgColor { get { return app_setting_imgColor; } set { app_setting_imgColor = value; OnPropertyChanged(nameof(App_Setting_ImgColor)); } }
        public Color App_Setting_TxtColor { get { return app_setting_txtColor; } set { app_setting_txtColor = value; OnPropertyChanged(nameof(App_Setting_TxtColor)); } }
        /// <summary>
        /// Holds only the branches registered to the current user; BranchList is this list minus
        /// the selected branch.
        /// </summary>
        public List<Branch> AllBranchList { get; set; }
        public Command LoadItemsCommand { get; set; }
        public List<string> AllPaperSizes = Functions.GetAllPublicConstantValues(typeof(PrintPaperSize));
        public string PrinterName { get { return printerName; } set { printerName = value; OnPropertyChanged(nameof(PrinterName)); } }
        public Route SelectedRoute { get { return selectedRoute; } set { selectedRoute = value; OnPropertyChanged(nameof(SelectedRoute)); } }
        public Branch SelectedBranch { get { return selectedBranch; } set { selectedBranch = value; OnPropertyChanged(nameof(SelectedBranch)); } }
        public string SelectedLanguage { get { return selectedLanguage; } set { selectedLanguage = value; OnPropertyChanged(nameof(SelectedLanguage)); } }
        public List<string> Languages = Functions.GetEnumStringList<Variables.Lang>();
        public string SelectedFont { get { return selectedFont; } set { selectedFont = value; OnPropertyChanged(nameof(SelectedFont)); } }
        public List<string> SystemFont = Functions.GetEnumStringList<Variables.Font>();
        /// <summary>
        /// Filled in GetRequiredData and InitializeUIRequirements; unlike the properties above,
        /// these setters raise no change notification.
        /// </summary>
        public string DisDecPlace { get; set; }
        public string QtyDecPlace { get; set; }
        public string SpDecPlace { get; set; }
        public string TaxDecPlace { get; set; }
        public List<string> PrinterCommands = Functions.GetAllPublicConstantValues(typeof(PrintCommand));

        public SettingsPage()
        {
            DeviceList = new List<BDevice>();
            RouteList = new List<Route>();
            AllBranchList = new List<Branch>();
            BranchList = new List<Branch>();
            PaperSizes = new List<string>();
            // Defaults are one copy, "100 mm" paper, "ESC/POS" commands and a "Bluetooth" printer.
            PrinterSettings = new PrinterSettings() { copy_count = 1, paper_size = "100 mm", printer_command = "ESC/POS", printer_type = "Bluetooth" };
            BusinessInfo = Functions.CloneObj(Variables.CurrentBusiness);
            // The business url is what the page shows as its IP address.
            CurrentIpAddress = Variables.CurrentBusiness.url;
            // The lists and settings are created before InitializeComponent so that bindings never
            // start against null, and BindingContext is set last.
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// Because this override is async void, the page does not wait for loading; GetRequiredData
        /// catches its own exceptions, so the steps after it still run.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (!isInitialized || ShouldRefresh.IsShouldRefreshDataInSettings)
            {
                await GetRequiredData();
                // Set even when loading failed and an error was shown, so a later appearance
                // reloads only if the refresh flag is set again.
                isInitialized = true;
                ShouldRefresh.IsShouldRefreshDataInSettings = false;
            }

            InitializeUIRequirements();
        }

        private void InitializeUIRequirements()
        {
            AssignPrinterName();

            lblVersionNo.Text = "Version " + DependencyService.Get<IAppVersion>().GetAppVersion();
            QtyDecPlace = Options.options.SDECP.ToString();

            // ppBranch and lblBranch are kept mutually exclusive: the picker shows when the user
            // may select a branch, and the plain label shows otherwise.
            slLicense.IsVisible = slSysOption.IsVisible = Functions.IsAccessPermission("mobileAllowManageLicense", PermissionStatus.Read);
            tabGrid.IsVisible = Functions.IsAccessPermission("mobileAllowSetting", PermissionStatus.Read);
            ppBranch.IsVisible = Functions.IsAccessPermission("allowToSelectBranch", PermissionStatus.Read);
            lblBranchMsg.IsVisible = ppBranch.IsVisible;
            lblBranch.IsVisible = !ppBranch.IsVisible;
            // This is an exact, case-sensitive string comparison against "On-Premise".
            slIpAddress.IsVisible = bvIpAddress.IsVisible = Options.options.ValnotecHM == "On-Premise"; // Show Ip address if user select On-Premise
        }

        //Get data from different sources
        async Task GetRequiredData()
        {
            try
            {
                //Route
                RouteList = await DataManager.GetRouteByPermission();
                // Example: with routes [A, B] and no default route, A is selected; with default B,
                // B is selected; with a default that is not in the list, FirstOrDefault yields
                // null and no route is selected.
                if (RouteList.Count > 0)
                {
                    if (Variables.DefaultRoute == null || Variables.DefaultRoute.routeid == Guid.Empty) // When user not to set default route
                    {
                        SelectedRoute = Previous_SelectedRoute = RouteList.First(); // set first route as default
                    }
                    else
                    {
                        SelectedRoute = Previous_SelectedRoute = RouteList.FirstOrDefault(c => c.routeid == Variables.DefaultRoute.routeid); // bind default route object
                    }
                }
                else
                {
                    // With no routes, a "None" placeholder with an empty id is added so the
                    // selection is never left empty.
                    RouteList.Insert(0, new Route { routeid = Guid.Empty, name = "None" });
                    SelectedRoute = Previous_SelectedRoute = RouteList.First();
                }

                // get branch data from server when that user registered branch list is null or empty in local CurrentUser. because of caching problem of platform (android & ios)
                if (await RalriVio.Globals.Functions.IsConnectedWithServer())
                    if (Variables.CurrentUser.branches == null || !Variables.CurrentUser.branches.Any())
                    {
                        var user = await APIAccess.user_tbl.GetAsync(Variables.CurrentUser.rowid);
                        var userSync = user?.ToDerived<Model.user_tbl, UserSync>();
                        if (userSync != null)
                        {
                            Variables.CurrentUser.branches = userSync.branches;
                        }
                    }

                //Branch
                List<Branch> branches = await DataManager.GetBranches();
                // When no branches come back, AllBranchList is not cleared and keeps whatever an
                // earlier load put there.
                if (branches.Count > 0)
                {
                    AllBranchList.Clear();
                    // If the server refresh above was skipped because there was no connection, or
                    // it returned nothing, a null list of user branches matches no branch.
                    AllBranchList.AddRange(branches.FindAll(b => Variables.CurrentUser.branches != null && Variables.CurrentUser.branches.Contains(b.branchid)));
                    if (AllBranchList.Count > 0)
                    {
                        // Matched by the user's current branchid. Example: with registered
                        // branches [X, Y, Z] and current branch Y, BranchList becomes [X, Z]. If
                        // there is no match, SelectedBranch is null and BranchList keeps its
                        // previous value.
                        SelectedBranch = Previous_SelectedBranch = AllBranchList.FirstOrDefault(c => c.branchid == Variables.CurrentUser.branchid);

                        if (SelectedBranch != null)
                        {
                            BranchList = AllBranchList.FindAll(b => b.branchid != SelectedBranch.branchid);
                        }
                    }
                }

                // number of decimal places
                var currency = await ObjectDataManager.GetCurrency(Variables.DefaultCurrencyId);
                // The single currency decimal place is shared by selling price, discount and tax;
                // if GetCurrency returns null, the property access throws and the catch below
                // skips every later step.
                SpDecPlace = DisDecPlace = TaxDecPlace = currency.dec_place.ToString();

                //Default Warehouse
                if (Variables.CurrentUser.default_warehouseid != null)
                {
                    var warehouse = await ObjectDataManager.GetWarehouse((Guid)Variables.CurrentUser.default_warehouseid);
                    DefaultWarehouse = warehouse?.name ?? "";
                }

                //Default Account
                if (Variables.CurrentUser.default_accid != null)
                {
                    var account = await ObjectDataManager.GetAccount((Guid)Variables.CurrentUser.default_accid);
                    DefaultAccount = account?.acc_name ?? "";
                }

                // current setting
                var userBranch = await ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);
                // If the user's branch is not found, both names become null.
                CurrentBranch = userBranch?.branchname;
                CurrentBusiness = userBranch?.bname;
            }
            catch (Exception x)
            {
                // Properties set before the failing step keep their new values; only the exception
                // message is shown to the user.
                await AlertDialog.ShowErrorDialog(x.Message);
            }
        }
    }
}
