/*
 * Drives a Xamarin.Forms page for entering or viewing one expense, other-income or payment record,
 * with the kind chosen by the Type query value ("ex", "oi" or "pd"). Shell fills the ExpenseId,
 * VoucherId and Type query properties. On first appearance, OnAppearing loads the lookup lists in
 * GetRequiredData, then either builds a fresh Expense in GetNewObj or loads a stored one in
 * GetData. When a voucher id is given, it links the purchase voucher and switches to that
 * voucher's currency. The page is its own BindingContext, so each property setter raises change
 * notifications for the XAML. The save, delete and lock handlers share the isBusy flag, so a tap
 * is ignored while another action is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(ExpenseId), nameof(ExpenseId))]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [QueryProperty(nameof(Type), nameof(Type))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseEntryPage : ContentPage
    {
        AttachFrame attachFrame;

        /// <summary>
        /// IsInitialized is set only at the end of a successful OnAppearing, so later appearances
        /// skip reloading and do not overwrite values already on screen.
        /// </summary>
        bool IsAttachmentDataChange, IsTappedOptionPopup, IsInitialized;

        /// <summary>
        /// Shared guard for Save, Delete, Lock and UnLock. Each handler sets it before awaiting and
        /// clears it in finally, so a thrown exception does not leave the buttons ignored.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Built as "attach_" plus the expense id plus ".jpeg" for both new and loaded expenses.
        /// GetData uses it to look for a locally stored attachment.
        /// </summary>
        string OldAttachmentFileName;
        string PendingDeleteUrl;

        /// <summary>
        /// Holds every subgroup. DataExpenseSubGroupList below is the subset for SelectedGroup,
        /// which FilterExpenseSubGroup rebuilds in place.
        /// </summary>
        public List<ExpenseSubGroup> AllDataExpenseSubGroupList { get; set; }
        public List<ExpenseSubGroup> DataExpenseSubGroupList { get; set; }
        public List<ExpenseGroup> DataExpenseGroupList { get; set; }
        public List<OptionValue> DataOptionValueList { get; set; }
        public List<Currency> DataCurrencyList { get; set; }
        public List<Account> DataAccountList { get; set; }
        public List<Route> DataRouteList { get; set; }
        public Command BackCommand { get; private set; }

        string expenseId;
        public string ExpenseId
        {
            get => expenseId;
            set
            {
                // Null becomes empty, so OnAppearing's IsNullOrWhiteSpace check treats a missing
                // id as a request for a new record.
                expenseId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(ExpenseId));
            }
        }

        string voucherId;
        public string VoucherId
        {
            get => voucherId;
            set
            {
                // An empty value means no voucher is linked. A non-empty value must parse as a
                // Guid in OnAppearing, otherwise the catch there shows the parse error.
                voucherId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(VoucherId));
            }
        }

        string type;
        public string Type
        {
            get => type;
            set
            {
                // Only "ex", "oi" and "pd" change the title, group filter and journal type; any
                // other value leaves those at their defaults.
                type = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(Type));
            }
        }

        PurchaseVoucher purchaseVoucher;
        public PurchaseVoucher PurchaseVoucher
        {
            get => purchaseVoucher;
            set
            {
                purchaseVoucher = value;
                OnPropertyChanged(nameof(PurchaseVoucher));
            }
        }

        Expense expense;
        public Expense Expense
        {
            get => expense;
            set
            {
                expense = value;
                // Reads route from the new value, so the setter expects a non-null Expense.
                // IsShowRoute follows whether a route object is attached, not just a route id.
                IsShowRoute = expense.route != null;
                OnPropertyChanged(nameof(Expense));
            }
        }

        ExpenseGroup selectedGroup;
        public ExpenseGroup SelectedGroup
        {
            get
            {
                return this.selectedGroup;
            }
            set
            {
                this.selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
            }
        }

        ImageSource imgSource;
        public ImageSource ImgSource
        {
            get => imgSource;
            set
            {
                imgSource = value;
                OnPropertyChanged(nameof(ImgSource));
            }
        }

        bool isShowDelete;
        public bool IsShowDelete
        {
            set
            {
                isShowDelete = value;
                OnPropertyChanged(nameof(IsShowDelete));
            }
            get
            {
                return isShowDelete;
            }
        }

        bool isShowSave;
        public bool IsShowSave
        {
            set
            {
                this.isShowSave = value;
                OnPropertyChanged(nameof(this.IsShowSave));
            }
            get
            {
                return this.isShowSave;
            }
        }

        private bool isShowLock;
        public bool IsShowLock
        {
            set { this.isShowLock = value; this.OnPropertyChanged(nameof(this.IsShowLock)); }
            get
            {
                return this.isShowLock;
            }
        }

        private bool isShowUnLock;
        public bool IsShowUnLock
        {
            set { this.isShowUnLock = value; this.OnPropertyChanged(nameof(this.IsShowUnLock)); }
            get
            {
                return this.isShowUnLock;
            }
        }

        private bool isShowRoute;
        public bool IsShowRoute
        {
            set { this.isShowRoute = value; this.OnPropertyChanged(nameof(this.IsShowRoute)); }
            get => this.isShowRoute;
        }

        /// <summary>
        /// Format string from Functions.GetDecFormat for the current currid. It is refreshed on the
        /// new-record path, in GetData and in DoRequirementsAfterCurrencyChange.
        /// </summary>
        string decFormatBySelectedCurr;
        public string DecFormatBySelectedCurr
        {
            get => decFormatBySelectedCurr;
            set
            {
                decFormatBySelectedCurr = value;
                OnPropertyChanged(nameof(DecFormatBySelectedCurr));
            }
        }

        public ExpenseEntryPage()
        {
            InitializeComponent();

            AllDataExpenseSubGroupList = new List<ExpenseSubGroup>();
            DataExpenseSubGroupList = new List<ExpenseSubGroup>();
            DataExpenseGroupList = new List<ExpenseGroup>();
            DataOptionValueList = new List<OptionValue>();
            DataCurrencyList = new List<Currency>();
            DataAccountList = new List<Account>();
            DataRouteList = new List<Route>();

            // The command wraps the async back flow so the toolbar back button and the hardware
            // back button share the same save confirmation.
            this.BackCommand = new Command(async x => await this.ExecuteBackCommand());

            // Save is visible only when the user holds Add permission on the expense/income
            // command.
            IsShowSave = Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Add);

            // The attachment layout is built only when cloud storage is in use and the option
            // value equals "Cloud".
            if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
            {
                InitializeAttachmentLayout();
            }

            // Set last, so the bindings see the lists and the command already created above.
            this.BindingContext = this;
        }

        private async Task ExecuteBackCommand()
        {
            // ConfirmExpenseSave returning false cancels leaving the page.
            if (!await this.ConfirmExpenseSave())
                return;

            Functions.RemovePageFromNavigationStack(typeof(ExpenseEntryPage));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (IsInitialized)
            {
                return;
            }

            try
            {
                // The validation rules are lambdas that read Expense when they run, so they can be
                // registered before Expense is assigned.
                SetupValidation();

                await GetRequiredData();

                // Users without foreign-currency rights see a read-only currency name; all other
                // users get the currency picker instead.
                eCurrencyName.IsVisible = !Variables.CurrentUser.userLevel.allowforeigncurr;
                ppCurrency.IsVisible = Variables.CurrentUser.userLevel.allowforeigncurr;

                if (!string.IsNullOrWhiteSpace(Type))
                {
                    if (Type == "ex" || Type == "pd")
                    {
                        Title = AppResources.ExpenseDetail;
                        lblId.Text = AppResources.ExpenseId;
                        lblPayment.Text = AppResources.ExpensePayment;
                    }
                    else if (Type == "oi")
                    {
                        Title = AppResources.OtherIncomeDetail;
                        lblId.Text = AppResources.OtherIncomeNo;
                        lblPayment.Text = AppResources.Income;
                    }

                    // Overrides the visibility GetRequiredData set from the option list, so the
                    // option frame shows only for "ex" records.
                    fOption.IsVisible = Type == "ex";
                }

                if (string.IsNullOrWhiteSpace(ExpenseId))
                {
                    Expense = await GetNewObj();
                    DecFormatBySelectedCurr = Functions.GetDecFormat(Expense.currid);

                    OldAttachmentFileName = "attach_" + Expense.expenseid.ToString() + ".jpeg";

                    // With no groups, SelectedGroup stays null and no subgroup is preselected.
                    if (DataExpenseGroupList.Count > 0)
                    {
                        SelectedGroup = DataExpenseGroupList.First();

                        FilterExpenseSubGroup();

                        // First() cannot be empty here, because GetRequiredData keeps only groups
                        // that own at least one subgroup.
                        Expense.expense_subgroup = DataExpenseSubGroupList.First();
                    }
                }
                else
                {
                    await GetData();

                    if (Expense != null && Expense.expense_subgroup != null)
                    {
                        SelectedGroup = DataExpenseGroupList.Find(d => d.expensegroupid == Expense.expense_subgroup.expensegroupid);
                        FilterExpenseSubGroup();
                    }
                }

                // Runs on both the new and the existing path. It links the voucher, adopts its
                // currency, and then DoRequirementsAfterCurrencyChange resets payment to 0.
                if (!string.IsNullOrWhiteSpace(VoucherId))
                {
                    Expense.refid = Guid.Parse(VoucherId);
                    await GetVoucherData();

                    Expense.currid = PurchaseVoucher.currid;
                    if (Expense.currid != null)
                    {
                        Expense.currency = await ObjectDataManager.GetCurrency(Expense.currid);
                    }

                    DoRequirementsAfterCurrencyChange();
                }

                // Reached only when every step succeeded, so a failed load is retried on the next
                // appearance.
                IsInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The short delay runs the layout after the base size pass has completed.
            await Task.Delay(50);

            // Grid.Children.Add takes (view, column, row). On a phone, the panels stack in rows 0
            // and 1 of column 0; on a larger screen, they sit side by side in columns 0 and 1 of
            // row 0.
            if (Variables.isPhone)
            {
                slLeft.Padding = 0;
                slRight.Padding = new Thickness(0, 5, 0, 0);

                MainLayout.Children.Add(slLeft, 0, 0);
                MainLayout.Children.Add(slRight, 0, 1);
            }
            else
            {
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);

                MainLayout.Children.Add(slLeft, 0, 0);
                MainLayout.Children.Add(slRight, 1, 0);
            }
        }

        /// <summary>
        /// Returns true at once to stop the default back navigation. The confirmation dialog is
        /// async, so it runs later on the main thread and removes the page itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (!await ConfirmExpenseSave())
                        return;

                    Functions.RemovePageFromNavigationStack(typeof(ExpenseEntryPage));
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });

            return true;
        }

        /// <summary>
        /// Save, Delete, Lock and UnLock all follow the same pattern: ignore the tap while busy,
        /// run the action, show any exception as a dialog, then release the flag.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;

            this.isBusy = true;

            try
            {
                await Save();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.isBusy = false;
            }
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (this.isBusy)
                return;

            this.isBusy = true;

            try
            {
                await Delete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.isBusy = false;
            }
        }

        private async void Lock_Clicked(object sender, EventArgs e)
        {
            if (this.isBusy)
                return;

            this.isBusy = true;

            try
            {
                await LockUnlockData(true);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.isBusy = false;
            }
        }

        private async void UnLock_Clicked(object sender, EventArgs e)
        {
            if (this.isBusy)
                return;

            this.isBusy = true;

            try
            {
                await LockUnlockData(false);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                this.isBusy = false;
            }
        }

        /// <summary>
        /// Changing the group rebuilds the subgroup list and preselects its first entry. That entry
        /// exists because of the group filter in GetRequiredData.
        /// </summary>
        private void ppExpGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FilterExpenseSubGroup();

            Expense.expense_subgroup = DataExpenseSubGroupList.First();
        }

        private async void fOption_Tapped(object sender, EventArgs e)
        {
            await OpenOptionPopup();
        }

        private void PpCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until a currency object is attached, because
            // DoRequirementsAfterCurrencyChange reads currid and rate from it.
            if (Expense.currency == null)
                return;

            DoRequirementsAfterCurrencyChange();
        }

        /// <summary>
        /// Builds an unsaved Expense with a new Guid, a server-issued reference id, the current
        /// time and the user's default account, branch, currency and route, then attaches the
        /// related objects.
        /// </summary>
        async Task<Expense> GetNewObj()
        {
            // A default route whose id is Guid.Empty is stored as no route (null).
            Expense exp_obj = new Expense
            {
                expenseid = Guid.NewGuid(),

                expense_ref_id = await DataAccess.Expense.GetNewExpenseId(),

                expensedate = DateTime.Now,
                accid = Variables.CurrentUser?.default_accid,
                branchid = Variables.CurrentUser.branchid,
                currid = Variables.DefaultCurrencyId,
                routeid = Variables.DefaultRoute?.routeid == Guid.Empty ? default(Guid?) : Variables.DefaultRoute?.routeid,
                journal = 0,

                description = "",
                imgurl = "",
            };

            if (exp_obj.accid != null)
            {
                exp_obj.account = await ObjectDataManager.GetAccount(exp_obj.accid.Value);
            }

            if (exp_obj.currid != null)
            {
                exp_obj.currency = await ObjectDataManager.GetCurrency(exp_obj.currid);
                exp_obj.curr_rate = exp_obj.currency?.rate ?? 1;
            }

            if (exp_obj.routeid != null)
            {
                exp_obj.route = await ObjectDataManager.GetRoute(exp_obj.routeid.Value);
            }

            exp_obj.curr_rate = Functions.GetCurrencyRate(exp_obj.currid);

            // The journal type follows Type: "ex" gives "EX-CP", "oi" gives "OI-CR", and "pd"
            // gives "PD-CP". Any other Type leaves journaltype unset.
            if (Type == "ex")
            {
                exp_obj.journaltype = "EX-CP";
            }
            else if (Type == "oi")
            {
                exp_obj.journaltype = "OI-CR";
            }
            else if (Type == "pd")
            {
                exp_obj.journaltype = "PD-CP";
            }

            return exp_obj;
        }

        /// <summary>
        /// Loads the stored expense with its children, pulls in the linked voucher when refid is
        /// set, and prepares the display state. Errors are shown as a dialog instead of propagating
        /// to OnAppearing.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                Expense = await DataAccess.Expense.GetWithChildAsync(Guid.Parse(ExpenseId));

                if (Expense != null)
                {
                    if (Expense.refid != null)
                    {
                        await GetVoucherData();
                    }
                }

                DecFormatBySelectedCurr = Functions.GetDecFormat(Expense.currid);

                // The exchange-rate row shows only when the expense's currency differs from the
                // default currency.
                slExchangeRate.IsVisible = Expense.currid != Variables.DefaultCurrencyId;

                OldAttachmentFileName = "attach_" + Expense.expenseid.ToString() + ".jpeg";

                var attachPath = Functions.GetAttachmentPathFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                // A locally cached attachment file takes precedence over the stored imgurl.
                if (!string.IsNullOrWhiteSpace(attachPath))
                {
                    ImgSource = attachPath;
                }
                else
                {
                    ImgSource = Expense.imgurl;
                }

                // Visibility of the lock, unlock and delete controls is refreshed after the record
                // is loaded.
                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the purchase voucher from the API when the server is reachable, converting it
        /// with ToDerived, and otherwise from local storage. When found, it fills the voucher
        /// labels and supplier name.
        /// </summary>
        private async Task GetVoucherData()
        {
            try
            {
                if (await Functions.IsConnectedWithServer())
                {
                    var purchase_voucher_obj = await APIAccess.purchase_voucher.Get(Expense.refid.Value);
                    PurchaseVoucher = purchase_voucher_obj != null ? purchase_voucher_obj.ToDerived<purchase_voucher, PurchaseVoucher>() : null;
                }
                else
                {
                    PurchaseVoucher = await DataAccess.PurchaseVoucher.GetWithChildAsync(Expense.refid.Value);
                }

                if (PurchaseVoucher != null)
                {
                    // Any linked voucher forces the "PD-CP" journal type, whatever Type was
                    // passed.
                    Expense.journaltype = "PD-CP";

                    // Only invtype "p" (purchase) and "r" (return) relabel the fields. Any other
                    // value keeps the XAML defaults.
                    switch (PurchaseVoucher.invtype)
                    {
                        case "p":
                            eType.Text = AppResources.PurchaseVoucher;
                            lblVoucherNo.Text = AppResources.PurchaseVoucherNo;
                            break;
                        case "r":
                            eType.Text = AppResources.PurchaseReturnVoucher;
                            lblVoucherNo.Text = AppResources.PurchaseReturnVoucherNo;
                            break;
                    }

                    if (PurchaseVoucher.supplierid != null)
                    {
                        PurchaseVoucher.purchase_supplier = await ObjectDataManager.GetPurchaseSupplier(PurchaseVoucher.supplierid.Value);
                    }

                    // The supplier is shown as "ref id, name", or as empty text when there is no
                    // supplier.
                    eSupName.Text = PurchaseVoucher.purchase_supplier != null ? PurchaseVoucher.purchase_supplier.supplier_ref_id + ", " + PurchaseVoucher.purchase_supplier.name : "";

                    // The type, voucher number and supplier rows appear only when a voucher was
                    // found.
                    slType.IsVisible = slVoucherNo.IsVisible = slSupName.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Refills the lookup lists from DataManager. Each list is cleared and refilled rather than
        /// replaced, except the option list.
        /// </summary>
        private async Task GetRequiredData()
        {
            AllDataExpenseSubGroupList.Clear();
            List<ExpenseSubGroup> expSubList = await DataManager.GetExpenseSubs();
            AllDataExpenseSubGroupList.AddRange(expSubList);

            DataExpenseGroupList.Clear();
            List<ExpenseGroup> expGroupList = await DataManager.GetExpenseGroupsByUserLevel(Variables.CurrentUser.userlevelid);
            // Groups are kept only if some subgroup references them, then narrowed by Type. For
            // example, a "DR" group passes for "ex" but is dropped for "oi" and "pd". An
            // unrecognized Type keeps all groups that have subgroups.
            var groupids_in_subgroups = AllDataExpenseSubGroupList.Select(d => d.expensegroupid);
            expGroupList = expGroupList.FindAll(d => groupids_in_subgroups.Contains(d.expensegroupid));
            if (Type == "ex")
            {
                expGroupList = expGroupList.FindAll(d => d.typeofgroup == "EX" || d.typeofgroup == "DR" || d.typeofgroup == "PD");
            }
            else if (Type == "oi")
            {
                expGroupList = expGroupList.FindAll(d => d.typeofgroup == "OI");
            }
            else if (Type == "pd")
            {
                expGroupList = expGroupList.FindAll(d => d.typeofgroup == "PD");
            }
            DataExpenseGroupList.AddRange(expGroupList);

            DataAccountList.Clear();
            List<Account> accList = await DataManager.GetAccountsByBranchAndPermission();
            DataAccountList.AddRange(accList);

            DataCurrencyList.Clear();
            List<Currency> currList = await DataManager.GetCurrencies();
            DataCurrencyList.AddRange(currList);

            DataRouteList.Clear();
            List<Route> routeList = await DataManager.GetRouteByPermission();
            DataRouteList.AddRange(routeList);

            DataOptionValueList.Clear();
            List<OptionValue> optionValList = await DataManager.GetOptionVaues();
            // The list is reassigned to a new list holding only options whose otype is "E". The
            // option frame shows only when at least one remains.
            DataOptionValueList = optionValList.FindAll(d => d.otype == "E");
            fOption.IsVisible = DataOptionValueList.Any();
        }

        /// <summary>
        /// Requires Expense.currency to be set. It copies currid and rate from that currency and
        /// resets payment to 0, so an amount typed in the old currency is not carried over.
        /// </summary>
        private void DoRequirementsAfterCurrencyChange()
        {
            Expense.currid = Expense.currency.currid;
            Expense.curr_rate = Expense.currency.rate;
            Expense.payment = 0;

            DecFormatBySelectedCurr = Functions.GetDecFormat(Expense.currid);
            slExchangeRate.IsVisible = Expense.currid != Variables.DefaultCurrencyId;
        }

        /// <summary>
        /// Requires SelectedGroup to be non-null. The list is cleared and refilled in place rather
        /// than replaced with a new list.
        /// </summary>
        void FilterExpenseSubGroup()
        {
            DataExpenseSubGroupList.Clear();
            DataExpenseSubGroupList.AddRange(AllDataExpenseSubGroupList.FindAll(d => d.expensegroupid == SelectedGroup.expensegroupid));
        }

        private void SetupValidation()
        {
            // The rule ignores the picker text and checks Expense.expense_subgroup directly.
            ppExpSubgroup.Rules.Add(new ValidationRule
            {
                Rule = new Func<string, bool>((t) => { return Expense.expense_subgroup != null; }),
                ErrMsg = RalriVio.Resources.AppResources.SubgroupWarning
            });

            // Descriptions of up to 100 characters pass. This relies on description being
            // non-null, which GetNewObj ensures by starting it as "".
            meDescription.Rules.Add(new ValidationRule
            {
                Rule = new Func<string, bool>((t) => { return Expense.description.Length <= 100; }),
                ErrMsg = RalriVio.Resources.AppResources.WarningMax_100
            });
        }
    }
}
