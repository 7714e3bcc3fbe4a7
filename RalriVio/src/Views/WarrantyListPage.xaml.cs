/*
 * Shows a list of warranties in a code-built CollectionView, with a filter popup and navigation to
 * WarrantyEntryPage for viewing or adding entries. The header grid and every row template share
 * the same RowDefinition and ColumnDefinition instances, so OnSizeAllocated can resize all columns
 * at once by changing those shared objects. The filter popup keeps pending choices in the temp
 * fields. Only its Search button copies them to the view model, calls FilterData and saves them to
 * the local database. Boolean tap flags stop repeated taps from starting a second navigation or a
 * second popup.
 */
using Rg.Plugins.Popup.Services;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarrantyListPage : ContentPage
    {
        #region FiledDeclare
        /// <summary>
        /// Also assigned as BindingContext; the string-named bindings in InitializeBody resolve
        /// against it.
        /// </summary>
        WarrantyListViewModel viewModel;
        /// <summary>
        /// Set while the filter popup is being pushed, so a second tap cannot open another popup.
        /// </summary>
        bool IsTappedbtnSearch;
        bool IsTappedPlus;
        /// <summary>
        /// Guards the popup's Search button while it commits and saves the filter.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Set while a row navigation is running; it also blocks the filter popup from opening
        /// during that navigation.
        /// </summary>
        bool IsTappedListRow;
        /// <summary>
        /// The shared layout objects are added to the header grid and to every row grid, so
        /// changing one width or height here changes every grid that holds it.
        /// </summary>
        RowDefinition daterow = new RowDefinition();
        ColumnDefinition wcold = new ColumnDefinition();
        /// <summary>
        /// Used for the customer, salesperson and route columns at once, so its width sizes all
        /// three together.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition totalvouchercold = new ColumnDefinition();
        ColumnDefinition datecold = new ColumnDefinition();
        CollectionView collectionView;
        /// <summary>
        /// Pending filter choices from the popup; they reach the view model only when Search is
        /// pressed.
        /// </summary>
        SaleCustomerSync tempSelectedCus;
        Models.SalePerson tempSelectedSalePerson;
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;
        #endregion

        public WarrantyListPage()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();

            // Assigned after InitializeBody, so the bindings set there resolve once the view model
            // is in place.
            BindingContext = viewModel = new WarrantyListViewModel();
            tempSelectedCus = viewModel.SelectedSaleCustomer.CloneObj();
            tempSelectedSalePerson = viewModel.SelectedSalePerson.CloneObj();
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
            // The add button shows only if the user has Add permission for the warranty screen.
            viewModel.ShowPlus = Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Add);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads when the list is empty or when either refresh flag was raised elsewhere.
            // Both flags are cleared here so the next appearance does not reload again without
            // cause.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshWarranty || ShouldRefresh.IsShouldRefreshDataInWarrantyList)
            {
                viewModel.LoadItemsCommand.Execute(null); ShouldRefresh.IsShouldRefreshWarranty = false; ShouldRefresh.IsShouldRefreshDataInWarrantyList = false;
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // On a phone the second row is hidden and the customer, salesperson and route columns
            // collapse to zero. This leaves the id at 1.5* and the date at 1*, and the toolbar
            // stacks vertically.
            if (Variables.isPhone)
            {
                daterow.Height = 0;
                wcold.Width = new GridLength(1.5, GridUnitType.Star);
                datecold.Width = new GridLength(1, GridUnitType.Star);
                cold.Width = 0;
                this.flToolbar.Direction = FlexDirection.Column;
                this.sloCustomer.Padding = new Thickness(0, 10, 0, 0);
                this.sloSalePerson.Padding = new Thickness(0, 10, 0, 0);
                totalvouchercold.Width = new GridLength(2, GridUnitType.Star); return;
            }
            // On wider screens the id column is fixed at 130 and the three name columns share the
            // rest equally.
            wcold.Width = 130;
            cold.Width = new GridLength(1, GridUnitType.Star);
            this.flToolbar.Direction = FlexDirection.Row;
            this.sloCustomer.Padding = new Thickness(20, 0, 0, 0);
            this.sloSalePerson.Padding = new Thickness(20, 0, 0, 0);
            // At width 768 or less the date column collapses and the second row turns Auto. The
            // date then shows below the id through the label placed at column 0, row 1.
            if (width <= 768) { daterow.Height = Xamarin.Forms.GridLength.Auto; datecold.Width = 0; totalvouchercold.Width = new GridLength(2, GridUnitType.Star); return; }
            // Above 768 the date gets its own 140-wide column and the second row is hidden. For
            // example, at 900 totalvouchercold becomes 3.5*, and at 1024 or more it becomes 2*.
            daterow.Height = 0;
            datecold.Width = 140;
            if (width >= 1024) totalvouchercold.Width = new GridLength(2, GridUnitType.Star);
            else totalvouchercold.Width = new GridLength(3.5, GridUnitType.Star);
        }

        void InitializeHeader()
        {
            var warrantyid = new Label { Text = AppResources.WarrantyId, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var date = new Label { Text = AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var cusname = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var salesPerson = new Label { Text = AppResources.SalePerson, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var route = new Label { Text = AppResources.Route, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            // Uses the same column objects as the rows, so header cells stay aligned with row
            // cells at every width.
            var hrow = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = 35 } },
                ColumnDefinitions = { wcold, datecold, cold, cold, cold },
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 5, 10, 5),
                Children = { { warrantyid, 0, 0 }, { date, 1,0}, { cusname, 2, 0 }, { salesPerson, 3, 0 }, { route, 4, 0 } }
            };
            headerLayout.Children.Add(new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { hrow } } });
        }
        void InitializeBody()
        {
            // Single selection is used only as a tap signal; the handler clears it after
            // navigating.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var warrantyid = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    warrantyid.SetBinding(Label.TextProperty, nameof(Models.Warranty.warranty_no));
                    // Sits at column 0, row 1, below the id, and is visible only when
                    // OnSizeAllocated gives daterow an Auto height.
                    var wdate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    wdate.SetBinding(Label.TextProperty, nameof(Models.Warranty.wdate), stringFormat: Variables.DateTimeFormat);
                    // Sits in the date column, row 0, and is visible only when datecold has a
                    // non-zero width.
                    var warranty_date = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    warranty_date.SetBinding(Label.TextProperty, nameof(Models.Warranty.wdate), stringFormat: Variables.DateTimeFormat);
                    var customer = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // Nested path: it reads name from the warranty's sale_customer object.
                    customer.SetBinding(Label.TextProperty, $"{nameof(Models.Warranty.sale_customer)}.{nameof(Models.SaleCustomer.name)}");
                    var storePerson = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    storePerson.SetBinding(Label.TextProperty, $"{nameof(Models.Warranty.sale_person)}.{nameof(Models.SalePerson.name)}");
                    var route = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // The final segment is the literal "name", not a nameof expression.
                    route.SetBinding(Label.TextProperty, $"{nameof(Models.Warranty.route)}.name");

                    // The second row is the shared daterow, whose height is switched between 0 and
                    // Auto by OnSizeAllocated.
                    var row = new Grid
                    {
                        RowDefinitions = { new RowDefinition { Height = 35 }, daterow },
                        ColumnDefinitions = { wcold, datecold, cold, cold, cold },
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { { warrantyid, 0, 0}, { wdate, 0, 1 }, { warranty_date,1, 0 }, { customer, 2, 0 }, { storePerson, 3, 0 }, { route, 4, 0 } }
                    };
                    var bxView = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { row, bxView } };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(viewModel.DataList));
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            RefreshView refreshView = new RefreshView() { Content = collectionView };
            // Pull-to-refresh runs the same LoadItemsCommand that OnAppearing uses.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(viewModel.LoadItemsCommand));
            // One-way from IsBusy, so the spinner stops when the view model clears IsBusy.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(viewModel.IsBusy), BindingMode.OneWay);
            bodyLayout.Children.Add(refreshView);
        }
        async void ListRow_Clicked(object sender, SelectedItemChangedEventArgs args)
        {
            // Ignores taps while an earlier row navigation is still in progress.
            if (IsTappedListRow) return; IsTappedListRow = true;

            if (!(args.SelectedItem is Models.Warranty item)) return;
            // Opens the entry page for the tapped warranty by passing its warrantyid as a query
            // parameter.
            await Shell.Current.GoToAsync($"WarrantyEntryPage?WarrantyId={item.warrantyid}");
            IsTappedListRow = false;
        }
        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {

            // An empty selection also arrives when the selection is cleared after navigating, and
            // that case is skipped here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1) return;
            var item = args.CurrentSelection.First() as Models.Warranty;
            if (item == null) return;
            // Ignores a second selection while a navigation is still pending.
            if (IsTappedListRow) return; IsTappedListRow = true;
            await Shell.Current.GoToAsync($"WarrantyEntryPage?WarrantyId={item.warrantyid}");
            // Clears the selection so the same row can be tapped again after returning from the
            // entry page.
            collectionView.SelectedItem = null;
            IsTappedListRow = false;
        }

        async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // Row navigation and popup opening exclude each other through these flags.
            if (IsTappedbtnSearch || IsTappedListRow) return;
            IsTappedbtnSearch = true;
            var hLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var line = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapClose = new TapGestureRecognizer();
            // The close icon only dismisses the popup. Temp choices are not copied to the view
            // model, so the active filter stays as it was.
            tapClose.Tapped += async (sd, er) => await PopupNavigation.Instance.PopAsync();
            imgClose.GestureRecognizers.Add(tapClose);
            var hLayout = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { new Label { Text = AppResources.WarrantyFilter, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, imgClose } };

            var lblcustomer = new Label { Text = AppResources.Customer, Style = (Style)Application.Current.Resources["TextStyle"] };
            var ppcustomer = new Controls.CustomerPicker { SelectedCustomer = viewModel.SelectedSaleCustomer, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, IsSelectableAll = true };
            // Resets the pending customer to the active one, so choices left in a popup closed
            // without Search do not carry over.
            tempSelectedCus = viewModel.SelectedSaleCustomer;
            ppcustomer.SelectedCustomerChanged += (sd, er) =>
            {
                // A null pick leaves the previous pending customer unchanged.
                if (ppcustomer.SelectedCustomer != null)
                {
                    var obj = ppcustomer.SelectedCustomer as SaleCustomerSync;
                    tempSelectedCus = obj;
                }
            };
            var customerLayout = new StackLayout { Padding = 0, Spacing = 0, Orientation = StackOrientation.Vertical, Children = { lblcustomer, ppcustomer } };

            var lblsalePerson = new Label { Text = AppResources.SalePerson, Style = (Style)Application.Current.Resources["TextStyle"] };
            var ppsaleperson = new PopupPicker { DisplayMember = nameof(Models.SalePerson.saleperson_ref_id), ExtraDisplayMember = nameof(Models.SalePerson.name), ItemsSource = viewModel.DataSalePersonList, SelectedItem = viewModel.SelectedSalePerson, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, TitleName = AppResources.SalePerson };
            tempSelectedSalePerson = viewModel.SelectedSalePerson;
            // Text format example: ref "S01" with name "B" gives "S01 , B", and a blank name gives
            // just "S01".
            if (viewModel.SelectedSalePerson != null) ppsaleperson.Text = $"{viewModel.SelectedSalePerson.saleperson_ref_id}{(string.IsNullOrWhiteSpace(viewModel.SelectedSalePerson.name) ? "" : " , " + viewModel.SelectedSalePerson.name)}";
            ppsaleperson.PopupClosed += (sd, er) =>
            {
                if (ppsaleperson.SelectedItem != null)
                {
                    var obj = ppsaleperson.SelectedItem as Models.SalePerson;
                    tempSelectedSalePerson = obj;
                    if (obj != null)
                    {
                        // An entry whose salepersonid is Guid.Empty stands for all salespeople and
                        // is shown as Variables.All.
                        if (obj.salepersonid == Guid.Empty) ppsaleperson.Text = Variables.All;
                        else ppsaleperson.Text = $"{obj.saleperson_ref_id}{(string.IsNullOrWhiteSpace(obj.name) ? "" : " , " + obj.name)}";
                    }
                }
                else
                {
                    // Clearing the picker sets the pending salesperson to null, so Search will
                    // apply no salesperson.
                    tempSelectedSalePerson = null;
                }
            };
            var sloSalePerson = new StackLayout { Padding = 0, Spacing = 0, Orientation = StackOrientation.Vertical, Children = { lblsalePerson, ppsaleperson } };

            var lblsDate = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            var dtsDate = new Xamarin.Forms.DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedsDate, Format = Model.variables._default_date_format };
            dtsDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedsDate));
            tempSelectedsDate = viewModel.SelectedsDate;
            dtsDate.DateSelected += (sd, er) =>
            {
                // .Date drops the time part, so the pending date is stored at midnight.
                tempSelectedsDate = er.NewDate.Date;
            };
            var lbleDate = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };
            var dteDate = new Xamarin.Forms.DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Date = viewModel.SelectedeDate, Format = Model.variables._default_date_format };
            dteDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedeDate));
            tempSelectedeDate = viewModel.SelectedeDate;
            dteDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };
            var sloDate = new StackLayout { Padding = 0, Spacing = 0, Orientation = StackOrientation.Vertical, Children = { lblsDate, dtsDate } };
            var sloDate1 = new StackLayout { Padding = 0, Spacing = 0, Orientation = StackOrientation.Vertical, Children = { lbleDate, dteDate } };
            var scrollV = new ScrollView { Content = new StackLayout { Children = { customerLayout, sloSalePerson, sloDate, sloDate1 }, Padding = 10 } };

            var btnSearch = new Controls.MyButton { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            btnSearch.Clicked += async (sd, er) =>
            {
                // Blocks a second Search tap while the save is awaited.
                if (isBusy) return; isBusy = true;
                try
                {
                    // Commits all four pending values before FilterData, so the list is filtered
                    // with the new choices.
                    viewModel.SelectedSaleCustomer = tempSelectedCus;
                    viewModel.SelectedSalePerson = tempSelectedSalePerson;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.FilterData();
                    // Reuses the stored filter record if there is one; otherwise a new one is
                    // built with only the dates.
                    var ff = await DataAccess.FilterField.GetAsync();
                    if (ff != null)
                    {
                        ff.sdate = viewModel.SelectedsDate; ff.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        ff = new Models.FilterField { sdate = viewModel.SelectedsDate, edate = viewModel.SelectedeDate };
                    }
                    // Salesperson and customer are written only when non-null. For an existing
                    // record, a null choice keeps the ids saved earlier.
                    if (viewModel.SelectedSalePerson != null) { ff.salepersonid = viewModel.SelectedSalePerson.salepersonid; ff.sale_person = viewModel.SelectedSalePerson; }
                    if (viewModel.SelectedSaleCustomer != null) { ff.customerid = viewModel.SelectedSaleCustomer.customerid; ff.customer = viewModel.SelectedSaleCustomer; }
                    await Functions.SetFilterFieldsToLocalDb(ff);
                    Unfocus();
                    // The popup closes only after a successful save. On an exception the error
                    // dialog shows and the popup stays open.
                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isBusy = false;
                }
            };
            var btnSearchStack = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = { btnSearch } };

            var frame = new Xamarin.Forms.Frame { BackgroundColor = Color.White, WidthRequest = 350, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Padding = 0, CornerRadius = 5, Content = new StackLayout { Children = { hLayout, hLine, scrollV, line, btnSearchStack } } };
            // Tapping the background does not close the popup, so it closes through the close icon
            // or a successful Search.
            var pupup = new Rg.Plugins.Popup.Pages.PopupPage { Content = frame, CloseWhenBackgroundIsClicked = false };
            pupup.Appearing += async (sd, er) =>
            {
                await System.Threading.Tasks.Task.Delay(80);
            };
            pupup.Disappearing += (sd, er) =>
            {
            };
            // The flag is reset once the push completes, not when the popup later closes.
            await PopupNavigation.Instance.PushAsync(pupup);
            IsTappedbtnSearch = false;
        }
        async void Plus_Clicked(object sender, EventArgs e)
        {
            if (IsTappedPlus) return;
            IsTappedPlus = true;
            // A null customer or salesperson becomes an empty value in the query through the
            // null-conditional, e.g. "CustomerId=&SalepersonId=".
            await Shell.Current.GoToAsync($"WarrantyEntryPage?CustomerId={viewModel.SelectedSaleCustomer?.customerid}&SalepersonId={viewModel.SelectedSalePerson?.salepersonid}");
            IsTappedPlus = false;
        }
    }
}
