/*
 * Builds a birthday-sale customer list page in code: a fixed header row of column titles and a
 * pull-to-refresh list of customers, both added to layouts declared in XAML and bound to a
 * BirthdaySaleCustomerViewModel. Phone and tablet layouts share one grid scheme, and
 * OnSizeAllocated switches between them by resizing shared row and column objects and toggling the
 * view model's visibility flags. OnAppearing reloads data when the default route has changed or
 * when a refresh flag has been raised. Closing the city popup filters the loaded data while a
 * loading dialog is shown.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BirthdaySaleCustomerListPage : ContentPage
    {
        BirthdaySaleCustomerViewModel viewModel;
        CollectionView collectionView;

        /// <summary>
        /// One instance backs both the address and mobile columns in the header and in every item
        /// grid, so a single width change in OnSizeAllocated resizes all of them together.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Shared by every item grid as its second row, which holds the phone-only mobile label;
        /// OnSizeAllocated sets it to Auto on phones and 0 on tablets.
        /// </summary>
        RowDefinition rdPhone = new RowDefinition { Height = 35 };

        public BirthdaySaleCustomerListPage()
        {
            InitializeComponent();

            // The header and body are built before BindingContext is assigned. Their bindings stay
            // unresolved until the view model is set on the next lines.
            InitializeHeader();
            InitializeBody();

            BindingContext = viewModel = new BirthdaySaleCustomerViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            InitializeUIVisible();

            // Data is fetched again only when the default route differs from the one last loaded
            // or when another part of the app has set the list refresh flag. Storing the route and
            // clearing the flag afterwards keeps later appearances from refetching.
            if (Variables.DefaultRoute != viewModel.CurRoute || ShouldRefresh.IsShouldRefreshDataInBirthdayCustomerList)
            {
                await viewModel.GetData();
                viewModel.CurRoute = Variables.DefaultRoute;
                ShouldRefresh.IsShouldRefreshDataInBirthdayCustomerList = false;
            }

            // A second, separate step fills the displayed list through LoadItemsCommand when
            // nothing has been loaded yet or when the birthday-customer flag is set.
            if (viewModel.AllDataList.Count < 1 || ShouldRefresh.IsShouldRefreshBirthdayCustomer)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshBirthdayCustomer = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // On phones the shared address and mobile columns collapse to zero width, so the id
            // and name columns split the row 0.5 to 1. On tablets those columns become 1* each,
            // giving a 0.5:1:1:1 split, and the extra phone row is given no height.
            if (Variables.isPhone)
            {
                rdPhone.Height = GridLength.Auto;
                cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                rdPhone.Height = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        #region Header

        void InitializeHeader()
        {
            Label lbId = new Label
            {
                Text = AppResources.Id,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            Label lbName = new Label
            {
                Text = AppResources.Name,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            Label lbAddress = new Label
            {
                Text = AppResources.Address,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // The nameof value is fixed at compile time, so it does not matter that viewModel is
            // still null here. The binding resolves once BindingContext is set.
            lbAddress.SetBinding(IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel));

            Label lbMobile = new Label
            {
                Text = AppResources.Mobile,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            lbMobile.SetBinding(IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel));

            Grid grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(10, 5, 10, 5)
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The same cold object is added twice, so columns 2 and 3 always share one width.
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(cold);
            grid.Children.Add(lbId, 0, 0);
            grid.Children.Add(lbName, 1, 0);
            grid.Children.Add(lbAddress, 2, 0);
            grid.Children.Add(lbMobile, 3, 0);

            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { grid } }
            };
            headerLayout.Children.Add(frame);
        }

        #endregion Header

        #region Body

        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lbCusRefId = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbCusRefId.SetBinding(Label.TextProperty, "customer_ref_id");

                    Label lbCusName = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbCusName.SetBinding(Label.TextProperty, "name");

                    Label lbCusAddress = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbCusAddress.SetBinding(Label.TextProperty, "city_address");
                    // Inside an item template the BindingContext is the customer item, so this
                    // label reaches the page's view model through the collection view's own
                    // BindingContext. The lambda runs only when items are rendered, after
                    // collectionView has been assigned.
                    lbCusAddress.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Label lbCusMobile0 = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbCusMobile0.SetBinding(Label.TextProperty, "mobile");
                    lbCusMobile0.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    HideEmptyLabel lbCusMobile = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbCusMobile.SetBinding(Label.TextProperty, "mobile");
                    lbCusMobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                    Grid grid = new Grid
                    {
                        RowSpacing = 0
                    };
                    grid.Padding = 10;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(rdPhone);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(cold);
                    grid.Children.Add(lbCusRefId, 0, 0);
                    grid.Children.Add(lbCusName, 1, 0);
                    grid.Children.Add(lbCusAddress, 2, 0);
                    grid.Children.Add(lbCusMobile0, 3, 0);
                    // Left 0, right 2, top 1, bottom 2: the label spans columns 0 and 1 in the
                    // second row, which is the shared rdPhone row.
                    grid.Children.Add(lbCusMobile, 0, 2, 1, 2);

                    BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    StackLayout layout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { grid, line }
                    };

                    return layout;
                })
            };
            // Items come from the view model's DataList, not AllDataList. OnAppearing checks
            // AllDataList to decide whether loading is needed.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");

            RefreshView refreshView = new RefreshView
            {
                Content = collectionView,
                CommandParameter = true
            };
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand"));
            // A two-way binding lets the pull gesture set IsBusy, and lets the view model clear
            // IsBusy to stop the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            bodyLayout.Children.Add(refreshView);
        }

        #endregion Body

        #region UI

        void InitializeUIVisible()
        {
            // With no default route, or a route whose id is Guid.Empty, the city picker is hidden
            // and the search control widens to cover its two columns. Otherwise the search control
            // shares the row with the picker.
            if (Variables.DefaultRoute == null || Variables.DefaultRoute.routeid == Guid.Empty)
            {
                ppCity.IsVisible = false;
                Grid.SetColumnSpan(ceSearch, 2);
            }
            else
            {
                ppCity.IsVisible = true;
                Grid.SetColumnSpan(ceSearch, 1);
            }
        }

        #endregion UI

        #region Event

        private async void ppCity_PopupClosed(object sender, EventArgs e)
        {
            // The filter runs between showing and hiding the loading dialog. If FilterData throws,
            // HideLoading is never reached.
            await AlertDialog.ShowLoading(AppResources.Loading);
            viewModel.FilterData();
            await AlertDialog.HideLoading();
        }

        #endregion
    }
}
