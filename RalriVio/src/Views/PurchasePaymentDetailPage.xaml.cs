/*
 * Shows a popup where the user records one payment, or a refund when invtype is "r", against a
 * purchase voucher. On appearing it builds a fresh PurchaseVoucherCashReceive, attaches the user's
 * default account, sums the receives already on the voucher, and works out the amount still
 * payable and the running balance. The number-entry handlers recompute these values as the user
 * types. Saving clones the voucher, appends the new receive, recalculates and checks it through
 * PurchaseManager, closes the open popups and hands the updated voucher back through ActionSave.
 * The receive object, the totals and the IsTapped flag are state that the handlers share and
 * change.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Extensions = RalriVio.Globals.Extensions;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePaymentDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Grid definitions that OnSizeAllocated switches between phone and tablet sizes; the two
        /// rows start at 40 units high until the first size allocation replaces them.
        /// </summary>
        readonly ColumnDefinition cold = new ColumnDefinition();
        readonly ColumnDefinition voucold = new ColumnDefinition();
        readonly RowDefinition rowd = new RowDefinition { Height = 40 };
        readonly RowDefinition rowd_date = new RowDefinition { Height = 40 };
        /// <summary>
        /// Number of decimal places of the voucher currency. Every amount computed here is rounded
        /// to it with midpoints rounded away from zero, so with 2 places 6.125 becomes 6.13.
        /// </summary>
        private int Voucher_CurrDecplace = 0;

        public PurchaseVoucher PurchaseVoucher { get; set; }
        /// <summary>
        /// Called after a successful save with the updated voucher and either "save" or "print",
        /// depending on which button was used.
        /// </summary>
        public Action<PurchaseVoucher, string> ActionSave;
        /// <summary>
        /// Set while a save is running, so a second tap on either save button is ignored until the
        /// first finishes. It is cleared in finally, even when the save fails or is rejected.
        /// </summary>
        private bool IsTapped = false;
        private bool isVisibleCheckedImage = true;
        /// <summary>
        /// Decides whether the permission checks ask for Add or for Edit.
        /// </summary>
        private bool IsNewVoucher = false;

        private List<Account> accounts;
        /// <summary>
        /// These properties raise change notifications because the page is its own BindingContext,
        /// so bound controls refresh when a value changes.
        /// </summary>
        public List<Account> Accounts
        {
            get { return accounts; }
            set { accounts = value; OnPropertyChanged(); }
        }
        private PurchaseVoucherCashReceive purchaseVoucherCashReceive;
        public PurchaseVoucherCashReceive PurchaseVoucherCashReceive
        {
            get { return purchaseVoucherCashReceive; }
            set { purchaseVoucherCashReceive = value; OnPropertyChanged(); }
        }
        private decimal totalPaidAmount;
        public decimal TotalPaidAmount
        {
            get { return totalPaidAmount; }
            set { totalPaidAmount = value; OnPropertyChanged(); }
        }
        private decimal totalDiscountAmount;
        public decimal TotalDiscountAmount
        {
            get { return totalDiscountAmount; }
            set { totalDiscountAmount = value; OnPropertyChanged(); }
        }
        private decimal cashPayable;
        public decimal CashPayable
        {
            get { return cashPayable; }
            set { cashPayable = value; OnPropertyChanged(); }
        }
        private decimal discountPercent;
        public decimal DiscountPercent
        {
            get { return discountPercent; }
            set { discountPercent = value; OnPropertyChanged(); }
        }
        private decimal currentBalance;
        public decimal CurrentBalance
        {
            get { return currentBalance; }
            set { currentBalance = value; OnPropertyChanged(); }
        }
        private bool isPaid;
        public bool IsPaid
        {
            get { return isPaid; }
            set { isPaid = value; OnPropertyChanged(); }
        }
        public bool IsVisibleCheckedImage
        {
            get { return isVisibleCheckedImage; }
            set { isVisibleCheckedImage = value; OnPropertyChanged(); }
        }
        private bool isReadOnlyReceive;
        public bool IsReadOnlyReceive
        {
            get { return isReadOnlyReceive; }
            set { isReadOnlyReceive = value; OnPropertyChanged(); }
        }
        private bool isVisibleGroup;
        public bool IsVisibleGroup
        {
            get { return isVisibleGroup; }
            set { isVisibleGroup = value; OnPropertyChanged(); }
        }
        private bool isVisibleDiscount;
        public bool IsVisibleDiscount
        {
            get { return isVisibleDiscount; }
            set { isVisibleDiscount = value; OnPropertyChanged(); }
        }
        private bool isVisibleTabletLabel = false;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set { isVisibleTabletLabel = value; OnPropertyChanged(); }
        }
        private bool isVisibleMobileLabel = true;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set { isVisibleMobileLabel = value; OnPropertyChanged(); }
        }
        private bool isEnableSaveBtn;
        public bool IsEnableSaveBtn
        {
            get { return isEnableSaveBtn; }
            set { isEnableSaveBtn = value; OnPropertyChanged(); }
        }
        private string decFormat;
        public string DecFormat
        {
            get { return decFormat; }
            set { decFormat = value; OnPropertyChanged(); }
        }
        public PurchasePaymentDetailPage(PurchaseVoucher voucher, List<Account> accounts, bool isNewVoucher)
        {
            InitializeComponent();
            // Tapping outside does not close the popup. It closes only through the close image or
            // a successful save.
            CloseWhenBackgroundIsClicked = false;
            // A null voucher is replaced by an empty one, so the later reads of currid, total and
            // lock have an object to work on.
            PurchaseVoucher = voucher ?? new PurchaseVoucher();
            IsNewVoucher = isNewVoucher;
            Accounts = accounts;
            // The format string and the decimal places both come from the voucher currency, so
            // display and rounding match it.
            DecFormat = Functions.GetDecFormat(PurchaseVoucher.currid);
            Voucher_CurrDecplace = Functions.GetDecimalPlace(PurchaseVoucher.currid);
            BindingContext = this;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A fresh receive is created on each appearance, so values typed before the page
            // appears again are discarded. It must exist before the totals, UI state and
            // validation below, because they all read it.
            PurchaseVoucherCashReceive = GetNewObj();
            await InitializeRequiredData();
            InitializeUIData();
            SetValidation();
            if (!PurchaseVoucher.@lock)
            {
                eReceive.Focus();
            }
        }
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Waits briefly before switching layouts. The phone layout hides the tablet column and
            // date row and shows the mobile labels; the tablet layout does the reverse.
            await Task.Delay(50);

            if (Variables.isPhone)
            {
                cold.Width = 0;
                voucold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                rowd_date.Height = 0;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                voucold.Width = 0;
                rowd.Height = 0;
                rowd_date.Height = GridLength.Auto;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }
        /// <summary>
        /// Builds an empty receive in the voucher currency, dated now, with the current rate for
        /// that currency and the user's default account id if one is set. The account object itself
        /// is loaded later in InitializeRequiredData.
        /// </summary>
        PurchaseVoucherCashReceive GetNewObj()
        {
            PurchaseVoucherCashReceive newObj = new PurchaseVoucherCashReceive
            {
                bank_info = "",
                cash_paid_id = null,
                change_given = 0,
                currid = PurchaseVoucher.currid,
                date = DateTime.Now,
                discount = 0,
                receive = 0,
                voucherid = PurchaseVoucher.voucherid
            };
            if (Variables.CurrentUser.default_accid.HasValue)
            {
                newObj.accid = Variables.CurrentUser.default_accid.Value;
            }
            newObj.curr_rate = Functions.GetCurrencyRate(newObj.currid);
            return newObj;
        }
        async Task InitializeRequiredData()
        {
            if (Variables.CurrentUser.default_accid.HasValue)
            {
                // If the supplied list is non-empty but lacks the default account, the account is
                // inserted at the front so the picker can show it. With a null or empty list the
                // picker is disabled instead, leaving the default account in place.
                PurchaseVoucherCashReceive.account = await ObjectDataManager.GetAccount(Variables.CurrentUser.default_accid.Value);
                if (PurchaseVoucherCashReceive.account != null)
                {
                    if (Accounts != null && Accounts.Count > 0)
                    {
                        if (Accounts.Find(d => d.accid == PurchaseVoucherCashReceive.account.accid) == null)
                        {
                            Accounts.Insert(0, PurchaseVoucherCashReceive.account);
                        }
                    }
                    else
                    {
                        ppAccount.IsEnable = false;
                    }
                }
            }
            // The amount already paid is net of change returned: receives of 50 and 30 with 10
            // change given give 70.
            TotalPaidAmount = PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.receive) - PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.change_given);
            TotalDiscountAmount = PurchaseVoucher.purchase_vouchers_cashreceives.Sum(d => d.discount);
            CalculatePayment();
        }
        private void SetValidation()
        {
            //1-RECEIVED AMOUNT must not less than zero (Accept 0 for return amount = 0)
            eReceive.Rules.Add(new ValidationRule { Rule = (r) => PurchaseVoucherCashReceive.receive >= 0, ErrMsg = AppResources.VoucherReceiveWarning });
        }
        private void CheckEnableSaveBtn()
        {
            // Save is enabled only when the voucher is unlocked, an account is chosen, and the
            // user holds Add permission (new voucher) or Edit permission (existing one) for the
            // voucher type on its invoice date.
            IsEnableSaveBtn = !PurchaseVoucher.@lock && PurchaseVoucherCashReceive.account != null && Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), IsNewVoucher ? PermissionStatus.Add : PermissionStatus.Edit, PurchaseVoucher.invdate);
        }
        private void UpdateUIElementByPaymentAndPermission()
        {
            // The change label shows only while the entry overpays the balance and something was
            // still payable. The discount amount can be typed only when no percentage is set,
            // because the percentage handler computes that amount itself.
            lblChange.IsVisible = CurrentBalance < 0 && !IsPaid;
            neDiscountAmount.IsEnabled = !IsPaid && DiscountPercent == 0;
            neDiscountPercent.IsReadOnly = IsPaid;
            // The whole layout is disabled for a locked voucher, or when the user lacks the same
            // permission the save button requires.
            gMainLayout.IsEnabled = !PurchaseVoucher.@lock && Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), IsNewVoucher ? PermissionStatus.Add : PermissionStatus.Edit, PurchaseVoucher.invdate);
        }
        private void InitializeUIData()
        {
            // "p" shows purchase payment labels and shows the payable row only when something is
            // owed. "r" shows refund labels. Any other type keeps the labels from the layout.
            if (PurchaseVoucher.invtype == "p")
            {
                lblPayable.Text = AppResources.CashPayable;
                lblPayment.Text = AppResources.PurchasePayment;
                slPayable.IsVisible = CashPayable > 0;
            }
            else if (PurchaseVoucher.invtype == "r")
            {
                lblPayable.Text = AppResources.Refundable;
                lblPayment.Text = AppResources.RefundAmount;
            }
            if (TotalPaidAmount > 0 || TotalDiscountAmount > 0)
            {
                slTotalReceived.IsVisible = true;
            }
            else
            {
                slTotalReceived.IsVisible = false;
            }
            IsVisibleGroup = CashPayable > 0;
            // A discount is offered only on purchases that still have an outstanding amount.
            IsVisibleDiscount = PurchaseVoucher.invtype == "p" && CashPayable > 0;
            // IsPaid ends up true exactly when nothing is left payable, whatever the lock.
            IsPaid = CashPayable == 0 || PurchaseVoucher.@lock && CashPayable == 0;
            UpdateUIElementByPaymentAndPermission();
            CheckEnableSaveBtn();
        }
        async Task<bool> CheckValidationAndAssignRequirementsForVoucher()
        {
            // The account currency is checked after the discount entry's own rules; either failure
            // leaves the popup open.
            if (!neDiscountAmount.Validate() || !await IsValidAccountCurrency())
            {
                return false;
            }
            // If there is no receive list, or neither an amount nor a discount was entered, the
            // popups are closed and the voucher is passed back unchanged.
            if (PurchaseVoucher.purchase_vouchers_cashreceives == null || (PurchaseVoucherCashReceive.receive == 0 && PurchaseVoucherCashReceive.discount == 0))
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync();
                return true;
            }
            PurchaseVoucher temp_voucher = Functions.CloneObj(PurchaseVoucher);
            int maxDetailNo = temp_voucher.purchase_vouchers_cashreceives.Any() ? temp_voucher.purchase_vouchers_cashreceives.Max(v => v.detailno) + 1 : 1;
            PurchaseVoucherCashReceive.detailno = maxDetailNo;
            temp_voucher.purchase_vouchers_cashreceives = Extensions.Add(temp_voucher.purchase_vouchers_cashreceives, PurchaseVoucherCashReceive);
            PurchaseManager.CalculateVoucher(temp_voucher);
            if (!await PurchaseManager.IsValidDetailProductCodesAndExpire(temp_voucher))
            {
                return false;
            }
            // The recalculated clone replaces the page's voucher only after the checks pass, and
            // that voucher is what ActionSave then receives.
            PurchaseVoucher = Functions.CloneObj(temp_voucher);
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync();
            return true;
        }
        /// <summary>
        /// CalculatePayable runs before CalculateBalance, so the payable amount subtracts the
        /// change_given left by the previous balance calculation. CalculateBalance then refreshes
        /// change_given for the current input.
        /// </summary>
        private void CalculatePayment()
        {
            CashPayable = CalculatePayable(PurchaseVoucherCashReceive.discount);
            CurrentBalance = CalculateBalance();
        }
        private decimal CalculatePayable(decimal current_discount_amount)
        {
            // Remaining due after earlier payments and discounts, plus this entry's amount,
            // discount and change. Total 100, paid 30, receive 20, earlier discount 5, this
            // discount 5 and no change leave 40. A negative remainder becomes 0, so overpaying
            // never shows a payable amount.
            decimal payable = PurchaseVoucher.total - (TotalPaidAmount + PurchaseVoucherCashReceive.receive);
            payable -= TotalDiscountAmount + current_discount_amount;
            payable -= PurchaseVoucherCashReceive.change_given;
            return payable >= 0 ? Math.Round(payable, Voucher_CurrDecplace, MidpointRounding.AwayFromZero) : 0;
        }
        private decimal CalculateBalance()
        {
            // Unlike CalculatePayable, this can go negative and ignores change. Total 100, paid
            // 30, receive 80 and no discounts give -10, which records change_given 10 and returns
            // -10.
            decimal balance = PurchaseVoucher.total - (TotalPaidAmount + PurchaseVoucherCashReceive.receive);
            balance -= TotalDiscountAmount + PurchaseVoucherCashReceive.discount;
            if (balance < 0)
            {
                PurchaseVoucherCashReceive.change_given = Math.Round(Math.Abs(balance), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            }
            else
            {
                PurchaseVoucherCashReceive.change_given = 0;
            }
            return Math.Round(balance, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
        }
        private async Task<bool> IsValidAccountCurrency()
        {
            // An account whose currency differs from the receive's currency is rejected with a
            // warning. With no account chosen, the check passes.
            if (PurchaseVoucherCashReceive.account != null && PurchaseVoucherCashReceive.currid != PurchaseVoucherCashReceive.account.currid)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                return false;
            }
            return true;
        }
        private void Discount_NumberValueChanged(object sender, decimal e)
        {
            // Changing the discount clears the entered amount, so the payable shown afterwards
            // reflects the discount alone.
            PurchaseVoucherCashReceive.receive = 0;
            CalculatePayment();
            UpdateUIElementByPaymentAndPermission();
        }
        private void DiscountPercent_NumberValueChanged(object sender, decimal e)
        {
            PurchaseVoucherCashReceive.receive = 0;
            // The percentage applies to what is payable with no current discount and the amount
            // cleared: payable 65 at 10 percent gives 6.5, stored as 6.50 with two decimals.
            decimal d = DiscountPercent * CalculatePayable(0) / 100;
            PurchaseVoucherCashReceive.discount = Math.Round(d, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            CalculatePayment();
            UpdateUIElementByPaymentAndPermission();
        }
        private void Payment_NumberValueChanged(object sender, decimal e)
        {
            // Typing an amount refreshes only the balance and the change; this handler leaves
            // CashPayable as it is.
            CurrentBalance = CalculateBalance();

            UpdateUIElementByPaymentAndPermission();
            CheckEnableSaveBtn();
        }
        private async void Save_Clicked(object sender, EventArgs args)
        {
            // The amount entry is validated before the guard is set, so a negative amount stops
            // the save without blocking later taps.
            if (IsTapped || !eReceive.Validate()) return;
            IsTapped = true;
            try
            {
                if (!await CheckValidationAndAssignRequirementsForVoucher())
                {
                    return;
                }
                ActionSave?.Invoke(PurchaseVoucher, "save");
            }
            catch (Exception eex)
            {
                await AlertDialog.ShowErrorDialog(eex.Message);
            }
            finally
            {
                IsTapped = false;
            }
        }
        private async void SavePrint_Clicked(object sender, EventArgs args)
        {
            if (IsTapped || !eReceive.Validate()) return;
            IsTapped = true;
            try
            {
                if (!await CheckValidationAndAssignRequirementsForVoucher())
                {
                    return;
                }
                // The print path passes the voucher to PurchaseManager.SaveAndPrint before
                // notifying the caller. An exception there is shown as an error, and ActionSave is
                // skipped.
                await PurchaseManager.SaveAndPrint(PurchaseVoucher);
                ActionSave?.Invoke(PurchaseVoucher, "print");
            }
            catch (Exception eex)
            {
                await AlertDialog.ShowErrorDialog(eex.Message);
            }
            finally
            {
                IsTapped = false;
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping the payable amount copies it into the entry, unless nothing is left payable.
            if (PurchaseVoucherCashReceive == null || isPaid) return;
            PurchaseVoucherCashReceive.receive = CashPayable;
        }
        private void PopupPicker_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Picking an account re-evaluates the save button, which depends on the chosen
            // account.
            CheckEnableSaveBtn();
        }
        private async void CloseImage_Tapped(object sender, EventArgs e)
        {
            // Closes only the top popup and skips ActionSave, so the voucher is left as it was.
            await PopupNavigation.Instance.PopAsync().ConfigureAwait(true);
        }
    }
}
