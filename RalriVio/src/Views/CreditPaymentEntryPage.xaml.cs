/*
 * Records a customer's cash receipt against outstanding sale vouchers, or an other transaction
 * when the Type query value is "t". Navigation sets CustomerId, CashReceiveId and Type;
 * OnAppearing then loads accounts and currencies once and chooses a path: a new other transaction,
 * a new receipt (online or offline, decided by a server connection check), or loading an existing
 * receipt by CashReceiveId. On the online new-receipt path, the customer's unused credit notes and
 * sale vouchers are fetched, and FilterData projects them into CreditVouchers by currency and by
 * the sign of the receive amount. OnSizeAllocated switches between a stacked phone layout and a
 * side-by-side tablet layout by resizing shared row and column definitions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.Resources;
using RalriVio.Helpers;
using APIAccess;
using Model;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    [QueryProperty(nameof(CashReceiveId), nameof(CashReceiveId))]
    [QueryProperty(nameof(Type), nameof(Type))]
    public partial class CreditPaymentEntryPage : ContentPage
    {
        private Label lblHreceivenow;
        /// <summary>
        /// Set only at the end of a successful OnAppearing, so later appearances skip reloading;
        /// after an exception it stays false and the next appearance tries again.
        /// </summary>
        private bool isInitialized;
        private bool isBusy;
        private bool IsTappedCreditnoteListRow;
        private bool IsTappedCashReceive;
        private bool IsOpenedSignaturePopup;
        private bool IsOpenedDicountPopup;
        private bool IsOpenedCreditNotePopup;
        private bool IsPrinting;
        /// <summary>
        /// True when the page is opened with CustomerId or with Type "t"; false when a
        /// CashReceiveId is given.
        /// </summary>
        private bool IsNewCreditPayment;
        private bool IsClickedCashReceiveBtn;
        /// <summary>
        /// Chooses the invtype in GetNewObj: "s" when true and "o" when false, unless Type is "t".
        /// </summary>
        private bool IsOnlineData;
        private decimal previousReceiveAmount;

        /// <summary>
        /// Column widths swapped by OnSizeAllocated: cold is star-sized on tablets and zero on
        /// phones, and voucold is the reverse.
        /// </summary>
        private readonly ColumnDefinition cold = new ColumnDefinition();
        private readonly ColumnDefinition voucold = new ColumnDefinition();

        /// <summary>
        /// The three mobile rows are Auto on phones and zero on tablets; rowd_date and plane_rowd
        /// are zero on phones and visible on tablets.
        /// </summary>
        private readonly RowDefinition rowd_date_mobile = new RowDefinition();
        private readonly RowDefinition rowd_amt_mobile = new RowDefinition();
        private readonly RowDefinition rowd_bal_mobile = new RowDefinition();
        private readonly RowDefinition rowd_date = new RowDefinition();
        private readonly RowDefinition plane_rowd = new RowDefinition();

        /// <summary>
        /// Rebuilt by FilterData each time it runs; the XAML list binds to this page property.
        /// </summary>
        public ObservableRangeCollection<CreditVoucher> CreditVouchers { get; set; }

        private string customerId;
        public string CustomerId
        {
            get { return customerId; }
            set
            {
                // Query values arrive URL-escaped, for example "a%20b" becomes "a b"; null becomes
                // an empty string, so the IsNullOrWhiteSpace checks in OnAppearing treat a missing
                // parameter as absent.
                customerId = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(CustomerId));
            }
        }

        private string cashReceiveId;
        public string CashReceiveId
        {
            get { return cashReceiveId; }
            set
            {
                cashReceiveId = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(CashReceiveId));
            }
        }

        private string type;
        public string Type
        {
            get { return type; }
            set
            {
                type = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(Type));
            }
        }

        private string decFormatBySelectedCurr;
        public string DecFormatBySelectedCurr
        {
            get { return decFormatBySelectedCurr; }
            set { decFormatBySelectedCurr = value; OnPropertyChanged(nameof(DecFormatBySelectedCurr)); }
        }

        private bool isVisibleTabletLabel;

        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        private bool isVisibleMobileLabel;

        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        /// <summary>
        /// Defaults to true, so Save is offered before any data is loaded.
        /// </summary>
        private bool isShowSave = true;
        public bool IsShowSave
        {
            get { return isShowSave; }
            set
            {
                isShowSave = value;
                OnPropertyChanged(nameof(IsShowSave));
            }
        }

        private bool isShowDelete;
        public bool IsShowDelete
        {
            get { return isShowDelete; }
            set
            {
                isShowDelete = value;
                OnPropertyChanged(nameof(IsShowDelete));
            }
        }

        private bool isshowPrint;
        public bool IsShowPrint
        {
            get { return isshowPrint; }
            set
            {
                isshowPrint = value;
                OnPropertyChanged(nameof(IsShowPrint));
            }
        }

        /// <summary>
        /// Defaults to true, unlike the Delete and Print flags, which start false.
        /// </summary>
        private bool isShowCreditNote = true;
        public bool IsShowCreditNote
        {
            get { return isShowCreditNote; }
            set
            {
                isShowCreditNote = value;
                OnPropertyChanged(nameof(IsShowCreditNote));
            }
        }

        private bool isShowListHeader;
        public bool IsShowListHeader
        {
            get { return isShowListHeader; }
            set
            {
                isShowListHeader = value;
                OnPropertyChanged(nameof(IsShowListHeader));
            }
        }

        /// <summary>
        /// FilterData sets this and CurrentBalance together to the sum of the listed vouchers'
        /// total_balance.
        /// </summary>
        private decimal totalBalance;
        public decimal TotalBalance
        {
            get { return totalBalance; }
            set
            {
                totalBalance = value;
                OnPropertyChanged(nameof(TotalBalance));
            }
        }

        private decimal currentDiscount;
        public decimal CurrentDiscount
        {
            get { return currentDiscount; }
            set
            {
                currentDiscount = value;
                OnPropertyChanged(nameof(CurrentDiscount));
            }
        }

        private decimal currentBalance;
        public decimal CurrentBalance
        {
            get { return currentBalance; }
            set
            {
                currentBalance = value;
                OnPropertyChanged(nameof(CurrentBalance));
            }
        }

        private SaleCashReceive saleCashReceive;
        public SaleCashReceive SaleCashReceive
        {
            get { return saleCashReceive; }
            set { saleCashReceive = value; OnPropertyChanged(nameof(SaleCashReceive)); }
        }

        private List<SaleVoucherSync> saleVouchers;
        public List<SaleVoucherSync> SaleVouchers
        {
            get { return saleVouchers; }
            set { saleVouchers = value; OnPropertyChanged(nameof(SaleVouchers)); }
        }

        private List<SaleVoucherCashReceive> saleVoucherCashReceiveList;
        public List<SaleVoucherCashReceive> SaleVoucherCashReceiveList
        {
            get { return saleVoucherCashReceiveList; }
            set { saleVoucherCashReceiveList = value; OnPropertyChanged(nameof(SaleVoucherCashReceiveList)); }
        }

        private List<Account> dataAccountList;
        public List<Account> DataAccountList
        {
            get { return dataAccountList; }
            set { dataAccountList = value; OnPropertyChanged(nameof(DataAccountList)); }
        }

        private List<Currency> dataCurrencyList;
        public List<Currency> DataCurrencyList
        {
            get { return dataCurrencyList; }
            set { dataCurrencyList = value; OnPropertyChanged(nameof(DataCurrencyList)); }
        }

        private List<CreditNote> creditNoteList;
        public List<CreditNote> CreditNoteList
        {
            get { return creditNoteList; }
            set { creditNoteList = value; OnPropertyChanged(nameof(CreditNoteList)); }
        }

        private Command secondaryToolbarCommand;
        public Command SecondaryToolbarCommand
        {
            get => secondaryToolbarCommand;
            set
            {
                secondaryToolbarCommand = value;
                OnPropertyChanged(nameof(SecondaryToolbarCommand));
            }
        }

        /// <summary>
        /// The lists are created up front so GetRequiredData and the loading methods can Clear and
        /// AddRange without null checks.
        /// </summary>
        public CreditPaymentEntryPage()
        {
            InitializeComponent();

            CreditVouchers = new ObservableRangeCollection<CreditVoucher>();
            SaleVoucherCashReceiveList = new List<SaleVoucherCashReceive>();
            DataAccountList = new List<Account>();
            DataCurrencyList = new List<Currency>();
            SaleVouchers = new List<SaleVoucherSync>();
            CreditNoteList = new List<CreditNote>();

            dpReceiveDate.Format = Model.variables._default_date_format;

            InitializeHeader();
            InitializeBody();

            // Only one of the two date layouts is visible: the editable picker when the user has
            // read permission for "allowToChangeDate", otherwise the read-only one.
            var allowChangeDate = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            slEditableDate.IsVisible = allowChangeDate;
            slReadOnlyDate.IsVisible = !allowChangeDate;

            // The toolbar's command parameter is passed through unchanged to InitializeCommand.
            SecondaryToolbarCommand = new Command(async (parameter) => await InitializeCommand(parameter));

            // The page is its own binding source, so XAML bindings follow the OnPropertyChanged
            // calls in the setters above.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing also fires when the user comes back from a page pushed on top of this
            // one; the guard keeps entered data from being reloaded.
            if (isInitialized) return;

            try
            {
                // The result decides both the online or offline path for a new receipt and whether
                // the voucher detail list is shown.
                bool isConnectedWithServer = await Functions.IsConnectedWithServer(null);

                // Users allowed foreign currency get the currency picker; everyone else sees only
                // the currency name.
                eCurrencyName.IsVisible = !Variables.CurrentUser.userLevel.allowforeigncurr;
                ppCurrency.IsVisible = Variables.CurrentUser.userLevel.allowforeigncurr;
                slDetailList.IsVisible = isConnectedWithServer;

                await GetRequiredData();

                // Other transactions always hide the detail list, even when the server is
                // reachable.
                if (!string.IsNullOrWhiteSpace(Type) && Type == "t")
                {
                    Title = AppResources.OtherTransaction;
                    IsNewCreditPayment = true;

                    slDetailList.IsVisible = false;

                    await DoOtherTransactionNewProcess();

                    SetupValidation();
                }
                else
                {
                    Title = AppResources.SaleCashReceipt;

                    // CustomerId and CashReceiveId are checked separately; if both are present,
                    // the new-receipt path runs first, then the existing receipt is loaded and
                    // IsNewCreditPayment ends up false.
                    if (!string.IsNullOrWhiteSpace(CustomerId))
                    {
                        IsNewCreditPayment = true;

                        if (isConnectedWithServer)
                        {
                            await DoOnlineNewProcess();
                        }
                        else
                        {
                            await DoOfflineNewProcess();
                        }


                        SetupValidation();
                    }

                    if (!string.IsNullOrWhiteSpace(CashReceiveId))
                    {
                        IsNewCreditPayment = false;

                        if (isConnectedWithServer)
                        {
                            await GetSaleCashReceiveOnlineData();
                        }
                        else
                        {
                            await GetSaleCashReceiveOfflineData();
                        }
                    }
                }



                isInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every size change, such as a rotation, and lays out the page again each time.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            await Task.Delay(50);

            // On phones slLeft and slRight are stacked in column 0, rows 0 and 1; on tablets they
            // sit side by side in row 0, columns 0 and 1.
            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);

                slLeft.Padding = 0;
                slRight.Padding = new Thickness(0, 10, 0, 0);

                cold.Width = 0;
                voucold.Width = new GridLength(1, GridUnitType.Star);

                rowd_date_mobile.Height = rowd_amt_mobile.Height = rowd_bal_mobile.Height = GridLength.Auto;
                rowd_date.Height = new GridLength(0);
                plane_rowd.Height = new GridLength(0);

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
                voucold.Width = 0;

                rowd_date_mobile.Height = rowd_amt_mobile.Height = rowd_bal_mobile.Height = 0;
                rowd_date.Height = GridLength.Auto;
                plane_rowd.Height = new GridLength(1, GridUnitType.Star);

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Builds an unsaved receipt in the default currency with a new Guid and a zero amount;
        /// curr_rate falls back to 1 when the currency lookup returns null.
        /// </summary>
        private async Task<SaleCashReceive> GetNewObj()
        {
            var dataCurrency = await ObjectDataManager.GetCurrency(Variables.DefaultCurrencyId);

            // Guid.Parse throws on text that is not a GUID, and that exception reaches the
            // caller's catch. The invtype and the ref-id request use the same expression, so they
            // match: an offline sale receipt gets "o", and one with Type "t" gets "t".
            var saleCashReceive = new SaleCashReceive()
            {
                branchid = Variables.CurrentUser.branchid,
                cash_receive_id = Guid.NewGuid(),
                currid = Variables.DefaultCurrencyId,
                currency = dataCurrency,
                curr_rate = dataCurrency?.rate ?? 1,
                customerid = string.IsNullOrWhiteSpace(CustomerId) ? Guid.Empty : Guid.Parse(CustomerId),
                sale_customer = !string.IsNullOrWhiteSpace(CustomerId) ? await ObjectDataManager.GetSaleCustomer(Guid.Parse(CustomerId)) : null,
                receive_date = DateTime.Now,
                receive_amount = decimal.Zero,
                remark = "",
                invtype = (Type == "t") ? "t" : (IsOnlineData) ? "s" : "o",
                cash_receive_ref_id = await DataAccess.SaleCashReceive.GetCashReceiveRefId((Type == "t") ? "t" : (IsOnlineData) ? "s" : "o")
            };

            return saleCashReceive;
        }

        /// <summary>
        /// Clears before refilling, so a repeated call does not duplicate accounts or currencies.
        /// </summary>
        private async Task GetRequiredData()
        {
            DataAccountList.Clear();

            var l_accounts = await DataManager.GetAccountsByBranchAndPermission();

            DataAccountList.AddRange(l_accounts);

            DataCurrencyList.Clear();

            var l_currencies = await DataManager.GetCurrencies();

            DataCurrencyList.AddRange(l_currencies);
        }

        /// <summary>
        /// When any step fails, the loading overlay is hidden before the error dialog opens, so the
        /// overlay does not stay on screen.
        /// </summary>
        private async Task DoOnlineNewProcess()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);

                // Set before GetData, because the new record's invtype and ref id are
                // derived from this flag.
                IsOnlineData = true;

                await GetData();

                await GetCreditNoteAndCreditVouchersByCustomer();

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the online path, this path does not fetch credit notes or vouchers, so the
        /// voucher list stays empty.
        /// </summary>
        private async Task DoOfflineNewProcess()
        {
            IsOnlineData = false; ;

            await GetData();

            UpdateUIVisible();
        }

        /// <summary>
        /// invtype is set to "t" on whatever receipt GetData leaves in SaleCashReceive, even though
        /// IsOnlineData is true.
        /// </summary>
        private async Task DoOtherTransactionNewProcess()
        {
            IsOnlineData = true;

            await GetData();

            SaleCashReceive.invtype = "t";

            UpdateUIVisible();
        }

        /// <summary>
        /// SaleCashReceive must already be assigned before this runs, because FilterData reads its
        /// currid and receive_amount. Both lookups are limited to the customer and the current
        /// user's branch; a null API result leaves the matching list empty.
        /// </summary>
        private async Task GetCreditNoteAndCreditVouchersByCustomer()
        {
            CreditNoteList.Clear();

            var l_dataCreditNote = await APIAccess.credit_note.GetByCustomerUnUsedByBranchAsync(Guid.Parse(CustomerId), Variables.CurrentUser.branchid);
            var l_creditNotes = l_dataCreditNote?.ToDerived<Model.credit_note, CreditNote>();

            if (l_creditNotes != null)
                CreditNoteList.AddRange(l_creditNotes);

            SaleVouchers.Clear();

            var l_saleV = await APIAccess.sale_voucher.GetCreditAndDebitVouchersOfCustomer(Guid.Parse(CustomerId), Variables.CurrentUser.branchid);
            var l_saleVouchers = l_saleV?.ToDerived<Model.sale_voucher, SaleVoucherSync>();

            if (l_saleVouchers != null)
            {
                // Only vouchers with invtype "s" or "b" are kept, ordered with the oldest invdate
                // first.
                SaleVouchers.AddRange(l_saleVouchers.Where(v => v.invtype == "s" || v.invtype == "b").OrderBy(d => d.invdate));
            }

            FilterData();
        }

        /// <summary>
        /// Rebuilds CreditVouchers from SaleVouchers. FindAll returns new lists, so SaleVouchers
        /// itself is never narrowed.
        /// </summary>
        private void FilterData()
        {
            CreditVouchers.Clear();

            var filteredCreditVouchers = SaleVouchers;

            // A null currid skips the currency filter, so vouchers in every currency are listed.
            if (SaleCashReceive.currid != null)
            {
                filteredCreditVouchers = filteredCreditVouchers.FindAll(v => v.currid == SaleCashReceive.currid);
            }

            // The sign of the receive amount picks the sign of the balances. With balances 100,
            // -20 and 0 and a receive of 50, the vouchers at 100 and 0 are kept; a negative
            // receive keeps -20 and 0. Zero-balance vouchers appear in both cases.
            if (IsNegative(SaleCashReceive.receive_amount))
            {
                filteredCreditVouchers = filteredCreditVouchers.FindAll(d => d.total_balance <= 0);
            }
            else
            {
                filteredCreditVouchers = filteredCreditVouchers.FindAll(d => d.total_balance >= 0);
            }

            // Each voucher becomes a selected "Sale" row whose current_balance starts at
            // total_balance with no discount. For old online data, the row is highlighted and its
            // earlier receive is looked up by voucherid, falling back to 0 when no entry matches.
            var creditVouchers = filteredCreditVouchers
                .Select(d => new CreditVoucher()
                {
                    voucherid = d.voucherid,
                    voucher_ref_id = d.voucher_ref_id,
                    invdate = d.invdate,
                    invtype = "Sale",
                    currid = d.currid,
                    curr_rate = d.curr_rate,
                    total_lineamount = d.total_lineamount,
                    total = d.total,
                    total_payment = d.total_payment,
                    total_balance = d.total_balance,
                    discount_amount = d.discount_amount,
                    current_receive = IsOldOnlineData() ? SaleVoucherCashReceiveList.Find(scr => scr.voucherid == d.voucherid)?.receive ?? 0 : 0, // for only online editing,
                    current_balance = d.total_balance,
                    current_discount = 0,
                    backgroundColor = IsOldOnlineData() ? Color.FromHex("#bff3a5") : Color.White,
                    isselectedrow = true                    
                });

            // The whole batch is added in one call, with the Add action given for the change
            // notification.
            CreditVouchers.AddRange(creditVouchers, NotifyCollectionChangedAction.Add);

            // The header is shown only when there are rows. Continuing the example above, the kept
            // balances 100 and 0 make TotalBalance and CurrentBalance both 100.
            IsShowListHeader = (CreditVouchers.Count) > 0;
            TotalBalance = CurrentBalance = CreditVouchers.Sum(cv => cv.total_balance);
        }
    }
}
