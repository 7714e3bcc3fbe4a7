/*
 * Code-behind for a purchase cash-payment entry page that builds a new payment for a supplier or
 * loads an existing one, depending on which route query values arrive. OnAppearing runs the setup
 * once: it loads accounts and currencies, then either creates a fresh PurchaseCashPaid (type "p",
 * "o" or "t") or fetches an existing record online or offline. For type "p" it also pulls the
 * supplier's credit vouchers, and FilterData turns them into display rows and totals.
 * OnSizeAllocated switches the layout between stacked phone rows and side-by-side tablet columns.
 * The page binds to itself, so its notifying properties drive the XAML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Controls;
using RalriVio.Helpers;
using Plugin.Messaging;
using APIAccess;
using Model;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("SupplierId", "SupplierId")]
    [QueryProperty("CashPaidId", "CashPaidId")]
    [QueryProperty("Type", "Type")]
    public partial class PurchasePaymentEntryPage : ContentPage
    {
        /// <summary>
        /// Set only after OnAppearing finishes without an exception, so returning to the page later
        /// does not reload data. A failed first load is retried on the next appearance.
        /// </summary>
        private bool isInitialized = false;

        private bool isBusy;

        private bool IsTappedCashReceive;

        private bool IsOpenedSignaturePopup;

        private bool IsOpenedDicountPopup;

        private bool IsPrinting;

        private bool IsNewCashPayment;

        private bool IsClickedCashReceiveBtn;

        /// <summary>
        /// On a phone, cold gets zero width and voucold takes the star width; on a tablet the two
        /// are swapped. The row definitions below are toggled the same way in OnSizeAllocated.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();

        private ColumnDefinition voucold = new ColumnDefinition();

        private RowDefinition rowd_date_mobile = new RowDefinition();

        private RowDefinition rowd_amt_mobile = new RowDefinition();

        private RowDefinition rowd_bal_mobile = new RowDefinition();

        private RowDefinition rowd_date = new RowDefinition();

        private RowDefinition plane_rowd = new RowDefinition();

        private string supplierId;

        private string cashPaidId;

        private string type;

        private string decFormatBySelectedCurr;

        private bool isVisibleTabletLabel;

        private bool isVisibleMobileLabel;

        private bool isShowSave = true;

        private bool isShowDelete = false;

        private bool isshowPrint = false;

        private bool isShowListHeader;

        private decimal totalBalance = 0m;

        private decimal currentDiscount;

        private decimal currentBalance;

        private PurchaseCashPaid purchaseCashPaid;

        private List<PurchaseVoucher> purchaseVouchers;

        private List<PurchaseVoucherCashReceive> purchaseVoucherCashReceiveList;

        private List<Account> dataAccountList;

        private List<Currency> dataCurrencyList;

        private Command secondaryToolbarCommand;

        /// <summary>
        /// The rows shown for the supplier's open vouchers. FilterData rebuilds this collection
        /// from PurchaseVouchers.
        /// </summary>
        public ObservableRangeCollection<CreditPurchaseVoucher> CreditPurchaseVouchers { get; set; }

        public string SupplierId
        {
            get { return supplierId; }
            // Route query values arrive URI-escaped and are unescaped here. A null value becomes
            // an empty string, so the IsNullOrWhiteSpace checks in OnAppearing treat a missing
            // value as absent.
            set { supplierId = value != null ? Uri.UnescapeDataString(value) : String.Empty; OnPropertyChanged("SupplierId"); }
        }

        public string CashPaidId
        {
            get { return cashPaidId; }
            set { cashPaidId = value != null ? Uri.UnescapeDataString(value) : String.Empty; OnPropertyChanged("CashPaidId"); }
        }

        public string Type
        {
            get { return type; }
            // OnAppearing and FilterData compare this with "p" (online payment with voucher list),
            // "o" (offline payment) or "t" (other transaction); GetNewObj also stores it as
            // invtype.
            set { type = value != null ? Uri.UnescapeDataString(value) : String.Empty; OnPropertyChanged("Type"); }
        }

        /// <summary>
        /// Need to change the decimal format for the selected currency in display
        /// </summary>
        public string DecFormatBySelectedCurr
        {
            get { return decFormatBySelectedCurr; }
            set
            {
                decFormatBySelectedCurr = value;
                OnPropertyChanged("DecFormatBySelectedCurr");
            }
        }

        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }

        public bool IsShowSave
        {
            get { return isShowSave; }
            set
            {
                isShowSave = value;
                OnPropertyChanged("IsShowSave");
            }
        }

        public bool IsShowDelete
        {
            get { return isShowDelete; }
            set
            {
                isShowDelete = value;
                OnPropertyChanged("IsShowDelete");
            }
        }

        public bool IsShowPrint
        {
            get { return isshowPrint; }
            set
            {
                isshowPrint = value;
                OnPropertyChanged("IsShowPrint");
            }
        }

        public bool IsShowListHeader
        {
            get { return isShowListHeader; }
            set
            {
                isShowListHeader = value;
                OnPropertyChanged("IsShowListHeader");
            }
        }

        public decimal TotalBalance
        {
            get { return totalBalance; }
            set
            {
                totalBalance = value;
                OnPropertyChanged("TotalBalance");
            }
        }

        public decimal CurrentDiscount
        {
            get { return currentDiscount; }
            set
            {
                currentDiscount = value;
                OnPropertyChanged("CurrentDiscount");
            }
        }

        public decimal CurrentBalance
        {
            get { return currentBalance; }
            set
            {
                currentBalance = value;
                OnPropertyChanged("CurrentBalance");
            }
        }

        public PurchaseCashPaid PurchaseCashPaid
        {
            get { return purchaseCashPaid; }
            set
            {
                purchaseCashPaid = value;
                OnPropertyChanged("PurchaseCashPaid");
            }
        }

        public List<PurchaseVoucher> PurchaseVouchers
        {
            get { return purchaseVouchers; }
            set
            {
                purchaseVouchers = value;
                OnPropertyChanged("PurchaseVouchers");
            }
        }

        public List<PurchaseVoucherCashReceive> PurchaseVoucherCashReceiveList
        {
            get { return purchaseVoucherCashReceiveList; }
            set
            {
                purchaseVoucherCashReceiveList = value;
                OnPropertyChanged("PurchaseVoucherCashReceiveList");
            }
        }

        public List<Account> DataAccountList
        {
            get { return dataAccountList; }
            set
            {
                dataAccountList = value;
                OnPropertyChanged("DataAccountList");
            }
        }

        public List<Currency> DataCurrencyList
        {
            get { return dataCurrencyList; }
            set
            {
                dataCurrencyList = value;
                OnPropertyChanged("DataCurrencyList");
            }
        }

        public Command SecondaryToolbarCommand
        {
            get { return secondaryToolbarCommand; }
            set { secondaryToolbarCommand = value; OnPropertyChanged("SecondaryToolbarCommand"); }
        }
    
        /// <summary>
        /// Creates every list before InitializeHeader and InitializeBody run, so none of them is
        /// null when it is first used. BindingContext is set last so the XAML binds to this page's
        /// properties.
        /// </summary>
        public PurchasePaymentEntryPage()
        {
            InitializeComponent();

            CreditPurchaseVouchers = new ObservableRangeCollection<CreditPurchaseVoucher>();
            PurchaseVoucherCashReceiveList = new List<PurchaseVoucherCashReceive>();
            DataAccountList = new List<Account>();
            DataCurrencyList = new List<Currency>();
            PurchaseVouchers = new List<PurchaseVoucher>();
            dpReceiveDate.Format = variables._default_date_format;
            InitializeHeader();
            InitializeBody();

            // With read permission on "allowToChangeDate", the user sees the editable date picker;
            // without it, only the read-only date is shown.
            var hasEditRights = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);

            slEditableDate.IsVisible = hasEditRights;
            slReadOnlyDate.IsVisible = !hasEditRights;

            // Toolbar parameters are passed on to InitializeCommand, which is awaited inside the
            // command's async lambda.
            SecondaryToolbarCommand = new Command(async (parameter) => await InitializeCommand(parameter));
            BindingContext = this;
        }

        #region Life Cycle Methods
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (isInitialized) return;

            try
            {

                Title = AppResources.CashPayment;

                // A user who is allowed foreign currencies gets the currency picker; any other
                // user sees only the currency name as read-only text.
                eCurrencyName.IsVisible = !Variables.CurrentUser.userLevel.allowforeigncurr;
                ppCurrency.IsVisible = Variables.CurrentUser.userLevel.allowforeigncurr;
                // The voucher detail list appears only on the online payment path, the only path
                // that loads credit vouchers.
                slDetailList.IsVisible = Type == "p";
                // Accounts and currencies are loaded before validation is set up and before any
                // payment object is built.
                await GetRequiredData();
                SetupValidation();

                // A supplier id means a new payment. If a cash-paid id is also present, the block
                // below runs afterwards and sets IsNewCashPayment to false.
                if (!String.IsNullOrWhiteSpace(SupplierId))
                {
                    IsNewCashPayment = true;

                    if (Type == "p")
                        await DoOnlineNewProcess();
                    else if (Type == "o")
                        await DoOfflineNewProcess();
                    else if (Type == "t")
                    {
                        Title = AppResources.OtherTransaction;
                        await DoOtherTransactionNewProcess();
                    }
                }

                if (!String.IsNullOrWhiteSpace(CashPaidId))
                {
                    IsNewCashPayment = false;

                    // An existing payment is read from the server when it can be reached;
                    // otherwise it is read from offline storage.
                    if (await Functions.IsConnectedWithServer())
                    {
                        await GetPurchaseCashPaidOnlineData();
                    }
                    else
                    {
                        await GetPurchaseCashPaidOfflineData();
                    }
                }

                isInitialized = true;
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is reported here, and isInitialized stays false.
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            /*  I need to put a delay in the UI refresh because there seems to be a colision 
             *  of threads and occasionally the setting of the ("plane_rowd") and his brothers is ignored
             */
            await Task.Delay(50);
            // On a phone, slLeft and slRight are stacked in rows 0 and 1 of column 0, and the
            // mobile-only date, amount and balance rows are sized to their content. On a tablet,
            // the two panels sit in columns 0 and 1 of row 0, and the tablet-only rows take the
            // space instead.
            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
                slLeft.Padding = new Thickness(0, 0, 0, 0);
                slRight.Padding = new Thickness(0, 10, 0, 0);
                cold.Width = new GridLength(0, GridUnitType.Absolute);
                voucold.Width = new GridLength(1, GridUnitType.Star);
                rowd_date_mobile.Height = rowd_amt_mobile.Height = rowd_bal_mobile.Height = GridLength.Auto;
                rowd_date.Height = new GridLength(0, GridUnitType.Absolute);
                plane_rowd.Height = new GridLength(0, GridUnitType.Absolute);
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);
                cold.Width = new GridLength(1, GridUnitType.Star);
                voucold.Width = new GridLength(0, GridUnitType.Absolute);
                rowd_date_mobile.Height = rowd_amt_mobile.Height = rowd_bal_mobile.Height = new GridLength(0, GridUnitType.Absolute);
                rowd_date.Height = GridLength.Auto;
                plane_rowd.Height = new GridLength(1, GridUnitType.Star);
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }
        #endregion

        /// <summary>
        /// Builds a new payment in the default currency with a zero amount and the current time. If
        /// that currency is not found, the rate falls back to 1.
        /// </summary>
        private async Task<PurchaseCashPaid> GetNewObj()
        {
            var curr = await ObjectDataManager.GetCurrency(Variables.DefaultCurrencyId);
            var purchase_cash_paid = new PurchaseCashPaid()
            {
                branchid = Variables.CurrentUser.branchid,
                cash_paid_id = Guid.NewGuid(),
                currid = Variables.DefaultCurrencyId,
                currency = curr,
                curr_rate = curr?.rate ?? 1,
                supplierid = Guid.Parse(SupplierId),
                supplier = SupplierId != null ? await ObjectDataManager.GetPurchaseSupplier(Guid.Parse(SupplierId)) : null,
                paid_date = DateTime.Now,
                paid_amount = 0,
                remark = "",
                invtype = Type
            };
            // The reference id depends on invtype, so it is fetched only after Type has been
            // copied into the object.
            purchase_cash_paid.cash_paid_ref_id = await DataAccess.PurchaseCashPaid.GetCashPaidRefId(purchase_cash_paid.invtype);

            return purchase_cash_paid;
        }

        /// <summary>
        /// Retrieving the accounts and currencies required for the cash payment page.
        /// </summary>
        /// <returns></returns>
        private async Task GetRequiredData()
        {
            // The lists are cleared and refilled in place, so the same list instances remain and
            // their property setters are not raised again.
            DataAccountList.Clear();
            var filter_accounts = await DataManager.GetAccountsByBranchAndPermission();
            DataAccountList.AddRange(filter_accounts);

            DataCurrencyList.Clear();
            var currencies = await DataManager.GetCurrencies();
            DataCurrencyList.AddRange(currencies);
        }

        /// <summary>
        /// Perform online new cash paid process.
        /// </summary>
        private async Task DoOnlineNewProcess()
        {
            // The loading overlay is hidden on both the success path and the error path. Errors
            // are shown here and not rethrown, so OnAppearing still marks the page initialized.
            try
            {
                await Controls.AlertDialog.ShowLoading(AppResources.Loading);

                // GenerateNewObject must run before GetCreditVouchersBySupplier, because
                // FilterData reads PurchaseCashPaid.currid.
                await GenerateNewObject();
                await GetCreditVouchersBySupplier();
                await Controls.AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.HideLoading();
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Perform No internet connection new cash paid process.
        /// </summary>
        private async Task DoOfflineNewProcess()
        {
            // The offline and other-transaction paths build the payment but load no vouchers; they
            // call UpdateUIVisible instead of FilterData.
            await GenerateNewObject();
            UpdateUIVisible();
        }

        /// <summary>
        /// Perform other transaction new process.
        /// </summary>
        private async Task DoOtherTransactionNewProcess()
        {
            await GenerateNewObject();
            UpdateUIVisible();
        }

        /// <summary>
        /// Retrieving credit vouchers of supplier for this cash paid process.
        /// </summary>
        private async Task GetCreditVouchersBySupplier()
        {
            // SupplierId must hold a parseable Guid here. The list is cleared first, so a null
            // server result leaves it empty.
            PurchaseVouchers.Clear();
            var data = await APIAccess.purchase_voucher.GetCreditVouchersOfSupplier(Guid.Parse(SupplierId), Variables.CurrentUser.branchid);
            var voucher_list = data?.ToDerived<Model.purchase_voucher, PurchaseVoucher>();
            if (voucher_list != null)
            {
                // Only vouchers with invtype "p" or "b" are kept, sorted with the oldest invdate
                // first.
                PurchaseVouchers.AddRange(voucher_list.Where(v => v.invtype == "p" || v.invtype == "b").OrderBy(d => d.invdate));
            }
            // FilterData runs even when no vouchers came back, so the shown rows and totals are
            // reset to empty and zero.
            FilterData();
        }

        /// <summary>
        /// Applying filters for loaded credit purchase vouchers.
        /// </summary>
        private void FilterData()
        {
            CreditPurchaseVouchers.Clear();

            // This starts as the PurchaseVouchers list itself, but FindAll returns a new list, so
            // the filters below never change PurchaseVouchers.
            var filtered_sales_inv_list = PurchaseVouchers;

            // Filter by the selected currency when it is set
            if (PurchaseCashPaid.currid != null)
                filtered_sales_inv_list = filtered_sales_inv_list.FindAll(v => v.currid == PurchaseCashPaid.currid);

            // Vouchers with a negative balance are dropped, while those with a zero balance stay.
            // For example, balances of 120.50, 0 and -10 leave two rows.
            filtered_sales_inv_list = filtered_sales_inv_list.FindAll(d => d.total_balance >= 0);

            // Prepare list of all credit purchase vouchers
            var credit_sales_inv_list = filtered_sales_inv_list.Select(d => new CreditPurchaseVoucher
            {
                voucherid = d.voucherid,
                voucher_ref_id = d.voucher_ref_id,
                invdate = d.invdate,
                invtype = d.invtype,
                currid = d.currid,
                curr_rate = d.curr_rate,
                total_lineamount = d.total_lineamount,
                total = PurchaseManager.CalculateTotal(d),
                total_payment = d.total_payment,
                total_balance = d.total_balance,
                discount_amount = d.discount_amount,
                current_paid = IsOldOnlineData() ? PurchaseVoucherCashReceiveList.Find(scr => scr.voucherid == d.voucherid)?.receive ?? 0.00m : 0.00m,
                current_balance = d.total_balance,
                current_discount = 0.00m,
                backgroundColor = IsOldOnlineData() ? Color.FromHex("#bff3a5") : Color.White,
                isselectedrow = true
            });

            // The collection was cleared above, so after this call it holds exactly the filtered
            // rows.
            CreditPurchaseVouchers.AddRange(credit_sales_inv_list, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            // Calculating values

            IsShowListHeader = CreditPurchaseVouchers.Count > 0;
            // Both totals start as the same sum of row balances. Using the example above (120.50,
            // 0 and -10 in the selected currency), TotalBalance and CurrentBalance both become
            // 120.50.
            TotalBalance = CurrentBalance = CreditPurchaseVouchers.Sum(cv => cv.total_balance);
        }
    }
}
