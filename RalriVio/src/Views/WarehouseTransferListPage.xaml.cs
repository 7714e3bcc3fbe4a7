/*
 * Shows a list of warehouse transfer records whose columns, header title and plus button depend on
 * a Type query value of "in", "out", "sdo" or "sdr". The constructor builds a header grid and a
 * templated CollectionView in code, then binds the page to a WarehouseTransferViewModel. Setting
 * Type changes the widths of ColumnDefinition fields that are added both to the header grid and to
 * every row grid, sets visibility flags on the view model, and then loads data. A popup filter
 * keeps customer and date choices in temporary fields and copies them to the view model only when
 * Search is pressed, then saves them as filter fields. Tapping a row or the plus button opens the
 * detail page, and boolean flags stop a second tap from starting a second navigation while the
 * first is still running.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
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
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Type), nameof(Type))]
    public partial class WarehouseTransferListPage : ContentPage
    {
        /// <summary>
        /// Assigned only at the end of the constructor, after the header and body are built. The
        /// item template and the event handlers read this field when they run, not when they are
        /// created, so by then it holds the view model.
        /// </summary>
        private WarehouseTransferViewModel viewModel;
        /// <summary>
        /// Re-entry guards for row selection, the search popup and the plus button. Each is set
        /// before an await and cleared after it, so a repeated tap during that await returns at
        /// once.
        /// </summary>
        private bool IsTappedListView = false;
        private bool IsTappedbtnSearch = false;
        private bool IsTappedPlus = false;
        /// <summary>
        /// Start and end dates picked in the filter popup. They are reset from the view model each
        /// time the popup opens and reach the view model only when Search is pressed.
        /// </summary>
        private DateTime tempSelectedsDate;
        private DateTime tempSelectedeDate;
        /// <summary>
        /// Kept as a field so the selection handler can clear SelectedItem, and so the Vehicle and
        /// Remark bindings in the row template can use its BindingContext as their source.
        /// </summary>
        private CollectionView collectionView;
        /// <summary>
        /// Kept as a field so the Type setter can replace the default transfer-number title with
        /// one that fits the chosen type.
        /// </summary>
        private Label lblTransferNoDate;
        /// <summary>
        /// Customer picked in the filter popup. Like the temporary dates, it is applied to the view
        /// model only by the Search button.
        /// </summary>
        private SaleCustomerSync tempSelectedCus;

        private string type;
        public string Type
        {
            get { return type; }
            set
            {
                // Shell passes the query value still escaped, so it is unescaped here, and null
                // becomes an empty string. An empty or whitespace value skips the layout and load
                // steps below, but property-changed is still raised.
                type = value == null ? string.Empty : Uri.UnescapeDataString(value);
                if (!string.IsNullOrWhiteSpace(type))
                {
                    // Queues the layout change and the load on the main thread after an 80 ms
                    // pause, so the setter returns before any of it runs. A value other than the
                    // four known types changes no column or title, but ShowPlus is still set and
                    // data is still loaded.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(80);
                        if (type == "in")
                        {
                            // "in" keeps only the source-warehouse column. Setting a width of 0
                            // hides that column in the header and in every row, because the same
                            // definitions are used in both.
                            from_cold.Width = new GridLength(1, GridUnitType.Star);
                            to_cold.Width = cus_cold.Width = 0;
                            viewModel.IsVisibleFromLabel = true;
                            viewModel.IsVisibleToLabel = false;
                            viewModel.IsVisibleCustomerLabel = false;
                            lblTransferNoDate.Text = AppResources.WarehouseInNo + "/" + AppResources.Date;
                        }
                        else if (type == "out")
                        {
                            // "out" keeps only the destination-warehouse column.
                            from_cold.Width = cus_cold.Width = 0;
                            to_cold.Width = new GridLength(1, GridUnitType.Star);
                            viewModel.IsVisibleFromLabel = false;
                            viewModel.IsVisibleToLabel = true;
                            viewModel.IsVisibleCustomerLabel = false;
                            lblTransferNoDate.Text = AppResources.WarehouseOutNo + "/" + AppResources.Date;
                        }
                        else if (type == "sdo" || type == "sdr")
                        {
                            // Both delivery types keep only the customer column. The nested
                            // conditional's empty-string fallback can't be reached inside this
                            // branch.
                            from_cold.Width = to_cold.Width = 0;
                            cus_cold.Width = new GridLength(1, GridUnitType.Star);
                            viewModel.IsVisibleFromLabel = false;
                            viewModel.IsVisibleToLabel = false;
                            viewModel.IsVisibleCustomerLabel = true;
                            lblTransferNoDate.Text = (type == "sdo" ? AppResources.DeliveryNo : type == "sdr" ? AppResources.DeliveryReturnNo : "") + "/" + AppResources.Date;
                        }
                        // The plus button is offered only for "out" with add permission on
                        // StockTransferOut, or for "sdo" or "sdr" with add permission on
                        // cmdSaleDeliveryOrderList. For "in" it is always hidden.
                        viewModel.ShowPlus = ((type == "out" && Functions.IsAccessPermission("StockTransferOut", PermissionStatus.Add))
                            || ((type == "sdo" || type == "sdr") && Functions.IsAccessPermission("cmdSaleDeliveryOrderList", PermissionStatus.Add)));
                        await GetData();
                    });
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these definitions exist when
        /// InitializeHeader and the row template add them. Vehicle and remark widths are set in
        /// OnSizeAllocated, and from, to and customer widths in the Type setter. Until then all
        /// five are one star.
        /// </summary>
        private ColumnDefinition vehicle_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition remark_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition from_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition to_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition cus_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };

        /// <summary>
        /// Header and body bind by path and are built before BindingContext is set. Their bindings
        /// resolve once the view model is assigned on the next lines.
        /// </summary>
        public WarehouseTransferListPage()
        {
            InitializeComponent();

            InitializeHeader();
            InitializeBody();
            BindingContext = viewModel = new WarehouseTransferViewModel();
            // The initial filter customer is a clone of the view model's customer, not the same
            // object.
            tempSelectedCus = Functions.CloneObj(viewModel.SelectedCustomer);
        }

        /// <summary>
        /// Reloads only when another page has raised one of the two refresh flags, and only if Type
        /// is already known. Both flags are cleared in any case. With no Type, the first load comes
        /// from the Type setter instead.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ShouldRefresh.IsShouldRefreshWarehouseTransfer || ShouldRefresh.IsShouldRefreshDataInWarehouseTransfer)
            {
                if (!string.IsNullOrWhiteSpace(Type))
                {
                    await GetData();
                }
                ShouldRefresh.IsShouldRefreshWarehouseTransfer = false;
                ShouldRefresh.IsShouldRefreshDataInWarehouseTransfer = false;
            }
        }

        /// <summary>
        /// Runs on every size allocation. On phones, vehicle and remark columns are collapsed to 0
        /// width and the toolbar runs in a row. Otherwise they get one star each and the toolbar
        /// becomes a column. The tablet and mobile flags also hide or show the bound header and row
        /// labels.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                remark_cold.Width = vehicle_cold.Width = 0;
                flToolbar.Direction = FlexDirection.Row;
                slWarehouse.Padding = slCustomer.Padding = new Thickness(0, 10, 0, 0);
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                vehicle_cold.Width = remark_cold.Width = new GridLength(1, GridUnitType.Star);
                flToolbar.Direction = FlexDirection.Column;
                slWarehouse.Padding = slCustomer.Padding = new Thickness(20, 0, 0, 0);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// The header uses the same column order as the row template: a 1.5-star number/date
        /// column, then from, to, customer, vehicle and remark. For example, "out" on a tablet
        /// gives 1.5*, 0, 1*, 0, 1*, 1*, so the number column takes 1.5/4.5, a third of the width.
        /// On a phone "out" gives 1.5*, 0, 1*, 0, 0, 0, a 60/40 split.
        /// </summary>
        private void InitializeHeader()
        {
            lblTransferNoDate = new Label { Text = AppResources.TransferNo + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            var lblFrom = new Label { Text = AppResources.WarehouseOut, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // These header labels bind by path to the page's BindingContext, which is the view
            // model, so they show and hide with the flags set by Type and OnSizeAllocated.
            lblFrom.SetBinding(IsVisibleProperty, "IsVisibleFromLabel");
            var lblTo = new Label { Text = AppResources.WarehouseIn, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblTo.SetBinding(IsVisibleProperty, "IsVisibleToLabel");
            var lblCus = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblCus.SetBinding(IsVisibleProperty, "IsVisibleCustomerLabel");
            var lblVehicle = new Label { Text = AppResources.VehicleNo, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblVehicle.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
            var lblRemark = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblRemark.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            Grid g = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            g.Padding = new Thickness(10, 10, 10, 5);
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            g.ColumnDefinitions.Add(from_cold);
            g.ColumnDefinitions.Add(to_cold);
            g.ColumnDefinitions.Add(cus_cold);
            g.ColumnDefinitions.Add(vehicle_cold);
            g.ColumnDefinitions.Add(remark_cold);

            g.Children.Add(lblTransferNoDate, 0, 0);
            g.Children.Add(lblFrom, 1, 0);
            g.Children.Add(lblTo, 2, 0);
            g.Children.Add(lblCus, 3, 0);
            g.Children.Add(lblVehicle, 4, 0);
            g.Children.Add(lblRemark, 5, 0);
            Frame frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { g } } };
            headerLayout.Children.Add(frame);
        }

        /// <summary>
        /// Each row is a three-row grid. Column 0 stacks number, date and rdate, and every other
        /// label spans all three rows. A separator line sits under each row.
        /// </summary>
        private void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Style ts = (Style)Application.Current.Resources["TextStyle"];

                    Label lblno = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblno.SetBinding(Label.TextProperty, "warehousetransfer_no");
                    lblno.SetBinding(Label.TextColorProperty, "color");

                    Label lbldate = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lbldate.SetBinding(Label.TextProperty, "stocktransferdate", stringFormat: Variables.DateTimeFormat);
                    lbldate.SetBinding(Label.TextColorProperty, "color");

                    // rdate uses HideEmptyLabel, unlike the other labels in the row.
                    Label lblrdate = new HideEmptyLabel { Style = ts, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblrdate.SetBinding(Label.TextProperty, "rdate");
                    lblrdate.SetBinding(Label.TextColorProperty, "color");

                    Label lblfrom = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.Start };
                    lblfrom.SetBinding(Label.TextProperty, "from_warehouse.name");
                    lblfrom.SetBinding(Label.TextColorProperty, "color");
                    // The row's BindingContext is the transfer item, so the visibility flags need
                    // an explicit source. The lambda reads the viewModel field each time a row is
                    // created, which happens after the constructor has assigned it.
                    lblfrom.SetBinding(IsVisibleProperty, new Binding("IsVisibleFromLabel", source: viewModel));

                    Label lblto = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.Start };
                    lblto.SetBinding(Label.TextProperty, "to_warehouse.name");
                    lblto.SetBinding(Label.TextColorProperty, "color");
                    lblto.SetBinding(IsVisibleProperty, new Binding("IsVisibleToLabel", source: viewModel));

                    Label lblcus = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap, VerticalTextAlignment = TextAlignment.Start };
                    lblcus.SetBinding(Label.TextProperty, "sale_customer.name");
                    lblcus.SetBinding(Label.TextColorProperty, "color");
                    lblcus.SetBinding(IsVisibleProperty, new Binding("IsVisibleCustomerLabel", source: viewModel));

                    Label lblVehicle = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start };
                    lblVehicle.SetBinding(Label.TextProperty, "carno");
                    lblVehicle.SetBinding(Label.TextColorProperty, "color");
                    // Reaches the same view model through the CollectionView's BindingContext
                    // rather than the field. The lambda reads collectionView after the object
                    // initializer has assigned it.
                    lblVehicle.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Label lblRemark = new Label { Style = ts, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start };
                    lblRemark.SetBinding(Label.TextProperty, "remark");
                    lblRemark.SetBinding(Label.TextColorProperty, "color");
                    lblRemark.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Grid g = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(from_cold);
                    g.ColumnDefinitions.Add(to_cold);
                    g.ColumnDefinitions.Add(cus_cold);
                    g.ColumnDefinitions.Add(vehicle_cold);
                    g.ColumnDefinitions.Add(remark_cold);

                    g.Children.Add(lblno, 0, 0);
                    g.Children.Add(lbldate, 0, 1);
                    g.Children.Add(lblrdate, 0, 2);
                    g.Children.Add(lblfrom, 1, 0); Grid.SetRowSpan(lblfrom, 3);
                    g.Children.Add(lblto, 2, 0); Grid.SetRowSpan(lblto, 3);
                    g.Children.Add(lblcus, 3, 0); Grid.SetRowSpan(lblcus, 3);
                    g.Children.Add(lblVehicle, 4, 0); Grid.SetRowSpan(lblVehicle, 3);
                    g.Children.Add(lblRemark, 5, 0); Grid.SetRowSpan(lblRemark, 3);
                    BoxView boxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { g, boxView } };
                })
            };
            // Rows come from the view model's DataList. Selection changes go to the navigation
            // handler below.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            RefreshView refreshView = new RefreshView { Content = collectionView };
            // Pull-to-refresh runs LoadItemsCommand. IsRefreshing follows IsBusy one way, so the
            // spinner stops when the view model clears IsBusy and never writes back to it.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);
            bodyLayout.Children.Add(refreshView);
        }

        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem after navigation raises this event again with an empty
            // selection, and this check ends that second call here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            // Anything that is not a WarehouseTransfer is ignored.
            var selectedData = args.CurrentSelection.First() as Models.WarehouseTransfer;

            if (selectedData == null)
                return;

            if (IsTappedListView)
                return;
            IsTappedListView = true;

            // Opens the detail page for the chosen record, passing its stocktransferid and the
            // view model's Type as query values.
            await Shell.Current.GoToAsync($"WarehouseTransferDetailPage?StockTransferId={selectedData.stocktransferid}&Type={viewModel.Type}");
            // Clearing the selection lets the same row be tapped again after returning.
            collectionView.SelectedItem = null;

            IsTappedListView = false;
        }

        /// <summary>
        /// Builds a new filter popup on every click. The guard is cleared once the popup has been
        /// pushed, not when it closes.
        /// </summary>
        private async void SearchBtn_Clicked(object sender, EventArgs e)
        {
            if (IsTappedbtnSearch)
                return;
            IsTappedbtnSearch = true;

            BoxView b = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            BoxView b2 = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            Image closeimageView = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer closetap = new TapGestureRecognizer();
            // The close icon pops the popup without applying anything. The unsaved choices are
            // dropped because the next opening resets the temporary fields.
            closetap.Tapped += new EventHandler(async (sd, er) => await PopupNavigation.Instance.PopAsync());
            closeimageView.GestureRecognizers.Add(closetap);
            StackLayout header = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = AppResources.WarehouseTransferFilter, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, closeimageView } };

            Label cuslabel = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["TextStyle"] };
            CustomerPicker ppcustomer = new CustomerPicker { SelectedCustomer = viewModel.SelectedCustomer, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, IsSelectableAll = true };
            // Starts from the current filter customer. A picker change to null leaves the previous
            // choice in place.
            tempSelectedCus = viewModel.SelectedCustomer;
            ppcustomer.SelectedCustomerChanged += new EventHandler<EventArgs>((sd, er) =>
            {
                if (ppcustomer.SelectedCustomer != null)
                {
                    var cus = ppcustomer.SelectedCustomer as SaleCustomerSync;
                    tempSelectedCus = cus;
                }
            });
            // The customer filter is shown only for delivery types. For "in" and "out" the current
            // customer is still applied on Search.
            StackLayout slcustomer = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 0, Spacing = 0, Children = { cuslabel, ppcustomer }, IsVisible = Type == "sdo" || Type == "sdr" };

            Label slabel = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            Label elabel = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };
            DatePicker spicker = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedsDate, Format = Model.variables._default_date_format };
            spicker.SetBinding(Entry.TextProperty, "SelectedsDate");
            tempSelectedsDate = viewModel.SelectedsDate;
            // Only the date part of the picked value is kept. The end picker below does the same.
            spicker.DateSelected += new EventHandler<DateChangedEventArgs>((sd, er) => { tempSelectedsDate = er.NewDate.Date; });
            DatePicker epicker = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedeDate, Format = Model.variables._default_date_format };
            epicker.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            epicker.DateSelected += new EventHandler<DateChangedEventArgs>((sd, er) => { tempSelectedeDate = er.NewDate.Date; });
            StackLayout sls = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(0), Spacing = 0, Children = { slabel, spicker } };
            StackLayout sle = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(0), Spacing = 0, Children = { elabel, epicker } };

            ScrollView scrollView = new ScrollView { Content = new StackLayout { Children = { slcustomer, sls, sle }, Padding = 10 } };
            MyButton okbutton = new MyButton { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Applies the temporary choices to the view model and starts a reload. Execute does
            // not wait for the load, so saving the filter runs while it is in progress.
            okbutton.Clicked += new EventHandler(async (sd, er) =>
            {
                try
                {
                    viewModel.SelectedCustomer = tempSelectedCus;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.LoadItemsCommand.Execute(null);
                    // Updates the stored filter record if one exists, otherwise creates one with
                    // the new dates. The customer id and customer are written only when a customer
                    // is selected, so a stored customer is kept if none is chosen.
                    var fi = await DataAccess.FilterField.GetAsync();
                    if (fi != null)
                    {
                        fi.sdate = viewModel.SelectedsDate; fi.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        fi = new Models.FilterField { sdate = viewModel.SelectedsDate, edate = viewModel.SelectedeDate };
                    }
                    if (viewModel.SelectedCustomer != null)
                    {
                        fi.customerid = viewModel.SelectedCustomer.customerid;
                        fi.customer = viewModel.SelectedCustomer;
                    }
                    await Functions.SetFilterFieldsToLocalDb(fi);
                    Unfocus();
                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    // If any step fails, an error dialog is shown and the popup stays open,
                    // because the pop at the end of the try is skipped.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });
            StackLayout applybutton = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 10, HorizontalOptions = LayoutOptions.EndAndExpand, Children = { okbutton } };

            Frame modalContainer = new Frame
            {
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5,
                Content = new StackLayout { Children = { header, b, scrollView, b2, applybutton } }
            };
            // The popup can't be closed by tapping outside it, so it closes only through the close
            // icon or a successful Search.
            PopupPage PopupPage = new PopupPage
            {
                Content = modalContainer,
                CloseWhenBackgroundIsClicked = false
            };
            PopupPage.Appearing += new EventHandler(async (sd, er) =>
            {
                await Task.Delay(80);
            });
            PopupPage.Disappearing += new EventHandler((sd, er) =>
            {
            });
            await PopupNavigation.Instance.PushAsync(PopupPage);

            IsTappedbtnSearch = false;
        }

        /// <summary>
        /// Opens the detail page with only Type and no StockTransferId. Like row selection, a flag
        /// stops a double tap from navigating twice.
        /// </summary>
        private async void Plus_Clicked(object sender, EventArgs e)
        {
            if (IsTappedPlus)
                return;
            IsTappedPlus = true;

            await Shell.Current.GoToAsync($"WarehouseTransferDetailPage?Type={viewModel.Type}");
            IsTappedPlus = false;
        }

        /// <summary>
        /// Type is copied to the view model first, so that the filter setup and the load both see
        /// it. SetFilterFieldData is awaited before the load starts, but the load itself is started
        /// with Execute and not awaited.
        /// </summary>
        private async Task GetData()
        {
            viewModel.Type = Type;
            await viewModel.SetFilterFieldData();
            viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
