/*
 * Supports the supplier dashboard page with a ledger filter popup, the page's appearing and resize
 * logic, and tap handlers that open the supplier detail page through Shell routes with query
 * parameters. The tap handlers and the filter popup share the IsNavigating flag, which keeps
 * repeated taps from starting a second navigation. Popup choices are held in temp fields until OK
 * copies them into the view model and saves them in the local FilterField record. OnAppearing
 * reads that record back when no SupplierId is set, so the last supplier, dates and currency come
 * back on later visits. Searching for a supplier writes the choice into the same record and
 * reloads the dashboard.
 */
using System;
using System.Linq;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SupplierDashboardPage : ContentPage
    {
        #region Filtering and personalledger

        /// <summary>
        /// Builds the ledger filter popup in code: a header with a close image, then currency,
        /// from-date and to-date inputs, then an OK button. Each input writes only to its temp
        /// field, so closing with the close image leaves the view model as it was.
        /// </summary>
        private async System.Threading.Tasks.Task OpenFilterPopupForLedgers()
        {
            // OK builds a route from the selected supplier's id, so a supplier must be chosen
            // before the popup opens.
            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                return;
            }
            // The flag is set before the popup is pushed and cleared only after PushAsync returns,
            // so a quick second tap is ignored.
            if (IsNavigating) return;
            IsNavigating = true;

            // Two thin dark dividers with negative vertical margins that pull the neighbouring
            // sections closer. cv sits above the scroll area and cv1 below it.
            var cv = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            var cv1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            var closeBtn = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var closeBtnTapped = new TapGestureRecognizer();
            // Closing pops the popup without copying the temp values, which discards any changes.
            closeBtnTapped.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();

            };
            closeBtn.GestureRecognizers.Add(closeBtnTapped);

            var sLayout2 = new StackLayout()
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Choose Date",
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 18
                    },
                    closeBtn
                }
            };

            var label4 = new Label
            {
                Text = AppResources.Currency,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            // The entry and the picker have opposite visibility, so a user level that disallows
            // foreign currency gets a read-only currency name instead of a picker.
            var entryCurrency = new Entry
            {
                IsReadOnly = true,
                TextColor = Color.Gray,
                IsVisible = !Variables.CurrentUser.userLevel.allowforeigncurr
            };
            entryCurrency.SetBinding(Entry.TextProperty, new Binding("SelectedCurrency.curr_name", source: viewModel));

            MyPicker pickerCurrency = new MyPicker
            {
                ItemsSource = viewModel.DataCurrencyList,
                DisplayMember = "curr_name",
                IsVisible = Variables.CurrentUser.userLevel.allowforeigncurr
            };
            pickerCurrency.SetBinding(MyPicker.SelectedItemProperty, new Binding(nameof(viewModel.SelectedCurrency), source: viewModel));
            // Seeding the temp value with the current currency means pressing OK without touching
            // the picker keeps the same currency.
            tempSelectedCurrency = viewModel.SelectedCurrency;
            pickerCurrency.SelectedItemChanged += (sd, er) =>
            {
                // Any selection that is not a Currency is ignored, so the temp value keeps the
                // last valid currency.
                if (!(er.SelectedItem is Currency temp)) return;
                tempSelectedCurrency = temp;
            };

            var sLayoutCurency = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    label4,
                    entryCurrency,
                    pickerCurrency
                }
            };

            var label1 = new Label
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var label2 = new Label
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            var dateStart = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedlsDate,
                Format = Model.variables._default_date_format
            };
            dateStart.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedlsDate));
            // The temp dates start as the view model's dates. The handlers store NewDate.Date,
            // which drops the time of day.
            tempSelectedlsDate = viewModel.SelectedlsDate;
            dateStart.DateSelected += (sd, er) =>
            {
                tempSelectedlsDate = er.NewDate.Date;
            };
            var dateEnd = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedleDate,
                Format = Model.variables._default_date_format
            };
            dateEnd.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedleDate));
            tempSelectedleDate = viewModel.SelectedleDate;
            dateEnd.DateSelected += (sd, er) =>
            {
                tempSelectedleDate = er.NewDate.Date;
            };

            var sLayoutStartDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    label1,
                    dateStart
                }
            };
            var sLayoutEndDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    label2,
                    dateEnd
                }
            };

            var sLayout1 = new StackLayout
            {
                Padding = 10,
                Children =
                {
                    sLayoutCurency,
                    sLayoutStartDate,
                    sLayoutEndDate
                }
            };

            var sv = new ScrollView
            {
                Content = sLayout1
            };
            var btnOK = new MyButton
            {
                Style = (Style)Application.Current.Resources["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Commits the temp values to the view model, then updates the stored FilterField. An
            // existing record keeps its other fields and gets new dates; otherwise a new record is
            // created. The currency id and currency are set in both cases before saving.
            btnOK.Clicked += async (sd, er) =>
            {
                viewModel.SelectedlsDate = tempSelectedlsDate;
                viewModel.SelectedleDate = tempSelectedleDate;
                viewModel.SelectedCurrency = tempSelectedCurrency;

                var obj = await DataAccess.FilterField.GetAsync();
                if (obj != null)
                {
                    obj.sdate = viewModel.SelectedlsDate;
                    obj.edate = viewModel.SelectedleDate;
                }
                else
                {
                    obj = new FilterField()
                    {
                        sdate = viewModel.SelectedlsDate,
                        edate = viewModel.SelectedleDate
                    };
                }

                obj.currid = viewModel.SelectedCurrency.currid;
                obj.currency = viewModel.SelectedCurrency;
                await Functions.SetFilterFieldsToLocalDb(obj);

                // Removes focus from the page before the popup is popped and the app navigates
                // away.
                Unfocus();

                await PopupNavigation.Instance.PopAsync();

                // The dates go into the query string as year-month-day with four, two and two
                // digits. This keeps them free of culture-specific formatting.
                string sDate = viewModel.SelectedlsDate.ToString("yyyy-MM-dd");
                string eDate = viewModel.SelectedleDate.ToString("yyyy-MM-dd");

                // Type=l selects the ledger view of the detail page. The other handlers in this
                // page pass do, p, r or o.
                await Shell.Current.GoToAsync($"SupplierDashboardDetailPage?SupplierId={viewModel.SelectedSupplier?.supplierid}&CurrencyId={viewModel.SelectedCurrency?.currid}&SelectedsDate={sDate}&SelectedeDate={eDate}&Type=l");

            };

            var sLayoutButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
                {
                    btnOK
                }
            };

            var frame = new Xamarin.Forms.Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        sLayout2,
                        cv,
                        sv,
                        cv1,
                        sLayoutButtons
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // Background taps do not close the popup, so only the close image or OK dismiss it.
            var dialogPage = new PopupPage
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };

            dialogPage.Appearing += async (sd, er) =>
            {
                await System.Threading.Tasks.Task.Delay(80);
            };

            // The popup is pushed without animation.
            await PopupNavigation.Instance.PushAsync(dialogPage, false);
            IsNavigating = false;

        }

        #endregion
        /// <summary>
        /// When no SupplierId was given, the last saved filter fills in the supplier id, dates and
        /// currency. Data is loaded on the first appearance, and later only when the shared refresh
        /// flag is set. Because the method is async void, every failure is caught here and shown in
        /// an error dialog.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (string.IsNullOrWhiteSpace(SupplierId))
                {
                    var obj = await DataAccess.FilterField.GetWithChildAsync();
                    if (obj != null)
                    {
                        // Whether the saved supplier child was loaded decides the id. With no
                        // supplier child the id becomes an empty string, as it does when nothing
                        // is saved.
                        if (obj.supplier != null)
                            SupplierId = obj.supplierid.ToString();
                        else
                            SupplierId = "";
                        viewModel.SelectedlsDate = obj.sdate;
                        viewModel.SelectedleDate = obj.edate;
                        viewModel.SelectedCurrency = obj.currency;
                    }
                    else
                    {
                        SupplierId = "";
                    }
                }

                // Once initialised, returning to the page skips reloading unless another part of
                // the app has asked for a refresh.
                if (isInitialized && !ShouldRefresh.IsShouldRefreshDataInSupplierDashboard)
                {
                    return;
                }
                await viewModel.GetData();
                // After a refresh, the selection is replaced by the supplier with the same id from
                // the reloaded list. If that supplier is no longer in the list, FirstOrDefault
                // gives null and the selection is cleared.
                if (isInitialized && ShouldRefresh.IsShouldRefreshDataInSupplierDashboard && viewModel.SelectedSupplier != null)
                {
                    viewModel.SelectedSupplier = viewModel.DataSupplierList.FirstOrDefault(d => d.supplierid == viewModel.SelectedSupplier.supplierid);
                }
                // Setting isInitialized and clearing the refresh flag here makes the next
                // appearance reuse the loaded data.
                isInitialized = true;
                ShouldRefresh.IsShouldRefreshDataInSupplierDashboard = false;

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Waits 50 ms before calling the base method and adjusting the layout. Header height then
        /// depends only on whether the device is a phone: 135 on phones, 200 otherwise.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            await System.Threading.Tasks.Task.Delay(50);
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                viewModel.HeaderHeight = 135;
            }
            else
            {
                viewModel.HeaderHeight = 200;
            }

            // Widths under 530 use Row direction and give the three voucher frames a bottom margin
            // of 10. At 530 or more, Column direction is used, with a right margin of 5 on the
            // credit return, order and net amount frames and a left margin of 5 on the credit
            // frame, leaving a 10-unit gap between neighbours.
            if (width < 530)
            {
                flFirstLayout.Direction = flSecondLayout.Direction = FlexDirection.Row;
                fOrderVoucher.Margin = fCreditReturnVoucher.Margin = fCreditVoucher.Margin = new Thickness(0, 0, 0, 10);
            }
            else
            {
                flFirstLayout.Direction = flSecondLayout.Direction = FlexDirection.Column;
                fCreditReturnVoucher.Margin = fOrderVoucher.Margin = fNetAmount.Margin = new Thickness(0, 0, 5, 10);
                fCreditVoucher.Margin = new Thickness(5, 0, 0, 10);
            }
        }
        private async void Plus_Clicked(object sender, EventArgs e)
        {
            await OpenAddNewDataPopup();
        }
        /// <summary>
        /// IsTappedbtnSearch blocks a second search while one is starting. It is cleared through
        /// the DialogAppearing event once the dialog shows, and that handler is detached after the
        /// dialog returns so the next tap doesn't add a second one.
        /// </summary>
        private async void SearchBtn_Clicked(object sender, EventArgs e)
        {
            if (IsTappedbtnSearch)
                return;
            IsTappedbtnSearch = true;
            Action resetSearchTap = () => { IsTappedbtnSearch = false; };
            SupplierChooseDialog.DialogAppearing += resetSearchTap;
            PurchaseSupplier pl = (await SupplierChooseDialog.ChooseSupplierData(true));
            if (pl != null)
            {
                // The selection is set to the result of CloneObj on the picked supplier, and the
                // existing saved filter record is updated with its id and object before the
                // dashboard reloads.
                viewModel.SelectedSupplier = Functions.CloneObj(pl);
                var obj = await DataAccess.FilterField.GetAsync();
                if (obj != null)
                {
                    obj.supplierid = viewModel.SelectedSupplier.supplierid;
                    obj.supplier = viewModel.SelectedSupplier;
                }
                await Functions.SetFilterFieldsToLocalDb(obj);
                viewModel.LoadItemsCommand.Execute(null);
            }
            SupplierChooseDialog.DialogAppearing -= resetSearchTap;
        }
        private async void PersonalLedger_Tapped(object sender, EventArgs e)
        {
            await OpenFilterPopupForLedgers();
        }
        /// <summary>
        /// Opens the delivery order list for the selected supplier. Unlike the voucher handlers
        /// below, it does not check a count first.
        /// </summary>
        private async void DeliveryOrder_Tapped(object sender, EventArgs e)
        {
            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                return;
            }
            if (IsNavigating) return;
            IsNavigating = true;
            await Shell.Current.GoToAsync($"SupplierDashboardDetailPage?SupplierId={viewModel.SelectedSupplier?.supplierid}&Type=do");
            IsNavigating = false;
        }
        private async void CreditSaleVoucher_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored silently when navigation is already running or the dashboard shows
            // no credit purchases. The missing-supplier message only appears after those checks
            // pass.
            if (IsNavigating || viewModel.SupplierDashboardData.credit_purchase_count < 1) return;

            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                return;
            }
            IsNavigating = true;
            await Shell.Current.GoToAsync($"SupplierDashboardDetailPage?SupplierId={viewModel.SelectedSupplier.supplierid}&Type=p");
            IsNavigating = false;

        }

        private async void CreditSaleReturnVoucher_Tapped(object sender, EventArgs e)
        {
            // Same checks as the credit purchase handler, using the purchase return count and
            // route Type=r.
            if (IsNavigating || viewModel.SupplierDashboardData.credit_purchase_return_count < 1) return;

            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                return;
            }

            IsNavigating = true;
            await Shell.Current.GoToAsync($"SupplierDashboardDetailPage?SupplierId={viewModel.SelectedSupplier.supplierid}&Type=r");
            IsNavigating = false;

        }
        private async void CreditSaleOrderVoucher_Tapped(object sender, EventArgs e)
        {
            // Same checks using the purchase order count, then opens the detail page with Type=o.
            if (IsNavigating || viewModel.SupplierDashboardData.purchase_order_count < 1) return;
            if (viewModel.SelectedSupplier == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                return;
            }
            IsNavigating = true;
            await Shell.Current.GoToAsync($"SupplierDashboardDetailPage?SupplierId={viewModel.SelectedSupplier.supplierid}&Type=o");
            IsNavigating = false;
        }
    }
}
