/*
 * Edits one credit voucher's discount in a popup, spreads a receive amount across the selected
 * credit vouchers, and switches the page's controls and labels to match the receipt's state.
 * CashReceive_Clicked loads the customer's vouchers, runs the allocation once, and then refreshes
 * visibility with UpdateUIVisible. The popup's Save button writes the edited discount back to its
 * voucher and calls DoProcessAfterChanges. The sign of SaleCashReceive.receive_amount decides,
 * through ToMultiplyValue, whether stored amounts are positive or negative. The page-level flags
 * IsOpenedDicountPopup and IsTappedCashReceive stop a second tap from starting the same work
 * twice.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using Model;
using RalriVio.Globals;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xfinium.Pdf.FlowDocument;
using APIAccess;
using Rg.Plugins.Popup.Services;
using RalriVio.Models;
using AppResources = RalriVio.Resources.AppResources;

namespace RalriVio.Views
{
    public partial class CreditPaymentEntryPage : ContentPage
    {
        #region "Function"

        private async Task OpenDiscountPopup(CreditVoucher creditVoucher)
        {
            // Guards against re-entry, but the flag is cleared as soon as the push call at the end
            // returns.
            if (IsOpenedDicountPopup)
                return;

            IsOpenedDicountPopup = true;

            var topLine = new BoxView { Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"] };
            var bottomLine = new BoxView { Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"] };

            var img = new Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"]
            };
            var tdGesture = new TapGestureRecognizer();
            tdGesture.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            img.GestureRecognizers.Add(tdGesture);

            var titleSl = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                            new Label {
                                Text = creditVoucher.voucher_ref_id,
                                Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"],
                                FontSize = 18
                            }
                        }
            };

            titleSl.Children.Add(img);

            var lblCurrentDis = new Label
            {
                Text = AppResources.CurrentDiscount,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
            };

            var discountEntry = new Controls.ValidationNumericEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.DcDecFormat
            };

            // No source is given, so the binding resolves against the popup's BindingContext,
            // which is this page. The entry therefore reads and writes the page's CurrentDiscount
            // property.
            discountEntry.SetBinding(Controls.ValidationNumericEntry.NumberValueProperty, "CurrentDiscount", BindingMode.TwoWay);

            discountEntry.Rules.Add(new Controls.ValidationRule()
            {
                Rule = r =>
                    CurrentDiscount <= creditVoucher.total_balance,
                ErrMsg = AppResources.CurDiscountWarning
            });

            // Converts the discount to the base currency with curr_rate and checks it against
            // ±sale_adjustment. For example, a discount of 5 at rate 4 gives 20, which fails a
            // limit of 10. If userLevel is null, the lifted comparisons are false and the rule
            // fails.
            discountEntry.Rules.Add(new Controls.ValidationRule()
            {
                Rule = r =>
                    (CurrentDiscount * creditVoucher.curr_rate) >= (-1) * Variables.CurrentUser.userLevel?.sale_adjustment &&
                    (CurrentDiscount * creditVoucher.curr_rate) <= Variables.CurrentUser.userLevel?.sale_adjustment,
                ErrMsg = AppResources.PaymentDiscountWarning + " -" + string.Format(Options.options.DcDecFormat, Variables.CurrentUser.userLevel?.sale_adjustment) + " "
                                + AppResources.AdjustmentWarning1 + " " + string.Format(Options.options.DcDecFormat, Variables.CurrentUser.userLevel?.sale_adjustment) + " " + AppResources.AdjustmentWarning2
            });

            // Seeding the bound property after the binding exists makes the entry open showing the
            // voucher's stored discount.
            CurrentDiscount = creditVoucher.current_discount;

            var discountSl = new StackLayout()
            {
                Padding = 10,
                Children = {
                            lblCurrentDis,
                            discountEntry
                        }
            };

            var btnSl = new StackLayout()
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                        new MyButton
                        {
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["SaveButton"],
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        }
                    }
            };

            // Takes the save button back out of the layout so its Clicked handler can be attached
            // further down.
            var btnSave = (MyButton)btnSl.Children[0];

            var contentFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        titleSl,
                        topLine,
                        discountSl,
                        bottomLine,
                        btnSl
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = contentFrame
            };
            popup.BindingContext = this;
            // With background taps ignored, the popup closes only through the close image or Save.
            popup.CloseWhenBackgroundIsClicked = false;

            popup.Appearing += (sd, er) =>
            {
                discountEntry.FocusTextBox();
            };

            // An invalid value leaves the popup open. On success the discount goes to the voucher
            // first, and then DoProcessAfterChanges recalculates with it.
            btnSave.Clicked += async (sd, er) =>
            {
                if (!discountEntry.Validate())
                    return;

                creditVoucher.current_discount = CurrentDiscount;

                DoProcessAfterChanges();

                await PopupNavigation.Instance.PopAsync();
            };

            await PopupNavigation.Instance.PushAsync(popup, false);

            IsOpenedDicountPopup = false;
        }

        // re-calculate the credit amt on each voucher by new receive amount
        private void CalculateCreditAmtOnVoucherByReceive(decimal receiveAmt)
        {
            // Holds what is still left to allocate. It carries the receipt's sign and shrinks as
            // each voucher takes its share.
            decimal temp_receiveAmt = receiveAmt;
            // The list is rebuilt from scratch on every call, so entries from earlier runs never
            // build up.
            SaleVoucherCashReceiveList.Clear();

            //Calculate the amout to children
            foreach (var item in CreditVouchers.Select((value, index) => new { value, index }))
            {
                CreditVoucher cv = item.value;

                // Every voucher is reset first, so skipped or unselected vouchers show their full
                // total_balance again.
                cv.current_receive = 0;
                cv.current_balance = cv.total_balance;

                cv.backgroundColor = Color.White;

                // A voucher is skipped, and its discount cleared, if it is unselected or nothing
                // is left to allocate. For a positive receipt, "left" means a remainder of 1 or
                // more, so a remainder of 0.5 goes unallocated. For a negative receipt, it means a
                // remainder of 0 or less.
                if ((IsPositive(receiveAmt) && temp_receiveAmt < 1) ||
                    (IsNegative(receiveAmt) && temp_receiveAmt > 0) ||
                    !cv.isselectedrow)
                {
                    cv.current_discount = 0;
                    continue;
                }

                // The next detail number is one above this voucher's highest existing receive
                // line, or 1 if it has none.
                int imax = cv.sale_vouchers_cashreceives.Any() ? cv.sale_vouchers_cashreceives.Max(v => v.detailno) + 1 : 1;

                var svcr = new SaleVoucherCashReceive
                {
                    cash_receive_id = SaleCashReceive.cash_receive_id,
                    currid = SaleCashReceive.currid,
                    curr_rate = SaleCashReceive.curr_rate,
                    date = DateTime.Now,
                    detailno = imax,
                    voucherid = cv.voucherid,
                    paytype = "",
                    change_given = 0,
                    discount = cv.current_discount,
                    payref = "",
                };

                decimal receiveAmount = 0;
                // The amount due is |balance| − |discount|. The voucher takes either that amount
                // or the whole remainder, whichever is smaller. Example: remainder 100 against
                // balance 60 with discount 5 gives a receive of 55.
                if ((Math.Abs(temp_receiveAmt) + Math.Abs(cv.current_discount)) > Math.Abs(cv.total_balance))
                {
                    receiveAmount = Math.Abs(cv.total_balance) - Math.Abs(cv.current_discount);
                }
                else
                {
                    receiveAmount = Math.Abs(temp_receiveAmt);
                }

                // Rounds to the currency's decimal places, with halves going away from zero
                // (12.345 at 2 places becomes 12.35). The receipt's sign is then put back.
                svcr.receive = Math.Round(receiveAmount, SaleCashReceive.currency.dec_place, MidpointRounding.AwayFromZero) * ToMultiplyValue();

                cv.current_receive = Math.Abs(svcr.receive) * ToMultiplyValue();

                cv.current_balance = (Math.Abs(cv.total_balance) - Math.Abs(cv.current_discount) - Math.Abs(cv.current_receive)) * ToMultiplyValue();

                if (Math.Abs(cv.current_receive) > 0)
                {
                    cv.backgroundColor = Color.FromHex("#bff3a5");
                }
                else
                {
                    cv.backgroundColor = Color.White;
                }

                // The new remainder is the old remainder plus the discount minus the balance.
                // Continuing the example, 100 + 5 − 60 = 45. A second voucher with balance 80 then
                // takes 45, leaves a balance of 35, and drops the remainder to −35, which stops
                // the allocation.
                temp_receiveAmt = (Math.Abs(temp_receiveAmt) + Math.Abs(cv.current_discount) - Math.Abs(cv.total_balance)) * ToMultiplyValue();

                SaleVoucherCashReceiveList.Add(svcr);
            }

            // The page's remaining balance is the sum over all vouchers, so unselected ones count
            // at their full balance.
            CurrentBalance = CreditVouchers.Sum(cv => cv.current_balance);
        }

        /// <summary>
        /// Gives −1 when the receipt amount is negative, and 1 when it is zero or positive.
        /// </summary>
        private int ToMultiplyValue()
        {
            if (IsNegative(SaleCashReceive.receive_amount))
                return -1;

            return 1;
        }

        #endregion

        #region "Interface Implement"

        // Function to update visible based on data
        private void UpdateUIVisible()
        {
            // The header can be edited only on a new, unlocked receipt. The detail list is also
            // editable once cash-receive mode is on.
            UpperLayout.IsEnabled = (IsNewCreditPayment && !SaleCashReceive.@lock);
            slDetailList.IsEnabled = (IsNewCreditPayment && !SaleCashReceive.@lock) || (IsClickedCashReceiveBtn);

            // Printing is offered only for an existing receipt that is not in cash-receive mode,
            // and Save only where editing is allowed.
            IsShowPrint = !IsNewCreditPayment && !IsClickedCashReceiveBtn;
            IsShowSave = (IsNewCreditPayment && !SaleCashReceive.@lock) || IsClickedCashReceiveBtn;
            IsShowCreditNote = IsOnlineData && IsShowSave && SaleCashReceive.invtype != "t";
            // Delete also needs the Delete permission, while the cash-receive button below needs
            // the Add permission.
            IsShowDelete = (!IsNewCreditPayment && !IsClickedCashReceiveBtn && !SaleCashReceive.@lock && Functions.IsAccessPermission("CashReceiveToolStripMenuItem1", PermissionStatus.Delete));

            btnCashReceive.IsVisible = !IsOnlineData && !IsNewCreditPayment && Functions.IsAccessPermission("CashReceiveToolStripMenuItem1", PermissionStatus.Add);
            slBalanceUpdate.IsVisible = IsOnlineData && SaleCashReceive.invtype != "t";

            Title = (SaleCashReceive.@lock ? Variables.LockIcon : "") + (SaleCashReceive.invtype == "t" ? AppResources.OtherTransaction : AppResources.SaleCashReceipt);

            // A negative receipt amount is shown as a purchase payment, so the labels switch to
            // payment wording.
            if (IsNegative(SaleCashReceive.receive_amount))
            {
                lblReceiveNo.Text = AppResources.PaymentNo;
                lblReceive.Text = AppResources.PurchasePayment;
                lblHreceivenow.Text = AppResources.PurchasePayment;
            }
            else
            {
                lblReceiveNo.Text = AppResources.CashReceiptNo;
                lblReceive.Text = AppResources.Receive;
                lblHreceivenow.Text = AppResources.Payment;
            }
        }

        private Boolean IsOldOnlineData()
        {
            // True for an existing online receipt that is only being viewed: not new, and not in
            // cash-receive mode.
            return IsOnlineData && !IsNewCreditPayment && !IsClickedCashReceiveBtn;
        }

        private async void CashReceive_Clicked(object sender, EventArgs e)
        {
            if (IsTappedCashReceive)
                return;

            IsTappedCashReceive = true;

            try
            {
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                {
                    return;
                }

                await AlertDialog.ShowLoading(AppResources.Loading);

                // The flags are set before loading so that the UpdateUIVisible call further down
                // sees cash-receive mode.
                IsOnlineData = true;
                IsClickedCashReceiveBtn = true;
                CustomerId = SaleCashReceive.customerid.ToString();

                await GetCreditNoteAndCreditVouchersByCustomer();

                if (CreditVouchers.Count < 1)
                {
                    await AlertDialog.HideLoading();
                    await AlertDialog.ShowInformationDialog("No credit invoices found.");
                    return;
                }

                // Spreads the receipt's existing amount over the vouchers that were just loaded.
                CalculateCreditAmtOnVoucherByReceive(SaleCashReceive.receive_amount);

                slDetailList.IsVisible = true;

                UpdateUIVisible();

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Running in finally clears the tap guard on every path, including the early
                // returns and exceptions.
                IsTappedCashReceive = false;
            }
        }

        private void PpCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing changes until a currency is actually selected.
            if (SaleCashReceive.currency == null)
                return;

            SaleCashReceive.currid = SaleCashReceive.currency.currid;
            SaleCashReceive.curr_rate = SaleCashReceive.currency.rate;
            // The receive amount is reset to zero when the currency changes, so an amount entered
            // earlier must be entered again.
            SaleCashReceive.receive_amount = 0;

            DecFormatBySelectedCurr = Functions.GetDecFormat(SaleCashReceive.currid);

            // The exchange-rate row is shown only for a currency other than the default.
            slExchangeRate.IsVisible = SaleCashReceive.currid != Variables.DefaultCurrencyId;

            FilterData();

            // Overrides the credit-note flag set by UpdateUIVisible: credit notes need the default
            // currency and an invtype other than "t".
            IsShowCreditNote = SaleCashReceive.currency?.currid == Variables.DefaultCurrencyId && SaleCashReceive.invtype != "t";
        }
        #endregion
    }
}
