/*
 * Lets the user enter a per-voucher discount and spreads the entered payment amount over the
 * supplier's selected credit purchase vouchers, in list order. It also switches the page's
 * controls between new, locked, printed and cash-receive states. OpenDiscountPopup and the
 * receive-amount handler both run DoProcessAfterChanges, which recomputes every voucher's paid
 * amount, balance and row colour. It also rebuilds PurchaseVoucherCashReceiveList.
 * CashReceive_Clicked loads the vouchers from the server and then reapplies the allocation and the
 * UI state.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class PurchasePaymentEntryPage : ContentPage
    {
        /// <summary>
        /// Builds the discount popup in code and uses the page as its binding context, so the entry
        /// edits the page-level CurrentDiscount rather than the voucher itself. The
        /// IsOpenedDicountPopup flag drops repeat calls while a push is in progress and is cleared
        /// once PushAsync has been awaited.
        /// </summary>
        async Task OpenDiscountPopup(CreditPurchaseVoucher creditPurchaseVoucher)
        {
            if (IsOpenedDicountPopup) return;
            IsOpenedDicountPopup = true;
            var topLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var bottomLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var btnClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapGestureRecognizerClose = new TapGestureRecognizer();
            tapGestureRecognizerClose.Tapped += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };
            btnClose.GestureRecognizers.Add(tapGestureRecognizerClose);
            var col1Row1 = new Label { Text = creditPurchaseVoucher.voucher_ref_id, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
            var col1Row2 = new Label { Text = AppResources.CurrentDiscount, Style = (Style)Application.Current.Resources["TextStyle"] };
            var discountEntry = new ValidationNumericEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, FormatString = Options.options.DcDecFormat };
            discountEntry.SetBinding(ValidationNumericEntry.NumberValueProperty, "CurrentDiscount", BindingMode.TwoWay);
            // The rule reads the page's CurrentDiscount through the two-way binding. A discount
            // equal to the voucher's total_balance passes, while anything above it blocks Save
            // with the warning.
            discountEntry.Rules.Add(new ValidationRule { Rule = (r) => { return CurrentDiscount <= creditPurchaseVoucher.total_balance; }, ErrMsg = AppResources.CurDiscountWarning });
            // This is set after the binding exists, so the entry opens showing the voucher's
            // stored discount. Closing with the image leaves the voucher unchanged, because only
            // Save copies the value back.
            CurrentDiscount = creditPurchaseVoucher.current_discount;
            StackLayout slTitle = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { col1Row1, btnClose } };
            StackLayout slDiscount = new StackLayout { Padding = 10, Children = { col1Row2, discountEntry } };
            Button btnSave = new MyButton { Style = (Style)Application.Current.Resources["SaveButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            btnSave.Clicked += async (sd, er) =>
            {
                if (!discountEntry.Validate()) return;
                creditPurchaseVoucher.current_discount = CurrentDiscount;
                // The allocation must be rerun here, because a bigger discount lowers how much of
                // the payment this voucher absorbs and leaves more for the vouchers after it.
                DoProcessAfterChanges();
                await PopupNavigation.Instance.PopAsync();
            };
            StackLayout slBtnSave = new StackLayout { Padding = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal, Children = { btnSave } };
            Frame fCurContent = new Frame
            {
                Content = new StackLayout { Children = { slTitle, topLine, slDiscount, bottomLine, slBtnSave } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            PopupPage popCurContent = new PopupPage { Content = fCurContent, BindingContext = this, CloseWhenBackgroundIsClicked = false };
            popCurContent.Appearing += (sd, er) =>
            {
                discountEntry.FocusTextBox();
            };
            await PopupNavigation.Instance.PushAsync(popCurContent, false);
            IsOpenedDicountPopup = false;
        }
        /// <summary>
        /// Walks the vouchers in list order, giving each selected one as much of the remaining
        /// amount as its total_balance minus current_discount allows. Each pass first resets paid,
        /// balance and colour, so repeated calls do not build on each other.
        /// </summary>
        void CalculateCreditAmtOnVoucherByReceive(decimal receiveAmt)
        {
            var _receiveAmt = receiveAmt;
            PurchaseVoucherCashReceiveList.Clear();
            foreach (var (value, index) in CreditPurchaseVouchers.Select((value, index) => (value, index)))
            {
                value.current_paid = decimal.Zero;
                value.current_balance = value.total_balance;
                value.backgroundColor = Color.White;
                // Once less than one unit is left, every later voucher has its discount cleared as
                // well, even if it is selected. Unselected vouchers always lose their discount.
                if (_receiveAmt < decimal.One || !value.isselectedrow)
                {
                    value.current_discount = decimal.Zero;
                    continue;
                }
                // The detail number continues after the voucher's highest existing cash-receive
                // detailno, or starts at 1 when it has none.
                var detailno = value.purchase_vouchers_cashreceives.Any() ? value.purchase_vouchers_cashreceives.Max(v => v.detailno)+1 : 1;
                var pvcashreceive = new PurchaseVoucherCashReceive
                {
                    cash_paid_id = PurchaseCashPaid.cash_paid_id,
                    currid = PurchaseCashPaid.currid,
                    curr_rate = PurchaseCashPaid.curr_rate,
                    date = DateTime.Now,
                    detailno = detailno,
                    voucherid = value.voucherid,
                    change_given = decimal.Zero,
                    discount = value.current_discount
                };
                // The amount is capped so that discount plus payment never exceed the voucher's
                // total. It is rounded to the payment currency's decimal places with halves away
                // from zero.
                pvcashreceive.receive = Math.Round(_receiveAmt + value.current_discount > value.total_balance ? value.total_balance - value.current_discount : _receiveAmt,
                    PurchaseCashPaid.currency.dec_place,MidpointRounding.AwayFromZero);
                value.current_paid = pvcashreceive.receive;
                value.current_balance = value.total_balance - value.current_discount - value.current_paid;
                if (value.current_paid > decimal.Zero)
                {
                    value.backgroundColor = Color.FromHex("#bff3a5");
                }
                else
                {
                    value.backgroundColor = Color.White;
                }
                // Worked example: with 100 to pay, voucher A (total 60, discount 10) takes 50 and
                // leaves 100+10-60 = 50. Voucher B (total 80, no discount) then takes 50 with
                // balance 30, and the remainder becomes -30. Any later voucher then falls under
                // the less-than-one check.
                _receiveAmt = _receiveAmt + value.current_discount - value.total_balance;
                PurchaseVoucherCashReceiveList.Add(pvcashreceive);
            }
            // Unselected or skipped vouchers still count here with their full total_balance.
            CurrentBalance = CreditPurchaseVouchers.Sum(cv=>cv.current_balance);
        }
        /// <summary>
        /// Editing the header and detail needs a new, unlocked payment, but cash-receive mode opens
        /// the detail and Save even on an existing payment. Print only shows for an existing
        /// payment outside that mode. Delete and the cash-receive button also check the menu
        /// permission.
        /// </summary>
        void UpdateUIVisible()
        {
            UpperLayout.IsEnabled = IsNewCashPayment && !PurchaseCashPaid.@lock;
            slDetailList.IsEnabled = (IsNewCashPayment && !PurchaseCashPaid.@lock) || IsClickedCashReceiveBtn;
            IsShowPrint = (!IsNewCashPayment && !IsClickedCashReceiveBtn);
            IsShowSave = (IsNewCashPayment && !PurchaseCashPaid.@lock) || IsClickedCashReceiveBtn;
            IsShowDelete = !IsNewCashPayment && !IsClickedCashReceiveBtn && !PurchaseCashPaid.@lock 
                && Functions.IsAccessPermission("CashPaymentToolStripMenuItem", PermissionStatus.Delete, null);
            btnCashReceive.IsVisible = !PurchaseCashPaid.is_serverdata && PurchaseCashPaid.invtype == "o" && !IsNewCashPayment
                && Functions.IsAccessPermission("CashPaymentToolStripMenuItem", PermissionStatus.Add, null);
            // The balance-update area is shown only for payments of type "p".
            slBalanceUpdate.IsVisible = PurchaseCashPaid.invtype == "p";
            // A lock icon is put in front of the title for locked payments, and types "p" and "o"
            // share the same caption.
            Title = (PurchaseCashPaid.@lock ? Variables.LockIcon : "") +
                (PurchaseCashPaid.invtype == "p" || PurchaseCashPaid.invtype == "o" ? AppResources.CashPayment :
                PurchaseCashPaid.invtype == "t" ? AppResources.OtherTransaction : "");
        }
        /// <summary>
        /// True for a saved type "p" payment that is being viewed rather than edited through
        /// cash-receive mode. Its stored allocation must not be recalculated.
        /// </summary>
        bool IsOldOnlineData()
        {
            return PurchaseCashPaid.invtype == "p" && !IsNewCashPayment && !IsClickedCashReceiveBtn;
        }
        private void DoProcessAfterChanges()
        {
            // Type "o" payments are left alone until CashReceive_Clicked turns them into "p".
            if (IsOldOnlineData() || PurchaseCashPaid.invtype == "o") return;
            CalculateCreditAmtOnVoucherByReceive(PurchaseCashPaid.paid_amount);
        }
        private void ReceiveAmount_Changed(object sender, decimal e)
        {
            DoProcessAfterChanges();
        }
        /// <summary>
        /// Switches an existing type "o" payment to type "p" and enters cash-receive mode before
        /// loading the supplier's credit vouchers. If none come back, the method returns after
        /// showing a warning, with the type and mode already changed. IsTappedCashReceive blocks
        /// double taps and is always reset in finally.
        /// </summary>
        private async void CashReceive_Clicked(object sender, EventArgs e)
        {
            if (IsTappedCashReceive) return;
            IsTappedCashReceive = true;
            try
            {
                if (!await Functions.IsConnectedWithServerAndShowAlert()) return;
                await AlertDialog.ShowLoading(AppResources.Loading);
                PurchaseCashPaid.invtype = "p";
                IsClickedCashReceiveBtn = true;
                SupplierId = PurchaseCashPaid.supplierid.ToString();
                await GetCreditVouchersBySupplier();
                if (CreditPurchaseVouchers.Count < 1)
                {
                    await AlertDialog.HideLoading();
                    await AlertDialog.ShowWarningDialog("No credit invoices found.");
                    return;
                }
                CalculateCreditAmtOnVoucherByReceive(PurchaseCashPaid.paid_amount);
                slDetailList.IsVisible = true;
                UpdateUIVisible();
                await AlertDialog.HideLoading();
            }
            catch (Exception ex) { await AlertDialog.HideLoading(); await AlertDialog.ShowErrorDialog(ex.Message); }
            finally { IsTappedCashReceive = false; }
        }

        /// <summary>
        /// Changing currency copies its id and rate onto the payment and clears the paid amount,
        /// because an amount typed in the old currency would be wrong in the new one. The
        /// exchange-rate row is shown only for currencies other than the default one.
        /// </summary>
        private void PpCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PurchaseCashPaid.currency == null) return;
            PurchaseCashPaid.currid = PurchaseCashPaid.currency.currid;
            PurchaseCashPaid.curr_rate = PurchaseCashPaid.currency.rate;
            PurchaseCashPaid.paid_amount = decimal.Zero;
            DecFormatBySelectedCurr = Functions.GetDecFormat(PurchaseCashPaid.currid);
            slExchangeRate.IsVisible = PurchaseCashPaid.currid != Variables.DefaultCurrencyId;
            FilterData();
        }
        /// <summary>
        /// isBusy keeps a second tap from starting another Save while one is running. Any exception
        /// is shown to the user as an error dialog.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;
            isBusy = true;
            try
            {
                await Save();
            }
            catch (Exception ex) { await AlertDialog.ShowErrorDialog(ex.Message); }
            finally { isBusy = false; }
        }
    }
}
