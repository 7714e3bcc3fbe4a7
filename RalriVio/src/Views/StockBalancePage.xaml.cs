/*
 * Shows a warehouse stock balance list and a barcode scanner popup for looking up single items.
 * The constructor builds the header and a CollectionView in code, both bound to one
 * StockBalanceViewModel. OnAppearing asks that view model to load data on the first visit, or
 * again when a refresh has been flagged elsewhere. The header and every list row share the same
 * row and column definitions, so OnSizeAllocated can switch them all at once between a one-line
 * tablet layout and a stacked phone layout. The search, date and group handlers re-filter through
 * the view model. A scan matches the code against the loaded items, fetches each match's balance
 * from the server and lists the results in the popup.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockBalancePage : ContentPage
    {
        /// <summary>
        /// The page's binding context; the header labels, the refresh view and the scanner lookups
        /// all read from this same instance.
        /// </summary>
        StockBalanceViewModel viewModel;
        /// <summary>
        /// Info panel inside the most recently opened scanner popup; OpenScannerModal replaces it
        /// each time, and Handle_OnScanResult fills it with the scan results.
        /// </summary>
        StackLayout slInfoLayout;
        /// <summary>
        /// Set while OpenScannerModal builds and pushes the popup, so a second tap in that window
        /// returns early.
        /// </summary>
        bool isTappedScanner;
        /// <summary>
        /// Becomes true only after a successful connection check and load start, so a page that
        /// appeared while the server was unreachable tries again the next time it appears.
        /// </summary>
        bool isDataInitialized;
        /// <summary>
        /// Set while navigating to the detail page, so selection events during that navigation are
        /// ignored.
        /// </summary>
        bool IsTappedListView;
        bool isFilteringGroup;
        /// <summary>
        /// An int rather than a bool so Interlocked can test and set it atomically; 1 means a scan
        /// result is being handled.
        /// </summary>
        int isScanRunning;
        /// <summary>
        /// These definitions are shared: the header grid and every row built by the item template
        /// hold the same instances, so a width or height changed in OnSizeAllocated resizes all of
        /// them together. cold sizes the barcode and subgroup columns, item_cold the tablet name
        /// column and multi_cold the phone name column.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition item_cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// multi_rowd is the item rows' single tablet line; rowd, barcode_rowd and subgroup_rowd
        /// are the stacked phone lines. In each layout one set has zero height while the other is
        /// shown.
        /// </summary>
        RowDefinition rowd = new RowDefinition();
        RowDefinition barcode_rowd = new RowDefinition();
        RowDefinition subgroup_rowd = new RowDefinition();
        RowDefinition multi_rowd = new RowDefinition();
        /// <summary>
        /// Kept as a field so the selection handler can clear its selection, and so the item
        /// template bindings can reach the page's view model through it.
        /// </summary>
        CollectionView collectionView;


        public StockBalancePage()
        {
            InitializeComponent();
            // The view model must exist before the header and body are built, since their bindings
            // either name it as the source or inherit it.
            BindingContext = viewModel = new StockBalanceViewModel();
            InitializeHeader();
            InitializeBody();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads on the first appearance, or later when another part of the app has set the
            // refresh flag.
            if (!isDataInitialized || ShouldRefresh.IsShouldRefreshDataInStockBalance)
            {
                var isConnectedWithServer = await Functions.IsConnectedWithServerAndShowAlert();

                if (isConnectedWithServer)
                {
                    viewModel.LoadItemsCommand.Execute(null);
                    isDataInitialized = true;

                    // Cleared so that coming back to the page does not reload again until the flag
                    // is set anew.
                    ShouldRefresh.IsShouldRefreshDataInStockBalance = false;
                }
            }
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The layout changes run after a short await, so they take effect after the base size
            // allocation has returned rather than inside it.
            await Task.Delay(10);

            // Phone layout: the name and balance share row 1, with barcode and subgroup stacked
            // beneath in column 0, while the tablet columns and the single-line row collapse to
            // zero. The header columns become 0, 2*, 0, 0, 1.5*, which leaves only the Item label
            // and the warehouse name visible.
            if (Variables.isPhone)
            {
                cold.Width = item_cold.Width = new GridLength(0);
                multi_cold.Width = new GridLength(2, GridUnitType.Star);
                rowd.Height = subgroup_rowd.Height = barcode_rowd.Height = GridLength.Auto;
                multi_rowd.Height = new GridLength(0);

                // These two flags drive the IsVisible bindings on the header labels and on each
                // row's tablet and phone label pairs.
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: the header columns become 2*, 1*, 1*, 1.5* around a zero-width
                // phone column, and each item sits on row 0 with the stacked phone rows collapsed.
                cold.Width = new GridLength(1, GridUnitType.Star);
                item_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = new GridLength(0);
                rowd.Height = subgroup_rowd.Height = barcode_rowd.Height = new GridLength(0);
                multi_rowd.Height = GridLength.Auto;

                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Builds the column header row. Each label is bound to one of the view model's visibility
        /// flags, and the last column shows the current warehouse name above the balance column.
        /// </summary>
        private void InitializeHeader()
        {
            var lbl_item_name = new Label() { Text = AppResources.Name, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbl_item_name.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, source: viewModel));

            var lbl_item_name_non_tablet = new Label() { Text = AppResources.Item, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbl_item_name_non_tablet.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, source: viewModel));

            var lbl_barcode = new Label() { Text = AppResources.Barcode, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbl_barcode.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, source: viewModel));

            var lbl_subgroupname = new Label() { Text = AppResources.SubGroup, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lbl_subgroupname.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, source: viewModel));

            var lbl_stockbalance = new Label() { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Center };
            // Bound through the path Current_Warehouse.name, so the heading follows
            // Current_Warehouse when the view model reports a change to it.
            lbl_stockbalance.SetBinding(Label.TextProperty, new Binding("Current_Warehouse.name", BindingMode.Default, source: viewModel));

            var header_grid = new Grid() { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = Color.Transparent, Padding = new Thickness(10, 10, 10, 5) };
            header_grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            header_grid.ColumnDefinitions.Add(item_cold);
            header_grid.ColumnDefinitions.Add(multi_cold);
            // The same cold instance is added twice, so the barcode and subgroup columns have the
            // same width in both layouts.
            header_grid.ColumnDefinitions.Add(cold);
            header_grid.ColumnDefinitions.Add(cold);
            // The balance column is fixed at 1.5* in both layouts, the same as the last column of
            // the item rows.
            header_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });

            // The header lines up with the item rows in both layouts. On a tablet it is 2*, 1*,
            // 1*, 1.5* with the zero-width phone column skipped; on a phone it is 2* for the name
            // and 1.5* for the balance, with everything else at zero.
            header_grid.Children.Add(lbl_item_name, 0, 0);
            header_grid.Children.Add(lbl_item_name_non_tablet, 1, 0);
            header_grid.Children.Add(lbl_barcode, 2, 0);
            header_grid.Children.Add(lbl_subgroupname, 3, 0);
            header_grid.Children.Add(lbl_stockbalance, 4, 0);

            var header_frame = new Frame() { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout() { Children = { header_grid } } };

            headerLayout.Children.Add(header_frame);
        }

        /// <summary>
        /// Builds the list: a CollectionView whose rows come from the template below, wrapped in a
        /// RefreshView that reloads through the view model.
        /// </summary>
        private void InitializeBody()
        {
            collectionView = new CollectionView { SelectionMode = SelectionMode.Single };

            // The template runs for each row it creates, so each row gets its own labels but
            // shares the page's row and column definitions.
            var itemTemplate = new DataTemplate(() =>
            {
                var label_item_name = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                label_item_name.SetBinding(Label.TextProperty, "item_d_name");
                // Row labels bind to the visibility flags through collectionView's BindingContext,
                // because each row's own BindingContext is an item from DataList.
                label_item_name.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                var label_item_name_non_tablet = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                label_item_name_non_tablet.SetBinding(Label.TextProperty, "item_d_name");
                label_item_name_non_tablet.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                var label_barcode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                label_barcode.SetBinding(Label.TextProperty, "item_code");
                label_barcode.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                var label_barcode_non_tablet = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                label_barcode_non_tablet.SetBinding(Label.TextProperty, "item_code");
                label_barcode_non_tablet.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                var lbl_cat = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                lbl_cat.SetBinding(Label.TextProperty, "subgroupname");
                lbl_cat.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                var lbl_cat_non_tablet = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                lbl_cat_non_tablet.SetBinding(Label.TextProperty, "subgroupname");
                lbl_cat_non_tablet.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                var label_stockbalance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                // Quantities are formatted with Options.options.QtDecFormat, read at the time the
                // template builds the row.
                label_stockbalance.SetBinding(Label.TextProperty, new Binding("stock_balance", stringFormat: Options.options.QtDecFormat));
                label_stockbalance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                var label_stockbalance_non_tablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Center };
                label_stockbalance_non_tablet.SetBinding(Label.TextProperty, new Binding("stock_balance", stringFormat: Options.options.QtDecFormat));
                label_stockbalance_non_tablet.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));


                // Add all labels into grid at specific position
                var item_grid = new Grid()
                {
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),

                    RowDefinitions =
                    {
                        multi_rowd,
                        rowd,
                        barcode_rowd,
                        subgroup_rowd,
                    },

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        cold,
                        cold,
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                    }
                };

                // Tablet labels go in row 0 across all four columns. Phone labels stack in column
                // 0, rows 1 to 3, with the balance beside the name in row 1.
                item_grid.Children.Add(label_item_name, 0, 0);
                item_grid.Children.Add(label_item_name_non_tablet, 0, 1);
                item_grid.Children.Add(label_barcode_non_tablet, 0, 2);
                item_grid.Children.Add(lbl_cat_non_tablet, 0, 3);
                item_grid.Children.Add(label_barcode, 1, 0);
                item_grid.Children.Add(lbl_cat, 2, 0);
                item_grid.Children.Add(label_stockbalance, 3, 0);
                item_grid.Children.Add(label_stockbalance_non_tablet, 3, 1);

                var item_boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                var cell_stack = new StackLayout { Padding = 0, Spacing = 0, Children = { item_grid, item_boxView } };

                return cell_stack;
            });

            collectionView.ItemTemplate = itemTemplate;

            // ItemsSource binds by path to DataList on the inherited page binding context.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");

            // Deselect item
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            // Add item into UI controller
            var refreshView = new RefreshView { Content = collectionView };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Two-way binding: a pull gesture sets IsBusy, and the spinner follows IsBusy as the
            // view model changes it. CommandProperty runs LoadItemsCommand on each pull.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy", BindingMode.TwoWay));

            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Deselect navigation item
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Clearing SelectedItem below fires this handler again with an empty selection, which
            // this check skips.
            if (e.CurrentSelection != null && e.CurrentSelection.Count >= 1)
            {
                if (e.CurrentSelection.First() is Models.ItemBalance selectedRoute)
                {
                    // Only ItemBalance selections navigate, and a selection that arrives while a
                    // navigation is in progress returns here.
                    if (IsTappedListView) return;
                    IsTappedListView = true;

                    // Open the detail page of the selected item
                    await Shell.Current.GoToAsync(nameof(StockBalanceDetailPage) + $"?ItemId={selectedRoute.itemid}");

                    // Cleared after navigation so the same row can be tapped again on return.
                    collectionView.SelectedItem = null;

                    IsTappedListView = false;
                }
            }
        }
        /// <summary>
        /// Builds and pushes a popup holding a title bar with a close image, a live scanner with
        /// its default overlay, and a scrollable info panel that Handle_OnScanResult fills.
        /// </summary>
        private async Task OpenScannerModal()
        {
            // This guard only covers building and pushing the popup; it is released once PushAsync
            // completes, not when the popup closes.
            if (isTappedScanner) return;
            isTappedScanner = true;

            var enabledLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            var TabGestureRecognizer = new TapGestureRecognizer();

            TabGestureRecognizer.Tapped += async (sd, er) =>
            {
                // Closes the scanner by popping the top of the popup stack.
                await PopupNavigation.Instance.PopAsync();
            };

            closeImage.GestureRecognizers.Add(TabGestureRecognizer);

            var stockBalanceLbl = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label {
                        Text = AppResources.ScanBarcode,
                        FontSize = 18,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"]
                    },
                    closeImage,
                }
            };

            var zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true
            };

            zxing.OnScanResult -= Handle_OnScanResult;
            // Each popup gets a new scanner view, so the handler is attached once per popup; all
            // results arrive through Handle_OnScanResult.
            zxing.OnScanResult += Handle_OnScanResult;

            var zxingBoarderOverlay = new ZXingDefaultOverlay();

            slInfoLayout = new StackLayout { BackgroundColor = Color.Transparent, Padding = 15 };

            // EndAndExpand keeps the info panel at the bottom of its grid row, and the ScrollView
            // lets it scroll when many items match.
            var slInfoBox = new ScrollView { Content = slInfoLayout, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.EndAndExpand };

            var zxingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.Black,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) }
                }
            };

            // The scanner and overlay share cell 0,0, with the overlay drawn on top. The 1* and
            // 0.5* rows give the scanner two thirds of the grid's height and the info panel one
            // third.
            zxingGrid.Children.Add(zxing, 0, 0);
            zxingGrid.Children.Add(zxingBoarderOverlay, 0, 0);
            zxingGrid.Children.Add(slInfoBox, 0, 1);

            // Assemble all frame
            var popStackLayout = new PopupPage
            {
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false,
                Padding = new Thickness(20),

                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            stockBalanceLbl,
                            enabledLine,
                            zxingGrid
                        }
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                }
            };

            // CloseWhenBackgroundIsClicked is false, so tapping outside does not dismiss the
            // popup; the close image does.
            await PopupNavigation.Instance.PushAsync(popStackLayout);

            isTappedScanner = false;
        }

        /// <summary>
        /// Re-filters on every text change, and any error is shown as a long toast instead of
        /// escaping the async void handler.
        /// </summary>
        private async void sbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                await viewModel.FilterData();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }

        /// <summary>
        /// Filters by the newly selected date, then saves that date into the filter record kept in
        /// the local database.
        /// </summary>
        private async void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                await viewModel.FilterDataByDate();

                // save date to local db
                var currentFilterField = await DataAccess.FilterField.GetAsync();

                // When no record is stored yet, a new one is created with its start and end dates
                // set to today.
                if (currentFilterField != null)
                {
                    currentFilterField.stockbalancedate = viewModel.SelectedDate;
                }
                else
                {
                    currentFilterField = new Models.FilterField { stockbalancedate = viewModel.SelectedDate, sdate = DateTime.Today, edate = DateTime.Today };
                }

                await Functions.SetFilterFieldsToLocalDb(currentFilterField);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }

        private async void pmpGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsBusy is also the refresh flag, so a group change is ignored while a load or
            // refresh is running, or while an earlier group filter runs. The page flag is
            // cleared in finally even if filtering fails.
            if (viewModel.IsBusy || isFilteringGroup) return;

            isFilteringGroup = true;

            try
            {
                await viewModel.FilterData();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
            finally
            {
                isFilteringGroup = false;
            }
        }

        /// <summary>
        /// Camera permission is checked first and requested only if missing. A refusal, or no
        /// server connection, stops the flow before the popup opens.
        /// </summary>
        async void BarcodeScanner_Clicked(object sender, EventArgs e)
        {
            var hasPermission = await Functions.CheckPermissionStatus<Permissions.Camera>();
            if (!hasPermission)
            {
                hasPermission = await Functions.RequestPermission<Permissions.Camera>();
                if (!hasPermission) return;
            }

            var isConnectedWithServer = await Functions.IsConnectedWithServerAndShowAlert();

            if (!isConnectedWithServer) return;

            await OpenScannerModal();
        }

        /// <summary>
        /// Looks up a scanned code among the loaded items and lists each match in the popup
        /// together with its balance from the server.
        /// </summary>
        private async void Handle_OnScanResult(ZXing.Result result)
        {
            if (result == null) return;

            // The code is lowercased once here, and each comparison below lowercases the other
            // side as well, so matching ignores case: a scan of ABC12 matches an item_code of
            // abc12.
            var resultValue = result.Text?.ToLower();

            if (string.IsNullOrWhiteSpace(resultValue))
            {
                return;
            }

            // Detections that arrive while an earlier scan is still being handled are skipped.
            if (System.Threading.Interlocked.CompareExchange(ref isScanRunning, 1, 0) != 0) return;

            try
            {
                // filter item_code from multi barcode
                var item_code_list = viewModel.AllDataItemMultiBarcode.FindAll(b => b.barcode?.ToLower() == resultValue).Select(s => s.item_code).Distinct().ToList();

                // An item matches on its own item_code or barcode, or when a multi-barcode entry
                // with the scanned code points to its item_code. For example, if multi-barcode
                // rows map abc12 to codes X1 and X2, items X1 and X2 are included alongside any
                // direct match. Group and subgroup names are read with the dictionary indexer, so
                // an id missing from GroupDict or SubGroupDict throws and ends in the error
                // dialog.
                var itemList = viewModel.AllItemList.FindAll(d => d.item_code?.ToLower() == resultValue || d.barcode?.ToLower() == resultValue || item_code_list.Contains(d.item_code))
                    .Select(i => new Models.ItemBalance
                    {
                        itemid = i.itemid,
                        item_code = i.item_code,
                        barcode = i.barcode,
                        item_d_name = Functions.GenerateItemName(i.item_name, i.unit, i.color, i.size),
                        item_type = i.item_type,
                        groupid = i.groupid,
                        group_name = i.groupid == null ? "" : viewModel.GroupDict[i.groupid.Value],
                        subgroupname = i.subgroupid == null ? "" : viewModel.SubGroupDict[i.subgroupid.Value]
                    })
                    .ToList();

                // Clearing is queued to the main thread ahead of the additions below, so the panel
                // drops the previous scan's results even when nothing matches.
                Device.BeginInvokeOnMainThread(() =>
                {
                    slInfoLayout.Children.Clear();
                });

                // With no match, a toast is shown and the method returns; finally still releases
                // the scan flag.
                if (itemList.Count < 1)
                {
                    DependencyService.Get<IToast>().LongAlert("No item found.");
                    return;
                }

                // The panel is headed by the warehouse name and the scanned text, which is shown
                // in its original case.
                var all_lblWarehouse = new Label { Text = AppResources.Warehouse + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                FlexLayout.SetGrow(all_lblWarehouse, 0.5f);

                var all_lblWarehouseValue = new Label { Text = viewModel.Current_Warehouse.name, TextColor = Color.White, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                FlexLayout.SetGrow(all_lblWarehouseValue, 1f);

                var flWarehouse = new FlexLayout { Children = { all_lblWarehouse, all_lblWarehouseValue } };

                var all_lblEvolution = new Label { Text = AppResources.Barcode + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                FlexLayout.SetGrow(all_lblEvolution, 0.5f);

                var all_lblEvolutionValue = new Label { Text = result.Text, TextColor = Color.White, Style = (Style)Application.Current.Resources["BoldTextStyle"] };
                FlexLayout.SetGrow(all_lblEvolutionValue, 1f);

                var flBarcode = new FlexLayout { Padding = new Thickness(0, 0, 0, 15), Children = { all_lblEvolution, all_lblEvolutionValue } };

                Device.BeginInvokeOnMainThread(() =>
                {
                    slInfoLayout.Children.Add(flWarehouse);
                    slInfoLayout.Children.Add(flBarcode);
                });

                // The last second of today, so each balance is requested as of the end of the
                // current day.
                var endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                foreach (var stockBalance in itemList)
                {
                    // Balances are fetched one item at a time, each call awaited, for the current
                    // user's default warehouse.
                    var item_balance = await APIAccess.item.GetItemBalanceByWarehouse(stockBalance.itemid, Variables.CurrentUser.default_warehouseid.Value, endDate);

                    Models.ItemBalance i = item_balance?.ToDerived<Model.item_balance, Models.ItemBalance>();

                    // A null response gives a balance of 0.
                    stockBalance.stock_balance = i?.stock_balance ?? 0;

                    // The item's offline quantity is subtracted from the server balance.
                    // TryGetValue leaves vd_qty at 0 when the item has no entry, so the balance
                    // then stands unchanged. For example, a server balance of 10 and an offline
                    // quantity of 3 show 7.
                    viewModel.OfflineVdDict.TryGetValue(stockBalance.itemid, out decimal vd_qty);

                    if (vd_qty != 0)
                    {
                        stockBalance.stock_balance -= vd_qty;
                    }

                    // Each item's five lines are built and added on the main thread, in the order
                    // the items were fetched. The bottom padding on the balance line separates one
                    // item from the next.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        var lblItemName = new Label { Text = AppResources.ItemNameUnit + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblItemName, 0.5f);

                        var lblItemValue = new Label { Text = stockBalance.item_d_name, TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblItemValue, 1f);

                        var itemFlexLayout = new FlexLayout() { Children = { lblItemName, lblItemValue } };

                        var lblType = new Label { Text = AppResources.Type + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblType, 0.5f);

                        // item_type is cast to Variables.ItemType and shown through its
                        // description.
                        var lblTypeValue = new Label { TextColor = Color.White, Text = Globals.Extensions.GetDescription((Variables.ItemType)stockBalance?.item_type), Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblTypeValue, 1f);

                        var typeFlexLayout = new FlexLayout { Children = { lblType, lblTypeValue } };

                        var lblGroup = new Label { Text = AppResources.Group + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblGroup, 0.5f);

                        var lblGroupValue = new Label { Text = stockBalance?.group_name, TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblGroupValue, 1f);

                        var groupNameFlexLayout = new FlexLayout { Children = { lblGroup, lblGroupValue } };

                        var lblSubGroup = new Label { Text = AppResources.SubGroup + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblSubGroup, 0.5f);

                        var lblSubGroupValue = new Label { Text = stockBalance?.subgroupname, TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblSubGroupValue, 1f);

                        var subGroupFlexLayout = new FlexLayout { Children = { lblSubGroup, lblSubGroupValue } };

                        var lblSB = new Label { Text = AppResources.StockBalance + " :", TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblSB, 0.5f);

                        // Uses the same QtDecFormat as the list rows, so the popup and the list
                        // show quantities alike.
                        var lblSBValue = new Label { Text = string.Format(Options.options.QtDecFormat, stockBalance.stock_balance), TextColor = Color.White, Style = (Style)Application.Current.Resources["TextStyle"] };
                        FlexLayout.SetGrow(lblSBValue, 1f);

                        var sbFlexLayout = new FlexLayout { Children = { lblSB, lblSBValue }, Padding = new Thickness(0, 0, 0, 15) };

                        slInfoLayout.Children.Add(itemFlexLayout);
                        slInfoLayout.Children.Add(typeFlexLayout);
                        slInfoLayout.Children.Add(groupNameFlexLayout);
                        slInfoLayout.Children.Add(subGroupFlexLayout);
                        slInfoLayout.Children.Add(sbFlexLayout);
                    });

                }
            }
            catch (Exception ex)
            {
                // Failures, including a failed balance request, are shown in an error dialog while
                // the popup stays open.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Released on every path, including the no-match return and errors, so the next
                // detection is handled.
                System.Threading.Interlocked.Exchange(ref isScanRunning, 0);
            }
        }
    }
}
