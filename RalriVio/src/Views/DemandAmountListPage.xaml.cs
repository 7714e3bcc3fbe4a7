/*
 * Builds a demand amount list page whose header and row layout are made in code and switch between
 * a phone and a tablet arrangement. The header grid and every row template share the same
 * ColumnDefinition and RowDefinition instances, so OnSizeAllocated can resize the whole table by
 * changing those few widths and heights. The view model's two visibility flags then pick which
 * header labels and row labels are shown. Rows come from the view model's DataList, load when the
 * page appears or on pull-to-refresh, and a selected row opens DemandAmountDetailPage with its
 * demand id.
 */
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DemandAmountListPage : ContentPage
	{
		RalriVio.ViewModels.DemandAmountViewModel viewModel;
		/// <summary>
		/// Stays true while a navigation to the detail page is awaited, so a second selection in
		/// that time does not push another page.
		/// </summary>
		bool IsTappedListView = false;

        Xamarin.Forms.CollectionView collectionView;
        /// <summary>
        /// These definitions are placed in the header grid and in every row grid, so one width
        /// change applies to all of them at once.
        /// </summary>
        readonly ColumnDefinition name_cold = new ColumnDefinition();
        readonly ColumnDefinition cold = new ColumnDefinition();
        readonly ColumnDefinition multi_cold = new ColumnDefinition();
        readonly ColumnDefinition multi_name_cold = new ColumnDefinition();
        /// <summary>
        /// Second row of each item grid: Auto on phones so the stacked price level and end date
        /// show, 0 on tablets so it collapses.
        /// </summary>
        readonly RowDefinition rowd = new RowDefinition { Height = 35 };

        public DemandAmountListPage()
		{
			InitializeComponent();
            // The header and body are built before the view model is assigned; their bindings are
            // string paths that resolve once BindingContext is set on the next lines.
            InitializeHeader();
            InitializeBody();
            viewModel = new RalriVio.ViewModels.DemandAmountViewModel();
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only when nothing is loaded yet or when the shared refresh flag asks for it,
            // then clears the flag so returning to the page does not reload again.
            if (viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshDemandAmount)
            {
                viewModel.LoadItemsCommand.Execute(null);
                Globals.ShouldRefresh.IsShouldRefreshDemandAmount = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phone headers have name_cold 0, multi_name_cold 2*, the three cold columns 0 and
            // multi_cold 1*, so "Name/PriceLevel" gets 2/3 of the width and "From/To" 1/3. Rows
            // use 2*, 0, 0, 0, 1*, giving the same 2/3 and 1/3 split.
            if (Globals.Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                multi_name_cold.Width = new GridLength(2, GridUnitType.Star);
                name_cold.Width = 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet headers have name 2*, three cold columns at 1* each and the two multi
                // columns at 0, so the name gets 2/5 and price level, from and to get 1/5 each.
                rowd.Height = 0;
                name_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = multi_name_cold.Width = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        async void ListRow_Clicked(object sender, SelectedItemChangedEventArgs args)
        {
            // The same guard used by CollectionView_SelectionChanged, so only one navigation runs
            // at a time.
            if (IsTappedListView)
                return;
            IsTappedListView = true;
            var item = args.SelectedItem as Models.DemandAmount;
            if(item == null)
                return;
            await Shell.Current.GoToAsync($"DemandAmountDetailPage?DemandId={item.demandid}");
            // Clears the selection so the same row can be chosen again after coming back.
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Setting SelectedItem to null below raises this event again with an empty selection;
            // this check ends that call.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;
            var item = args.CurrentSelection.First() as Models.DemandAmount;
            if (item == null)
                return;
            if (IsTappedListView)
                return;
            IsTappedListView = true;
            await Shell.Current.GoToAsync($"DemandAmountDetailPage?DemandId={item.demandid}");
            // The guard is released only after navigation completes, then the selection is cleared
            // so the row can be tapped again.
            IsTappedListView = false;
            collectionView.SelectedItem = null;
        }

        void InitializeHeader()
        {
            var name_label_tablet = new Label { Text = AppResources.Name, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The header is not inside an item template, so this binding goes straight to the
            // page's view model through the inherited binding context.
            name_label_tablet.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            var name_label_mobile = new Label { Text = AppResources.Name + "/" + AppResources.PriceLevel, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            name_label_mobile.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            var pricelevel_label = new Label { Text = AppResources.PriceLevel, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            pricelevel_label.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var activefrom_label = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            activefrom_label.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var activeto_label = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            activeto_label.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var multi_label = new Label { Text = AppResources.From + "/" + AppResources.To, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            multi_label.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            // Six columns: tablet-only name, phone-only name/price, three tablet columns for
            // price, from and to, and the phone-only from/to column. Columns that the current
            // device sets to width 0 hide their labels.
            var grid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0, ColumnSpacing = 0,
                RowDefinitions = {new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = {
                                        name_cold, multi_name_cold, cold, cold, cold, multi_cold
                                    }
            };
            grid.Children.Add(name_label_tablet, 0, 0);
            grid.Children.Add(name_label_mobile, 1, 0);
            grid.Children.Add(pricelevel_label, 2, 0);
            grid.Children.Add(activefrom_label, 3, 0);
            grid.Children.Add(activeto_label, 4, 0);
            grid.Children.Add(multi_label, 5, 0);

            var frame = new Frame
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

            // headerLayout is declared in the page's XAML and filled here.
            headerLayout.Children.Add(frame);
        }

        void InitializeBody()
        {
            collectionView = new Xamarin.Forms.CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var name_label_tablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    name_label_tablet.SetBinding(Label.TextProperty, "name");

                    var pricelevel_label_tablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    pricelevel_label_tablet.SetBinding(Label.TextProperty, "price_type.price_name");
                    // The item's own BindingContext is a DemandAmount, so the visibility flag is
                    // read from the collection view's context, which is the page's view model.
                    pricelevel_label_tablet.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var pricelevel_label_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    pricelevel_label_mobile.SetBinding(Label.TextProperty, "price_type.price_name");
                    pricelevel_label_mobile.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var activefrom_label_table = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // This label has no visibility binding; on phones it sits in a cold column of
                    // width 0, which hides it.
                    activefrom_label_table.SetBinding(Label.TextProperty, "active_from", stringFormat: Variables.DateTimeFormat);

                    var activefrom_label_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // Also without a visibility binding; on tablets it sits in multi_cold, width
                    // 0, so only phones show it.
                    activefrom_label_mobile.SetBinding(Label.TextProperty, "active_from", stringFormat: Variables.DateTimeFormat);

                    var activeto_label_table = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    activeto_label_table.SetBinding(Label.TextProperty, "active_to", stringFormat: Variables.DateTimeFormat);
                    activeto_label_table.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var activeto_label_mobile = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    activeto_label_mobile.SetBinding(Label.TextProperty, "active_to", stringFormat: Variables.DateTimeFormat);
                    activeto_label_mobile.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    // Row grid columns: name at a fixed 2*, then price, from and to in cold
                    // columns, then the phone from/to column. On a phone, row 1 puts the price
                    // level under the name and the end date under the start date.
                    var grid = new Grid
                    {
                        Padding = 10, RowSpacing = 0, ColumnSpacing = 0,
                        RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, rowd },
                        ColumnDefinitions = {
                                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                                cold, cold, cold, multi_cold
                                            }

                    };
                    grid.Children.Add(name_label_tablet, 0, 0);
                    // Placed in the second row, whose height comes from the shared rowd, so on
                    // tablets it collapses to 0.
                    grid.Children.Add(pricelevel_label_mobile, 0, 1);
                    grid.Children.Add(pricelevel_label_tablet, 1, 0);
                    grid.Children.Add(activefrom_label_table, 2, 0);
                    grid.Children.Add(activeto_label_table, 3, 0);
                    grid.Children.Add(activefrom_label_mobile, 4, 0);
                    grid.Children.Add(activeto_label_mobile, 4, 1);

                    var separator = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    StackLayout stackLayout = new StackLayout { Spacing = 0, Padding = 0,
                                                                Children = {
                                                                    grid,
                                                                    separator
                                                                }};
                    return stackLayout;
                }
                )
            };
            // DataList is resolved against the page's view model once the constructor sets
            // BindingContext.
            collectionView.SetBinding(Xamarin.Forms.CollectionView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            var refreshView = new RefreshView { Content = collectionView };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Two-way, so a pull gesture sets IsBusy and runs LoadItemsCommand, and the spinner
            // stays until IsBusy turns false again.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            // bodyLayout comes from the XAML; the refresh view wraps the list so pull-to-refresh
            // applies to it.
            bodyLayout.Children.Add(refreshView);
        }
    }
}
