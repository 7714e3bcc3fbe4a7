/*
 * Builds a supplier list page in code: a header row of column titles and a pull-to-refresh
 * CollectionView of suppliers, bound to PurchaseSupplierListViewModel. The constructor builds the
 * header and body first and sets the view model as BindingContext after, so the string bindings
 * resolve once it is set. OnSizeAllocated switches between phone and tablet layouts by resizing
 * one shared column definition and one shared row definition, which the header and every item row
 * use. OnAppearing reloads data when needed, and tapping a row opens the supplier's detail page
 * through Shell navigation.
 */
using System;
using System.Linq;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Views;
using RalriVio.ViewModels;
using RalriVio.Resources;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseSupplierListPage : ContentPage
    {
        /// <summary>
        /// Assigned only after InitializeBody runs; the item template lambda reads this field each
        /// time a row is built, which happens after the constructor has set it.
        /// </summary>
        PurchaseSupplierListViewModel viewModel;
        /// <summary>
        /// Set while a navigation is in progress, so a second selection before GoToAsync finishes
        /// is ignored and cannot push the detail page twice.
        /// </summary>
        bool IsTappedListView = false;
        CollectionView collectionView;
        /// <summary>
        /// One instance used for the address and mobile columns of the header and every row, so
        /// setting its Width in OnSizeAllocated shows or hides those columns everywhere at once.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Shared second row of every item grid, holding the phone label under the name; the height
        /// of 35 is replaced on the first size allocation.
        /// </summary>
        RowDefinition rdPhone = new RowDefinition() { Height = 35 };

        public PurchaseSupplierListPage()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();

            BindingContext = viewModel = new PurchaseSupplierListViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads when there is no data yet or when either global refresh flag was raised, and
            // the flags are cleared so returning to the page does not reload again.
            if ((viewModel.AllDataList.Count < 1) ||
                (Globals.ShouldRefresh.IsShouldRefreshSupplier) ||
                (Globals.ShouldRefresh.IsShouldRefreshDataInSupplierList))
            {
                viewModel.LoadItemsCommand.Execute(null);
                Globals.ShouldRefresh.IsShouldRefreshSupplier = false;
                Globals.ShouldRefresh.IsShouldRefreshDataInSupplierList = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // On a phone the extra columns get width 0 and the phone row is auto-sized. The column
            // ratio then becomes .5:1, so Id gets 1/3 of the width and Name 2/3. On a tablet the
            // ratio is .5:1:1:1, so Id gets 1/7 and each other column 2/7, and the phone row
            // collapses to 0.
            if (Globals.Variables.isPhone)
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

        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Resetting SelectedItem to null below raises this event again with an empty
            // selection, and this return absorbs that call.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }

            if (IsTappedListView)
            {
                return;
            }

            IsTappedListView = true;

            var model = args.CurrentSelection.First() as PurchaseSupplier;

            if (model == null)
            {
                return;
            }

            // Passes the supplier's id as a Shell query parameter on the detail route.
            await Shell.Current.GoToAsync($"PurchaseSupplierDetailPage?SupplierId={model.supplierid}");

         
            // Clears the selection so the same row can be tapped again after returning from the
            // detail page.
            collectionView.SelectedItem = null;

            IsTappedListView = false;
        }

        void InitializeHeader()
        {
            Label supplierIdLabel = new Label { Text = AppResources.Id, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start};
            Label supplierNameLabel = new Label { Text = AppResources.Name, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            Label supplierAddressLabel = new Label { Text = AppResources.Address, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Binds against the page's BindingContext, so visibility follows the view model's
            // tablet flag once the constructor sets it.
            supplierAddressLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label supplierMobileLabel = new Label { Text = AppResources.Mobile, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            supplierMobileLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            // Column layout matches the item template in InitializeBody, so headers line up with
            // row values: .5* for Id, 1* for Name, then the shared cold twice.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        cold,
                        cold
                    }
            };
            
            grid.Children.Add(supplierIdLabel, 0, 0);
            grid.Children.Add(supplierNameLabel, 1, 0);
            grid.Children.Add(supplierAddressLabel, 2, 0);
            grid.Children.Add(supplierMobileLabel, 3, 0);

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { grid}
                }
            };
            headerLayout.Children.Add(frame);
        }

        void InitializeBody()
        {
            // Single selection mode is what drives CollectionView_SelectionChanged for each row
            // tap.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label _supplierId = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    _supplierId.SetBinding(Label.TextProperty, "supplier_ref_id");

                    Label _supplierName = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    _supplierName.SetBinding(Label.TextProperty, "name");

                    Label _supplierCityAddress = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.WordWrap
                    };
                    _supplierCityAddress.SetBinding(Label.TextProperty, "city_address");
                    // Uses the view model as an explicit source, because the row's own
                    // BindingContext is the supplier item, not the view model.
                    _supplierCityAddress.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

                    Label _supplierMobile = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    _supplierMobile.SetBinding(Label.TextProperty, "phone");
                    _supplierMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    // Second copy of the phone number, placed in row 1 under the name for the
                    // phone layout.
                    HideEmptyLabel _supplierMobile2 = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    _supplierMobile2.SetBinding(Label.TextProperty, "phone");
                    _supplierMobile2.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                    Grid Grid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = 10,
                    };
                    // Background colour comes from the bound supplier item, so each row can be
                    // tinted on its own.
                    Grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                    Grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    // The shared rdPhone row lets OnSizeAllocated collapse or expand this row in
                    // every realised item.
                    Grid.RowDefinitions.Add(rdPhone);

                    Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.5, GridUnitType.Star) });
                    Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    Grid.ColumnDefinitions.Add(cold);
                    Grid.ColumnDefinitions.Add(cold);

                    Grid.Children.Add(_supplierId, 0, 0);
                    Grid.Children.Add(_supplierName, 1, 0);
                    Grid.Children.Add(_supplierMobile2, 1, 1);
                    Grid.Children.Add(_supplierCityAddress, 2, 0);
                    Grid.Children.Add(_supplierMobile, 3, 0);

                    BoxView _border = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    // The separator BoxView sits below the grid with no spacing, giving each row a
                    // bottom border.
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { Grid, _border }
                    };
                })

            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            RefreshView refreshView = new RefreshView()
            {
                Content = collectionView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Every pull-to-refresh executes LoadItemsCommand with true as its parameter.
            refreshView.CommandParameter = true;
            // Two-way, so the pull gesture sets IsBusy in the view model, and the view model
            // setting it back to false hides the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }
    }
}
