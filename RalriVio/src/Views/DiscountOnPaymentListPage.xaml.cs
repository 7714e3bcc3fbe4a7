/*
 * Shows a list of discount-on-payment entries, each with a day count, a discount percent and an
 * active icon, all built in code rather than XAML. The constructor fills the XAML-declared
 * headerLayout and bodyLayout, then sets a DiscountOnPaymentViewModel as BindingContext, which
 * resolves the string-path bindings made during construction. OnAppearing loads data when the list
 * is empty or a global refresh flag is set. OnSizeAllocated switches a row height that every item
 * template shares, and the view model's label-visibility flags, between phone and tablet layouts.
 */
using RalriVio.Converters;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountOnPaymentListPage : ContentPage
    {
        /// <summary>
        /// Null until the end of the constructor; the nameof paths used earlier are compile-time
        /// strings, so they do not touch this field.
        /// </summary>
        ViewModels.DiscountOnPaymentViewModel viewModel;
        CollectionView collectionView;
        ColumnDefinition name_cold = new ColumnDefinition();
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// One instance is added as the second row of every item grid, so changing its Height in
        /// OnSizeAllocated resizes that row in all items at once.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height = 35 };
        public DiscountOnPaymentListPage()
        {
            // Must run first so headerLayout and bodyLayout exist before the Initialize methods
            // add children to them.
            InitializeComponent();


            InitializeHeader();
            InitializeBody();


            // Bindings set up in InitializeBody resolve against this view model only once it is
            // assigned here.
            BindingContext = viewModel = new ViewModels.DiscountOnPaymentViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads when the list has no items (Count of 0) or when another part of the app has
            // set the refresh flag.
            if (viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshDiscountOnPayment)
            {
                viewModel.LoadItemsCommand.Execute(null);
                // The flag is cleared right after the command is started, so later appearances
                // skip reloading until the flag is set again.
                Globals.ShouldRefresh.IsShouldRefreshDiscountOnPayment = false;
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phone: the shared row sizes to its content and the mobile label flag is on. Tablet:
            // that row collapses to height 0 and the tablet label flag is on instead.
            if (Globals.Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                name_cold.Width = 0;

                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                rowd.Height = 0;
                name_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);

                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        void InitializeHeader()
        {
            Label withindaylabel = new Label
            {
                Text = AppResources.WithinDay,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"]
            };

            Label discountlabel = new Label
            {
                Text = AppResources.Discount + " %",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            Label activelabel = new Label
            {
                Text = AppResources.Active,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            };


            // Uses three equal star columns, the same split as each item grid, so the header
            // titles line up with the values below them.
            Grid grid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            grid.Children.Add(withindaylabel, 0, 0);
            grid.Children.Add(discountlabel, 1, 0);
            grid.Children.Add(activelabel, 2, 0);


            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = {
                        grid
                    }
                }
            };

            headerLayout.Children.Add(frame);
        }

        void InitializeBody()
        {
            // Selection is off, so tapping an item selects nothing.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label withindaylabel = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Style = (Style)Application.Current.Resources["TextStyle"],
                    };
                    withindaylabel.SetBinding(Label.TextProperty, nameof(DiscountOnPayment.withinday));

                    Label discountlabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // The options format string is applied to the percent, with "%" appended after
                    // the formatted value.
                    discountlabel.SetBinding(Label.TextProperty, nameof(DiscountOnPayment.discountpercent), stringFormat: Globals.Options.options.SpDecFormat + "%");


                    Image activelabel = new Image()
                    {
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = 30,
                        HeightRequest = 30,
                    };
                    // ImageConverter turns the active value into the icon's image source.
                    activelabel.SetBinding(Image.SourceProperty, nameof(DiscountOnPayment.active), converter: new ImageConverter());

                    Grid grid = new Grid
                    {
                        Padding = new Thickness(10, 5),
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                    };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // This shared row has no children in the shown template. Its height comes from
                    // OnSizeAllocated.
                    grid.RowDefinitions.Add(rowd);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                    grid.Children.Add(withindaylabel, 0, 0);
                    grid.Children.Add(discountlabel, 1, 0);
                    grid.Children.Add(activelabel, 2, 0);

                    // A SeparatorLine-styled BoxView under each row draws the divider between
                    // items.
                    BoxView boxView = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"],
                    };

                    return new StackLayout
                    {
                        Spacing = 0,
                        Padding = 0,
                        Children =
                            {
                                grid,
                                boxView
                            }
                    };
                })
            };
            // Items come from DataList once BindingContext is set in the constructor.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(viewModel.DataList));


            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pull-to-refresh runs the same LoadItemsCommand that OnAppearing uses.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(viewModel.LoadItemsCommand));
            // OneWay: the view model's IsBusy drives the spinner, and the RefreshView's own
            // changes to IsRefreshing are not written back.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(viewModel.IsBusy), BindingMode.OneWay);

            bodyLayout.Children.Add(refreshView);
        }
    }
}
