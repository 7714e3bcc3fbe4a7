/*
 * Shows the sale customers as a code-built list with a header row, and opens a customer's detail
 * page when a row is tapped. The header grid and every row grid share the same column and row
 * definition objects. OnSizeAllocated changes the sizes of those shared objects to switch the
 * whole list between a phone layout and a tablet layout, while view-model flags hide or show the
 * address and mobile labels. OnAppearing reloads data through LoadItemsCommand when needed, and
 * the city picker re-filters through the view model. Pull-to-refresh runs the same command with
 * true as its parameter.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleCustomerListPage : ContentPage
    {
        SaleCustomerViewModel viewModel;
        /// <summary>
        /// Blocks a second navigation while one started from a tap is still being awaited.
        /// </summary>
        bool IsTappedListView = false;
        CollectionView collectionView;
        public SaleCustomerListPage()
        {
            InitializeComponent();

            InitializeHeader();
            InitializeBody();
            // The header and body are built before the view model exists. The header bindings have
            // no source, so they resolve once this BindingContext is set. The template lambda
            // reads the viewModel field only when rows are created, by which point the field has
            // been assigned.
            BindingContext = viewModel = new SaleCustomerViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitializeUIVisible();
            Task.Run(async () =>
            {
                bool iscanpass = await Functions.CheckPleaseSync();
                return iscanpass;
            });
            // Reloads when nothing has been loaded yet or when another page has raised either
            // refresh flag. Both flags are then cleared so the next appearance does not reload
            // again.
            if (viewModel.AllDataList.Count < 1 || ShouldRefresh.IsShouldRefreshCustomer || ShouldRefresh.IsShouldRefreshDataInCustomerList)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshCustomer = false;
                ShouldRefresh.IsShouldRefreshDataInCustomerList = false;
            }
        }
        /// <summary>
        /// One shared instance fills columns 3 and 4 of the header and of every row, so a single
        /// width change resizes all of them.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Second row of each card, which holds the mobile number on phones. It starts at 35 until
        /// the first size allocation replaces the height.
        /// </summary>
        RowDefinition rdPhone = new RowDefinition{ Height = 35 };
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // On a phone, columns 3 and 4 collapse to zero and the stars are 0.5:1, so the id
            // column gets one third of the width. On a tablet the stars are 0.5:1:1:1 (3.5 in
            // total), so the id column gets one seventh and the phone row is hidden.
            if(Variables.isPhone)
            {
                rdPhone.Height = GridLength.Auto;
                cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                rdPhone.Height = 0;
                cold.Width = GridLength.Star;
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }
        #region Initialize (head,body,card,button,detail)
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem after navigating raises this event again with an empty
            // selection. That second event ends here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }
            if (IsTappedListView)
            {
                return;
            }
            IsTappedListView = true;
            SaleCustomerSync saleCustomerSync = args.CurrentSelection.First() as SaleCustomerSync;
            if (saleCustomerSync == null)
            {
                return;
            }
            // Passes the customer id as a query parameter and waits for navigation to finish
            // before clearing the selection, so the same row can be tapped again later.
            await Shell.Current.GoToAsync($"{nameof(SaleCustomerDetailPage)}?CustomerId={saleCustomerSync.customerid}");
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }
        #region Header Initialize
        private void InitializeHeader()
        {
            var headerId = new Label { Text = AppResources.Id, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var headerName = new Label { Text = AppResources.Name, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var headerAddress = new Label { Text = AppResources.Address, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // IsVisibleTabletLabel is bound to hide the address and mobile header labels on
            // phones, matching the zero-width columns they sit in.
            headerAddress.SetBinding(Label.IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel));
            var headerMobile = new Label { Text = AppResources.Mobile, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            headerMobile.SetBinding(Label.IsVisibleProperty, nameof(viewModel.IsVisibleTabletLabel));
            var carrier = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =//Tablet 4 Columns , Mobile 2 Columns
                {
                    new ColumnDefinition {Width = new GridLength(0.5, GridUnitType.Star)}, //1
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}, //2
                    cold, //3
                    cold  //4
                },
                Children =
                {
                    { headerId, 0, 0 },
                    { headerName, 1, 0 },
                    { headerAddress, 2, 0 },
                    { headerMobile, 3, 0 },
                }
            };
            var headerFrame = new Frame()
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { carrier } }
            };
            headerLayout.Children.Add(headerFrame);
        }
        #endregion
        #region Body Initialize
        private void InitializeBody()
        {
            // Single selection makes the row tap raise SelectionChanged, and that event drives
            // navigation.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var cusId = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // The text properties are bound by string name to properties of each list
                    // item. TextColor and BackgroundColor also come from the item, so each row can
                    // colour itself.
                    cusId.SetBinding(Label.TextProperty, "customer_ref_id");
                    cusId.SetBinding(Label.TextColorProperty, "TextColor");
                    var cusName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    cusName.SetBinding(Label.TextProperty, "name");
                    cusName.SetBinding(Label.TextColorProperty, "TextColor");
                    var cusAddress = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    cusAddress.SetBinding(Label.TextProperty, "city_address");
                    // The source here is the view model, not the row's item, so every row follows
                    // the page-wide tablet flag.
                    cusAddress.SetBinding(Label.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleTabletLabel), source: viewModel));
                    cusAddress.SetBinding(Label.TextColorProperty, "TextColor");
                    var cusMobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    cusMobile.SetBinding(Label.TextProperty, "mobile");
                    cusMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
                    cusMobile.SetBinding(Label.TextColorProperty, "TextColor");
                    // Mobile number placed in the second row for the phone layout. It sits under
                    // the name column.
                    var cusMobileInMobile = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"] , HorizontalTextAlignment = TextAlignment.Start };
                    cusMobileInMobile.SetBinding(Label.TextProperty, "mobile");
                    cusMobileInMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));
                    cusMobileInMobile.SetBinding(Label.TextColorProperty, "TextColor");
                    var card = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            rdPhone
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(0.5, GridUnitType.Star)}, //1
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}, //2
                            cold, //3
                            cold  //4
                        },
                        Children =
                        {
                            { cusId, 0, 0 },
                            { cusName, 1, 0 },
                            { cusMobileInMobile, 1, 1 },
                            { cusAddress, 2, 0 },
                            { cusMobile, 3, 0 },
                        }
                    };
                    card.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                    var splitLine = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    return new StackLayout { Padding = 0, Spacing = 0, Children = { card, splitLine } };
                })
            };
            // Binds to DataList, which is the displayed, filtered list. The reload check in
            // OnAppearing counts AllDataList instead.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, nameof(viewModel.DataList));
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            var refreshView = new RefreshView { Content = collectionView };
            // Pull-to-refresh calls the same load command as OnAppearing, but passes true as its
            // parameter instead of null.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.CommandParameter = true;
            // Two-way, so the spinner started by a pull sets IsBusy and the view model ends it by
            // clearing IsBusy.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }
        #endregion

        #endregion

        private void InitializeUIVisible()
        {
            // A missing default route, or one whose id is the empty Guid, hides the city picker.
            // The search box then widens over both columns.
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

        private async void ppCity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Task.Delay(50);
            // The loading dialog covers FilterData and is hidden once FilterData returns.
            await AlertDialog.ShowLoading(AppResources.Loading);
            viewModel.FilterData();
            await AlertDialog.HideLoading();
        }
    }
}
