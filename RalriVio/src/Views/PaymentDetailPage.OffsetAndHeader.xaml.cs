/*
 * Handles offsetting a payment against a customer's open credit vouchers on the payment popup,
 * along with an early-payment discount, an optional smart-pay button, a QR scanner popup, an
 * account-currency check and a column header. DoOffsetProcess builds a new SaleCashReceive and
 * fetches the customer's credit vouchers. FilterData then turns those in the voucher's currency
 * into CreditVoucher rows. CalculateCreditAmtOnVoucherByReceive spreads the receive amount over
 * those rows before the popup opens. Members share page state: AllSaleVoucherList, CreditVouchers,
 * SaleVoucherCashReceiveList, SaleCashReceive and CurrentBalance. So the fetch must come before
 * the filter, which must come before the allocation and CheckValidationForOffset.
 */
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.DataAccess;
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
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Pages;

namespace RalriVio.Views
{
    public partial class PaymentDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Picks the first tier in DiscountOnPayments whose withinday is at least the invoice age,
        /// so list order decides the result. For example, with tiers (7 days, 5%) and (30 days,
        /// 2%), an invoice 10 days old gets 2%. When no tier matches, discount_percent keeps its
        /// earlier value.
        /// </summary>
        private void CalcDiscountOnPayment()
        {
            // A future invoice date gives a negative count, so the first tier always matches in
            // that case.
            double no_of_days = (DateTime.Today - Voucher.invdate).TotalDays;
            foreach (Models.DiscountOnPayment item in DiscountOnPayments)
            {
                if (item.withinday >= no_of_days)
                {
                    Payment.discount_percent = item.discountpercent;
                    return;
                }
            }
        }

        /// <summary>
        /// Callers do not await this method, so the button appears later, once the smart-pay list
        /// has loaded.
        /// </summary>
        private async void InitializeSmartPayObj()
        {
            SmartPays = await DataAccess.SmartPay.GetAsync();
            if (SmartPays != null && SmartPays.Count > 0)
            {
                // The button is added only when an entry named exactly "MSP" exists; otherwise the
                // page is left unchanged.
                if (SmartPays.Find(msp => msp.payname == "MSP") != null)
                {
                    InitializeSmartPayButton();
                }
            }
        }

        /// <summary>
        /// Each call appends another button to slPay, so it should run once per page.
        /// </summary>
        private void InitializeSmartPayButton()
        {
            MyButton btnMSP = new MyButton
            {
                ImageSource = "mspicon.png",
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = AppResources.SmartPay,
                TextColor = Color.Black,
                BackgroundColor = (Color)Application.Current.Resources["HfColor"]
            };
            // The inverse converter makes the button enabled exactly when IsEnableSaveBtn is
            // false. The binding resolves against the BindingContext that the button inherits from
            // slPay.
            btnMSP.SetBinding(VisualElement.IsEnabledProperty, nameof(IsEnableSaveBtn), BindingMode.Default, new InverseBoolConverter());
            btnMSP.Clicked += SmartPay_Clicked;
            slPay.Children.Add(btnMSP);
        }

        private async void InitializeQRCodeScanner()
        {
            var zview = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The scanner can report several results in a row. Clearing IsScanning on the main
            // thread lets only the first result close the popup and show then hide the loading
            // dialog.
            zview.OnScanResult += (result) => Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (!zview.IsScanning) return;
                zview.IsScanning = false;
                await PopupNavigation.Instance.PopAsync(true);
                await AlertDialog.ShowLoading($"{AppResources.Loading}...");
                await AlertDialog.HideLoading();
                return;
            });

            var overlay = new ZXingDefaultOverlay();

            // Both views sit in the grid's single cell, so the overlay is drawn over the camera
            // view.
            var grd = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zview, overlay
                }
            };
            var btnCancel = new MyButton
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
            };
            // Closes the top popup, which is the scanner page pushed below.
            btnCancel.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };

            var slBtn = new StackLayout
            {
                Children = { btnCancel },
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 5, 10, 10),
            };

            var popup = new PopupPage
            {
                Content = new StackLayout()
                {
                    Children = { grd, slBtn },
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
            };

            // Pushed without animation; the scan and cancel handlers pop it with animation.
            await PopupNavigation.Instance.PushAsync(popup, false);
        }

        /// <summary>
        /// Returns true when no account is selected; a selected account must have the same currency
        /// as the voucher.
        /// </summary>
        private async Task<bool> IsValidAccountCurrency()
        {
            if (SelectedAccount != null && Voucher.currid != SelectedAccount.currid)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Voucher.customerid must have a value, because both casts throw otherwise. Returns
        /// quietly if loading the credit vouchers fails.
        /// </summary>
        private async Task DoOffsetProcess()
        {
            // Type "f" is used both on the record and when asking for the next cash-receive
            // reference, so the reference belongs to the same type.
            SaleCashReceive = new Models.SaleCashReceive()
            {
                branchid = Variables.CurrentUser.branchid,
                cash_receive_id = Guid.NewGuid(),
                currid = Voucher.currid,
                customerid = (Guid)Voucher.customerid,
                sale_customer = await ObjectDataManager.GetSaleCustomer((Guid)Voucher.customerid),
                invtype = "f",
                receive_date = Voucher.invdate,
                receive_amount = Payment.receive,
                remark = "",
                cash_receive_ref_id = await DataAccess.SaleCashReceive.GetCashReceiveRefId("f"),
                offsetid = Voucher.voucherid,
                accid = SelectedAccount?.accid
            };
            SaleCashReceive.currency = await ObjectDataManager.GetCurrency(SaleCashReceive.currid);
            // The rate falls back to 1 when no currency record is found.
            SaleCashReceive.curr_rate = SaleCashReceive.currency?.rate ?? 1;
            if (!await GetCreditVouchersByCustomer())
            {
                return;
            }
            // Allocation runs before the popup so the rows already carry their receive amounts,
            // balances and colours when shown.
            CalculateCreditAmtOnVoucherByReceive();
            await OpenCreditVoucherPopup();
        }

        /// <summary>
        /// Returns false only when an exception occurs, after hiding the loader and showing its
        /// message. A null result still returns true and leaves CreditVouchers as they were.
        /// </summary>
        private async Task<bool> GetCreditVouchersByCustomer()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
                AllSaleVoucherList.Clear();
                List<SaleVoucherSync> resultList = (await APIAccess.sale_voucher.GetCreditVouchersOfCustomer((Guid)Voucher.customerid, Variables.CurrentUser.branchid))?.ToDerived<Model.sale_voucher, SaleVoucherSync>();
                if (resultList != null)
                {
                    // Only invoice types "s" and "b" are kept, oldest first. This order decides
                    // which vouchers the allocation pays first.
                    AllSaleVoucherList.AddRange(resultList.Where(v => v.invtype == "s" || v.invtype == "b").OrderBy(d => d.invdate));
                    FilterData();
                }
                await AlertDialog.HideLoading();
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rows start fully selected with no receive or discount, and with current_balance equal to
        /// total_balance. Vouchers in other currencies are dropped.
        /// </summary>
        private void FilterData()
        {
            List<SaleVoucherSync> list = AllSaleVoucherList.FindAll(v => v.currid == Voucher.currid);
            CreditVouchers = list.Select(d => new CreditVoucher
            {
                voucherid = d.voucherid,
                voucher_ref_id = d.voucher_ref_id,
                invdate = d.invdate,
                total_lineamount = d.total_lineamount,
                total = d.total,
                currid = d.currid,
                curr_rate = d.curr_rate,
                total_payment = d.total_payment,
                total_balance = d.total_balance,
                discount_amount = d.discount_amount,
                current_receive = 0,
                current_balance = d.total_balance,
                current_discount = 0,
                isselectedrow = true
            }).ToList();
        }

        /// <summary>
        /// Walks the rows in order, handing the remaining amount to each selected row while at
        /// least 1 is left. For example, a receive of 150 against balances 100 and 80 pays 100 then
        /// 50, leaving CurrentBalance at 30. A receive of 200 pays 100 then 80 and records 20 as
        /// change.
        /// </summary>
        private void CalculateCreditAmtOnVoucherByReceive()
        {
            decimal totalCreditAmt = SaleCashReceive.receive_amount;
            SaleVoucherCashReceiveList.Clear();
            foreach (var item in CreditVouchers.Select((value, index) => new { value, index }))
            {
                CreditVoucher cv = item.value;
                // Every row is reset first, so repeated calls recompute from scratch instead of
                // adding to earlier amounts.
                cv.current_receive = 0;
                cv.current_balance = cv.total_balance;
                cv.backgroundColor = Color.White;

                if (totalCreditAmt >= 1 && cv.isselectedrow)
                {
                    // Numbers the new detail one past the highest existing detailno on that
                    // voucher, or 1 when it has none.
                    int detailno = cv.sale_vouchers_cashreceives.Any() ? cv.sale_vouchers_cashreceives.Max(v => v.detailno) + 1 : 1;

                    Models.SaleVoucherCashReceive sch = new Models.SaleVoucherCashReceive
                    {
                        cash_receive_id = SaleCashReceive.cash_receive_id,
                        currid = Voucher.currid,
                        date = DateTime.Now,
                        detailno = detailno,
                        voucherid = cv.voucherid,
                        paytype = "",
                        change_given = 0,
                        discount = cv.current_discount,
                        payref = "",
                        accid = SelectedAccount?.accid
                    };
                    sch.curr_rate = Functions.GetCurrencyRate(sch.currid);

                    // The payment is capped at the balance minus the row's discount; otherwise the
                    // whole remainder is taken.
                    decimal allocAmt = (totalCreditAmt + cv.current_discount) > cv.total_balance ? cv.total_balance - cv.current_discount : totalCreditAmt;
                    // Rounded to the currency's decimal places with midpoints away from zero, so
                    // 10.125 at two places becomes 10.13.
                    sch.receive = SaleCashReceive.currency != null
                        ? Math.Round(allocAmt, SaleCashReceive.currency.dec_place, MidpointRounding.AwayFromZero)
                        : allocAmt;

                    cv.current_receive = sch.receive;
                    cv.current_balance = cv.total_balance - cv.current_discount - cv.current_receive;
                    if (cv.current_receive > 0)
                    {
                        cv.backgroundColor = Color.FromHex("#bff3a5");
                    }
                    else
                    {
                        cv.backgroundColor = Color.White;
                    }
                    // The remainder is reduced by the full net balance, not the rounded receive. A
                    // partly covered row therefore makes it negative, and later rows fail the
                    // at-least-1 test.
                    totalCreditAmt += cv.current_discount;
                    totalCreditAmt -= cv.total_balance;

                    // Change is recorded only when the final row in the list is the one allocated.
                    // If that row is deselected, any surplus is not stored.
                    if (item.index == CreditVouchers.Count - 1 && totalCreditAmt > 0)
                    {
                        sch.change_given = totalCreditAmt;
                    }


                    SaleVoucherCashReceiveList.Add(sch);
                }
                else
                {
                    // Deselected rows, and rows reached after the money runs out, lose any
                    // discount entered on them.
                    cv.current_discount = 0;
                }
            }

            // Unselected and unpaid rows count at their full balance.
            CurrentBalance = CreditVouchers.Sum(cv => cv.current_balance);
        }

        /// <summary>
        /// The first check rejects a receive larger than all open balances combined. The second
        /// rejects one that the allocation did not fully place. For example, 150 against 100 and 80
        /// with the second row deselected places only 100 and fails.
        /// </summary>
        private async Task<bool> CheckValidationForOffset()
        {
            if (SaleCashReceive.receive_amount > CreditVouchers.Sum(s => s.total_balance))
            {
                await AlertDialog.ShowWarningDialog(AppResources.CreditReceiveWarning);
                return false;
            }
            if (SaleCashReceive.receive_amount > SaleVoucherCashReceiveList.Sum(s => s.receive))
            {
                await AlertDialog.ShowWarningDialog("Offset amount is greater than credit invoices total balance.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the seven-column title row for the voucher list. Labels bound to
        /// IsVisibleTabletLabel show on the wide layout. The single voucher label bound to
        /// IsVisibleMobileLabel shows on the narrow one.
        /// </summary>
        private StackLayout InitializeHeader()
        {
            Label labelVoucherId = new Label
            {
                Text = AppResources.VoucherId + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            labelVoucherId.SetBinding(VisualElement.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            Label labelMobileVoucherId = new Label
            {
                Text = AppResources.Voucher,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            labelMobileVoucherId.SetBinding(VisualElement.IsVisibleProperty, nameof(IsVisibleMobileLabel));

            Label labelVAmt = new Label
            {
                Text = AppResources.TotalAmount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            labelVAmt.SetBinding(VisualElement.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            Label labelPrevBal = new Label
            {
                Text = AppResources.PrevBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            labelPrevBal.SetBinding(VisualElement.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            Label labelPayment = new Label
            {
                Text = AppResources.Payment,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            Label labelDiscount = new Label
            {
                Text = AppResources.CurrentDiscount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            Label labelBalance = new Label
            {
                Text = AppResources.CurrentBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
                LineHeight = 0.5
            };

            Grid grd = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                BackgroundColor = Color.Transparent,
            };
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The same cold definition is added three times, so those three columns share one
            // width setting.
            grd.ColumnDefinitions.Add(cold);
            grd.ColumnDefinitions.Add(cold);
            grd.ColumnDefinitions.Add(cold);
            // Column 3 holds the narrow-layout voucher label and uses voucold for its width.
            grd.ColumnDefinitions.Add(voucold);
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grd.Children.Add(labelVoucherId, 0, 0);
            grd.Children.Add(labelVAmt, 1, 0);
            grd.Children.Add(labelPrevBal, 2, 0);
            grd.Children.Add(labelMobileVoucherId, 3, 0);
            grd.Children.Add(labelDiscount, 4, 0);
            grd.Children.Add(labelPayment, 5, 0);
            grd.Children.Add(labelBalance, 6, 0);

            Frame fHeader = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { grd } }
            };
            // The frame is wrapped in a StackLayout, and the caller decides where it is placed.
            return new StackLayout { Children = { fHeader } };
        }
    }
}
