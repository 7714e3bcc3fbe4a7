/*
 * Runs a data sync inside a popup. When the popup appears, it reads each category of unsynced
 * local records through DataAccess, shows how many there are, and resets the status of the listed
 * sync rows. It then pushes each non-empty category to the server in a fixed order and finally
 * loads the latest data from the server. The lists and count strings raise OnPropertyChanged, and
 * the page is its own BindingContext, so the XAML follows them as they change. IsSyncing is the
 * shared flag that swallows the hardware back button, stops a second run when the popup reappears
 * and makes closing ask for confirmation.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataSyncPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService.
        /// </summary>
        private IAudioPlayerService AudioPlayer;
        /// <summary>
        /// Each list notifies only when the whole list is replaced, so the loaders assign new lists
        /// rather than adding to existing ones.
        /// </summary>
        public List<SaleCustomerSync> Customers { get { return saleCustomers; } set { saleCustomers = value; OnPropertyChanged(); } }
        public List<SaleVoucherSync> SaleVouchers { get { return salevouchers; } set { salevouchers = value; OnPropertyChanged(); } }
        public List<PurchaseVoucher> PurchaseVouchers { get { return purchasevouchers; } set { purchasevouchers = value; OnPropertyChanged(); } }
        public List<SaleVoucherSync> ErrorSaleVouchers { get { return errorSalevouchers; } set { errorSalevouchers = value; OnPropertyChanged(); } }
        public List<PurchaseVoucher> ErrorPurchaseVouchers { get { return errorPurchasevouchers; } set { errorPurchasevouchers = value; OnPropertyChanged(); } }
        public List<SaleCashReceive> CreditPayments { get { return creditPayments; } set { creditPayments = value; OnPropertyChanged(); } }
        public List<Warranty> Warranties { get { return warranties; } set { warranties = value; OnPropertyChanged(); } }
        public List<WarrantyDetail> WarrantyDetails { get { return warrantyDetails; } set { warrantyDetails = value; OnPropertyChanged(); } }
        public List<AccountTransfer> AccountTransfers { get { return accountTransfers; } set { accountTransfers = value; OnPropertyChanged(); } }
        public List<Expense> Expenses { get { return expenses; } set { expenses = value; OnPropertyChanged(); } }
        public List<StockAdjustment> StockAdjustments { get { return stockAdjustments; } set { stockAdjustments = value; OnPropertyChanged(); } }
        public List<TaskInfo> TaskInfos { get { return taskInfos; } set { taskInfos = value; OnPropertyChanged(); } }
        public List<PurchaseRequest> PurchaseRequests { get { return purchaseRequests; } set { purchaseRequests = value; OnPropertyChanged(); } }
        public List<UserTblLocationSync> UserTblLocations { get { return userTblLocations; } set { userTblLocations = value; OnPropertyChanged(); } }
        /// <summary>
        /// True from the start of SyncData until it finishes; read by OnBackButtonPressed,
        /// OnAppearing and ConfirmNavigation.
        /// </summary>
        public bool IsSyncing { get { return isSyncing; } set { isSyncing = value; OnPropertyChanged(); } }
        public bool CanBack { get { return canBack; } set { canBack = value; OnPropertyChanged(); } }
        /// <summary>
        /// Count strings hold Count.ToString() of the matching list, set in GetRequiredData; for
        /// example, three unsynced sale vouchers give SvouCount "3".
        /// </summary>
        public string CusCount { get { return cusCount; } set { cusCount = value; OnPropertyChanged(); } }
        public string SvouCount { get { return voucount; } set { voucount = value; OnPropertyChanged(); } }
        public string PvouCount { get { return pvoucount; } set { pvoucount = value; OnPropertyChanged(); } }
        public string CvouCount { get { return cvoucount; } set { cvoucount = value; OnPropertyChanged(); } }
        public string WdCount { get { return wdcount; } set { wdcount = value; OnPropertyChanged(); } }
        public string AccTransCount { get { return acctranscount; } set { acctranscount = value; OnPropertyChanged(); } }
        public string ExpCount { get { return expcount; } set { expcount = value; OnPropertyChanged(); } }
        public string AdjCount { get { return adjCount; } set { adjCount = value; OnPropertyChanged(); } }
        public string TaskInfoCount { get { return taskInfoCount; } set { taskInfoCount = value; OnPropertyChanged(); } }
        public string PurchaseRequestCount { get { return purchaseRequestCount; } set { purchaseRequestCount = value; OnPropertyChanged(); } }

        public DataSyncPage()
        {
            InitializeComponent();

            // Lists start empty rather than null, so on first appearance SetTextAndDisableSyncBtn
            // shows the Synchronizing caption, and the Count checks in SyncData have a list to
            // read.
            Customers = new List<SaleCustomerSync>();
            SaleVouchers = new List<SaleVoucherSync>();
            ErrorSaleVouchers = new List<SaleVoucherSync>();
            ErrorPurchaseVouchers = new List<PurchaseVoucher>();
            CreditPayments = new List<SaleCashReceive>();
            Warranties = new List<Warranty>();
            WarrantyDetails = new List<WarrantyDetail>();
            AccountTransfers = new List<AccountTransfer>();
            Expenses = new List<Expense>();
            StockAdjustments = new List<StockAdjustment>();
            UserTblLocations = new List<UserTblLocationSync>();
            TaskInfos = new List<TaskInfo>();
            PurchaseRequests = new List<PurchaseRequest>();
            AudioPlayer = DependencyService.Get<IAudioPlayerService>();
            // The page binds to itself, so XAML bindings resolve directly against the properties
            // above.
            BindingContext = this;
        }

        /// <summary>
        /// Returning true consumes the back press, keeping the popup open while a sync is running;
        /// otherwise the default behaviour applies.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsSyncing)
            {
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Because this is async void, the IsSyncing guard is what keeps a reappearing popup from
        /// starting a second run alongside the first.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (IsSyncing)
            {
                return;
            }

            await Task.Delay(50);
            SetTextAndDisableSyncBtn();
            await GetRequiredData();
            // Clears the sync counts and resets every listed row's Status to the enum default
            // before the run, so the results of an earlier run are not shown.
            fOptions.SyncCount = fUser.SyncCount = fItem.SyncCount
            = fSalePerson.SyncCount = fBranch.SyncCount = "";
            fCustomer.Status = fVoucher.Status = fPurchaseVoucher.Status = fWarranty.Status = fAccountTransfer.Status
               = fExpense.Status = fStockAdjustment.Status = fTaskInfo.Status = fPurchaseRequest.Status = fUserLocation.Status
               = fUser.Status = fUserLevel.Status = fAccount.Status = fBranch.Status = fRoute.Status = fCity.Status
               = fTownshipDelivery.Status = fCurrency.Status = fSalePerson.Status = fSupplier.Status = fItem.Status
               = fItemMultiBarcode.Status = fPriceLevel.Status = fDemandDiscount.Status = fDemandAmount.Status
               = fDiscountOnPayment.Status = fFixedDiscount.Status = fPromotion.Status = fPromotion2.Status = fOptions.Status
               = fTags.Status = fWarehouse.Status = fOptionVaue.Status = fOffDay.Status = default(Status);
            // base.OnAppearing is reached only after the whole sync has been awaited.
            await SyncData();
            base.OnAppearing();
        }

        /// <summary>
        /// Each category is awaited before the next starts, so uploads never overlap. Categories
        /// whose unsynced list is empty are skipped, while LoadLatestDataFromServer runs even when
        /// nothing local was found.
        /// </summary>
        private async Task SyncData()
        {
            IsSyncing = true;
            if (Customers.Count > 0) await StartSyncCustomer();
            if (SaleVouchers.Count > 0) await StartSync();
            if (Warranties.Count > 0) await StartSyncWarranty();
            if (TaskInfos.Count > 0) await StartSyncTaskInfo();
            if (PurchaseRequests.Count > 0) await StartSyncPurchaseRequest();
            if (PurchaseVouchers.Count > 0) await StartSyncForPurchaseVoucher();
            if (CreditPayments.Count > 0) await StartSyncForCreditPayment();
            if (AccountTransfers.Count > 0) await StartSyncForAccountTransfer();
            if (Expenses.Count > 0) await StartSyncForExpense();
            if (StockAdjustments.Count > 0) await StartSyncForOtherIncome();
            await LoadLatestDataFromServer();


            // Clearing the flag before re-enabling the button means a close tapped afterwards
            // skips the confirmation dialog.
            IsSyncing = false;
            SetTextAndEnableSyncBtn();

        }

        /// <summary>
        /// Guards against a second tap while the confirmation dialog from the first tap is still
        /// open.
        /// </summary>
        private bool IsBackTapped = false;
        private async void Back_Tapped(object sender, EventArgs e)
        {
            if (IsBackTapped)
            {
                return;
            }
            IsBackTapped = true;

            // Pops only when ConfirmNavigation agrees; the flag is cleared afterwards in either
            // case, so later taps work again.
            if (await ConfirmNavigation())
            {
                await PopupNavigation.Instance.PopAsync();
            }

            IsBackTapped = false;
        }

        /// <summary>
        /// Each category is read and its count string is set straight after. If any read throws,
        /// the remaining reads are skipped, the lists read before the failure keep their new
        /// values, and the rest keep their previous ones; the error message is shown instead.
        /// </summary>
        private async Task GetRequiredData()
        {
            try
            {
                SaleVouchers = await DataAccess.SaleVoucher.GetUnsync();
                SvouCount = SaleVouchers.Count.ToString();

                PurchaseVouchers = await DataAccess.PurchaseVoucher.GetUnsync();
                PvouCount = PurchaseVouchers.Count.ToString();

                CreditPayments = await DataAccess.SaleCashReceive.GetUnsync();
                CvouCount = CreditPayments.Count.ToString();

                Customers = await DataAccess.SaleCustomer.GetUnsync();
                CusCount = Customers.Count.ToString();

                Warranties = await DataAccess.Warranty.GetUnsync();
                // WarrantyDetails are loaded, but WdCount counts only the Warranty records.
                WarrantyDetails = await DataAccess.WarrantyDetail.GetUnsync();
                WdCount = Warranties.Count.ToString();

                Expenses = await DataAccess.Expense.GetUnsync();
                ExpCount = Expenses.Count.ToString();

                StockAdjustments = await DataAccess.StockAdjustment.GetUnsync();
                AdjCount = StockAdjustments.Count.ToString();

                TaskInfos = await DataAccess.TaskInfo.GetUnsync();
                TaskInfoCount = TaskInfos.Count.ToString();

                PurchaseRequests = await DataAccess.PurchaseRequest.GetUnsync();
                PurchaseRequestCount = PurchaseRequests.Count.ToString();

                AccountTransfers = await DataAccess.AccountTransfer.GetUnsync();
                AccTransCount = AccountTransfers.Count.ToString();

                // No count string is kept for user locations.
                UserTblLocations = await DataAccess.UserTblLocation.GetUnsync();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Shows Loading if either list is null and Synchronizing otherwise; the button is disabled
        /// in both cases.
        /// </summary>
        private void SetTextAndDisableSyncBtn()
        {
            if (SaleVouchers == null || Customers == null)
                btnClose.Text = AppResources.Loading + "...";
            else
                btnClose.Text = AppResources.Synchronizing + "...";
            btnClose.IsEnabled = false;
        }
        private void SetTextAndEnableSyncBtn()
        {
            // The button is re-enabled only when both lists are non-null; otherwise it stays
            // disabled with its progress caption.
            if (SaleVouchers != null && Customers != null)
            {
                btnClose.Text = AppResources.Close;
                btnClose.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true at once when no sync is running. During a sync, it asks the user and
        /// returns false if they decline.
        /// </summary>
        public async Task<bool> ConfirmNavigation()
        {
            if (IsSyncing)
            {
                if (!await AlertDialog.ShowConfirmationDialog("Data sync will be cancelled. Are you sure want to exist ?"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike Back_Tapped, this handler has no re-entry flag; the disabled button state during
        /// a sync is what limits repeated presses.
        /// </summary>
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            if (await ConfirmNavigation())
            {
                await PopupNavigation.Instance.PopAsync();
            }
        }


        /// <summary>
        /// Logs out only if UserManager.CheckLogoutPermisson passes. The "//" prefix makes Shell
        /// treat LoginPage as an absolute route, replacing the current navigation stack.
        /// </summary>
        public async Task Logout()
        {
            if (await UserManager.CheckLogoutPermisson())
            {
                await Functions.Logout();
                await Shell.Current.GoToAsync("//LoginPage");
            }
        }

        /// <summary>
        /// Backing fields for the bindable properties above; they are read and written only through
        /// those properties in this code.
        /// </summary>
        private bool isSyncing;
        private bool canBack = false;
        private bool IsFail;
        private bool IsDataDamage;
        private List<SaleVoucherSync> salevouchers;
        private List<PurchaseVoucher> purchasevouchers;
        private List<SaleVoucherSync> errorSalevouchers;
        private List<PurchaseVoucher> errorPurchasevouchers;
        private List<SaleCashReceive> creditPayments;
        private List<SaleCustomerSync> saleCustomers;
        private List<Warranty> warranties;
        private List<WarrantyDetail> warrantyDetails;
        private List<AccountTransfer> accountTransfers;
        private List<Expense> expenses;
        private List<StockAdjustment> stockAdjustments;
        private List<TaskInfo> taskInfos;
        private List<PurchaseRequest> purchaseRequests;
        private List<UserTblLocationSync> userTblLocations;
        private string cusCount;
        private string voucount;
        private string pvoucount;
        private string cvoucount;
        private string wdcount;
        private string acctranscount;
        private string expcount;
        private string adjCount;
        private string taskInfoCount;
        private string purchaseRequestCount;
    }
}
