/*
 * Code-behind for a Xamarin.Forms page that lists purchase requests in either a per-request list
 * view or a per-item view, backed by a PurchaseRequestViewModel used as its BindingContext. The
 * constructor builds the code-defined header and body, creates the view model and copies its date
 * range into local temporaries. OnAppearing then loads data and filter fields, with shared
 * ShouldRefresh flags forcing a reload. OnSizeAllocated switches the shared column and row
 * definitions between phone and tablet layouts. The handlers open a date-range filter popup,
 * switch views, and navigate through Shell to the entry page or open an item popup, each guarded
 * by a flag against repeated taps.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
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
using static Model.variables;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseRequestListPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and also assigned as BindingContext, so the string bindings
        /// set on the code-built labels and pickers resolve against it.
        /// </summary>
        PurchaseRequestViewModel viewModel;
        /// <summary>
        /// Tap guard shared by both selection handlers, so a list-row tap and an item-row tap
        /// cannot both run their navigation or popup at the same time.
        /// </summary>
        bool IsTappedListView;
        bool IsTappedPlus;
        bool IsTappedbtnSearch;
        /// <summary>
        /// Guards the popup's Search button separately from the view model's own IsBusy, so a
        /// second press while the filter is being saved is ignored.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// False until the first GetData call in OnAppearing completes, so the full data fetch runs
        /// once per page instance unless a refresh flag asks for it again.
        /// </summary>
        bool isInitialized;

        CollectionView collectionView, item_collectionView;

        /// <summary>
        /// Working copies of the filter dates; the popup's pickers write here and the view model
        /// only receives them when Search is pressed.
        /// </summary>
        DateTime tempSelectedsDate, tempSelectedeDate;

        public PurchaseRequestListPage()
        {
            InitializeComponent();

            // The header is built before the view model exists; SetBinding on its labels still
            // works because the bindings resolve once BindingContext is assigned below.
            InitializeHeader();
            InitializeBody();
            InitializeDetailHeader();
            InitializeDetailBody();

            ChangeSelectedOptionUI(bvListView, lblListView);

            BindingContext = viewModel = new PurchaseRequestViewModel();

            // Must follow the view model's creation, because the temporaries are seeded from its
            // current date range.
            tempSelectedsDate = Functions.CloneObj(viewModel.SelectedsDate);
            tempSelectedeDate = Functions.CloneObj(viewModel.SelectedeDate);

            // The plus button is only shown when the user has Add permission for purchase
            // requisitions.
            viewModel.IsShowPlus = Functions.IsAccessPermission("PurchaseRequisition",
                                                                PermissionStatus.Add);
        }

        /// <summary>
        /// Width is left at the default single star; OnSizeAllocated sets it to 0 on phones, which
        /// collapses every grid column that uses this shared instance.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// These definitions are fields rather than locals so one instance can sit in a grid and
        /// later be resized from OnSizeAllocated without rebuilding the grid.
        /// </summary>
        ColumnDefinition itemunit_cold = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
        ColumnDefinition group_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition barcode_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition expdate_remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        /// <summary>
        /// Starts at 35 but is overwritten on every size allocation: Auto on phones, 0 (hidden) on
        /// tablets.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height = 35 };

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // First stage: full data fetch on the first appearance, or again when another page has
            // set the list refresh flag, which is then cleared.
            if (!isInitialized || ShouldRefresh.IsShouldRefreshDataInPurchaseRequestList)
            {
                await viewModel.GetData();
                isInitialized = true;
                ShouldRefresh.IsShouldRefreshDataInPurchaseRequestList = false;
            }

            // Second stage: reloads filter fields and items when nothing is loaded yet or the
            // purchase-request flag is set. For example, a return from the entry page with only
            // this flag set reloads the list without repeating GetData.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshPurchaseRequest)
            {
                await viewModel.SetFilterFieldData();
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshPurchaseRequest = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // On phones the tablet-only columns (cold, item unit, barcode, group, remark) are set
            // to width 0 and the combined multi and expiry/remark columns take a star share. On
            // tablets it is the reverse, with item unit at 1.5 star against 1 star for the others.
            if (Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = itemunit_cold.Width = barcode_cold.Width = group_cold.Width = remark_cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                expdate_remark_cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                rowd.Height = 0;
                expdate_remark_cold.Width = multi_cold.Width = 0;
                itemunit_cold.Width = new GridLength(1.5, GridUnitType.Star);
                cold.Width = barcode_cold.Width = group_cold.Width = remark_cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        async void Plus_Clicked(object sender, EventArgs e)
        {
            // Ignores further taps while navigation to the entry page is in progress.
            if (IsTappedPlus)
                return;

            IsTappedPlus = true;
            await Shell.Current.GoToAsync("PurchaseRequestEntryPage");
            // Keeps the flag set briefly after navigation returns, so a tap queued during the
            // transition is still dropped.
            await Task.Delay(50);
            IsTappedPlus = false;
        }

        async void SearchBtn_Clicked(object sender, EventArgs e)
        {
            if (IsTappedbtnSearch)
                return;

            IsTappedbtnSearch = true;

            var hr = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };
            var hr1 = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Color = Color.DarkGray, Margin = new Thickness(0, -7, 0, -7) };

            var btnclose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            btnclose.GestureRecognizers.Add(tap);
            StackLayout header = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label {Text = "Stock Adjustment Filter", FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"]},
                    btnclose}
            };

            var from_label = new Label
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var to_label = new Label
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var datePickerStartingDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = _default_date_format,
            };
            // The picker's Date is set directly from the view model above; later picks reach the
            // view model only through the temporaries and the Search button.
            datePickerStartingDate.SetBinding(Entry.TextProperty, "SelectedsDate");
            // Reseeds the temporary from the view model each time the popup opens, so dates picked
            // in a popup closed without Search do not carry over.
            tempSelectedsDate = viewModel.SelectedsDate;
            datePickerStartingDate.DateSelected += (sd, er) =>
            {
                tempSelectedsDate = er.NewDate.Date;
            };

            var datePickerendingDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = _default_date_format,
            };
            datePickerendingDate.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            datePickerendingDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };

            StackLayout date_layout = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Spacing = 0, Children = { from_label, datePickerStartingDate } };
            StackLayout date_layout1 = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 0, Spacing = 0, Children = { to_label, datePickerendingDate } };

            var scroll = new ScrollView { Content = new StackLayout { Children = { date_layout, date_layout1 }, Padding = 10 } };
            var ok1 = new MyButton { Style = (Style)Application.Current.Resources["OkButton"], Text = AppResources.Search, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Search commits the temporaries to the view model, fires the load command, then
            // stores the range in the local filter record so the next SetFilterFieldData call can
            // pick it up. A new FilterField holding only the two dates is created when none is
            // stored yet.
            ok1.Clicked += async (sd, er) =>
            {
                if (isBusy)
                    return;

                isBusy = true;

                try
                {
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.LoadItemsCommand.Execute(null);

                    var fields = await DataAccess.FilterField.GetAsync();

                    if (fields != null)
                    {
                        fields.sdate = viewModel.SelectedsDate;
                        fields.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        fields = new Models.FilterField
                        {
                            sdate = viewModel.SelectedsDate,
                            edate = viewModel.SelectedeDate
                        };
                    }

                    await Functions.SetFilterFieldsToLocalDb(fields);

                    // Removes focus from the page before the popup is removed.
                    Unfocus();

                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above leaves the popup open and shows the message;
                    // finally always clears isBusy so Search can be pressed again.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isBusy = false;
                }

            };

            var ok = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children = { ok1 }
            };

            Frame content = new Frame
            {
                Content = new StackLayout
                {
                    Children = { header, hr, scroll, hr1, ok }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            PopupPage popup = new PopupPage
            {
                Content = content,
                CloseWhenBackgroundIsClicked = false
            };

            popup.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            popup.Disappearing += (sd, er) =>
            {

            };
            await PopupNavigation.Instance.PushAsync(popup, true);

            // The search guard is cleared once the popup has been pushed, so only taps during the
            // push itself are ignored.
            IsTappedbtnSearch = false;
        }

        void ListView_Clicked(object sender, EventArgs e)
        {
            // View switching is refused while the view model reports it is busy, which keeps the
            // visible layout and SelectedView from changing during a load.
            if (viewModel.IsBusy)
                return;

            ChangeSelectedOptionUI(bvListView, lblListView);
            ChangeUnSelectedOptionUI(bvItemView, lblItemView);

            slDataItemView.IsVisible = false;
            slDataListView.IsVisible = true;

            // SelectedView is set before the load command runs, so the reload produces data for
            // the view that was just made visible.
            viewModel.SelectedView = PurchaseRequestViewModel.View.list;

            viewModel.LoadItemsCommand.Execute(null);
        }

        void ItemView_Clicked(object sender, EventArgs e)
        {
            if (viewModel.IsBusy)
                return;

            ChangeUnSelectedOptionUI(bvListView, lblListView);
            ChangeSelectedOptionUI(bvItemView, lblItemView);

            slDataItemView.IsVisible = true;
            slDataListView.IsVisible = false;

            viewModel.SelectedView = PurchaseRequestViewModel.View.item;

            viewModel.LoadItemsCommand.Execute(null);
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem below raises this event again with an empty selection; this
            // check makes that second call return at once.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            if (!(args.CurrentSelection.First() is Models.PurchaseRequest selected))
                return;

            if (IsTappedListView)
                return;

            IsTappedListView = true;

            // Opens the entry page for the tapped request, passing its prid as the PrId query
            // parameter.
            await Shell.Current.GoToAsync($"PurchaseRequestEntryPage?PrId={selected.prid}");
            // Clearing the selection lets the same row be tapped again after returning from the
            // entry page.
            collectionView.SelectedItem = null;

            IsTappedListView = false;
        }

        async void Item_CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            // SelectedDetail is stored on the view model before the tap guard, so it holds the
            // tapped item whenever OpenItemPopup runs.
            viewModel.SelectedDetail = args.CurrentSelection.First() as PurchaseRequestItem;

            if (viewModel.SelectedDetail == null)
                return;

            if (IsTappedListView)
                return;

            IsTappedListView = true;

            await OpenItemPopup();

            // Reset after the popup call returns so the same item row can be selected again.
            item_collectionView.SelectedItem = null;

            IsTappedListView = false;
        }

        void InitializeHeader()
        {
            Label lblSDate = new Label { Text = AppResources.PurchaseRequisitionNo + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var lblRequestBy = new Label { Text = AppResources.RequestBy, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var lblRemark = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblRemark.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleTabletLabel");

            // Three columns: number/date at 1.5 star, requester at 1 star, and remark in the
            // shared cold column. On phones cold drops to width 0, and the remark label is also
            // hidden through its IsVisibleTabletLabel binding.
            Grid grid = new Grid
            {
                RowDefinitions = {
                   new RowDefinition {Height = GridLength.Auto},
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    cold,
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5)
            };

            grid.Children.Add(lblSDate, 0, 0);
            grid.Children.Add(lblRequestBy, 1, 0);
            grid.Children.Add(lblRemark, 2, 0);

            // The grid is wrapped in a frame styled by the HFrame resource and appended to
            // headerLayout, so it sits above the list content.
            Frame frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"] };
            frame.Content = new StackLayout { Children = { grid } };
            headerLayout.Children.Add(frame);
        }
    }
}
