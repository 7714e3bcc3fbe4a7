/*
 * Builds a modal popup in code and shows it, so the user can choose a date range, and for the
 * personal ledger a currency, for the selected customer before the ledger detail page opens. Date
 * choices go into the page's temp fields and reach the view model only when the continue button is
 * pressed. Continue then saves the filter in the local database, closes the popup and navigates
 * through Shell with the customer, both dates and a ledger type in the query. The IsNavigating
 * flag stops a second popup from being built while one is still being pushed.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardPage : ContentPage
    {
        /// <summary>
        /// When isPersonalLedger is true, the popup gets an extra currency row, the currency is
        /// saved with the filter and navigation uses Type=l with a CurrencyId. Otherwise there is
        /// no currency row and navigation uses Type=cl.
        /// </summary>
        async System.Threading.Tasks.Task OpenFilterPopupForLedgers(bool isPersonalLedger = false)
        {
            // Without a customer there is nothing to filter, so the method shows a dialog and
            // returns before IsNavigating is touched.
            if (viewModel.SelectedCustomer == null)
            {
                await Controls.AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }
            // This guard drops repeated taps while an earlier call is still building or pushing
            // its popup.
            if (IsNavigating)
            {
                return;
            }
            IsNavigating = true;
            // These thin separators go above and below the scrollable area, and their negative
            // vertical margins pull them closer to their neighbours.
            BoxView lineStrip = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            BoxView lineStrip2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            Image closeImage = new Image
            {
                Style = (Style)(Application.Current.Resources)["ModalCloseImage"],
            };
            TapGestureRecognizer tapCloseGestureRecognizer = new TapGestureRecognizer();
            // Closing this way only pops the popup, so the temp date values never reach the view
            // model.
            tapCloseGestureRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeImage.GestureRecognizers.Add(tapCloseGestureRecognizer);
            StackLayout headerStackLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Choose Date",
                        FontSize = 18,
                        Style = (Style)(Application.Current.Resources)["BoldTextStyle"],
                    }
                }
            };
            headerStackLayout.Children.Add(closeImage);
            Label currencyLabel = new Label
            {
                Text = AppResources.Currency,
                Style = (Style)(Application.Current.Resources)["TextStyle"],
            };
            // The read-only entry and the picker have opposite visibility on allowforeigncurr.
            // Users without that right see the current currency name, and the others get a picker
            // over DataCurrencyList.
            Entry currEntry = new Entry
            {
                IsReadOnly = true,
                TextColor = Color.Gray,
                IsVisible = !Variables.CurrentUser.userLevel.allowforeigncurr
            };
            currEntry.SetBinding(Entry.TextProperty, new Binding("SelectedCurrency.curr_name", source: viewModel));
            MyPicker currPicker = new MyPicker
            {
                ItemsSource = viewModel.DataCurrencyList,
                DisplayMember = nameof(Currency.curr_name),
                IsVisible = Variables.CurrentUser.userLevel.allowforeigncurr
            };
            currPicker.SetBinding(MyPicker.SelectedItemProperty, new Binding("SelectedCurrency", source: viewModel));
            // The temp value is seeded with the current currency, so pressing continue without
            // touching the picker keeps it.
            tempSelectedCurrency = viewModel.SelectedCurrency;
            currPicker.SelectedItemChanged += (sd, er) =>
            {
                // A selection that is not a Currency, such as null, is ignored and the previous
                // temp value stays.
                if (!(er.SelectedItem is Currency selectedCurrency))
                {
                    return;
                }
                tempSelectedCurrency = selectedCurrency;
            };
            StackLayout curStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                 currencyLabel, currEntry,currPicker
                }
            };

            Label fromLabel = new Label { Text = AppResources.From, Style = (Style)(Application.Current.Resources)["TextStyle"], };
            Label toLabel = new Label { Text = AppResources.To, Style = (Style)(Application.Current.Resources)["TextStyle"], };

            // The start picker opens on the view model's current start date and uses the app's
            // default display format.
            var dsDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedlsDate,
                Format = Model.variables._default_date_format
            };
            dsDatePicker.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedlsDate));
            // The temp value is seeded so that an untouched picker keeps the existing start date
            // on continue.
            tempSelectedlsDate = viewModel.SelectedlsDate;
            dsDatePicker.DateSelected += (sd, er) =>
            {
                // Taking .Date drops any time part, so only the calendar day is stored.
                tempSelectedlsDate = er.NewDate.Date;
            };
            var deDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedleDate,
                Format = Model.variables._default_date_format
            };
            deDatePicker.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedleDate));
            // The end date works the same way as the start date, which keeps an unchanged end date
            // on continue.
            tempSelectedleDate = viewModel.SelectedleDate;
            deDatePicker.DateSelected += (sd, er) =>
            {
                tempSelectedleDate = er.NewDate.Date;
            };
            StackLayout fromStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                 fromLabel, dsDatePicker
                }
            };
            StackLayout toStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                 toLabel, deDatePicker
                }
            };
            StackLayout selectionStackLayout = new StackLayout
            {
                Padding = 10,
            };
            // The currency row is added only for the personal ledger, the same case that saves and
            // sends a currency later.
            if (isPersonalLedger)
            {
                selectionStackLayout.Children.Add(curStackLayout);
            }
            selectionStackLayout.Children.Add(fromStackLayout);
            selectionStackLayout.Children.Add(toStackLayout);
            ScrollView scrollView = new ScrollView { Content = selectionStackLayout };

            var actionButton = new MyButton
            {
                Style = (Style)(Application.Current.Resources)["ContinueButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            actionButton.Clicked += async (sd, er) =>
            {
                // The chosen values are committed here, and later steps read them back from the
                // view model.
                viewModel.SelectedlsDate = tempSelectedlsDate;
                viewModel.SelectedleDate = tempSelectedleDate;
                if (isPersonalLedger)
                {
                    viewModel.SelectedCurrency = tempSelectedCurrency;
                }

                //Save Filter in Local Database
                FilterField field = await DataAccess.FilterField.GetAsync();
                // An existing stored filter is reused so that its other fields survive, and only
                // its dates are replaced. Without one, a new filter holds just the two dates.
                if (field != null)
                {
                    field.sdate = viewModel.SelectedlsDate;
                    field.edate = viewModel.SelectedleDate;
                }
                else
                {
                    field = new FilterField { sdate = viewModel.SelectedlsDate, edate = viewModel.SelectedleDate };
                }
                // The currency is written only for the personal ledger, so a cash ledger filter
                // keeps whatever currency was stored before.
                if (isPersonalLedger)
                {
                    field.currid = viewModel.SelectedCurrency.currid;
                    field.currency = viewModel.SelectedCurrency;
                }

                // The filter is saved before the popup closes and before navigation, so the stored
                // filter already matches when the detail page opens.
                await Globals.Functions.SetFilterFieldsToLocalDb(field);

                // Unfocus clears focus from the popup's inputs before it is popped.
                Unfocus();
                await PopupNavigation.Instance.PopAsync(true);
                // These fixed yyyy-MM-dd strings are what the detail page receives, whatever
                // display format the pickers use.
                var sdate = viewModel.SelectedlsDate.ToString("yyyy-MM-dd");
                var edate = viewModel.SelectedleDate.ToString("yyyy-MM-dd");
                if (isPersonalLedger)
                {
                    // The query keys come from nameof on the detail page's properties, so
                    // renaming those properties keeps the two in step. Type=l selects the personal
                    // ledger, and it is the only one that carries CurrencyId.
                    await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?" +
                    $"{nameof(SaleCustomerDashboardDetailPage.CustomerId)}={viewModel.SelectedCustomer?.customerid}&" +
                    $"{nameof(SaleCustomerDashboardDetailPage.CurrencyId)}={viewModel.SelectedCurrency?.currid}&" +
                    $"{nameof(SaleCustomerDashboardDetailPage.SelectedsDate)}={sdate}&" +
                    $"{nameof(SaleCustomerDashboardDetailPage.SelectedeDate)}={edate}&" +
                    $"Type=l");
                }
                else
                {
                    // The cash ledger query has no CurrencyId and uses Type=cl. Its other keys
                    // come from nameof, just as in the personal branch.
                    await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?" +
                    $"{nameof(SaleCustomerDashboardDetailPage.CustomerId)}={viewModel.SelectedCustomer?.customerid}&" +
                    $"{nameof(SaleCustomerDashboardDetailPage.SelectedsDate)}={sdate}&" +
                    $"{nameof(SaleCustomerDashboardDetailPage.SelectedeDate)}={edate}&" +
                    $"Type=cl");
                }
            };

            StackLayout buttonStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 10,
                Children = { actionButton }
            };

            // The frame is 350 wide, white and centred. From top to bottom it holds the header, a
            // separator, the scrollable choices, a second separator and the continue button.
            var mainContentFrame = new Frame { Content = new StackLayout { Children = { headerStackLayout, lineStrip, scrollView, lineStrip2, buttonStackLayout } }, BackgroundColor = Color.White, WidthRequest = 350, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Padding = 0, CornerRadius = 5 };
            // Taps on the background do not close the popup, so only the close image or the
            // continue button dismiss it.
            var popup = new PopupPage() { Content = mainContentFrame, CloseWhenBackgroundIsClicked = false };
            popup.Appearing += async (sd, er) =>
            {
                await System.Threading.Tasks.Task.Delay(80);
            };
            popup.Disappearing += (sd, er) =>
            {
            };
            // The popup is pushed without animation. IsNavigating is cleared once the push
            // finishes, while the popup is still on screen, so the guard covers only the opening
            // of the popup.
            await PopupNavigation.Instance.PushAsync(popup, false);
            IsNavigating = false;

        }
    }
}
