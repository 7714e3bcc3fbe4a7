/*
 * Code-built popups and event handlers for the purchase voucher detail view: a tax popup, an
 * exchange-rate popup, a currency picker, conversion of an order into a purchase voucher, row
 * deletion and phone/tablet layout switching. Each popup is a PopupPage whose BindingContext is
 * this view, so its entries read and write the view's TaxAmt, TaxPercent and ExchangeRate
 * properties. Continue copies those values back onto PurchaseVoucher, recalculates it with
 * PurchaseManager.CalculateVoucher and raises OnDataChanged with "VoucherObjChange". IsTapped*
 * flags shared across handlers stop a second tap from building a duplicate popup or rerunning an
 * action that is still in progress.
 */
using RalriVio.Controls;
using RalriVio.Models;
using RalriVio.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static RalriVio.Globals.Variables;
using Rg.Plugins.Popup.Services;
using RalriVio.Globals;
using Rg.Plugins.Popup.Pages;
using RalriVio.Resources;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView : ContentView
    {
        async Task OpenTaxPopup()
        {
            // The tax popup also refuses to open while the discount or freight-charge flag is set,
            // so at most one of these three popups is being built at a time.
            if (IsTappedDiscount || IsTappedFreightCharge || IsTappedTax)
            {
                return;
            }
            IsTappedTax = true;
            #region Label
            BoxView boxView1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView boxView2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            Image closeImg = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer closeModalTGR = new TapGestureRecognizer();
            closeModalTGR.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeImg.GestureRecognizers.Add(closeModalTGR);
            StackLayout stackLayout1 = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {Text = AppResources.Tax,FontSize=18,Style = (Style)Application.Current.Resources["BoldTextStyle"],},
                    closeImg

                }
            };
            #endregion

            //Tax Percent
            var eTotalTaxAmount = new NumericEntry()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Globals.Functions.GetDecFormat(PurchaseVoucher.currid),
                IsReadOnly = true,
                Margin=new Thickness(0,0,30,0),
            };
            // Until BindingContext is set to this view further down, the binding has no source;
            // the property is seeded from the voucher right after, so the popup opens with the
            // stored tax amount.
            eTotalTaxAmount.SetBinding(NumericEntry.NumberValueProperty, "TaxAmt", mode: BindingMode.TwoWay);
            TaxAmt = PurchaseVoucher.tax_amount;
            var eTaxPercent = new NumericEntry()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FormatString = Options.options.DcPercentDecFormat,
                WidthRequest = 70,
            };

            eTaxPercent.SetBinding(NumericEntry.NumberValueProperty, "TaxPercent", mode: BindingMode.TwoWay);
            TaxPercent = PurchaseVoucher.tax_per;

            // Each change of the percent recomputes the amount from the voucher and rounds it away
            // from zero to Voucher_CurrDecplace places; with 2 places, a computed 12.345 becomes
            // 12.35. The amount entry is read-only, so the percent is the only input.
            eTaxPercent.NumberValueChanged += (sd, er) =>
            {
                TaxAmt = Math.Round(PurchaseManager.CalculateVoucherTaxAmount(PurchaseVoucher, TaxPercent), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            };

            Button btnTaxPercentMinus = new Button() { Text = "-",BackgroundColor=(Color)Application.Current.Resources["HfColor"],HorizontalOptions=LayoutOptions.Start,VerticalOptions=LayoutOptions.Center,WidthRequest=40,HeightRequest=40,FontSize=16 };
            btnTaxPercentMinus.Clicked += (sd, er) =>
            {
                // Values below 1 are left as they are, so the minus button never takes the percent
                // below zero: 3.5 becomes 2.5, but 0.5 stays 0.5.
                if (TaxPercent < decimal.One)
                {
                    return;
                }
                else
                {
                    TaxPercent -= 1;
                }
            };
            Button btnTaxPercentPlus = new Button() { Text = "+",BackgroundColor=(Color)Application.Current.Resources["HfColor"],HorizontalOptions=LayoutOptions.End, VerticalOptions=LayoutOptions.Center,WidthRequest=40,HeightRequest=40,FontSize=16 };
            btnTaxPercentPlus.Clicked += (sd, er) =>
            {
                // The plus button is ignored when the percent already equals 100.
                if (TaxPercent == 100)
                {
                    return;
                }

                TaxPercent += 1;

            };

            Label label = new Label() { Text = "%", Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
            StackLayout stackLayout2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { eTotalTaxAmount, btnTaxPercentMinus, eTaxPercent,  label,btnTaxPercentPlus}
            };
            MyButton btContinue = new MyButton { Style = (Style)Application.Current.Resources["ContinueButton"], HorizontalOptions = LayoutOptions.EndAndExpand }; 
            btContinue.Clicked += async (sd, er) =>
            {
                
                
                // The amount is rounded again because it is bound two-way and may not have passed
                // through the percent handler. Both values are stored before CalculateVoucher
                // runs, so the recalculation works on the new tax.
                PurchaseVoucher.tax_amount = Math.Round(TaxAmt, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
                PurchaseVoucher.tax_per = TaxPercent;

                PurchaseManager.CalculateVoucher(PurchaseVoucher);
                // The parent is notified before the popup closes, with the same event key the
                // exchange-rate popup uses.
                OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);

                await PopupNavigation.Instance.PopAsync(true);
            };
            StackLayout stackLayout6 = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { btContinue }
            };

            Frame frame = new Frame();
            frame.Content = new StackLayout
            {
                Children =
                {
                    stackLayout1,
                    boxView1,
                    stackLayout2,
                    boxView2,
                    stackLayout6
                }
            };
            frame.BackgroundColor = Color.White;
            frame.Padding = new Thickness(0, 0, 0, 0);
            frame.CornerRadius = 5;
            frame.WidthRequest = 350;
            frame.VerticalOptions = LayoutOptions.Center;
            frame.HorizontalOptions = LayoutOptions.Center;
            PopupPage popupPage = new PopupPage { Content = frame };
            popupPage.BindingContext = this;
            // Tapping the background does not dismiss the popup, so it closes only through the
            // close image or Continue.
            popupPage.CloseWhenBackgroundIsClicked = false;
            popupPage.Appearing += (sd, er) =>
            {
                // Focus goes to the percent entry on open, since it is the only editable field.
                eTaxPercent.Focus();
            };

            await PopupNavigation.Instance.PushAsync(popupPage, false);
            // The flag is cleared once PushAsync returns, when the popup has been pushed, not when
            // it closes.
            IsTappedTax = false;
        }

        async Task OpenExchangeRatePopup()
        {
            // Unlike the tax popup, this guard checks only its own flag.
            if (IsTappedCurrRate)
            {
                return;
            }
            IsTappedCurrRate = true;
            #region Highline_Popup
            BoxView boxView1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView boxView2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            Image closeImg = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer closeModalTGR = new TapGestureRecognizer();
            closeModalTGR.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeImg.GestureRecognizers.Add(closeModalTGR);
            StackLayout stackLayout1 = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {Text = AppResources.ExchangeRate,FontSize=18,Style = (Style)Application.Current.Resources["BoldTextStyle"],},
                    closeImg

                }
            };
            #endregion

            var eExchangeRate = new NumericEntry()
            {
                HorizontalTextAlignment = TextAlignment.End,
                FormatString = Globals.Functions.GetDecFormat(PurchaseVoucher.currid)

            };

            eExchangeRate.SetBinding(NumericEntry.NumberValueProperty, "ExchangeRate");
            ExchangeRate = PurchaseVoucher.curr_rate;

            StackLayout stackLayout2 = new StackLayout
            {
                Padding = 10,
                Children = { eExchangeRate }
            };
            MyButton btContinue = new MyButton { Style = (Style)Application.Current.Resources["ContinueButton"], HorizontalOptions = LayoutOptions.EndAndExpand };
            btContinue.Clicked += async (sd, er) =>
            {
                // The new rate is stored on the voucher, rounded away from zero to
                // Voucher_CurrDecplace places, before CalculateMMkCostPerQtyInDetails and then
                // PurchaseManager.CalculateVoucher run, in that order.
                PurchaseVoucher.curr_rate = Math.Round(ExchangeRate, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
                CalculateMMkCostPerQtyInDetails();
                PurchaseManager.CalculateVoucher(PurchaseVoucher);
                OnDataChanged?.Invoke("VoucherObjChange", PurchaseVoucher);
                await PopupNavigation.Instance.PopAsync(true);
            };
            StackLayout stackLayout6 = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand,VerticalOptions=LayoutOptions.EndAndExpand , Orientation = StackOrientation.Horizontal, Padding= 10, Children = { btContinue } };
            Frame frame = new Frame();
            frame.Content = new StackLayout
            {
                Children =
                {
                    stackLayout1,
                    boxView1,
                    stackLayout2,
                    boxView2,
                    stackLayout6
                }
            };
            frame.BackgroundColor = Color.White;
            frame.Padding = new Thickness(0, 0, 0, 0);
            frame.CornerRadius = 5;
            frame.WidthRequest = 350;
            frame.VerticalOptions = LayoutOptions.Center;
            frame.HorizontalOptions = LayoutOptions.Center;
            PopupPage popupPage = new PopupPage { Content = frame };
            popupPage.BindingContext = this;
            popupPage.CloseWhenBackgroundIsClicked = false;

            await PopupNavigation.Instance.PushAsync(popupPage, false);
            IsTappedCurrRate = false;

        }

       /// <summary>
       /// Runs on each size allocation, so the phone or tablet arrangement is applied again
       /// whenever the size changes.
       /// </summary>
       protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phone layout: column cold collapses to zero, multi_cold takes one star, curr_cold
            // takes 0.8 star and row rowd sizes to its content. The mobile label is shown instead
            // of the tablet one.
            if (Variables.isPhone)
            {
                cold.Width = new GridLength(0);
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                curr_cold.Width = new GridLength(0.8, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
                // The currency/exchange-rate block is placed in h_grid at column 1, row 0 beside
                // the header on phones, and at column 0, row 1 below it on tablets. It is skipped
                // while either element is null.
                if (h_grid != null && slCurrency_Exrate != null)
                {
                    slCurrency_Exrate.HorizontalOptions = LayoutOptions.EndAndExpand;
                    h_grid.Children.Add(slCurrency_Exrate,1,0);
                }
            }
            else
            {
                // Tablet layout is the reverse: cold gets the star width, the phone-only column
                // and row collapse to zero, and the tablet label is shown.
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = new GridLength(0);
                curr_cold.Width = new GridLength(0);
                rowd.Height = new GridLength(0);
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
                if (h_grid != null && slCurrency_Exrate != null)
                {
                    slCurrency_Exrate.HorizontalOptions = LayoutOptions.StartAndExpand;
                    h_grid.Children.Add(slCurrency_Exrate, 0, 1);
                }
            }
            if (CloseSwipeView != null)
            {
                // Any open swipe view is closed after a size change through the optional
                // CloseSwipeView callback.
                CloseSwipeView();
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (!isPhone)
            {
                boxview.IsVisible = false;
            }

            // The width and title are updated before base.LayoutChildren, so children are laid out
            // with the current DataTemplateWidth.
            DataTemplateWidth = width;
            AssignTitle();
            base.LayoutChildren(x, y, width, height);
        }
        private void MpCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picker selection goes through the same DoProcessAfterCurrencyChanged step as the
            // currency popup's selection handler.
            DoProcessAfterCurrencyChanged();
        }
        private void EDiscountPercent_NumberValueChanged(object sender, decimal e)
        {

            // Skipped while eDiscountAmt has focus, so a percent change does not overwrite an
            // amount the user is typing.
            if (eDiscountAmt.IsFocused)
            {
                return;
            }
            // A positive percent makes the amount read-only and derives it from the voucher's
            // total_lineamount; at 0 the amount stays editable. The result is rounded away from
            // zero to Voucher_CurrDecplace places.
            IsReadonlyDiscountAmount = DiscountPercent > decimal.Zero;
            DiscountAmt = Math.Round(PurchaseManager.CalculateVoucherDisAmount(PurchaseVoucher.total_lineamount, DiscountPercent), Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
        }

        
        private async void BtnConvertToPurchaseVoucher_Clicked(object sender, EventArgs e)
        {
            if (IsTappedConvertToVoucher)
            {
                return;
            }
            // The flag is cleared in finally, so every path, including the early returns inside
            // try, releases it.
            IsTappedConvertToVoucher = true;

            try
            {
                #region dialog
                if (await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + PurchaseVoucher.voucher_ref_id + " " + AppResources.ConfirmConvertToPurchaseVoucher))
                {
                    // A locked order can only be converted by a user with Unlock permission for
                    // the "o" permission type at the voucher's invdate. The user must also
                    // confirm, and only then is the lock cleared on the in-memory voucher.
                    if(PurchaseVoucher.@lock)
                    {
                        if(!Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"),PermissionStatus.Unlock,PurchaseVoucher.invdate))
                        {
                            await AlertDialog.ShowInformationDialog("Purchase order(PO) is locked but you don't have a permission to unlock.");
                            return;
                        }
                        if(!await AlertDialog.ShowConfirmationDialog("Purchase order(PO) is locked.Do you want to unlock?"))
                        {
                            return;
                        }
                        PurchaseVoucher.@lock = false;
                    }

                    bool wholeInvoiceConvert = await AlertDialog.ShowConfirmationDialog("Click '"+AppResources.Yes+"' to convert the whole invoice.Click '"+AppResources.No+"' to convert partially.");

                    // Answering No switches to partial conversion in OpenOrderQtyConfirmPopup, and
                    // this handler stops without saving.
                    if (!wholeInvoiceConvert)
                    {
                        await OpenOrderQtyConfirmPopup();
                        return;
                    }
                    
                    #endregion
                    await AlertDialog.ShowLoading(AppResources.Loading);

                    #region AssignData
                    // AssignPurchaseVoucherData returns a voucher that replaces PurchaseVoucher,
                    // and that returned object is what gets saved.
                    PurchaseVoucher = await AssignPurchaseVoucherData(PurchaseVoucher, true);
                    #endregion AssignData
                    #region DatabaseAction

                    // After a successful save, all popups are closed and Shell navigates to the
                    // route chosen by invtype and is_remainingstock. The query passes From=list
                    // and the saved voucherid. A failed save just hides the loading indicator.
                    if (await PurchaseManager.SaveVoucher(PurchaseVoucher))
                    {
                        await PopupNavigation.Instance.PopAllAsync(true);
                        await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType(PurchaseVoucher.invtype,PurchaseVoucher.is_remainingstock)}?From=list&ServerDataVoucherId={PurchaseVoucher.voucherid}");
                    }
                    #endregion

                    await AlertDialog.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Any exception hides the loading indicator and shows its message, whether or not
                // the indicator was shown.
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedConvertToVoucher = false;
            }


        }

        private async void Picker_GestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Does nothing while the currency popup is already open or the currency cannot be
            // edited.
            if(IsTappedCurrency || !IsEditableCurrency)
            {
                return;
            }

            var items =GetCurrencyData();

            // Heights are sized at 45 per currency: with 4 currencies the list is 180 high and the
            // frame 230, the extra 50 being for the close button.
            var currencyList = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                ItemsSource = items,
                HeightRequest = 45 * items.Count,
                ItemTemplate = new DataTemplate(() =>
                {


                    Label lblPosList = new Label();
                    lblPosList.Style = (Style)Application.Current.Resources["TextStyle"];
                    lblPosList.SetBinding(Label.TextProperty, "curr_name");
                 
                    return new StackLayout()
                    {
                        Children =
                        {
                            lblPosList,
                        },
                        Padding = 10
                    };
                }),


            };
            currencyList.SelectionChanged += async (sd, args) =>
            {
                // Empty selections and items that are not Currency are ignored. A valid pick is
                // set on the voucher, processed by DoProcessAfterCurrencyChanged and closes the
                // popup.
                if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                    return;

                if (!(args.CurrentSelection.First() is Currency currency))
                    return;
                PurchaseVoucher.currency = currency;
                DoProcessAfterCurrencyChanged();
                await PopupNavigation.Instance.PopAsync(true);
            };
            MyButton btnClose = new MyButton { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Style = (Style)(Application.Current.Resources["CancelButton"]), Margin = new Thickness(0, 0, 10, 0) };
            btnClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            var page = new PopupPage()
            {
                Content = new Frame()
                {
                    Content = new StackLayout()
                    {
                        Children =
                        {
                            currencyList,
                            btnClose

                        },
                        Padding = 0,
                        Spacing = 0
                    },
                    BackgroundColor = Color.White,
                    Margin = 10,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 300,
                    HeightRequest = 45 * items.Count + 50
                },

                
            };
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            page.Disappearing += (sd, er) =>
            {
                // This flag is cleared when the page disappears, not after the push, so it stays
                // set for as long as the picker is open.
                IsTappedCurrency = false;
            };

            // The flag is set before the push so that a second tap during the push is rejected.
            IsTappedCurrency = true;
            await PopupNavigation.Instance.PushAsync(page, false);
        }

        void OnDelButtonCommand(object parameter)
        {
            if (IsTappedRowDelete)
            {
                return;
            }
            IsTappedRowDelete = true;

            IsDeletingRow = true;
            var deletedRow = parameter as PurchaseVoucherDetail;
            if (deletedRow == null)
            {
                return;
            }
           // Rows are matched by detailno and only the first match is removed. If no row matches,
           // the list and totals stay unchanged and DoProcessAfterDetailListChanges is not called.
           int deleteIndex=PurchaseVoucherDetailList.FindIndex(d=>d.detailno==deletedRow.detailno);
            if(deleteIndex >= 0)
            {
                PurchaseVoucherDetailList.RemoveAt(deleteIndex);
                DoProcessAfterDetailListChanges();
            }
            IsTappedRowDelete = false;
        }
    }
}
