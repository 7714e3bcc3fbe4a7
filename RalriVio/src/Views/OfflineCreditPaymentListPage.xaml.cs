/*
 * Shows a page of cash receipts in groups, with one header row, one row per receipt and a footer
 * total for each group, all backed by OfflineCreditPaymentListViewModel. OnAppearing reloads only
 * when the list is empty or a shared ShouldRefresh flag asks for it. Tapping a row opens
 * CreditPaymentEntryPage for that receipt id, and the plus button opens it for a customer. The
 * search button builds a popup filter whose edits stay in temporary fields until Search copies
 * them into the view model, runs FilterData and saves the filter locally. Boolean flags keep
 * handlers from running again while an await is pending, and one shared column definition switches
 * the account column between phone and tablet layouts.
 */
using System;
using System.Linq;
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineCreditPaymentListPage : ContentPage
    {
        /// <summary>
        /// Also used as the page's BindingContext, so every binding path without an explicit source
        /// is resolved against this view model.
        /// </summary>
        OfflineCreditPaymentListViewModel viewModel;
        /// <summary>
        /// Re-entry guards. IsTappedListRow and IsTappedbtnSearch each block the other handler, so
        /// a row navigation and the filter popup cannot start together. IsTappedPlus guards the
        /// plus button, and isBusy guards the popup's Search button.
        /// </summary>
        bool IsTappedbtnSearch = false, IsTappedListRow = false, IsTappedPlus = false, isBusy = false;
        /// <summary>
        /// Created in InitializeBody. Header and row bindings use it as their source to reach the
        /// page's view model, because their own BindingContext is a group or a row item.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// Pending filter values edited inside the popup. They reach the view model only when
        /// Search is tapped, so closing the popup any other way leaves the view model's filter
        /// unchanged.
        /// </summary>
        SaleCustomerSync tempSelectedCustomer;
        DateTime tempSelectedsDate, tempSelectedeDate;
        bool tempIsDateFilter;
        /// <summary>
        /// A single ColumnDefinition instance is added as the third column of the header, of every
        /// row grid and of every footer grid. Setting its Width once in OnSizeAllocated therefore
        /// resizes the account column in all of them together.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();

        public OfflineCreditPaymentListPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent because it adds to bodyLayout, which is created
            // by the XAML.
            InitializeBody();

            // The context is set after the bindings in InitializeBody are created, and those
            // bindings resolve once it is assigned.
            BindingContext = this.viewModel = new OfflineCreditPaymentListViewModel();

            // Starts the temporary filter fields from the view model's initial filter, copied
            // through Functions.CloneObj.
            tempSelectedCustomer = Functions.CloneObj(viewModel.SelectedCustomer);
            tempSelectedsDate = Functions.CloneObj(viewModel.SelectedsDate);
            tempSelectedeDate = Functions.CloneObj(viewModel.SelectedeDate);
            tempIsDateFilter = Functions.CloneObj(viewModel.IsDateFilter);
            // The plus button is shown only when the user has Add permission for the given menu
            // key.
            viewModel.IsShowPlus = Functions.IsAccessPermission("CashReceiveToolStripMenuItem1", PermissionStatus.Add);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads data when the list is empty or when another page has set either refresh flag.
            // When the user comes back from the entry page with no flag set, the current list is
            // kept as it is.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshOfflineCreditPayment || ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment)
            {
                viewModel.LoadItemsCommand.Execute(null);

                // Both flags are cleared after loading is triggered, so the next appearance does
                // not reload again unless a flag is set once more.
                ShouldRefresh.IsShouldRefreshOfflineCreditPayment = false;
                ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment = false;
            }
        }

        #region View
        /// <summary>
        /// Builds the group header. Its column widths of 1.5*, 1*, cold and 1* match the row and
        /// footer grids, so the captions line up with the cells under them.
        /// </summary>
        StackLayout InitializeHeader()
        {
            Grid header = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5)
            };

            Label lblRNo = new Label() { Text = AppResources.CashReceiptNo + "/" + AppResources.ReceiptDate, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The binding replaces the static text. The format string puts the group's currid
            // value in parentheses after the captions, so a value of 5 shows as the two captions
            // followed by "(5)".
            lblRNo.SetBinding(Label.TextProperty, "currid", stringFormat: AppResources.CashReceiptNo + "/" + AppResources.ReceiptDate + "({0})");

            Label lblCusName = new Label() { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            Label lblAccName = new Label() { Text = AppResources.Account, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Uses collectionView as the source so the path reaches the page view model through
            // its BindingContext rather than the group object. Account therefore hides on phones,
            // just as the account cells do.
            lblAccName.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            Label lblReceived = new Label() { Text = AppResources.Receive, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(cold);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.Children.Add(lblRNo, 0, 0);
            header.Children.Add(lblCusName, 1, 0);
            header.Children.Add(lblAccName, 2, 0);
            header.Children.Add(lblReceived, 3, 0);

            Frame frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"] };
            frame.Content = new StackLayout
            {
                Children = { header }
            };

            StackLayout pricesheetListHeader = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { frame }
            };

            return pricesheetListHeader;
        }

        void InitializeBody()
        {
            // IsGrouped makes the view treat each DataList element as a group whose items are the
            // rows. The header and footer templates are built once for each group.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() => InitializeHeader()),
                ItemTemplate = new DataTemplate(() =>
                {
                    Label cashReceiveNo = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    cashReceiveNo.SetBinding(Label.TextProperty, "cash_receive_no");

                    Label receiveDate = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    // Formats the receipt date with the app-wide Variables.DateTimeFormat.
                    receiveDate.SetBinding(Label.TextProperty, "receive_date", stringFormat: Variables.DateTimeFormat);

                    Label cusName = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    cusName.SetBinding(Label.TextProperty, "customer_name");

                    Label accName = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    // Nested path: reads acc_name from the row's account object.
                    accName.SetBinding(Label.TextProperty, "account.acc_name");
                    // Same source trick as the header: visibility comes from the page view model's
                    // IsVisibleTabletLabel, not from the row.
                    accName.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Label received = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    received.SetBinding(Label.TextProperty, "f_receive_amount");

                    Grid grid = new Grid { RowSpacing = 0, ColumnSpacing = 5, Padding = new Thickness(10, 5, 10, 5), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                    // Row background colour is derived from the row's invtype through
                    // InvTypeColorConverter.
                    grid.SetBinding(VisualElement.BackgroundColorProperty, "invtype", converter: new InvTypeColorConverter());
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // Same column widths as the header and footer, including the shared cold
                    // column, so the cells align across all three.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    // Receipt number and date stack in two rows of column 0. The other cells span
                    // both rows so they sit beside that two-line block.
                    grid.Children.Add(cashReceiveNo, 0, 0);
                    grid.Children.Add(receiveDate, 0, 1);
                    grid.Children.Add(cusName, 1, 0);
                    Grid.SetRowSpan(cusName, 2);
                    grid.Children.Add(accName, 2, 0);
                    Grid.SetRowSpan(accName, 2);
                    grid.Children.Add(received, 3, 0);
                    Grid.SetRowSpan(received, 2);

                    BoxView separatorLine = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    StackLayout stackLayout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, separatorLine }
                    };

                    return stackLayout;
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // The footer puts a separator line and the group's f_total_receive_amount in
                    // column 3, under the Receive column of the rows.
                    BoxView separatorLine = new BoxView() { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    Label lblTotAmount = new Label() { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lblTotAmount.SetBinding(Label.TextProperty, "f_total_receive_amount");

                    Grid footerGrid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // Repeats the four-column layout so the total aligns with the row amounts even
                    // though only column 3 has content.
                    footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                    footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    footerGrid.ColumnDefinitions.Add(cold);
                    footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    footerGrid.Children.Add(separatorLine, 3, 0);
                    footerGrid.Children.Add(lblTotAmount, 3, 1);

                    StackLayout cashReceiptFooter = new StackLayout()
                    {
                        Children = { footerGrid },
                        Padding = new Thickness(0, 0, 0, 10)
                    };

                    return cashReceiptFooter;
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            // Row taps are handled through selection changes rather than gesture recognizers.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            // Pull-to-refresh runs LoadItemsCommand. IsRefreshing is bound one-way from IsBusy, so
            // the spinner stops when the view model clears IsBusy, and the view never writes the
            // value back.
            RefreshView refreshView = new RefreshView { Content = collectionView };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            // bodyLayout is declared in the page's XAML.
            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Runs on every size allocation. Whether the device is a phone, not the allocated width,
        /// picks the layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                viewModel.IsVisibleMobileLabel = true;
                viewModel.IsVisibleTabletLabel = false;
                // A zero width collapses the account column on phones, giving header, rows and
                // footer widths of 1.5:1:1.
                cold.Width = 0;
            }
            else
            {
                viewModel.IsVisibleMobileLabel = false;
                viewModel.IsVisibleTabletLabel = true;
                // On tablets the columns share width 1.5:1:1:1. For 450 units that is 150, 100,
                // 100 and 100 before column spacing.
                cold.Width = new GridLength(1, GridUnitType.Star);
            }
        }
        #endregion

        #region Function

        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Returns on an empty selection. This also catches the event raised when SelectedItem
            // is set back to null below.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            // Only the first selected item is used, and a selection that is not a SaleCashReceive
            // is ignored.
            Models.SaleCashReceive selecteditem = args.CurrentSelection.First() as Models.SaleCashReceive;
            if (selecteditem == null)
                return;
            // The flag is set before the first await, so a second tap while the lookup or
            // navigation is pending is dropped.
            if (IsTappedListRow || IsTappedbtnSearch) return;
            IsTappedListRow = true;
            // Checks that the receipt still exists locally before navigating. If it does not, the
            // guard is released and the page stays where it is.
            var data = await DataAccess.SaleCashReceive.GetAsync(selecteditem.cash_receive_id);
            if (data == null)
            {
                IsTappedListRow = false;
                return;
            }
            // Passes the receipt id in the Shell query string, which sets
            // CreditPaymentEntryPage.CashReceiveId.
            await Shell.Current.GoToAsync($"{nameof(CreditPaymentEntryPage)}?{nameof(CreditPaymentEntryPage.CashReceiveId)}={selecteditem.cash_receive_id}");
            // Clears the selection so the same row can be tapped again after returning.
            collectionView.SelectedItem = null;
            IsTappedListRow = false;
        }

        private async void Plus_Clicked(object sender, EventArgs e)
        {
            // The flag is reset in finally, so every early return and every exception also
            // releases it.
            if (IsTappedPlus) return;
            try
            {
                IsTappedPlus = true;
                // No customer in the current filter: the user is only told, and no navigation
                // happens.
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    return;
                }

                // An empty customerid makes the user pick a customer through CustomerChooseDialog.
                // If the dialog returns null, the method returns without navigating.
                if (viewModel.SelectedCustomer.customerid == Guid.Empty)
                {
                    SaleCustomerSync customer = await CustomerChooseDialog.ChooseCustomerData();

                    if (customer != null)
                    {
                        // Before navigating, the chosen customer is written to the stored filter
                        // record. If no record exists yet, a new one is created with today as both
                        // start and end date.
                        Models.FilterField filter = await DataAccess.FilterField.GetAsync();
                        if (filter != null)
                        {
                            filter.customerid = customer.customerid;
                        }
                        else
                        {
                            filter = new Models.FilterField()
                            {
                                customerid = customer.customerid,
                                sdate = DateTime.Today,
                                edate = DateTime.Today
                            };
                        }
                        await Functions.SetFilterFieldsToLocalDb(filter);

                        await Shell.Current.GoToAsync($"{nameof(CreditPaymentEntryPage)}?{nameof(CreditPaymentEntryPage.CustomerId)}={customer.customerid}");
                    }
                    return;
                }
                // A specific customer is already selected, so the entry page opens directly for
                // that customer id.
                await Shell.Current.GoToAsync($"{nameof(CreditPaymentEntryPage)}?{nameof(CreditPaymentEntryPage.CustomerId)}={viewModel.SelectedCustomer.customerid}");

            }
            catch (Exception ex)
            {
                // Any exception in the dialogs, storage or navigation is shown to the user as an
                // error dialog.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedPlus = false;
            }
        }

        async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // Blocked while a row tap is being handled, and vice versa.
            if (IsTappedbtnSearch || IsTappedListRow) return;
            IsTappedbtnSearch = true;
            // One-pixel grey separators. The negative vertical margins pull the surrounding
            // content closer to them.
            BoxView frmTripsLineTop = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };

            BoxView frmTripsLineBottom = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };

            Image imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer lblCloseTapGesture = new TapGestureRecognizer();
            // Closes the popup without applying anything. The temporary fields keep the discarded
            // edits only until the next open, which starts them again from the view model.
            lblCloseTapGesture.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            imgClose.GestureRecognizers.Add(lblCloseTapGesture);

            StackLayout lblHedader = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                new Label(){
                    Text =AppResources.VoucherFilter,
                    Style= (Style)Application.Current.Resources["BoldTextStyle"],
                    FontSize = 18
                },
                imgClose
            }
            };

            Label lblCustomer = new Label()
            {
                Text = AppResources.Customer,
                Style = (Style)Application.Current.Resources["TextStyle"],
            };

            // IsSelectableAll lets the picker offer a choice covering all customers as well as
            // single ones.
            CustomerPicker ppcustomer = new CustomerPicker()
            {
                SelectedCustomer = viewModel.SelectedCustomer,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsSelectableAll = true
            };
            // Starts the pending customer from the current filter each time the popup opens.
            tempSelectedCustomer = viewModel.SelectedCustomer;
            ppcustomer.SelectedCustomerChanged += (sd, er) =>
            {
                // Only non-null selections are stored, so clearing the picker keeps the previously
                // pending customer.
                if (ppcustomer.SelectedCustomer != null)
                {
                    SaleCustomerSync customer = ppcustomer.SelectedCustomer as SaleCustomerSync;
                    tempSelectedCustomer = customer;
                }
            };

            StackLayout lblCusHeader = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { lblCustomer, ppcustomer }
            };

            Label lblsFromDate = new Label()
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["TextStyle"],
            };

            Label lblsToDate = new Label()
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["TextStyle"],
            };

            // Starts at the view model's current start date, using the app's default date format.
            DatePicker pkrsFromDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            pkrsFromDate.SetBinding(Entry.TextProperty, "SelectedsDate");
            tempSelectedsDate = viewModel.SelectedsDate;
            // Stores only the date part of the newly selected date as the pending start date.
            pkrsFromDate.DateSelected += (sd, er) =>
            {
                tempSelectedsDate = er.NewDate.Date;
            };

            DatePicker pkrsToDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            pkrsToDate.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            // Same as the start date: keeps only the date part as the pending end date.
            pkrsToDate.DateSelected += (sd, er) =>
             {
                 tempSelectedeDate = er.NewDate.Date;
             };

            // The date fields are visible only while the date filter is on. Both containers start
            // from the view model's IsDateFilter.
            StackLayout slFromDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { lblsFromDate, pkrsFromDate },
                IsVisible = viewModel.IsDateFilter
            };

            StackLayout slToDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { lblsToDate, pkrsToDate },
                IsVisible = viewModel.IsDateFilter
            };

            // The switch turns the date filter on or off, despite its field name.
            Switch swSellOnly = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = viewModel.IsDateFilter
            };
            // One assignment updates the visibility of both date sections and the pending flag
            // from the switch value.
            swSellOnly.Toggled += (sd, er) =>
            {
                slFromDate.IsVisible = slToDate.IsVisible = tempIsDateFilter = er.Value;
            };
            // Reset after the handler is attached. IsToggled was set in the initializer before the
            // handler existed, so that initial value never passed through it.
            tempIsDateFilter = viewModel.IsDateFilter;

            Label lblSwDateFilter = new Label()
            {
                Text = AppResources.DateFilter,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)Application.Current.Resources["TextStyle"],
            };

            StackLayout lblHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Spacing = 10,
                Children = { swSellOnly, lblSwDateFilter }
            };

            ScrollView svFilterField = new ScrollView()
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        lblCusHeader,
                        lblHeader,
                        slFromDate,
                        slToDate
                    },
                    Padding = 10
                }
            };

            MyButton btnOK = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Applies the pending filter. isBusy drops repeated taps while saving and closing are
            // awaited.
            btnOK.Clicked += async (sd, er) =>
            {
                if (isBusy) return;
                isBusy = true;
                try
                {
                    // All four values are assigned before FilterData runs, so filtering sees the
                    // complete new filter.
                    viewModel.SelectedCustomer = tempSelectedCustomer;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.IsDateFilter = tempIsDateFilter;
                    viewModel.FilterData();

                    // Saves the filter locally by updating the existing record or creating one.
                    // The customer fields change only when a customer is selected, otherwise the
                    // stored customer stays.
                    Models.FilterField filter = await DataAccess.FilterField.GetAsync();
                    if (filter != null)
                    {
                        filter.sdate = viewModel.SelectedsDate;
                        filter.edate = viewModel.SelectedeDate;
                        filter.isdatefilter = viewModel.IsDateFilter;
                    }
                    else
                    {
                        filter = new Models.FilterField
                        {
                            sdate = viewModel.SelectedsDate,
                            edate = viewModel.SelectedeDate,
                            isdatefilter = viewModel.IsDateFilter
                        };
                    }

                    if (viewModel.SelectedCustomer != null)
                    {
                        filter.customerid = viewModel.SelectedCustomer.customerid;
                        filter.customer = viewModel.SelectedCustomer;
                    }

                    await Functions.SetFilterFieldsToLocalDb(filter);
                    // Unfocus clears focus on the page before the popup is closed.
                    Unfocus();
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    // On failure the popup stays open with its pending values, and the finally
                    // block releases isBusy.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isBusy = false;
                }
            };

            StackLayout popupReportTypelayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { btnOK }
            };

            // A fixed 350-wide card centred on screen that holds the title, the filter fields and
            // the Search button.
            Frame loginContainer = new Frame()
            {
                Content = new StackLayout
                {
                    Children = {
                    lblHedader,
                    frmTripsLineTop,
                    svFilterField,
                    frmTripsLineBottom,
                    popupReportTypelayout
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // CloseWhenBackgroundIsClicked is false, so only the close icon or a successful Search
            // dismisses the popup.
            Rg.Plugins.Popup.Pages.PopupPage FilterLoginPopupPage = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = loginContainer,
                CloseWhenBackgroundIsClicked = false,
            };
            FilterLoginPopupPage.Appearing += async (sd, er) =>
            {
                await System.Threading.Tasks.Task.Delay(80);
            };
            FilterLoginPopupPage.Disappearing += (sd, er) =>
            {
            };

            // Pushed without animation. The search guard is released once the push completes, not
            // when the popup is closed.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(FilterLoginPopupPage, false);
            IsTappedbtnSearch = false;
        }
        #endregion
    }
}
