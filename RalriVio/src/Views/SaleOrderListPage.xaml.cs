/*
 * Shows a list of sale-order vouchers, grouped, in a page built mostly in code, and lets the user
 * open one or filter the list by warehouse. The constructor builds a grouped CollectionView inside
 * a RefreshView, then sets the view model as BindingContext. OnAppearing reloads through
 * LoadItemsCommand. OnSizeAllocated resizes column and row definitions that every header, item and
 * footer grid shares, which switches between phone and tablet layouts. Selecting a row opens
 * SaleOrderEntryPage for that voucher. The search button opens a popup whose Search button applies
 * the warehouse, calls FilterData and saves the choice as local filter fields.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Messaging;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Controls;
using RalriVio.Views;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]    
    public partial class SaleOrderListPage : ContentPage
    {
        /// <summary>
        /// Page view model, also the BindingContext; template bindings reach it through
        /// collectionView's BindingContext.
        /// </summary>
        SaleOrderViewModel viewModel;
        /// <summary>
        /// Set while the filter popup is being built and pushed, so repeated taps do not open it
        /// twice.
        /// </summary>
        bool IsTappedbtnSearch;
        /// <summary>
        /// Set while navigating to the entry page, so a second selection during that await is
        /// ignored.
        /// </summary>
        bool IsTappedListView;
        /// <summary>
        /// Set while the popup's Search handler runs; with the disabled button it blocks a second
        /// apply.
        /// </summary>
        bool IsClickedSearch;
        /// <summary>
        /// Assigned in InitializeBody and used as the binding source inside the templates, because
        /// inside a template the BindingContext is the group or item, not the page view model.
        /// </summary>
        private CollectionView collectionView;
        /// <summary>
        /// One instance, added as columns 1 and 3 (date and sale person) to every header, item and
        /// footer grid, so setting its Width in OnSizeAllocated resizes those columns everywhere at
        /// once.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Second row of each item grid, which holds the phone-only date; OnSizeAllocated sets it
        /// to Auto on phones and 0 on tablets.
        /// </summary>
        private RowDefinition rowd = new RowDefinition();
        /// <summary>
        /// Warehouse picked in the popup but not yet applied; it is copied to
        /// viewModel.SelectedWarehouse only when Search is pressed.
        /// </summary>
        Models.Warehouse tempSelectedWarehouse;


        public SaleOrderListPage()
        {
            // Must run before InitializeBody, which adds the refresh view to bodyLayout, a
            // XAML-named element that this call creates.
            InitializeComponent();

            InitializeBody();

            // Set after the body is built; bindings made earlier by path resolve once this context
            // arrives.
            BindingContext = viewModel = new SaleOrderViewModel();

            // Starts from the result of Functions.CloneObj on the view model's current warehouse.
            tempSelectedWarehouse = Functions.CloneObj<Models.Warehouse>(viewModel.SelectedWarehouse);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads when nothing is loaded yet, or when either shared refresh flag is set. The
            // flags are cleared right after Execute, so later appearances skip the reload unless
            // something sets them again.
            if (viewModel.DataList.Count < 1 ||
                ShouldRefresh.IsShouldRefreshOrderConfirmation ||
                ShouldRefresh.IsShouldRefreshDataInOrderConfirmation)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = false;
                ShouldRefresh.IsShouldRefreshOrderConfirmation = false;
            }
        }

        /// <summary>
        /// Runs on each size allocation and picks a layout from Variables.isPhone. With cold at 0
        /// on a phone, the star columns are 1, 0, 1, 0, 0.7, so the amount column gets 0.7/2.7,
        /// about 26% of the star width. On a tablet they are 1, 1, 1, 1, 0.7, which gives the
        /// amount column 0.7/4.7, about 15%.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            if (Variables.isPhone)
            {
                // Hides the date and sale person columns.
                cold.Width = 0;

                // Shows the second item row, where the date moves on phones.
                rowd.Height = GridLength.Auto;

                // Lays flToolbar out horizontally on phones and vertically on tablets.
                this.flToolbar.Direction = FlexDirection.Row;

                // These two flags are always opposite, so exactly one of the two date labels in
                // each row is visible.
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);

                rowd.Height = 0;

                this.flToolbar.Direction = FlexDirection.Column;
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }

        }

        /// <summary>
        /// Builds a group header whose five columns reuse the item grid's definitions, including
        /// cold, so header cells line up with row cells at every size.
        /// </summary>
        StackLayout InitializeHeader()
        {
            var currencyLabel = new Label { Text = AppResources.VoucherId, Style = (Xamarin.Forms.Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The binding replaces the static text: a group whose currid is X shows the VoucherId
            // text followed by "(X)".
            currencyLabel.SetBinding(Label.TextProperty, "currid", stringFormat: AppResources.VoucherId + "({0})");

            var dateLabel = new Label { Text = AppResources.Date, Style = (Xamarin.Forms.Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Hidden on phones along with its column; the path starts at BindingContext because
            // the source is the collection view, not the group.
            dateLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            var customerLabel = new Label { Text = AppResources.Customer, Style = (Xamarin.Forms.Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            var saleLablel = new Label { Text = AppResources.SalePerson, Style = (Xamarin.Forms.Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            saleLablel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            var amountLabel = new Label { Text = AppResources.Amount, Style = (Xamarin.Forms.Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            
            var grid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
            };

            // A single Auto row; the header has no phone-only second row.
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = GridLength.Auto
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(cold);

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // The same cold instance again, now as column 3, for the sale person header.
            grid.ColumnDefinitions.Add(cold);

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.7, GridUnitType.Star)
            });

            // Columns 0 to 4 match the item grid's voucher, date, customer, sale person and amount
            // positions.
            grid.Children.Add(currencyLabel, 0, 0);
            grid.Children.Add(dateLabel, 1, 0);
            grid.Children.Add(customerLabel, 2, 0);
            grid.Children.Add(saleLablel, 3, 0);
            grid.Children.Add(amountLabel, 4, 0);

            var headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        grid
                    }
                }
            };

            var layout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    headerFrame,
                }
            };

            return layout;
        }

        /// <summary>
        /// Creates the grouped CollectionView with its header, item and footer templates, wraps it
        /// in a RefreshView and adds that to bodyLayout. The templates run lazily for each group or
        /// item, after collectionView has been assigned.
        /// </summary>
        void InitializeBody()
        {

            var listView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return InitializeHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    //txtVoucherRefNo

                    var txtVoucherRefNoLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    // Each row's label bindings resolve against its own item.
                    txtVoucherRefNoLabel.SetBinding(Label.TextProperty, new Binding("voucher_ref_id"));

                    var dateLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    // Dates use the shared Variables.DateTimeFormat; this copy sits in column 1
                    // and shows only on tablets.
                    dateLabel.SetBinding(Label.TextProperty, new Binding("invdate", stringFormat: Variables.DateTimeFormat));
                    dateLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var mobiledateLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    // The phone copy of the same date, placed in row 1 under the voucher
                    // reference.
                    mobiledateLabel.SetBinding(Label.TextProperty, new Binding("invdate", stringFormat: Variables.DateTimeFormat));
                    mobiledateLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var customerLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    customerLabel.SetBinding(Label.TextProperty, new Binding("customer_name"));

                    var saleLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    saleLabel.SetBinding(Label.TextProperty, new Binding("saleperson_name"));
                    saleLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var amountLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, LineBreakMode = LineBreakMode.TailTruncation };
                    // f_total is shown as bound, right-aligned under the amount header.
                    amountLabel.SetBinding(Label.TextProperty, new Binding("f_total"));

                    var grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    // rowd is shared, so its height is the same for every row.
                    grid.RowDefinitions.Add(rowd);

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    grid.ColumnDefinitions.Add(cold);

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    grid.ColumnDefinitions.Add(cold);

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(0.7, GridUnitType.Star)
                    });

                    grid.Children.Add(txtVoucherRefNoLabel, 0, 0);
                    // Column 0, row 1: visible only on phones, where rowd is Auto.
                    grid.Children.Add(mobiledateLabel, 0, 1);
                    grid.Children.Add(dateLabel, 1, 0);
                    grid.Children.Add(customerLabel, 2, 0);
                    // Spans both rows so that on phones the customer name sits beside both the
                    // reference and the date.
                    Grid.SetRowSpan(customerLabel, 2);
                    grid.Children.Add(saleLabel, 3, 0);
                    grid.Children.Add(amountLabel, 4, 0);


                    // Separator line under each row.
                    var boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    var layout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            grid,
                            boxView
                        }
                    };

                    return layout;
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    var boxView = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    var totalLabel = new Label { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    totalLabel.SetBinding(Label.TextProperty, new Binding("f_total_total"));

                    var grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };

                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });

                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto
                    });


                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    grid.ColumnDefinitions.Add(cold);

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    });

                    grid.ColumnDefinitions.Add(cold);

                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(0.7, GridUnitType.Star)
                    });

                    // The line goes above the total, in row 0 of the same column.
                    grid.Children.Add(boxView, 4, 0);

                    grid.Children.Add(totalLabel, 4, 1);

                    var sl = new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 10),
                        Children =
                        {
                            grid
                        }
                    };

                    return sl;
                })
            };

            // Stored before any template runs, so the template bindings that use collectionView as
            // their source find it.
            collectionView = listView;

            // Because IsGrouped is set, each element of DataList is treated as a group that
            // supplies the header, the items and the footer.
            listView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            listView.SelectionChanged += CollectionView_SelectionChanged;


            var refreshView = new RefreshView
            {
                Content = listView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand"));
            // TwoWay, so a pull-to-refresh sets IsBusy, and the command's own changes to IsBusy
            // start and stop the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));

            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Opens the entry page for the tapped voucher. Resetting SelectedItem to null at the end
        /// fires this handler again with an empty selection, which returns at the first check.
        /// </summary>
        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            var selecteditem = args.CurrentSelection.FirstOrDefault() as VoucherView;

            // Non-VoucherView items and failed server checks stop here without setting the tap
            // guard.
            if (selecteditem == null || !await Functions.IsConnectedWithServerAndShowAlert(null))
                return;

            if (IsTappedListView)
                return;
            IsTappedListView = true;

            // Passes voucherid as a Shell query parameter to the SaleOrderEntryPage route.
            await Shell.Current.GoToAsync($"SaleOrderEntryPage?VoucherId={selecteditem.voucherid}");

            // Clears the selection so the same row can be selected again later.
            this.collectionView.SelectedItem = null;
            IsTappedListView = false;
        }

        /// <summary>
        /// Builds a fresh warehouse filter popup on every click. The guard covers only building and
        /// pushing; it resets once PushAsync completes, not when the popup closes.
        /// </summary>
        async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            if (IsTappedbtnSearch)
                return;
            IsTappedbtnSearch = true;

            // Divider lines above and below the scroll area; the negative vertical margins pull
            // the neighbouring views closer.
            var tp = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            var bp = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            var closeImg = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var imgTapGesture = new TapGestureRecognizer();
            // Closes the popup without applying anything; a pick made before this is discarded,
            // since the next open resets tempSelectedWarehouse.
            imgTapGesture.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeImg.GestureRecognizers.Add(imgTapGesture);

            StackLayout sl2 = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = AppResources.OrderFilter, Style = (Xamarin.Forms.Style)Application.Current.Resources["BoldTextStyle"], FontSize = 18 }, closeImg } };
            Label lbwarehouse = new Label { Text = AppResources.Warehouse, Style = (Xamarin.Forms.Style)Application.Current.Resources["TextStyle"] };

            PopupPicker ppwarehouse = new PopupPicker
            {
                DisplayMember = "name",
                ItemsSource = viewModel.DataWarehouseList,
                SelectedItem = viewModel.SelectedWarehouse,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TitleName = AppResources.ChooseWarehouse
            };

            // Resets the pending choice to the applied warehouse, so each popup starts from the
            // current filter.
            tempSelectedWarehouse = viewModel.SelectedWarehouse;

            // Only a non-null selection is kept; closing the picker with nothing selected leaves
            // the previous pending choice.
            ppwarehouse.PopupClosed += (sd, er) =>
            {
                if (ppwarehouse.SelectedItem != null)
                {
                    var warehouse = ppwarehouse.SelectedItem as Models.Warehouse;
                    tempSelectedWarehouse = warehouse;
                }

            };

            StackLayout warehouseSl = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, Padding = 0, Children = { lbwarehouse, ppwarehouse } };

            ScrollView scrollView = new ScrollView { Content = new StackLayout { Children = { warehouseSl }, Padding = 10 } };
            MyButton btnSearch = new MyButton { Style = (Xamarin.Forms.Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            btnSearch.Clicked += async (sd, er) =>
            {
                try
                {
                    // The flag and the disabled button together keep a double tap from applying
                    // and saving twice.
                    if (IsClickedSearch)
                        return;

                    IsClickedSearch = true;

                    btnSearch.IsEnabled = false;

                    // Applied before FilterData runs, so the filter sees the new warehouse.
                    viewModel.SelectedWarehouse = tempSelectedWarehouse;

                    viewModel.FilterData();

                    // Saves the choice only when a warehouse is selected. An existing FilterField
                    // keeps its other fields and gets the new warehouse. Without one, a new record
                    // is made with sdate and edate both set to today.
                    if (viewModel.SelectedWarehouse != null)
                    {
                        Models.FilterField filterField = await DataAccess.FilterField.GetAsync();
                        if (filterField != null)
                        {
                            filterField.warehouseid = viewModel.SelectedWarehouse.warehouseid;
                            filterField.warehouse = viewModel.SelectedWarehouse;
                        }
                        else
                        {
                            filterField = new Models.FilterField { warehouseid = viewModel.SelectedWarehouse.warehouseid, warehouse = viewModel.SelectedWarehouse, sdate = DateTime.Today, edate = DateTime.Today };
                        }

                        await Functions.SetFilterFieldsToLocalDb(filterField);

                    }


                    // Clears focus, then closes the popup only on success; on an exception the
                    // popup stays open.
                    Unfocus();
                    await PopupNavigation.Instance.PopAsync(true);

                }
                catch (Exception ex)
                {
                    // Errors are shown as their message; the finally block still re-enables the
                    // button.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Runs on success, failure and the early return, so the guard flag cannot stay
                    // set.
                    btnSearch.IsEnabled = true;
                    IsClickedSearch = false;
                }
            };

            StackLayout sl5 = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, HorizontalOptions = LayoutOptions.EndAndExpand, Children = { btnSearch } };
            Frame frame = new Frame { };
            frame.Content = new StackLayout { Children = { sl2, tp, scrollView, bp, sl5 } };
            frame.BackgroundColor = Color.White;
            frame.WidthRequest = 350;
            frame.VerticalOptions = LayoutOptions.Center;
            frame.HorizontalOptions = LayoutOptions.Center;
            frame.Padding = 0;
            frame.CornerRadius = 5;

            // Background taps do not close it, so the popup closes only through the close icon or
            // a successful Search.
            PopupPage popupPage = new PopupPage
            {
                Content = frame,
                CloseWhenBackgroundIsClicked = false
            };

            popupPage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            popupPage.Disappearing += (sd, er) =>
            {
            };

            // Animated push; the search button guard resets after this.
            await PopupNavigation.Instance.PushAsync(popupPage, true);

            IsTappedbtnSearch = false;
        }

    }
}
