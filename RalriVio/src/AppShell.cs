/*
 * Acts as the app's Shell: it is the root navigation container and also the binding source for the
 * flyout header and item templates, which receive this instance as their root. InitializeAppAsync
 * runs startup in a fixed order. It loads persisted settings into the shared Variables globals,
 * subscribes to notifications, fills the header properties from the current user and the license,
 * and only then registers the detail-page routes. Variables.CurrentUser must already be set before
 * startup, because both loading steps read its ids. Properties with backing fields raise change
 * notification; the plain auto-properties do not, so they only reach bindings that read them after
 * they are set.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static RalriVio.Globals.Variables;
using Extensions = RalriVio.Globals.Extensions;
using DataStore = RalriVio.DataAccess.DataStore;
using Route = RalriVio.Models.Route;
using Branch = RalriVio.Models.Branch;
using Warehouse = RalriVio.Models.Warehouse;
using Account = RalriVio.Models.Account;

namespace RalriVio
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        private bool IsTappedLogout = false;
        private bool IsTappedSale = false;
        private bool IsTappedPurchase = false;

        private string branchName;
        public string UserName { get; set; }
        public string BranchBusinessName { get => branchName; set { branchName = value; OnPropertyChanged(nameof(BranchBusinessName)); } }
        public string DaysRemainString { get; set; }
        public string WarehouseName { get => warehouseName; set { warehouseName = value; OnPropertyChanged(nameof(WarehouseName)); } }
        private string warehouseName;
        public string AccountName { get => accountName; set { accountName = value; OnPropertyChanged(nameof(AccountName)); } }
        private string accountName;
        public string ImgSource { get => imgSource; set { imgSource = value; OnPropertyChanged(nameof(ImgSource)); } }
        private string imgSource;
        public string LoginId { get => loginId; set { loginId = value; OnPropertyChanged(nameof(LoginId)); } }
        private string loginId;
        public string Password { get => password; set { password = value; OnPropertyChanged(nameof(Password)); } }
        private string password;
        public string VersionNo { get; set; }
        /// <summary>
        /// The counters are decimals and each is paired with its own IsShow flag further down; both
        /// raise change notification, so bound views refresh when they are updated after startup.
        /// </summary>
        public decimal UnseenCount { get => unseenCount; set { unseenCount = value; OnPropertyChanged(nameof(UnseenCount)); } }
        private decimal unseenCount;
        public decimal TaskCount { get => taskCount; set { taskCount = value; OnPropertyChanged(nameof(TaskCount)); } }
        private decimal taskCount;
        public decimal BirthdayCusCount { get => birthdayCusCount; set { birthdayCusCount = value; OnPropertyChanged(nameof(BirthdayCusCount)); } }
        private decimal birthdayCusCount;
        public bool IsShowUnseenCount { get => isShowUnseenCount; set { isShowUnseenCount = value; OnPropertyChanged(nameof(IsShowUnseenCount)); } }
        private bool isShowUnseenCount;
        public bool IsShowTaskCount { get => isShowTaskCount; set { isShowTaskCount = value; OnPropertyChanged(nameof(IsShowTaskCount)); } }
        private bool isShowTaskCount;
        public bool IsShowBirthdayCusCount { get => isShowBirthdayCusCount; set { isShowBirthdayCusCount = value; OnPropertyChanged(nameof(IsShowBirthdayCusCount)); } }
        private bool isShowBirthdayCusCount;
        /// <summary>
        /// RemainDays and IsVisibleRemainDaysLabel are set during InitializeUIData but raise no
        /// notification.
        /// </summary>
        public decimal RemainDays { get; set; }
        public bool IsVisibleRemainDaysLabel { get; set; }
        public bool IsVisibleStockBalanceMenu { get; set; }
        public StackOrientation StackOrientation { get => stackOrientation; set { stackOrientation = value; OnPropertyChanged(nameof(StackOrientation)); } }
        private StackOrientation stackOrientation;
        public Thickness Thickness { get => thickness; set { thickness = value; OnPropertyChanged(nameof(Thickness)); } }
        private Thickness thickness;

        public AppShell()
        {
            InitializeComponent();
            // The DataTemplate(Func<object>) constructor calls LoadDataTemplate each time the
            // template is realized, while the single template object created here keeps the root
            // reference to this shell.
            FlyoutHeaderTemplate = new DataTemplate(new HeaderDataTemplate { root = this }.LoadDataTemplate);
            ItemTemplate = new DataTemplate(new FlyoutItemTemplate { root = this }.LoadDataTemplate);
        }

        /// <summary>
        /// The data store loads first because it fills Variables values that later steps use.
        /// Routes are registered last, so navigating to any of these route names before this task
        /// completes finds no route. Calling this twice would subscribe the notification handler
        /// twice.
        /// </summary>
        public async Task InitializeAppAsync()
        {
            await InitializeDataStoreAsync();

            // This class never unsubscribes this handler.
            UserManager.NotificationReceived += UserManager_NotificationReceived;

            await InitializeUIData();

            RegisterRoutes();
        }

        private void UserManager_NotificationReceived(object sender, EventArgs e)
        {
            // The notification is forwarded to the chat-unseen tap handler with a null sender and
            // null args, so that handler cannot rely on either.
            ChatUnseen_Tapped(null, null);
        }

        private async Task InitializeUIData()
        {
            UserName = Variables.CurrentUser.username;

            InitializeUIByPermissions();

            await InitializeUIDataByUser();

            if (Variables.DeviceInfo != null)
            {
                // RemainDays is derived from the stored install date and license length.
                RemainDays = Licensing.CalcRemainDays(Variables.DeviceInfo.installedDate, Variables.DeviceInfo.licenseDays);

                // Only a licenseDays value of exactly 30 counts as a time license; any other
                // value, including 0 or 365, is treated as Full and leaves the remaining-days
                // label hidden.
                Variables.LicenseType = Variables.DeviceInfo.licenseDays == 30 ? LicType.Time : LicType.Full;

                if (Variables.LicenseType == LicType.Time)
                {
                    IsVisibleRemainDaysLabel = true;

                    // Values above 1 get the plural text; 1, 0 or a negative count all get the
                    // singular " day remaining".
                    if (RemainDays > 1)
                    {
                        DaysRemainString = " days remaining";
                    }
                    else
                    {
                        DaysRemainString = " day remaining";
                    }
                }
            }

            // A visible remaining-days label gives a bottom margin of -5; otherwise the top margin
            // is -2. If DeviceInfo is null, the label flag keeps its earlier value, which is false
            // on first run.
            Thickness = IsVisibleRemainDaysLabel ? new Thickness(0, 0, 0, -5) : new Thickness(0, -2, 0, 0);
        }

        private void RegisterRoutes()
        {
            // Several route names share one page type: four map to SaleVoucherEntryPage and three
            // to PurchaseVoucherEntryPage, so the route name is the only thing that tells these
            // entries apart.
            Routing.RegisterRoute("SaleVoucherEntryPage", typeof(SaleVoucherEntryPage));
            Routing.RegisterRoute("SaleReturnVoucherPage", typeof(SaleVoucherEntryPage));
            Routing.RegisterRoute("SaleOrderVoucherPage", typeof(SaleVoucherEntryPage));
            Routing.RegisterRoute("ProformaSaleVoucherEntryPage", typeof(SaleVoucherEntryPage));
            Routing.RegisterRoute("PurchaseVoucherEntryPage", typeof(PurchaseVoucherEntryPage));
            Routing.RegisterRoute("PurchaseReturnVoucherPage", typeof(PurchaseVoucherEntryPage));
            Routing.RegisterRoute("PurchaseOrderVoucherPage", typeof(PurchaseVoucherEntryPage));
            Routing.RegisterRoute("ItemDetailPage", typeof(ItemDetailPage));
            Routing.RegisterRoute("SaleCustomerDetailPage", typeof(SaleCustomerDetailPage));
            Routing.RegisterRoute("PurchaseSupplierDetailPage", typeof(PurchaseSupplierDetailPage));
            Routing.RegisterRoute("WarrantyEntryPage", typeof(WarrantyEntryPage));
            Routing.RegisterRoute("CreditPaymentEntryPage", typeof(CreditPaymentEntryPage));
            Routing.RegisterRoute("PurchasePaymentEntryPage", typeof(PurchasePaymentEntryPage));
            Routing.RegisterRoute("ExpenseEntryPage", typeof(ExpenseEntryPage));
            // A list page is also registered under a separate "AsDetailPage" name so it can be
            // pushed as a detail route.
            Routing.RegisterRoute("ExpenseListAsDetailPage", typeof(ExpenseListPage));
            Routing.RegisterRoute("AccountTransferEntryPage", typeof(AccountTransferEntryPage));
            Routing.RegisterRoute("SaleOrderEntryPage", typeof(SaleOrderEntryPage));
            Routing.RegisterRoute("SaleCustomerActivityEntryPage", typeof(SaleCustomerActivityEntryPage));
            Routing.RegisterRoute("BusinessEntry", typeof(BusinessEntry));
            Routing.RegisterRoute("PromotionDetailPage", typeof(PromotionDetailPage));
            Routing.RegisterRoute("Promotion2DetailPage", typeof(Promotion2DetailPage));
            Routing.RegisterRoute("LicenseInfoPage", typeof(LicenseInfoPage));
            Routing.RegisterRoute("LicensePage", typeof(LicensePage));
            Routing.RegisterRoute("SaleCustomerDashboardDetailPage", typeof(SaleCustomerDashboardDetailPage));
            Routing.RegisterRoute("SupplierDashboardDetailPage", typeof(SupplierDashboardDetailPage));
            Routing.RegisterRoute("DemandDiscountDetailPage", typeof(DemandDiscountDetailPage));
            Routing.RegisterRoute("DemandAmountDetailPage", typeof(DemandAmountDetailPage));
            Routing.RegisterRoute("BirthdaySaleCustomerListPage", typeof(BirthdaySaleCustomerListPage));
            Routing.RegisterRoute("WarehouseTransferDetailPage", typeof(WarehouseTransferDetailPage));
            Routing.RegisterRoute("StockAdjustmentEntryPage", typeof(StockAdjustmentEntryPage));
            Routing.RegisterRoute("SaleCustomerDashboardPage", typeof(SaleCustomerDashboardPage));
            Routing.RegisterRoute("TaskInfoEntryPage", typeof(TaskInfoEntryPage));
            Routing.RegisterRoute("TaskInfoListAsDetailPage", typeof(TaskInfoListPage));
            Routing.RegisterRoute("PurchaseRequestEntryPage", typeof(PurchaseRequestEntryPage));
            Routing.RegisterRoute("StockBalanceDetailPage", typeof(StockBalanceDetailPage));
            Routing.RegisterRoute("ScanVoucherToDeliverPage", typeof(ScanVoucherToDeliverPage));
            Routing.RegisterRoute("StockLedgerDetailPage", typeof(StockLedgerDetailPage));
            Routing.RegisterRoute("ConsignLedgerDetailPage", typeof(ConsignLedgerDetailPage));
            Routing.RegisterRoute("DigitalPaymentPage", typeof(DigitalPaymentPage));
            Routing.RegisterRoute("TownshipDeliveryListPage", typeof(TownshipDeliveryListPage));
            Routing.RegisterRoute("SaleTargetDetailPage", typeof(SaleTargetDetailPage));
        }

        private async Task InitializeDataStoreAsync()
        {
            // AppId becomes null when no value is stored.
            Variables.AppId = await DataStore.GetDataAsync("AppId");

            string cloud_storage = await DataStore.GetDataAsync("CloudStorageUse");
            if (cloud_storage != null)
            {
                // bool.Parse accepts only "True"/"False" (case-insensitive) and throws on any
                // other stored text. The flag is left untouched when the key is missing.
                Variables.IsCloudStorageUse = bool.Parse(cloud_storage);
            }

            string av = await DataStore.GetDataAsync("AppVersion");
            // CurrentAppVersion is null when no version has been stored.
            Variables.CurrentAppVersion = av != null ? Functions.ConvertObj<Model.appVersion>(av) : null;

            // DependencyService.Get returns the platform implementation registered for
            // IAppVersion.
            VersionNo = DependencyService.Get<IAppVersion>().GetAppVersion();

            var routes = await DataManager.GetRouteByPermission();
            string localRoute = await DataStore.GetDataAsync("DefaultRoute");
            // When the stored default route is not among the permitted routes, FirstOrDefault
            // yields a null DefaultRoute rather than falling back to the first route. The first
            // route is used only when nothing is stored.
            if (routes.Count > 0)
            {
                if (localRoute != null)
                {
                    var sroute = JsonHelper.Deserialize<Route>(localRoute);
                    Variables.DefaultRoute = routes.FirstOrDefault(c => c.routeid == sroute.routeid);
                }
                else
                {
                    Variables.DefaultRoute = routes.First();
                }
            }
            else
            {
                // With no permitted routes, a placeholder with Guid.Empty and the name "None" is
                // used instead of null.
                Variables.DefaultRoute = new Models.Route { routeid = Guid.Empty, name = "None" };
            }

            // When no combined "PrinterSettings" record exists, one is built from the separate
            // older keys and saved, so the next startup takes the else branch.
            string printerSettingsData = await DataAccess.PrinterDataStore.GetDataAsync("PrinterSettings");
            if (printerSettingsData == null)
            {
                var printerSettingsObject = new PrinterSettings();

                string selectedbluetoothprinter = await DataAccess.PrinterDataStore.GetDataAsync("BluetoothPrinter");
                if (selectedbluetoothprinter != null)
                {
                    printerSettingsObject.selected_printer = Functions.ConvertObj<BDevice>(selectedbluetoothprinter);
                }

                string pagesize = await DataAccess.PrinterDataStore.GetDataAsync("BluetoothPaperWidth");
                // A missing or unparsable value leaves ps at the enum's default value, and its
                // description becomes the paper size.
                Enum.TryParse(pagesize, out BluetoothPaperSize ps);
                printerSettingsObject.paper_size = ps.GetDescription();

                string temp = await DataAccess.PrinterDataStore.GetDataAsync("CopyCount");
                int.TryParse(temp, out int copycount);
                // A failed parse yields 0, so a missing, non-numeric, zero or negative count falls
                // back to 1. For example, "3" gives 3 and "0" gives 1.
                printerSettingsObject.copy_count = copycount > 0 ? copycount : 1;

                // These four settings are fixed defaults and are not read from the older keys.
                printerSettingsObject.printer_command = "ESC/POS";
                printerSettingsObject.printer_type = "Bluetooth";
                printerSettingsObject.printing_service = "VALNOTEC Print Service";
                printerSettingsObject.invoice_footer_style = "None";

                Variables.PrinterSettings = Functions.CloneObj(printerSettingsObject);

                string data = JsonHelper.Serialize(Variables.PrinterSettings);

                // The record is saved under the same id that was read above.
                await DataAccess.PrinterDataStore.SaveAsync(new Models.PrinterDataStore { dataId = "PrinterSettings", data = data });
            }
            else
            {
                Variables.PrinterSettings = Functions.ConvertObj<PrinterSettings>(printerSettingsData);
            }

            // Variables.Branch is loaded here; InitializeUIDataByUser fetches the same branch
            // again on its own.
            Variables.Branch = await ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);

            string lastsrstatus = await DataStore.GetDataAsync("SignalrStatus");
            if (lastsrstatus != null)
            {
                // A stored connection status takes priority over the live SignalR state. It is
                // parsed with bool.Parse, so text other than True/False throws here as well.
                ImgSource = bool.Parse(lastsrstatus) ? "online.png" : "offline.png";
            }
            else
            {
                ImgSource = SignalrManager.srmanager.IsConnected ? "online.png" : "offline.png";
            }

            // System options are initialized last, after every Variables value above has been set.
            await Functions.InitializeSystemOption();
        }

        private async Task InitializeUIDataByUser()
        {
            Branch branch = await ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);
            // A null branch makes both parts empty, so the text is " - ". Branch name "Main" with
            // business "Shop" gives "Main - Shop".
            BranchBusinessName = $"{(branch?.branchname)} - {(branch?.bname)}";

            // The warehouse and account names are set only when the user has the matching default
            // id; otherwise they keep their earlier values, which are null at first. A lookup that
            // finds nothing sets the name to null.
            if (Variables.CurrentUser.default_warehouseid.HasValue)
            {
                Warehouse dfWarehouse = await ObjectDataManager.GetWarehouse((Guid)Variables.CurrentUser.default_warehouseid);
                WarehouseName = dfWarehouse?.name;
            }

            if (Variables.CurrentUser.default_accid.HasValue)
            {
                Account dfAccount = await ObjectDataManager.GetAccount((Guid)Variables.CurrentUser.default_accid);
                AccountName = dfAccount?.acc_name;
            }
        }
    }
}
