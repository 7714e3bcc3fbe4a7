/*
 * Shows one sale target, given by a query parameter, as a details page with two switchable tabs:
 * an award list of target amounts and awards, and a list of the items the target includes or
 * excludes. On first appearance OnAppearing builds the header and row templates in code, then
 * GetSaleTarget loads the local item catalogue and the target from the API and fills the
 * observable collections the templates are bound to. Tapping an award row opens a popup that loads
 * the customers who reached that award into SaleCustomerAmountList. OnSizeAllocated switches every
 * grid between phone and tablet layouts by changing shared ColumnDefinition and RowDefinition
 * objects and the tablet and mobile visibility flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(TargetId), nameof(TargetId))]
    public partial class SaleTargetDetailPage : ContentPage
    {
        /// <summary>
        /// Item container of the awarded-customer list in the currently open popup; it stays null
        /// until OpenDetailPopup builds one, and each new popup replaces it.
        /// </summary>
        StackLayout detailBinableLayout;

        string targetId;
        /// <summary>
        /// Identifier of the target to show, set by Shell navigation through the QueryProperty
        /// attribute; it must parse as a Guid for GetSaleTarget to load anything.
        /// </summary>
        public string TargetId
        {
            get => targetId;
            set
            {
                // The query value arrives URL-encoded, so escapes are decoded here (for example
                // "a%20b" becomes "a b"); a null value becomes an empty string, which OnAppearing
                // treats as "nothing to load".
                targetId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(TargetId));
            }
        }

        sale_target saleTarget;
        /// <summary>
        /// The loaded target, holding the derived SaleTarget object produced in GetSaleTarget; the
        /// page binds to it through its own BindingContext.
        /// </summary>
        public sale_target SaleTarget
        {
            get => saleTarget;
            set
            {
                saleTarget = value;
                OnPropertyChanged(nameof(SaleTarget));
            }
        }

        List<sale_customer_amount> saleCustomerAmountList;
        /// <summary>
        /// Customers who reached the award shown in the open popup; assigning a new list is what
        /// refreshes the popup, since the list itself raises no change events.
        /// </summary>
        public List<sale_customer_amount> SaleCustomerAmountList
        {
            get => saleCustomerAmountList;
            set
            {
                saleCustomerAmountList = value;
                // Assumes a non-null list: the visibility flag for the awarded-customer section
                // follows whether the new list has any entries.
                IsVisibleAwardedCustomerList = saleCustomerAmountList.Count > 0;
                // The list is also assigned in the constructor, before any popup exists, so the
                // item source is only pushed once a popup has created its layout.
                if(detailBinableLayout != null) 
                {
                    BindableLayout.SetItemsSource(detailBinableLayout, saleCustomerAmountList);
                }
                OnPropertyChanged(nameof(SaleCustomerAmountList));
            }
        }

        /// <summary>
        /// Items of the target, bound to itemBindableLayout in InitializeItemView; GetSaleTarget
        /// replaces its content in one range update.
        /// </summary>
        public ObservableRangeCollection<SaleTargetItem> SaleTargetItemList { get; set; }
        /// <summary>
        /// Award tiers of the target, sorted by sale amount in GetSaleTarget and shown by the award
        /// tab.
        /// </summary>
        public ObservableRangeCollection<Model.sale_target_detail> SaleTargetDetailList { get; set; }

        bool isVisibleAwardList;
        /// <summary>
        /// Controls whether the award tab content is shown; true only when the award tab is
        /// selected and SaleTargetDetailList has entries.
        /// </summary>
        public bool IsVisibleAwardList
        {
            get => isVisibleAwardList;
            set
            {
                isVisibleAwardList = value;
                OnPropertyChanged(nameof(IsVisibleAwardList));
            }
        }

        bool isVisibleItemList;
        /// <summary>
        /// Controls whether the item tab content is shown; stays false after loading until the item
        /// tab is tapped.
        /// </summary>
        public bool IsVisibleItemList
        {
            get => isVisibleItemList;
            set
            {
                isVisibleItemList = value;
                OnPropertyChanged(nameof(IsVisibleItemList));
            }
        }

        bool isVisibleAwardedCustomerList;
        /// <summary>
        /// Shows or hides the whole awarded-customer section in the popup, bound at the popup body.
        /// </summary>
        public bool IsVisibleAwardedCustomerList
        {
            get => isVisibleAwardedCustomerList;
            set
            {
                isVisibleAwardedCustomerList = value;
                OnPropertyChanged(nameof(IsVisibleAwardedCustomerList));
            }
        }

        bool isVisibleTabletLabel
            ;
        /// <summary>
        /// True on tablets; shows the columns and header labels that only appear in the wide
        /// layout. Always the inverse of IsVisibleMobileLabel, both set in OnSizeAllocated.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel;
        /// <summary>
        /// True on phones; shows the stacked labels that replace the tablet columns.
        /// </summary>
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        /// <summary>
        /// Local items keyed by item id, filled in GetSaleTarget and used to turn the target's item
        /// ids into displayable items.
        /// </summary>
        Dictionary<Guid, ItemSync> ItemDict = new Dictionary<Guid, ItemSync>();

        /// <summary>
        /// The collections are created before BindingContext is set so bindings in the XAML never
        /// see null lists.
        /// </summary>
        public SaleTargetDetailPage()
        {
            InitializeComponent();

            // Assigned through the property so the awarded-customer visibility flag starts at
            // false; detailBinableLayout is still null here, so no item source is set yet.
            SaleCustomerAmountList = new List<sale_customer_amount>();
            SaleTargetItemList = new ObservableRangeCollection<SaleTargetItem>();
            SaleTargetDetailList = new ObservableRangeCollection<sale_target_detail>();

            // The page is its own view model; XAML bindings and the code-built headers resolve
            // their paths against these properties.
            BindingContext = this;
        }

        bool isInitialized = false;
        /// <summary>
        /// Builds the views and loads data only on the first appearance; later appearances just run
        /// the base handler.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Guards against rebuilding: the Init methods add header frames to the layouts, so
            // running them twice would add duplicate headers.
            if (isInitialized)
                return;

            InitializeDetailView();
            InitializeItemView();


            // Without an id nothing is fetched and the lists stay empty, but the views are still
            // built.
            if (!string.IsNullOrWhiteSpace(TargetId))
            {
                await GetSaleTarget();
            }
            // Set only after loading finishes, so an appearance while GetSaleTarget is still
            // awaiting runs the whole setup again.
            isInitialized = true;
        }

        /// <summary>
        /// These definitions are shared: the same instances sit in the item header, the item and
        /// customer row templates and the popup header grid, so changing their sizes in
        /// OnSizeAllocated resizes all of those grids at once.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition item_cold = new ColumnDefinition();
        ColumnDefinition item_multi_cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition();
        /// <summary>
        /// Recomputes the phone or tablet layout on each size change; the choice depends only on
        /// Variables.isPhone, not on the width passed in.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone == true)
            {
                // Phone example for the item list: header columns become 0, 2*, 0, 0, 0, 1* and
                // row columns 2*, 0, 0, 0, 1*, so "Item" sits over the name and "Group/SubGroup"
                // over the stacked group labels. rowd becomes Auto so the second row shows the
                // item code and subgroup.
                cold.Width = item_cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                item_multi_cold.Width = new GridLength(2, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet example: header columns become 2*, 0, 1*, 1*, 1*, 0 and row columns 2*,
                // 1*, 1*, 1*, 0, matching name/unit, barcode, group and subgroup. rowd height 0
                // hides the second row used by the phone layout.
                cold.Width = new GridLength(1, GridUnitType.Star);
                item_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = item_multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Loads the target and fills both tab lists; every failure hides the loading dialog and
        /// shows the exception message instead of letting it escape.
        /// </summary>
        async Task GetSaleTarget()
        {
            try
            {
                // The loading dialog must be hidden on every path, which is why both the end of
                // the try block and the catch call HideLoading.
                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                List<ItemSync> items = await DataManager.GetItems();
                // ToDictionary throws on two items with the same itemid; that exception lands in
                // the catch below and is shown as an error.
                ItemDict = items.ToDictionary(d => d.itemid, d => d);

                // Guid.Parse throws on an id that is not a Guid, which is likewise reported
                // through the catch.
                var sale_target = await APIAccess.sale_target.GetAsync(Guid.Parse(TargetId));
                // Converts the API model into the derived SaleTarget type that carries the extra
                // type_string field the page fills in.
                SaleTarget d_sale_target = sale_target.ToDerived<Model.sale_target, SaleTarget>();

                // A null result leaves the page empty with no error shown; only the loading dialog
                // is hidden.
                if (d_sale_target != null) 
                {
                    // The target type character chooses both the stored text and the item tab
                    // caption; any other value leaves both unchanged.
                    if(d_sale_target.ttype == 'I')
                    {
                        d_sale_target.type_string = "Inclusive";
                        lblItem.Text = AppResources.InclusiveItems;
                    }
                    else if (d_sale_target.ttype == 'E')
                    {
                        d_sale_target.type_string = "Exclusive";
                        lblItem.Text = AppResources.ExclusiveItems;
                    }

                    // The property receives the result of CloneObj, and the lists below are read
                    // from it rather than from d_sale_target.
                    SaleTarget = Functions.CloneObj<SaleTarget>(d_sale_target);
                    SaleTargetDetailList.Clear();
                    // Tiers are shown in ascending order of sale amount, e.g. amounts 500, 100 and
                    // 300 are listed as 100, 300, 500.
                    SaleTargetDetailList.ReplaceRange(SaleTarget.sale_target_details.OrderBy(d => d.sale_amount));


                    // The award tab is the one shown after loading, so its visibility is set here;
                    // the item list stays hidden until Item_Tapped.
                    IsVisibleAwardList = SaleTargetDetailList.Count > 0;

                    SaleTargetItemList.Clear();
                    // Items are gathered in a plain list first so the observable collection is
                    // updated with a single ReplaceRange.
                    List<SaleTargetItem> d_items = new List<SaleTargetItem>();

                    foreach (var item in SaleTarget.items) 
                    {
                        // Item ids missing from the local catalogue are skipped without notice, so
                        // the item tab can list fewer items than the target holds.
                        if (ItemDict.ContainsKey(item)) 
                        {
                            SaleTargetItem saleTargetItem = ItemDict[item].ToDerived<ItemSync, SaleTargetItem>();
                            // Group and subgroup names are copied onto flat properties because the
                            // row labels bind to "group_name" and "subgroup_name"; a missing group
                            // or subgroup leaves them null.
                            saleTargetItem.group_name = saleTargetItem.item_group?.group_name;
                            saleTargetItem.subgroup_name = saleTargetItem.item_subgroup?.subgroupname;
                            d_items.Add(saleTargetItem);
                        }
                    }

                    SaleTargetItemList.ReplaceRange(d_items);

                    // The tab selector is shown only when at least one of the two lists has
                    // content.
                    slChooseableOptions.IsVisible = IsVisibleAwardList || SaleTargetItemList.Count > 0;
                }

                await AlertDialog.HideLoading();
            }
            catch (Exception e)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Builds the award list: a header frame with two column captions and the row template for
        /// binableLayout, whose item source is set in XAML rather than here.
        /// </summary>
        void InitializeDetailView()
        {
            #region Header
            // The header uses two equal star columns, the same split as the row template below, so
            // the captions line up over the amount and award values.
            Frame _reportsHeader = new Frame
            {
                Style = (Application.Current.Resources["HFrame"] as Style),
                Content = new StackLayout
                {
                    Children =
                    {
                        new Grid
                        {
                            Children =
                            {
                                {
                                    new Label
                                    {
                                        Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        Text = AppResources.TargetAmount
                                    }, 0, 0
                                },
                                {
                                    new Label
                                    {
                                        Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        Text = AppResources.TitleAward
                                    }, 1, 0
                                }
                            },
                            Padding = new Thickness(10, 7, 10, 7),
                            RowSpacing = 0,
                            BackgroundColor = Color.Transparent,
                            RowDefinitions=
                            {
                                new RowDefinition{Height = 37}
                            },
                            ColumnDefinitions=
                            {
                                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star) }
                            }
                        }
                    }
                }
            };


            // Added once per page because OnAppearing's isInitialized flag prevents a second call
            // after loading completes.
            headerLayout.Children.Add(_reportsHeader);
            #endregion
            #region Body

            // Each row shows a sale_target_detail's amount and award in two equal columns,
            // followed by a separator line.
            BindableLayout.SetItemTemplate(binableLayout, new DataTemplate(() =>
            {
                Label saleAmountLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                // The amount uses the application's special decimal format, the same format the
                // popup uses for the target amount.
                saleAmountLabel.SetBinding(Label.TextProperty, "sale_amount", stringFormat: Options.options.SpDecFormat);

                Label awardLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                awardLabel.SetBinding(Label.TextProperty, "award");

                // The tap command forwards to LayoutTappedCommand, which opens the popup for that
                // row.
                TapGestureRecognizer tapGesture = new TapGestureRecognizer
                {
                    Command = new Command(async (param)=>
                    {
                        await LayoutTappedCommand(param);
                    })
                };
                // Binding the parameter to "." passes the row's own item, a sale_target_detail, to
                // the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                return new StackLayout
                {
                    Padding = new Thickness(0, 0),
                    Spacing = 0,
                    Children =
                    {
                        new Grid
                        {
                            Children =
                            {
                                { saleAmountLabel, 0, 0 },
                                { awardLabel, 1, 0 },
                            },
                            ColumnDefinitions =
                            {

                                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                                new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                            },
                            RowDefinitions =
                            {
                                new RowDefinition{Height = GridLength.Auto}
                            },
                            RowSpacing = 0,
                            Padding = new Thickness(10)
                        },
                        new BoxView
                        {
                            Style = (Style)Application.Current.Resources["SeparatorLine"],

                        }
                    },
                    GestureRecognizers =
                    {
                        tapGesture
                    }
                };
            }));

            #endregion


        }

        /// <summary>
        /// Builds the item list header and row template and binds itemBindableLayout to
        /// SaleTargetItemList; the layout depends on the shared column definitions being sized by
        /// OnSizeAllocated.
        /// </summary>
        void InitializeItemView()
        {
            #region Header
            // Header labels bind without a source, so they resolve against the page's
            // BindingContext, which is the page itself.
            Label itemNameUnitLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.ItemNameUnit
            };
            itemNameUnitLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label itemLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                Text = AppResources.Item,
                VerticalTextAlignment = TextAlignment.Center,
            };
            itemLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            Label barcodeLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                Text = AppResources.Barcode,
                VerticalTextAlignment = TextAlignment.Center,
            };
            barcodeLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label groupLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                Text = AppResources.Group,
                VerticalTextAlignment = TextAlignment.Center,
            };
            groupLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label subGroupLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                Text = AppResources.SubGroup,
                VerticalTextAlignment = TextAlignment.Center,
            };
            subGroupLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            Label groupSubGroupLabel = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                Text = AppResources.Group+"/"+AppResources.SubGroup,
                VerticalTextAlignment = TextAlignment.Center,
            };
            groupSubGroupLabel.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            // Six columns hold both layouts at once: columns 0, 2, 3 and 4 are the tablet captions
            // and columns 1 and 5 the phone captions; the zero-width columns hide whichever set is
            // not in use.
            Grid header = new Grid
            {
                Children =
                {
                    { itemNameUnitLabel, 0, 0 },
                    { itemLabel, 1, 0 },
                    { barcodeLabel, 2, 0 },
                    { groupLabel, 3, 0 },
                    { subGroupLabel, 4, 0 },
                    { groupSubGroupLabel, 5, 0 }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    item_cold,
                    item_multi_cold,
                    cold,
                    cold,
                    cold,
                    multi_cold
                },

                Padding = new Thickness(10, 10, 10, 5),
            };

            // The header grid is wrapped in a styled frame so it matches the award list header.
            Frame _itemHeader = new Frame
            {
                Style = (Application.Current.Resources["HFrame"] as Style),
                Content = new StackLayout
                {
                    Children =
                    {
                        header
                    }
                }
            };


            itemHeaderLayout.Children.Add(_itemHeader);
            #endregion


            #region Body

            // Each row binds to a SaleTargetItem; tablet and mobile variants of the same field are
            // both created and only one is visible at a time.
            BindableLayout.SetItemTemplate(itemBindableLayout, new DataTemplate(() =>
            {
                Label itemNameLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                itemNameLabel.SetBinding(Label.TextProperty, "itemname");

                Label tabletItemCodeLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                tabletItemCodeLabel.SetBinding(Label.TextProperty, "item_code");
                // Inside the template the BindingContext is the item, so visibility binds to the
                // page explicitly through source: this and the path
                // BindingContext.IsVisibleTabletLabel.
                tabletItemCodeLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: this));

                Label mobileItemCodeLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                mobileItemCodeLabel.SetBinding(Label.TextProperty, "item_code");
                mobileItemCodeLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: this));

                Label tabletGroupLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                tabletGroupLabel.SetBinding(Label.TextProperty, "group_name");
                tabletGroupLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: this));

                HideEmptyLabel mobileGroupLabel = new HideEmptyLabel
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                mobileGroupLabel.SetBinding(Label.TextProperty, "group_name");
                mobileGroupLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: this));

                Label tabletSubGroupLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                tabletSubGroupLabel.SetBinding(Label.TextProperty, "subgroup_name");
                tabletSubGroupLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: this));

                HideEmptyLabel mobileSubGroupLabel = new HideEmptyLabel
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                mobileSubGroupLabel.SetBinding(Label.TextProperty, "subgroup_name");
                mobileSubGroupLabel.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: this));

                return new StackLayout
                {
                    Padding = new Thickness(0, 0),
                    Spacing = 0,
                    Children =
                    {
                        new Grid
                        {
                            // On phones the item code sits under the name in row 1 and the
                            // subgroup under the group in column 4; on tablets these cells are in
                            // zero-width columns or a zero-height row.
                            Children =
                            {
                                { itemNameLabel, 0, 0 },
                                { mobileItemCodeLabel, 0, 1 },
                                { tabletItemCodeLabel, 1, 0 },
                                { tabletGroupLabel, 2, 0 },
                                { tabletSubGroupLabel, 3, 0 },
                                { mobileGroupLabel, 4, 0 },
                                { mobileSubGroupLabel, 4, 1 },
                            },
                            Padding = new Thickness(10),
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            RowDefinitions=
                            {
                                new RowDefinition{Height = GridLength.Auto},
                                rowd
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition{Width = new GridLength(2, GridUnitType.Star)},
                                cold,
                                cold,
                                cold,
                                multi_cold
                            }
                        },
                        new BoxView
                        {
                            Style = (Style)Application.Current.Resources["SeparatorLine"],

                        }
                    },
                };
            }));

            // The collection is bound once; later updates arrive through ReplaceRange and its
            // change notifications.
            BindableLayout.SetItemsSource(itemBindableLayout, SaleTargetItemList);
            #endregion
        }

        /// <summary>
        /// Builds and pushes a popup for one award tier: amount, award text, optional image and the
        /// list of customers who reached it, loaded when the popup appears.
        /// </summary>
        async Task OpenDetailPopup(sale_target_detail sale_Target_Detail)
        {
            try
            {
                // The header row acts as the only close control, since background taps are
                // disabled on the popup page.
                View _detailSaleTargetPopupHeaderContent = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new IconView
                        {
                            Foreground = (Color)Application.Current.Resources["Primary"],
                            Source = "back.png",
                            HeightRequest = 30,
                            WidthRequest = 30,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Start
                        },
                        new Label
                        {
                            Style = (Style)Application.Current.Resources["BoldTextStyle"],
                            Text = AppResources.Back,

                        }
                    },
                    HorizontalOptions = LayoutOptions.Start
                };

                // Closing pops the top popup; it does not change detailBinableLayout or
                // SaleCustomerAmountList.
                TapGestureRecognizer backTapGesture = new TapGestureRecognizer();
                backTapGesture.Tapped += async (sender, args) =>
                {
                    await PopupNavigation.Instance.PopAsync();
                };
                _detailSaleTargetPopupHeaderContent.GestureRecognizers.Add(backTapGesture);

                Label Key = new Label
                {
                    Text = AppResources.TargetAmount,
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                // Formatted with the same format string as the list row, so the amount reads the
                // same in both places.
                Label Value = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Text = string.Format(Options.options.SpDecFormat, sale_Target_Detail.sale_amount)
                };

                Label Key2 = new Label
                {
                    Text = AppResources.Award,
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                Label Value2 = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Text = sale_Target_Detail.award
                };

                // The image is hidden when the detail has no image URL, so the grid row collapses
                // to nothing.
                Image img = new Image
                {
                    Source = sale_Target_Detail.imgurl,
                    IsVisible = !string.IsNullOrWhiteSpace(sale_Target_Detail.imgurl),
                    WidthRequest = 150,
                    HeightRequest = 150,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                // A fixed 150-unit caption column and a star column for the values; the third row
                // holds the image.
                Grid detailBodyContent = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto},
                        new RowDefinition{Height = GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width = 150},
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowSpacing = 15,
                    Children =
                    {
                        { Key, 0, 0 },
                        { Value, 1, 0 },
                        { Key2, 0, 1 },
                        { Value2, 1, 1 },
                        { img, 0, 2 }
                    }
                };

                // The image spans both columns so it can be centred across the full popup width.
                Grid.SetColumnSpan(img, 2);


                Label awardTitleLabel = new Label
                {
                    Text = AppResources.AwardedCustomers,
                    Style = (Style)Application.Current.Resources["BoldTextStyle"],
                };

                // The negative top margin pulls the underline up against the title above it.
                BoxView boxView = new BoxView
                {
                    HeightRequest = 1,
                    Margin = new Thickness(0, -10, 0, 0),
                    Color = Color.Black
                };

                StackLayout awardLayout = new StackLayout
                {
                    Children =
                    {
                        awardTitleLabel,
                        boxView
                    },
                    Padding = new Thickness(0, 0, 0, 15),
                    HorizontalOptions = LayoutOptions.Start
                };

                // On phones the single "Customer" caption is shown; on tablets separate id and
                // name captions take its place.
                Label customerCodeLabel = new Label
                {
                    Text = AppResources.Customer,
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                // Here the binding source is the page itself, so the path names the page property
                // directly.
                customerCodeLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, source: this));

                Label customerIdLabel = new Label
                {
                    Text = AppResources.CustomerId,
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                customerIdLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, source: this));

                Label customerNameLabel = new Label
                {
                    Text = AppResources.Name,
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };
                customerNameLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, source: this));

                Label soldAmountLabel = new Label
                {
                    Text = AppResources.SoldAmount,
                    Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };

                // Column example: phone gives 1*, 0, 0, 1*, so "Customer" and sold amount split
                // the width; tablet gives 0, 1*, 1*, 1*, matching the row template's 1*, 1*, 1*.
                Grid awardBaseGrid = new Grid
                {
                    Children =
                    {
                        { customerCodeLabel, 0, 0 },
                        { customerIdLabel, 1, 0 },
                        { customerNameLabel, 2, 0 },
                        { soldAmountLabel, 3, 0 },

                    },
                    Padding = new Thickness(10, 10, 10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition{Height = GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        multi_cold,
                        cold,
                        cold,
                        new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                    }
                };

                var _detailCustomerPopupHeaderContent = new Frame
                {
                    Style = (Application.Current.Resources["HFrame"] as Style),
                    Content = new StackLayout
                    {
                        Children =
                        {
                            awardBaseGrid
                        }
                    }
                };


                // A new container is created for each popup and stored in the field, so the
                // SaleCustomerAmountList setter targets the popup opened last.
                detailBinableLayout = new StackLayout();
                // Rows show the customer reference id and sold amount; on phones the name moves to
                // a second row under the id.
                BindableLayout.SetItemTemplate(detailBinableLayout, new DataTemplate(() =>
                {
                    Label customerRefIdLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    customerRefIdLabel.SetBinding(Label.TextProperty, "customer_ref_id");

                    Label tabletNameLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    tabletNameLabel.SetBinding(Label.TextProperty, "name");
                    // Visibility binds to the page through source: this because each row's own
                    // BindingContext is a sale_customer_amount.
                    tabletNameLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    Label mobileNameLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    mobileNameLabel.SetBinding(Label.TextProperty, "name");
                    mobileNameLabel.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                    Label soldAmountValueLabel = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    soldAmountValueLabel.SetBinding(Label.TextProperty, "sold_amount", stringFormat: Options.options.SpDecFormat);

                    return new StackLayout
                    {
                        Padding = new Thickness(0, 0),
                        Spacing = 0,
                        Children =
                        {
                            new Grid
                            {
                                // The name's tablet cell is in the shared cold column and its
                                // phone cell in the shared rowd row, so only one is visible at a
                                // time.
                                Children =
                                {
                                    { customerRefIdLabel, 0, 0 },
                                    { mobileNameLabel, 0, 1 },
                                    { tabletNameLabel, 1, 0 },
                                    { soldAmountValueLabel, 2, 0 },

                                },
                                Padding = new Thickness(10),
                                RowSpacing = 0,
                                ColumnSpacing = 5,
                                RowDefinitions =
                                {
                                    new RowDefinition{Height = GridLength.Auto},
                                    rowd
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                                    cold,
                                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                                }
                            },
                            new BoxView
                            {
                                Style = (Style)Application.Current.Resources["SeparatorLine"],

                            }
                        },
                    };
                }));


                // The whole customer section is hidden until at least one awarded customer is
                // loaded.
                var _detailCustomerPopupBodyContent = new StackLayout
                {
                    Children =
                    {
                        awardLayout,
                        _detailCustomerPopupHeaderContent,
                        detailBinableLayout
                    }
                };
                // Tied to IsVisibleAwardedCustomerList, which the SaleCustomerAmountList setter
                // updates from the loaded count.
                _detailCustomerPopupBodyContent.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleAwardedCustomerList", source: this));

                var _detailPopupBodyContent = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            detailBodyContent,
                            _detailCustomerPopupBodyContent
                        }
                    }
                };

                Frame _detailPopupMainContent = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            _detailSaleTargetPopupHeaderContent,
                            _detailPopupBodyContent
                        },
                        Spacing = 10
                    },
                    Padding = new Thickness(10),
                    CornerRadius = 0,
                    BackgroundColor = Color.White
                };

                // Errors while pushing the popup are reported here; the outer catch covers
                // failures while building the views.
                try
                {
                    // The popup uses the page as its BindingContext so its bindings reach the
                    // page's flags, and it can only be closed through the back header.
                    PopupPage popupPage = new PopupPage
                    {
                        Content = _detailPopupMainContent,
                        BindingContext = this,
                        CloseWhenBackgroundIsClicked = false
                    };

                    // Customers are loaded each time the popup appears, for this tier's
                    // targetlimitid and the current user's branch.
                    popupPage.Appearing += async (sender, args) => 
                    {
                        try
                        {
                            // Empties the previous popup's entries before the request; the
                            // displayed rows only change when a new list is assigned below.
                            SaleCustomerAmountList.Clear();
                            var response = await APIAccess.sale_target.GetAwardedCustomers(sale_Target_Detail.targetlimitid, Variables.CurrentUser.branchid);

                            // A null response keeps the current list and the section's visibility
                            // unchanged.
                            if (response != null)
                            {
                                List<sale_customer_amount> targetList = new List<sale_customer_amount>();
                                targetList.AddRange(response);
                                // Assigning a fresh list runs the property setter, which updates
                                // the section's visibility and sets the item source on this
                                // popup's detailBinableLayout.
                                SaleCustomerAmountList = targetList;
                            }
                        }
                        catch (Exception e) 
                        {
                            await AlertDialog.ShowErrorDialog(e.Message);
                        }
                    };

                    // PushAsync returns once the popup is shown, not when it closes, so the
                    // caller's tap guard is released while the popup is still open.
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                catch (Exception e)
                {
                    await AlertDialog.ShowErrorDialog(e.Message);
                }

            }

            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Gives a tab frame the selected look (primary background, white text) or the unselected
        /// look (light grey, black text).
        /// </summary>
        private void UpdateFrame(Frame frame, Label label, bool isSelected)
        {
            if (isSelected)
            {
                frame.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                label.TextColor = Color.White;
            }
            else
            {
                frame.BackgroundColor = Color.LightGray;
                label.TextColor = Color.Black;
            }
        }

        /// <summary>
        /// Selects the award tab; its list is shown only if there are tiers to show, so an empty
        /// tab shows nothing.
        /// </summary>
        private void Award_Tapped(object sender, EventArgs e)
        {
            UpdateFrame(fAward, lblAward, true);
            UpdateFrame(fItem, lblItem, false);

            // Visibility is recomputed from the current count rather than simply set to true.
            IsVisibleAwardList = SaleTargetDetailList.Count > 0;
            IsVisibleItemList = false;
        }

        /// <summary>
        /// Selects the item tab and hides the award list.
        /// </summary>
        private void Item_Tapped(object sender, EventArgs e)
        {
            UpdateFrame(fAward, lblAward, false);
            UpdateFrame(fItem, lblItem, true);

            IsVisibleAwardList = false;
            // The item list only becomes visible through this handler and only when at least one
            // item was matched in GetSaleTarget.
            IsVisibleItemList = SaleTargetItemList.Count > 0;
        }

        /// <summary>
        /// Set while a popup is being opened, so rapid repeated taps do not push several popups.
        /// </summary>
        bool IsTappedDetail = false;
        /// <summary>
        /// Runs for a tapped award row: ignores parameters that are not a sale_target_detail and
        /// taps that arrive while another open is in progress.
        /// </summary>
        async Task LayoutTappedCommand(object param)
        {
            if (!(param is sale_target_detail detail) || IsTappedDetail)
                return;

            // Set before the first await so a second tap during popup construction returns at the
            // guard above.
            IsTappedDetail = true;

            try
            {
                // OpenDetailPopup reports its own errors, so this catch only handles exceptions
                // that escape it.
                await OpenDetailPopup(detail);
            }
            catch (Exception e) 
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            finally 
            {
                // Reset in finally so a failed open never leaves row taps disabled.
                IsTappedDetail = false;
            }
        }
    }
}
