/*
 * Shows a list of promotions in a page whose header and rows are built in code rather than in
 * XAML, bound to a PromotionListViewModel. The header grid and every row share the same row and
 * column definition objects, so OnSizeAllocated can switch the whole list between a phone layout
 * and a tablet layout by resizing those shared objects. OnAppearing loads data when the list is
 * empty or a global refresh flag is set. A pull-to-refresh wrapper runs the same load command, and
 * selecting a row navigates through Shell to the detail page for that promotion id.
 */
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Converters;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionListPage : ContentPage
    {
        private PromotionListViewModel viewModel;
        private CollectionView collectionView;
        /// <summary>
        /// Set while a navigation from a selected row is in flight, so that further selections are
        /// ignored until the navigation has finished.
        /// </summary>
        private bool IsTappedListView;
        /// <summary>
        /// Shared width for the separate From and To columns, which are only shown on tablets.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Shared width for the combined From/To header column, which is only shown on phones.
        /// </summary>
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// Shared width for the Active column, which holds the header label and the row image.
        /// </summary>
        ColumnDefinition active_cold = new ColumnDefinition();
        /// <summary>
        /// Shared height for the third row of each item, which holds the phone-only labels.
        /// </summary>
        RowDefinition rowd = new RowDefinition
        {
            Height = 35
        };
        /// <summary>
        /// Shared height for the second row of each item, which holds the tablet-only promotion
        /// value.
        /// </summary>
        RowDefinition promo_rowd = new RowDefinition
        {
            Height = 35
        };
        public PromotionListPage()
        {
            // The header and body are built before BindingContext is assigned, and their bindings
            // resolve once the view model is set below.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();

            BindingContext = this.viewModel = new PromotionListViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads on the first appearance when the list is empty, or when another part of the
            // app has set the global flag. The flag is cleared right after Execute returns, so the
            // next appearance does not reload unless the flag is set again.
            if (viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshPromotion)
            {
                viewModel.LoadItemsCommand.Execute(null);
                Globals.ShouldRefresh.IsShouldRefreshPromotion = false;

            }
        }

        /// <summary>
        /// A row or column is hidden by setting its size to 0, and shown by setting it to Auto or
        /// Star. Because the definitions are shared, each change applies at once to the header and
        /// to every row created from the template. The label flags on the view model toggle the
        /// matching labels' visibility.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phone layout: the value moves from row 1 to row 2, the From, To and Active columns
            // shrink to 0, and the combined From/To header column takes the freed width.
            if (Globals.Variables.isPhone)
            {
                promo_rowd.Height = 0;
                rowd.Height = GridLength.Auto;

                cold.Width = active_cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: row 2 collapses, row 1 shows the value, From and To share the
                // star width, and Active gets a fixed 100 units.
                rowd.Height = 0;
                promo_rowd.Height = GridLength.Auto;

                multi_cold.Width = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                active_cold.Width = 100;

                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        private void InitializeHeader()
        {
            Label lbl_promo = new Label
            {
                Text = AppResources.Promotion,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            Label lbl_from = new Label
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // The From, To and Active labels follow the tablet flag, and the combined label
            // follows the phone flag, so only one header set is visible at a time.
            lbl_from.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label lbl_to = new Label
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbl_to.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label lbl_from_to = new Label
            {
                Text = AppResources.From + "/" + AppResources.To,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbl_from_to.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            Label lbl_active = new Label
            {
                Text = AppResources.Active,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
            };
            lbl_active.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            // Column 0 holds the promotion name. Columns 1 and 2 both use the cold width, column 3
            // uses the combined-label width, and column 4 uses the Active width.
            Grid itemContainer = new Grid()
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                    {
                      new RowDefinition { Height = GridLength.Auto },
                    },
                ColumnDefinitions =
                    {
                      new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                      cold,cold,
                      multi_cold,
                      active_cold,
                    }
            };

            itemContainer.Children.Add(lbl_promo, 0, 0);
            itemContainer.Children.Add(lbl_from, 1, 0);
            itemContainer.Children.Add(lbl_to, 2, 0);
            itemContainer.Children.Add(lbl_from_to, 3, 0);
            itemContainer.Children.Add(lbl_active, 4, 0);

            Frame headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = itemContainer
            };

            this.headerLayout.Children.Add(headerFrame);
        }

        private void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lbl_promo_name = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lbl_promo_name.SetBinding(Label.TextProperty, "name");

                    Label lbl_promo_value = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lbl_promo_value.SetBinding(Label.TextProperty, "promo_value");
                    // Inside the template, each item's BindingContext is a Promotion, so the
                    // layout flags are read from the page view model through the collection view's
                    // BindingContext. The lambda only runs when items are created, and
                    // collectionView has been assigned by then.
                    lbl_promo_value.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Label lbl_promo_value_mb = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbl_promo_value_mb.SetBinding(Label.TextProperty, "promo_value");
                    lbl_promo_value_mb.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    Label lbl_active_from = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // Dates are shown using the app-wide DateTimeFormat string.
                    lbl_active_from.SetBinding(Label.TextProperty, "active_from", stringFormat: Globals.Variables.DateTimeFormat);

                    Label lbl_active_to = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbl_active_to.SetBinding(Label.TextProperty, "active_to", stringFormat: Globals.Variables.DateTimeFormat);
                    lbl_active_to.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    Label lbl_active_to_mb = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    lbl_active_to_mb.SetBinding(Label.TextProperty, "active_to", stringFormat: Globals.Variables.DateTimeFormat);
                    lbl_active_to_mb.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    Image img_active = new Image
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        WidthRequest = 50,
                        HeightRequest = 50
                    };
                    // ImageConverter turns the item's active value into the image source that is
                    // shown.
                    img_active.SetBinding(Image.SourceProperty, "active", converter: new ImageConverter());
                    img_active.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    StackLayout img_container = new StackLayout
                    {
                        Padding = 0,
                    };
                    img_container.Children.Add(img_active);

                    // Every row reuses promo_rowd, rowd, cold and active_cold, so the size changes
                    // made in OnSizeAllocated reach rows that already exist.
                    Grid itemContainer = new Grid()
                    {
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                        Padding = new Thickness(10, 5, 10,5),
                        RowDefinitions =
                        {
                          new RowDefinition { Height = GridLength.Auto },
                          promo_rowd,
                          rowd
                        },
                        ColumnDefinitions =
                        {
                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                          new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                          cold,
                          active_cold
                        }
                    };

                    itemContainer.Children.Add(lbl_promo_name, 0, 0);
                    itemContainer.Children.Add(lbl_promo_value, 0, 1);
                    itemContainer.Children.Add(lbl_promo_value_mb, 0, 2);
                    itemContainer.Children.Add(lbl_active_from, 1, 0);
                    // Spanning rows 0 and 1 keeps the From date beside the name and value on
                    // tablets. On phones row 1 is 0 high, so the date sits in row 0 next to the
                    // name, with the mobile To date below it in row 2 of the same column.
                    Grid.SetRowSpan(lbl_active_from, 2);
                    itemContainer.Children.Add(lbl_active_to_mb, 1, 2);
                    itemContainer.Children.Add(lbl_active_to, 2, 0);
                    Grid.SetRowSpan(lbl_active_to, 2);
                    // Spans two rows in the last column; on phones that column is 0 wide, so the
                    // image takes no space.
                    itemContainer.Children.Add(img_active, 3, 0);
                    Grid.SetRowSpan(img_active, 2);

                    BoxView boxView = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"],
                    };

                    StackLayout containerLayout = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            itemContainer,
                            boxView
                        }
                    };

                    return containerLayout;
                })
            };
            // Rows come from the view model's DataList, and that list's count is what OnAppearing
            // checks.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pulling down runs the same LoadItemsCommand that OnAppearing uses. IsRefreshing is
            // bound OneWay from IsBusy, so the spinner stops when the view model clears IsBusy.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            this.bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Opens the detail page for the selected promotion. Empty or non-Promotion selections are
        /// ignored.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }

            var item = args.CurrentSelection.First() as Promotion;
            if (item == null)
            {
                return;
            }

            // Prevents a second selection from starting another navigation while the first
            // GoToAsync is still awaiting.
            if (this.IsTappedListView)
            {
                return;
            }

            this.IsTappedListView = true;
            // The id is passed as a query parameter: for example, a promotionid of 42 gives
            // "PromotionDetailPage?PromotionId=42".
            await Shell.Current.GoToAsync(string.Format("PromotionDetailPage?PromotionId={0}", item.promotionid));

            // Clearing the selection lets the same row be tapped again later. It raises
            // SelectionChanged with an empty selection, which the first guard ignores.
            collectionView.SelectedItem = null;
            this.IsTappedListView = false;

        }
    }
}
