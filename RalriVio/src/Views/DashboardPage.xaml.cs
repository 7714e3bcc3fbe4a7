/*
 * Dashboard screen bound to a DashboardViewModel. It loads dashboard data the first time it
 * appears and rearranges its voucher tiles by page width. The calendar icon opens a date-range
 * popup built in code, whose pickers write to pending dates that only reach the view model when
 * Search is pressed; Search then reloads the data and saves the range to the local filter record.
 * Each voucher tile navigates through Shell to a detail route, passing a type code and, for some
 * tiles, the selected dates. Shared flags stop a double tap from starting a second popup or
 * navigation.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Plugin.Media;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Also serves as the page's BindingContext, so XAML bindings and this code-behind read the
        /// same dates and dashboard data.
        /// </summary>
        public DashboardViewModel viewModel;
        /// <summary>
        /// One flag shared by all tile handlers, so only one navigation can be in flight at a time.
        /// </summary>
        bool IsTapped = false;
        /// <summary>
        /// Separate guard for the calendar popup, independent of the tile flag.
        /// </summary>
        bool IsTappedbtnSearch;
        /// <summary>
        /// Pending start and end dates from the popup pickers; the view model only receives them
        /// when Search is pressed.
        /// </summary>
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;
        public DashboardPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new DashboardViewModel();
            // Seeds the pending dates; Calendar_Tapped resets them again each time the popup
            // opens.
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads only while no data exists, so returning to the page keeps the current figures;
            // the popup's Search refreshes them.
            if (viewModel.MobileDashboardData == null)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                fSndLayout.Margin = new Thickness(5, 5, 5, 0);
            }
            else
            {
                fSndLayout.Margin = new Thickness(5, 3, 5, 0);
            }

            // Below 530 units wide the tile rows stack vertically; for example, a 400-wide page
            // gets Column and a 600-wide page gets Row.
            if (width < 530)
            {
                flSndLayout.Direction = flByDateFirstLayout.Direction = flByDateSecondLayout.Direction = FlexDirection.Column;

                // In a single column, tiles only need the 10-unit gap below them.
                fCreditVoucher.Margin = fOrderVoucher.Margin = fSaleVoucher.Margin = fOfflineVoucher.Margin = new Thickness(0, 0, 0, 10);
            }
            else
            {
                flSndLayout.Direction = flByDateFirstLayout.Direction = flByDateSecondLayout.Direction = FlexDirection.Row;

                // Side-by-side, left tiles get a right margin of 5 and right tiles a left margin
                // of 5, leaving a 10-unit gap between the two columns.
                fCreditVoucher.Margin = fSaleVoucher.Margin = fSaleReturnVoucher.Margin = new Thickness(0, 0, 5, 10);

                fOrderVoucher.Margin = fOfflineVoucher.Margin = fWarranty.Margin = new Thickness(5, 0, 0, 10);
            }
        }

        private async void Calendar_Tapped(object sender, EventArgs e)
        {
            // Ignores taps until the previous popup push has finished.
            if (IsTappedbtnSearch)
            {
                return;
            }
            IsTappedbtnSearch = true;

            // Separators under the header and above the button; the negative vertical margins pull
            // the neighbouring rows closer to the line.
            var line = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            var line1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            var imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var imgCloseTGR = new TapGestureRecognizer();
            // Closing here discards the pending dates without touching the view model.
            imgCloseTGR.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            imgClose.GestureRecognizers.Add(imgCloseTGR);

            StackLayout tsloHead = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal };
            tsloHead.Children.Add(new Label { Text = AppResources.Date, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] });
            tsloHead.Children.Add(imgClose);

            Label lblsDate = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };


            Label lbleDate = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };


            DatePicker dtpsDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            dtpsDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedsDate));
            // Resets the pending value every time the popup opens, so picks from an earlier popup
            // closed without Search do not carry into this one.
            tempSelectedsDate = viewModel.SelectedsDate;
            dtpsDate.DateSelected += (sd, er) =>
            {
                // Keeps only the date part of the pick, dropping any time component.
                tempSelectedsDate = er.NewDate.Date;
            };


            DatePicker dtp_eDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            dtp_eDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedeDate));
            tempSelectedeDate = viewModel.SelectedeDate;
            dtp_eDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };


            StackLayout sloFirst = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Spacing = 0 };
            sloFirst.Children.Add(lblsDate);
            sloFirst.Children.Add(dtpsDate);

            StackLayout sloSecond = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Spacing = 0 };
            sloSecond.Children.Add(lbleDate);
            sloSecond.Children.Add(dtp_eDate);

            ScrollView scrollview = new ScrollView { };
            scrollview.Content = new StackLayout
            {
                Children = { sloFirst, sloSecond },
                Padding = 10
            };



            var btnSave = new MyButton { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            // The popup closes first, then the pending dates are committed, the data is reloaded,
            // and finally the range is saved locally, so the saved range matches the one just
            // loaded.
            btnSave.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);

                viewModel.SelectedsDate = tempSelectedsDate;
                viewModel.SelectedeDate = tempSelectedeDate;

                await viewModel.GetData();

                // Reuses the existing stored filter record so its other fields are kept; when none
                // exists, a new one is created holding only the two dates.
                Models.FilterField obj = await DataAccess.FilterField.GetAsync();
                if (obj != null)
                {
                    obj.sdate = viewModel.SelectedsDate;
                    obj.edate = viewModel.SelectedeDate;
                }
                else
                {
                    obj = new Models.FilterField
                    {
                        sdate = viewModel.SelectedsDate,
                        edate = viewModel.SelectedeDate
                    };
                }

                await Functions.SetFilterFieldsToLocalDb(obj);

                Unfocus();
            };

            StackLayout sloMainBtn = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10 };
            sloMainBtn.Children.Add(btnSave);

            Frame FrameLayout = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                            {
                                tsloHead,
                                line,
                                scrollview,
                                line1,
                                sloMainBtn
                            }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // Tapping the background does not dismiss the popup; only the close image or Search
            // do.
            PopupPage popupPage = new PopupPage
            {
                Content = FrameLayout,
                CloseWhenBackgroundIsClicked = false
            };
            popupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            popupPage.Disappearing += (sd, er) =>
            {

            };
            // The guard is cleared once the push completes, not when the popup closes, so it
            // covers only the opening.
            await PopupNavigation.Instance.PushAsync(popupPage, true);

            IsTappedbtnSearch = false;
        }
        private async void CreditSaleVoucher_Tapped(object sender, EventArgs e)
        {
            // Checks run left to right and stop at the first that fails, so the server check,
            // which may show an alert, runs only when no navigation is pending, data exists, and
            // the count is at least 1.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.CreditVouchers < 1 || !await Functions.IsConnectedWithServerAndShowAlert())
            {
                return;
            }

            IsTapped = true;


            // Credit vouchers use type code csd and pass no date range.
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?Type=csd");

            IsTapped = false;
        }

        private async void OrderVoucher_Tapped(object sender, EventArgs e)
        {
            // The same guard as the credit tile, keyed on OrderCount instead.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.OrderCount < 1 || !await Functions.IsConnectedWithServerAndShowAlert())
            {
                return;
            }

            IsTapped = true;


            // Orders use type code od and, like credit vouchers, pass no dates.
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?Type=od");

            IsTapped = false;
        }

        private async void SaleVoucher_Tapped(object sender, EventArgs e)
        {
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.NumberOfVouchers < 1 || !await Functions.IsConnectedWithServerAndShowAlert())
            {
                return;
            }

            IsTapped = true;


            // Dates go into the query string as yyyy-MM-dd; for example, a start date of 5 March
            // 2024 becomes SelectedsDate=2024-03-05.
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate={viewModel.SelectedsDate:yyyy-MM-dd}&SelectedeDate={viewModel.SelectedeDate:yyyy-MM-dd}&Type=sd");

            IsTapped = false;
        }

        private async void OfflineVoucher_Tapped(object sender, EventArgs e)
        {
            // Offline vouchers are counted on the view model rather than in MobileDashboardData
            // and skip the server check.
            if (IsTapped || viewModel.OfflineVoucherCount < 1)
            {
                return;
            }

            IsTapped = true;


            // The leading // makes this an absolute Shell route, switching to the voucher list
            // rather than pushing a detail page.
            await Shell.Current.GoToAsync($"//SaleVoucherListPage");

            IsTapped = false;
        }

        private async void ReturnVoucher_Tapped(object sender, EventArgs e)
        {
            // The same guard keyed on ReturnCount; the route passes the date range with type code
            // rd.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.ReturnCount < 1 || !await Functions.IsConnectedWithServerAndShowAlert())
            {
                return;
            }
            IsTapped = true;


            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate={viewModel.SelectedsDate:yyyy-MM-dd}&SelectedeDate={viewModel.SelectedeDate:yyyy-MM-dd}&Type=rd");

            IsTapped = false;
        }

        private async void Warranty_Tapped(object sender, EventArgs e)
        {
            // The same guard keyed on WarrantyCount; the route passes the date range with type
            // code wd.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.WarrantyCount < 1 || !await Functions.IsConnectedWithServerAndShowAlert())
            {
                return;
            }
            IsTapped = true;


            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate={viewModel.SelectedsDate:yyyy-MM-dd}&SelectedeDate={viewModel.SelectedeDate:yyyy-MM-dd}&Type=wd");

            IsTapped = false;
        }
    }
}
