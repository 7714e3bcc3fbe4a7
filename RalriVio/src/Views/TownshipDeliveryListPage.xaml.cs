/*
 * Shows a list of townships with their freight charges: the page builds a header row and a
 * pull-to-refresh list in code, then binds both to a TownshipDeliveryViewModel. The constructor
 * builds the views before setting BindingContext, so the string bindings resolve only once the
 * view model is attached. On each appearance the page reloads through the view model's
 * LoadItemsCommand if the list is empty or the shared ShouldRefresh flag is set, then clears that
 * flag.
 */
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Globals;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TownshipDeliveryListPage : ContentPage
    {
        /// <summary>
        /// Public so other code can reach the same view model instance that serves as
        /// BindingContext.
        /// </summary>
        public TownshipDeliveryViewModel viewModel;

        CollectionView collectionView;

        public TownshipDeliveryListPage()
        {
            // headerLayout and bodyLayout are filled in by InitializeComponent, so it must run
            // before the two builders that add children to them.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            this.BindingContext = viewModel = new TownshipDeliveryViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Reload when the list is empty or a refresh was requested.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshTownshipDelivery)
            {
                // Called with a null parameter; clearing the flag afterwards means one request
                // triggers one reload, and later appearances reuse the loaded list.
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshTownshipDelivery = false;
            }
        }
        void InitializeHeader()
        {
            var lblCity = new Label { Text = AppResources.City, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };

            var lblDeliveryFee = new Label { Text = AppResources.DeliveryFee, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            var layout = new Grid { ColumnSpacing = 5, RowSpacing = 0, Padding = new Thickness(10,10,10,5) };
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The 2:1 star ratio gives the city column two thirds of the width and the fee column
            // one third; rows use the same ratio so header and data columns line up.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            layout.Children.Add(lblCity, 0, 0);
            layout.Children.Add(lblDeliveryFee, 1, 0);

            // The grid sits in a StackLayout inside a Frame styled by the app resource HFrame,
            // which sets the header apart from the rows.
            var frame = new Frame {Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { layout } } };
            headerLayout.Children.Add(frame);
        }

        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblCity = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // Paths like ts_name are resolved against each item of DataList, not against
                    // the page's view model.
                    lblCity.SetBinding(Label.TextProperty, "ts_name");

                    var lblFreightCharge = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // The charge is shown with the decimal format from the global options, so
                    // changing SpDecFormat changes how every fee renders.
                    lblFreightCharge.SetBinding(Label.TextProperty, "freight_charge", stringFormat: Globals.Options.options.SpDecFormat);

                    var layout = new Grid { ColumnSpacing = 5, RowSpacing = 0, Padding = 10 };
                    layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    layout.Children.Add(lblCity, 0, 0);
                    layout.Children.Add(lblFreightCharge, 1, 0);

                    // Each row is the grid followed by a separator line, with zero spacing so the
                    // line sits directly under the text.
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            layout,
                            new BoxView()
                            {
                                Style = (Style)Application.Current.Resources["SeparatorLine"]
                            }
                        }
                    };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");

            var refreshView = new RefreshView
            {
                Content = this.collectionView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Two-way so a pull gesture writes IsRefreshing into IsBusy, and the spinner hides
            // once the view model sets IsBusy back to false.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            bodyLayout.Children.Add(refreshView);

        }


    }
}
