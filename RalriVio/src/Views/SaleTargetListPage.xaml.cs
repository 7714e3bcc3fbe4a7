/*
 * Shows sale targets as a list whose layout switches between phone and tablet forms, and opens a
 * detail page for the tapped target. The constructor builds a header and an item template in code
 * and only then sets the view model as binding context, so all bindings resolve against it. The
 * phone or tablet switch works through three shared row and column definitions. OnSizeAllocated
 * resizes them and flips two visibility flags on the view model, and the labels bind to those
 * flags. Data is loaded once on first appearance, and after that by pull-to-refresh, which runs
 * the same command.
 */
using System;
using RalriVio.Views;
using RalriVio.ViewModels;
using RalriVio.Globals;
using RalriVio.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;
using System.Linq;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleTargetListPage : ContentPage
    {
        SaleTargetViewModel viewModel;
        CollectionView collectionView;
        /// <summary>
        /// Set while a navigation is awaited so that further selections made before it completes do
        /// not push a second detail page.
        /// </summary>
        bool IsTappedListView = false;
        /// <summary>
        /// These definition objects are added to the header grid and to every item grid, so
        /// resizing one object in OnSizeAllocated resizes every column that uses it at once; cold
        /// carries the tablet-only columns and multi_cold the phone-only combined columns.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();

        /// <summary>
        /// Second row of each item grid, which holds the phone-only labels; it is collapsed to zero
        /// height on tablets.
        /// </summary>
        RowDefinition rowd = new RowDefinition();
        public SaleTargetListPage()
        {
            // Must run first because headerLayout and bodyLayout come from the XAML and are filled
            // by the next two calls.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            BindingContext = viewModel = new SaleTargetViewModel();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Loads only when the list is empty, so coming back from the detail page keeps the
            // current items; reloading is left to pull-to-refresh.
            if (viewModel.DataList.Count < 1)
            {
                if (await Functions.IsConnectedWithServerAndShowAlert(null))
                {
                    viewModel.LoadItemsCommand.Execute(null);                    
                }
            }      
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The choice depends only on Variables.isPhone, not on the width or height passed in,
            // so each size change applies the same mode again.
            if (Variables.isPhone)
            {
                // Phone: tablet columns shrink to zero and each combined column gets one star. In
                // the header, columns 2 and 5 then split the width evenly, half each, and the
                // second item row is sized to its content.
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet: the second item row and the combined columns collapse. The four header
                // cold columns take a quarter of the width each.
                rowd.Height = 0;
                multi_cold.Width = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }
        void InitializeHeader()
        {
            Label targetLabel = new Label()
            {
                Text = AppResources.Target,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,

            };
            // Labels bound to IsVisibleTabletLabel show only on tablets; those bound to
            // IsVisibleMobileLabel show only on phones.
            targetLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label typeLabel = new Label()
            {
                Text = AppResources.Type,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            typeLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label typeLabel_2 = new Label()
            {
                Text = AppResources.Target + "/" + AppResources.Type,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            typeLabel_2.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");
            Label fromLabel = new Label()
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            fromLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label toLabel = new Label()
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            toLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label fromtoLabel = new Label()
            {
                Text = AppResources.From + "/" + AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            fromtoLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");
            Grid grid = new Grid()
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // The six header columns follow the pattern cold, cold, multi, cold, cold, multi. The
            // labels are placed in that order: target, type, combined target/type, from, to,
            // combined from/to.
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(multi_cold);
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(cold);
            grid.ColumnDefinitions.Add(multi_cold);
            grid.Children.Add(targetLabel, 0, 0);
            grid.Children.Add(typeLabel, 1, 0);
            grid.Children.Add(typeLabel_2, 2, 0);
            grid.Children.Add(fromLabel, 3, 0);
            grid.Children.Add(toLabel, 4, 0);
            grid.Children.Add(fromtoLabel, 5, 0);
            Frame HFrame = new Frame()
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = grid,
            };
            headerLayout.Children.Add(HFrame);
        }

        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
            {
                Label target_1 = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                target_1.SetBinding(Label.TextProperty, "name");
                Label target_2 = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                target_2.SetBinding(Label.TextProperty, "type_string");
                // Visibility has to come from the view model rather than the item, so the binding
                // path goes through collectionView's BindingContext. The lambda reads
                // collectionView when items are created, by which time it has been assigned.
                target_2.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                Label type_1 = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                type_1.SetBinding(Label.TextProperty, "type_string");
                type_1.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));
                Label from_1 = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                from_1.SetBinding(Label.TextProperty, "active_from", stringFormat: Variables.DateTimeFormat);
                Label to_1 = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                to_1.SetBinding(Label.TextProperty, "active_to", stringFormat: Variables.DateTimeFormat);
                to_1.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                Label from_to = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                from_to.SetBinding(Label.TextProperty, "active_to", stringFormat: Variables.DateTimeFormat);
                from_to.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));
                Grid grid = new Grid()
                {
                    Padding = new Thickness(10, 5, 10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                };
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.RowDefinitions.Add(rowd);
                // Item columns: 0 is star (name, with type_1 beneath it on phones), 1 is cold
                // (type on tablets), 2 is star (from date), and 3 is cold (to date on tablets).
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(cold);
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(cold);
                grid.Children.Add(target_1, 0, 0);
                grid.Children.Add(type_1, 0, 1);
                grid.Children.Add(target_2, 1, 0);
                grid.Children.Add(from_1, 2, 0);
                // On tablets the second row has zero height, so spanning both rows keeps the date
                // cell the full height of the item.
                Grid.SetRowSpan(from_1, 2);
                grid.Children.Add(from_to, 2, 1); 
                grid.Children.Add(to_1, 3, 0);
                Grid.SetRowSpan(to_1, 2);
                BoxView boxView = new BoxView
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"],
                };
                return new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        grid,
                        boxView
                    }
                };
            })
            };
            // Bound by name, so it resolves only after the constructor sets BindingContext to the
            // view model.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay lets a pull gesture write true into IsBusy, and lets the view model end the
            // spinner by setting IsBusy back.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }
        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Also catches the empty selection that follows from clearing SelectedItem after
            // navigation.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            // Only the first selected item is used, and anything that is not a sale_target is
            // ignored.
            var data = args.CurrentSelection.First() as sale_target;
            if (data == null)
            {
                return;
            }
            if (IsTappedListView)
            {
                return;
            }
            IsTappedListView = true;
            // The selected item's targetid is passed as the TargetId query parameter of the detail
            // route.
            await Shell.Current.GoToAsync($"SaleTargetDetailPage?TargetId={data.targetid}");
            // Clearing the selection after navigating means the same row can be tapped again to
            // reopen its detail page.
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }
    }
}
