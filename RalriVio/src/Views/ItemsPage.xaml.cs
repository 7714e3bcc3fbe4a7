/*
 * Builds the item list page in code: a header row with column labels and a price-list picker, and
 * a pull-to-refresh list of items bound to ItemsViewModel. A small set of shared column and row
 * definitions is placed in the header grid and in every item template grid, and OnSizeAllocated
 * resizes them to switch all of those grids between a stacked phone layout and a columned tablet
 * layout at once. Choosing a price list or group reruns the view model's FilterData behind a
 * loading dialog. Tapping an item navigates to ItemDetailPage with the item's id, price and
 * promotion in the query string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// Page's binding context, created in the constructor after the header and body are built;
        /// the event handlers and OnSizeAllocated read and write its selection and label-visibility
        /// flags.
        /// </summary>
        ItemsViewModel viewModel;
        /// <summary>
        /// Set while a tap is being handled, so further selection events are ignored until
        /// navigation returns and the selection is cleared.
        /// </summary>
        private bool IsTappedListView = false;
        private CollectionView collectionView;
        private Controls.MyPicker pPriceType;

        /// <summary>
        /// Each of these definitions is one shared instance. Every item grid the template creates
        /// points at the same objects, so setting a width here resizes that column in every row at
        /// once.
        /// </summary>
        readonly ColumnDefinition cold = new ColumnDefinition();
        readonly ColumnDefinition multi_cold = new ColumnDefinition();
        readonly ColumnDefinition item_cold = new ColumnDefinition();
        readonly ColumnDefinition dis_cold = new ColumnDefinition();

        /// <summary>
        /// Starts at 35 but is overwritten on each size allocation: Auto on phones so the stacked
        /// lines show, 0 on tablets so they collapse.
        /// </summary>
        readonly RowDefinition rowd = new RowDefinition() { Height = 35 };
        readonly RowDefinition subgroup_rowd = new RowDefinition() { Height = 35 };
        /// <summary>
        /// Promotion row height; placed as the last stacked row of each item template grid.
        /// </summary>
        readonly RowDefinition dis_rowd = new RowDefinition() { Height = 35 };

        public ItemsPage()
        {
            // The header and body are built before BindingContext is set, so their bindings
            // resolve once the view model is attached.
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            BindingContext = viewModel = new ItemsViewModel();
            // Started on the thread pool and not awaited, so the page finishes constructing while
            // the sync check runs.
            Task.Run(() => Functions.CheckPleaseSync());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reloads only when the list is still empty or another page has raised the refresh
            // flag, and clears the flag afterwards so returning to the page later does not fetch
            // again.
            if (viewModel.DataItemList.Count < 1 || ShouldRefresh.IsShouldRefreshDataInItem)
            {
                // GetData is awaited before the load command runs, so the command has that data to
                // work on.
                await viewModel.GetData();
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshDataInItem = false;
            }
        }

        /// <summary>
        /// Runs on every size change, including rotation, and reassigns every shared definition
        /// each time, so the layout always matches the current device kind.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phone layout: the tablet columns shrink to zero and the details stack in Auto rows
            // under the item name. For example, the header's columns become 0, *, 0, 0, * so only
            // the combined item label and the picker take space.
            if (Variables.isPhone)
            {
                item_cold.Width = cold.Width = dis_cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                subgroup_rowd.Height = rowd.Height = GridLength.Auto;
                // Without read permission for promotions the promotion row gets height 0, so no
                // promotion line appears even when an item has a promotion value.
                dis_rowd.Height = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? GridLength.Auto : 0;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: the name column gets 2 shares and each shared column 1 share. The
                // stacked rows collapse to 0, so each item is one line of name, subgroup, barcode
                // and price.
                cold.Width = new GridLength(1, GridUnitType.Star);
                item_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = 0;
                dis_cold.Width = Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read) ? new GridLength(1, GridUnitType.Star) : 0;
                subgroup_rowd.Height = rowd.Height = dis_rowd.Height = 0;
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Keeps the view model's selection and the picker's text in step with the chosen entry. A
        /// null or non-PriceType selection leaves both unchanged.
        /// </summary>
        void ChangedItemPriceType(object sender, EventArgs args)
        {
            var picker = pPriceType.SelectedItem as PriceType;
            if (picker == null)
            {
                return;
            }

            viewModel.SelectedPriceType = picker;
            if (viewModel.SelectedPriceType != null)
            {
                // Shows the price name followed by its currency id in brackets; a price_name of
                // "Retail" with currid "USD" gives "Retail(USD)".
                pPriceType.entry.Text = $"{viewModel.SelectedPriceType.price_name}({viewModel.SelectedPriceType.currid})";
            }
        }

        /// <summary>
        /// The loading dialog is hidden only after FilterData completes, so the list cannot be used
        /// while it is refiltered.
        /// </summary>
        async void pmpGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Controls.AlertDialog.ShowLoading(AppResources.Loading);

            await viewModel.FilterData();

            await Controls.AlertDialog.HideLoading();
        }

        async void PPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the picker text again here, so the entry shows the selection before the
            // refilter starts.
            if (viewModel.SelectedPriceType != null)
            {
                pPriceType.entry.Text = $"{viewModel.SelectedPriceType.price_name}({viewModel.SelectedPriceType.currid})";
            }

            // Waits 50 ms before the loading dialog is shown.
            await Task.Delay(50);
            await Controls.AlertDialog.ShowLoading(AppResources.Loading);

            await viewModel.FilterData();

            await Controls.AlertDialog.HideLoading();
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem below raises this event again with an empty selection, and
            // this check ends that second call.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }

            if (IsTappedListView)
            {
                return;
            }

            IsTappedListView = true;

            var obj = args.CurrentSelection.First() as ItemListVir;
            if (obj == null)
                return;

            // Passes the item's own price and promotion along with the selected price list id;
            // with no price list selected the id is left empty.
            await Shell.Current.GoToAsync($"ItemDetailPage?ItemId={obj.itemid}&Price={obj.price}&PriceId={viewModel.SelectedPriceType?.priceid}&Promo={obj.promo_value}");

            // Clearing the selection lets the same item be tapped again later. The guard is
            // released only after navigation has been awaited.
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }

        /// <summary>
        /// Builds the column header. It uses the same item_cold, multi_cold and cold definitions as
        /// the item rows, so the header columns line up with the list below.
        /// </summary>
        private void InitializeHeader()
        {
            #region Field

            var label = new Label()
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };
            // Columned name label, visible only in tablet layout; lname below is its phone
            // counterpart.
            label.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var lname = new Label()
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            lname.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

            var lId = new Label()
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            lId.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var lsubgroup = new Label()
            {
                Text = AppResources.SubGroup,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            lsubgroup.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            // Price-list picker. Its selected item is bound to SelectedPriceType and its choices
            // to DataPriceTypeList; both change events are wired below.
            pPriceType = new Controls.MyPicker()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -5, 0, 0),
                WidthRequest = 150,
                DisplayMember = "price_name",
            };
            pPriceType.SetBinding(Controls.MyPicker.SelectedItemProperty, "SelectedPriceType");
            pPriceType.SetBinding(Controls.MyPicker.ItemsSourceProperty, "DataPriceTypeList");
            // The picker raises both events: the first updates the view model and text, the second
            // refilters the list.
            pPriceType.SelectedItemChanged += ChangedItemPriceType;
            pPriceType.SelectionChanged += PPriceType_SelectionChanged;

            #endregion

            // The cold definition fills two columns, so the subgroup and barcode headers always
            // share one width, and both collapse together on phones.
            var grid = new Grid()
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions = {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                },
                ColumnDefinitions = {
                    item_cold,
                    multi_cold,
                    cold,
                    cold,
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                },
                Children = {
                    { label, 0, 0 },
                    { lname, 1, 0 },
                    { lsubgroup, 2, 0 },
                    { lId, 3, 0 },
                    { pPriceType, 4, 0 }
                }
            };

            headerLayout.Children.Add(new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children = { grid }
                }
            });
        }

        /// <summary>
        /// Builds the item list inside a RefreshView. Every item template places its labels in both
        /// the columned and the stacked positions, and visibility bindings plus the shared
        /// definitions decide which set shows.
        /// </summary>
        private void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Item name at row 0, column 0, present in both layouts; character wrapping
                    // lets long names break anywhere on a narrow phone column.
                    var itemnameLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    itemnameLabel.SetBinding(Label.TextProperty, "itemname");

                    var idLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    idLabel.SetBinding(Label.TextProperty, "item_code");
                    // An item's BindingContext is its own data object, so the layout flags are
                    // reached through the list's BindingContext. The lambda runs only when rows
                    // are created, after collectionView has been assigned.
                    idLabel.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    // Stacked-layout copy of the barcode, placed in the shared rowd row under the
                    // name.
                    var idLabel1 = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    idLabel1.SetBinding(Label.TextProperty, "item_code");
                    idLabel1.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var subgroupLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    subgroupLabel.SetBinding(Label.TextProperty, "subgroup_name");
                    subgroupLabel.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                    // Stacked-layout subgroup line, placed in the subgroup_rowd row.
                    var subgroupLabel1 = new Controls.HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    subgroupLabel1.SetBinding(Label.TextProperty, "subgroup_name");
                    subgroupLabel1.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));
                    // Promotion line, shown in orange in the last stacked row (dis_rowd) and only
                    // in phone layout.
                    var dis = new Controls.HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("#F76707")
                    };
                    dis.SetBinding(Label.TextProperty, "promo_value");
                    dis.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var priceLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // Right-aligned price in the last column, shown in both layouts.
                    priceLabel.SetBinding(Label.TextProperty, "i_price");

                    return new StackLayout
                    {
                        Padding = new Thickness(0),
                        Spacing = 0,
                        Children =
                        {
                            new Grid
                            {
                                ColumnSpacing = 0,
                                RowSpacing = 0,
                                Padding = 10,
                                RowDefinitions = {
                                    new RowDefinition
                                    {
                                        Height = GridLength.Auto
                                    },
                                    subgroup_rowd,
                                    rowd,
                                    dis_rowd
                                },
                                ColumnDefinitions = {
                                    new ColumnDefinition
                                    {
                                        Width = new GridLength(2, GridUnitType.Star),
                                    },
                                    cold,
                                    cold,
                                    new ColumnDefinition
                                    {
                                        Width = new GridLength(1, GridUnitType.Star)
                                    },
                                },
                                Children = {
                                    {
                                        itemnameLabel,
                                        0,
                                        0
                                    },
                                    {
                                        subgroupLabel1,
                                        0,
                                        1
                                    },
                                    {
                                        idLabel1,
                                        0,
                                        2
                                    },
                                    {
                                        dis,
                                        0,
                                        3
                                    },
                                    {
                                        subgroupLabel,
                                        1,
                                        0
                                    },
                                    {
                                        idLabel,
                                        2,
                                        0
                                    },
                                    {
                                        priceLabel,
                                        3,
                                        0
                                    }
                                }
                            },
                            new BoxView
                            {
                                Style = (Style)Application.Current.Resources["SeparatorLine"],
                            }
                        }
                    };
                })
            };
            // Items come from DataItemList. Only single selection is allowed, so CurrentSelection
            // holds at most one item.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataItemList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pull-to-refresh runs the same LoadItemsCommand that OnAppearing uses.
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(ItemsViewModel.LoadItemsCommand));
            // OneWay, so the refresh spinner only follows IsBusy and never writes back to it.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(ItemsViewModel.IsBusy), BindingMode.OneWay);

            bodyLayout.Children.Add(refreshView);
        }
    }
}
