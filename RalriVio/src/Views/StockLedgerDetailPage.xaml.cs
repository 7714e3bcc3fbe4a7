/*
 * Shows one item's stock movements in the current user's default warehouse, for a date range
 * passed in as Shell query parameters. The constructor builds a grouped CollectionView in code and
 * binds it to ItemHistoryList. OnAppearing calls GetData once, and only when all three query
 * values are present. GetData loads the item, currencies, warehouse and history, then groups the
 * rows by transaction type. OnSizeAllocated switches shared column widths between phone and tablet
 * layouts and flips two visibility flags that header and row labels bind to.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using static Model.report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(SelectedsDate), nameof(SelectedsDate))]
    [QueryProperty(nameof(SelectedeDate), nameof(SelectedeDate))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockLedgerDetailPage : ContentPage
    {
        /// <summary>
        /// Created in InitializeBody; row templates also use it as a binding source to reach the
        /// page's flags.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// Set after GetData returns, and GetData catches its own exceptions, so a failed load is
        /// not retried when the page reappears.
        /// </summary>
        bool IsInitialized = false;
        /// <summary>
        /// Keyed by currency id; GetData uses it only to copy dec_place onto history rows.
        /// </summary>
        Dictionary<string, Currency> CurrencyDict = null;
        string itemid;

        /// <summary>
        /// Shell sets this from the query string. A null value becomes empty, which makes
        /// OnAppearing skip loading. A non-GUID value makes Guid.Parse in GetData throw, and
        /// GetData's error dialog handles that.
        /// </summary>
        public string ItemId
        {
            set
            {
                itemid = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
            get
            {
                return itemid;
            }
        }
        string selectedsDate;
        /// <summary>
        /// Start of the range as text; GetData parses it with DateTime.Parse, so it must be in a
        /// format the current culture accepts.
        /// </summary>
        public string SelectedsDate
        {
            set
            {
                selectedsDate = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
            get
            {
                return selectedsDate;
            }
        }
        string selectedeDate;
        /// <summary>
        /// End of the range as text; GetData keeps only its date part and moves the time to
        /// 23:59:59.
        /// </summary>
        public string SelectedeDate
        {
            set
            {
                selectedeDate = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
            get
            {
                return selectedeDate;
            }
        }
        string warehouseName;
        /// <summary>
        /// Filled from the warehouse lookup in GetData, not from the query string.
        /// </summary>
        public string WarehouseName
        {
            set
            {
                warehouseName = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
            get
            {
                return warehouseName;
            }
        }
        string itemName;
        /// <summary>
        /// Built in GetData as the item code, a comma, then the generated item name.
        /// </summary>
        public string ItemName
        {
            set
            {
                itemName = (value != null) ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged();
            }
            get
            {
                return itemName;
            }
        }
        List<StockLedgerGroupBy> itemHistoryList;
        /// <summary>
        /// The whole list is replaced rather than changed in place. A plain List raises no
        /// collection events, so only this setter's notification refreshes the bound
        /// CollectionView.
        /// </summary>
        public List<StockLedgerGroupBy> ItemHistoryList
        {
            set
            {
                itemHistoryList = value;
                OnPropertyChanged();
            }
            get
            {
                return itemHistoryList;
            }
        }
        ItemSync item;
        public ItemSync Item
        {
            set
            {
                item = value;
                OnPropertyChanged(nameof(Item));
            }
            get
            {
                return item;
            }
        }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
            get
            {
                return isVisibleTabletLabel;
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
            get
            {
                return isVisibleMobileLabel;
            }
        }

        /// <summary>
        /// The same instances are placed in several grids (cold twice in the header grid and once
        /// in each row grid). Changing their widths in OnSizeAllocated therefore resizes every
        /// header and row at once.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition exprate_cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition();

        /// <summary>
        /// InitializeComponent must run first because InitializeBody adds the list to mainLayout,
        /// which comes from XAML. The empty list gives the binding a non-null source before any
        /// data arrives.
        /// </summary>
        public StockLedgerDetailPage()
        {
            InitializeComponent();
            ItemHistoryList = new List<StockLedgerGroupBy>();
            CurrencyDict = new Dictionary<string, Currency>();
            InitializeBody();
            BindingContext = this;
        }

        /// <summary>
        /// If any query value is blank, nothing loads and IsInitialized stays false, so a later
        /// appearance tries again.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (IsInitialized)
                return;
            if (!string.IsNullOrWhiteSpace(ItemId) && !string.IsNullOrWhiteSpace(SelectedsDate) && !string.IsNullOrWhiteSpace(SelectedeDate))
            {
                await GetData();
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Runs on every size allocation. On a phone, cold and exprate_cold collapse to zero and
        /// multi_cold takes their place, so one combined description/date/id column is shown.
        /// Worked example for a row grid (1*, cold, 0.5*): a tablet gives 1:1:0.5, i.e. 40%, 40%,
        /// 20%; a phone gives 1:0:0.5, i.e. about 67% and 33%.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The header grid follows the same split: on a tablet the columns are 1*, 1*, 0, 0.5*
            // (40/40/0/20); on a phone they are 0, 0, 1*, 0.5*.
            if (Variables.isPhone)
            {
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                exprate_cold.Width = 0;
                rowd.Height = GridLength.Auto;
                IsVisibleMobileLabel = true;
                IsVisibleTabletLabel = false;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                exprate_cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleMobileLabel = false;
                IsVisibleTabletLabel = true;
            }
        }

        /// <summary>
        /// Any exception along the way becomes an error dialog. The finally block hides the loading
        /// indicator whether the load succeeded or failed.
        /// </summary>
        async Task GetData()
        {
            try
            {
                await AlertDialog.ShowLoading($"{AppResources.Loading}...");
                Item = await ObjectDataManager.GetItem(Guid.Parse(ItemId));
                // The null-conditionals let a missing item still produce a name string instead of
                // throwing.
                ItemName = $"{Item?.item_code}, {Functions.GenerateItemName(Item?.item_name, Item?.unit, Item?.color, Item?.size)}";
                CurrencyDict = await DataManager.GetCurrencyDictionary();//cache all available currencies.
                // Value throws if the current user has no default warehouse; the catch below
                // reports it.
                Warehouse warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                WarehouseName = warehouse?.name;
                DateTime sDate = DateTime.Parse(SelectedsDate);
                DateTime eDate = DateTime.Parse(SelectedeDate);
                lblsDate.Date = sDate;
                lbleDate.Date = eDate;
                // Extends the end date to the last second of its day so that movements made on
                // that day are included. An end value at 00:00 becomes 23:59:59 of the same day.
                DateTime endDate = new DateTime(eDate.Year, eDate.Month, eDate.Day, 23, 59, 59);
                QueryStockLedgerParameter parameter = new QueryStockLedgerParameter()
                {
                    startDate = sDate,
                    endDate = endDate,
                    warehouseid = Variables.CurrentUser.default_warehouseid
                };
                // The API rows are converted into ItemHistory so each row can carry dec_place.
                var itemHist = (await APIAccess.report.Get_Item_History(Guid.Parse(ItemId), parameter)).ToDerived<item_history, ItemHistory>();
                // On a null result, the previous list (empty on first load) stays bound.
                if (itemHist != null)
                {
                    foreach (var i in itemHist)
                    {
                        // Rows with a blank or unknown currency id keep whatever dec_place they
                        // already had.
                        if (!string.IsNullOrWhiteSpace(i.currid) && CurrencyDict.ContainsKey(i.currid))
                        {
                            i.dec_place = CurrencyDict[i.currid].dec_place;
                        }
                    }
                    // Sorting before grouping keeps rows in transaction_id order within each
                    // group. Groups appear in the order of their first row in that sorted
                    // sequence.
                    IEnumerable<IGrouping<string, ItemHistory>> group_by_itemHistList = from itemHist_ in itemHist
                                                                                        orderby itemHist_.transaction_id
                                                                                        group itemHist_ by itemHist_.transaction_type into g
                                                                                        select g;
                    var groupList = new List<StockLedgerGroupBy>();
                    foreach (var g in group_by_itemHistList)
                    {
                        // Each transaction type becomes one section of the grouped CollectionView.
                        groupList.Add(new StockLedgerGroupBy(g.Key, g));
                    }
                    // Assigned only once, after all groups are built, so the view is notified a
                    // single time.
                    ItemHistoryList = groupList;
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// Builds the column header row. The group header template calls it, so each group gets its
        /// own instance. The visibility bindings name the page as their source because inside a
        /// template the BindingContext is the group, not the page.
        /// </summary>
        StackLayout InitializeHeader()
        {
            #region grid header
            Label lblDescTabletHeader = new Label { Text = $"{AppResources.Description}/{AppResources.Date}", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblDescTabletHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), BindingMode.Default, null, null, null, this));

            Label lblDescMobileHeader = new Label { Text = $"{AppResources.Description}/{AppResources.Date}/{AppResources.Id}", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblDescMobileHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleMobileLabel), BindingMode.Default, null, null, null, this));

            Label lblQtyHeader = new Label { Text = AppResources.Qty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            Label lblIdTabletHeader = new Label { Text = $"{AppResources.Id}", Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            lblIdTabletHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisibleTabletLabel), BindingMode.Default, null, null, null, this));

            #endregion

            #region Design grid
            // The tablet labels sit in the two cold columns and the mobile label in multi_cold, so
            // only one layout shows width at a time.
            Grid gridHeader = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    cold,
                    cold,
                    multi_cold,
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                },
                Children =
                {
                    { lblDescTabletHeader, 0, 0 },
                    { lblIdTabletHeader, 1, 0 },
                    { lblDescMobileHeader, 2, 0 },
                    { lblQtyHeader, 3, 0 }
                }
            };
            #endregion

            Frame headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { gridHeader }
                }
            };
            StackLayout mainHeaderLayout = new StackLayout
            {
                Padding = 5,
                Spacing = 0,
                Children =
                {
                    headerFrame
                }
            };
            return mainHeaderLayout;

        }

        void InitializeBody()
        {
            #region XAML Transfer to C#
            // These templates run only when items are rendered, after this initializer has
            // finished, so the lambdas below can read the collectionView field safely.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.None,
                GroupHeaderTemplate = new DataTemplate(() =>
                {

                    Label lblTransType = new Label
                    {
                        FontSize = 20,
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        Padding = new Thickness(5, 0, 0, 0),
                    };
                    // Resolved against the group object, which is the BindingContext of a group
                    // header.
                    lblTransType.SetBinding(Label.TextProperty, new Binding("trans_type", BindingMode.Default, null, null, null));
                    StackLayout transHeader = new StackLayout()
                    {
                        Padding = new Thickness(0),
                        Spacing = 0,
                        Children =
                        {
                            lblTransType,
                            InitializeHeader(),
                        }
                    };
                    return transHeader;
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    #region Item name
                    HideEmptyLabel lblDescTablet = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblDescTablet.SetBinding(Label.TextProperty, new Binding("description", BindingMode.Default, null, null, null));
                    #endregion

                    #region fromdate-todate
                    Label lblDateTablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    // Formats the row's date with the app-wide date/time format.
                    lblDateTablet.SetBinding(Label.TextProperty, new Binding("date", BindingMode.Default, null, null, Variables.DateTimeFormat));
                    #endregion

                    #region refid
                    HideEmptyLabel lblRefIdMobile = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblRefIdMobile.SetBinding(HideEmptyLabel.TextProperty, new Binding("refid", BindingMode.Default, null, null, null));
                    // A row's BindingContext is its history entry, so the page flag is read
                    // through the CollectionView's inherited BindingContext, which is the page.
                    lblRefIdMobile.SetBinding(HideEmptyLabel.IsControlVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", BindingMode.Default, null, null, null, source: collectionView));

                    Label lblRefIdTablet = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                    lblRefIdTablet.SetBinding(Label.TextProperty, new Binding("refid", BindingMode.Default, null, null, null));
                    lblRefIdTablet.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, null, null, null, source: collectionView));
                    #endregion

                    #region qty 
                    Label lblQty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // Formats quantity with the configured quantity decimal format.
                    lblQty.SetBinding(Label.TextProperty, new Binding("qty", BindingMode.Default, null, null, Options.options.QtDecFormat));
                    #endregion
                    #region Item grid details
                    // The middle column is the shared cold definition, so it shrinks to zero on
                    // phones. The mobile reference id then appears in the first column's stack
                    // instead.
                    Grid gridItemDetails = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),//Left,Up,Right,Down
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                        },
                        Children =
                        {
                            { new StackLayout (){ Children = { lblDescTablet, lblDateTablet, lblRefIdMobile }, Padding = 0, Spacing = 0 }, 0, 0 },
                            { lblRefIdTablet, 1, 0 },
                            { lblQty, 2, 0 }
                        }
                    };
                    BoxView boxView = new BoxView { Style = (Style)App.Current.Resources["SeparatorLine"] };
                    StackLayout resultLayout = new StackLayout
                    {
                        Padding = new Thickness(0),
                        Spacing = 0,
                        Children =
                        {
                            gridItemDetails, boxView
                        }
                    };
                    #endregion
                    return resultLayout;
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // An empty group footer that only adds 15 units of space below each section.
                    StackLayout footer = new StackLayout() { Padding = new Thickness(0, 0, 0, 15), };
                    return footer;
                })
            };
            #endregion
            // The path resolves against the page, which the constructor sets as BindingContext
            // right after this method.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(ItemHistoryList), BindingMode.OneWay, null, null, null));
            mainLayout.Children.Add(collectionView);
        }
    }
}
