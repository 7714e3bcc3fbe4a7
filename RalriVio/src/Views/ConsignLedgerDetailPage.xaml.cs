/*
 * Shows one item's consignment stock ledger for one customer between two dates, grouped by
 * transaction type. Shell navigation fills the four query properties, and OnAppearing then calls
 * GetData once. GetData loads the item, customer, warehouse and currency data, fetches the ledger
 * rows and assigns ItemHistoryList, which the grouped CollectionView built in InitializeBody uses
 * as its source. OnSizeAllocated resizes column definitions that the header and row grids share,
 * switching between a phone layout and a tablet layout.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    [QueryProperty(nameof(SelectedsDate), nameof(SelectedsDate))]
    [QueryProperty(nameof(SelectedeDate), nameof(SelectedeDate))]
    public partial class ConsignLedgerDetailPage : ContentPage
    {
        /// <summary>
        /// Built once in InitializeBody and added to mainLayout; the row templates bind through its
        /// BindingContext, which is this page.
        /// </summary>
        private CollectionView collectionView;
        /// <summary>
        /// Set only after GetData has been awaited, so later appearances (for example, returning
        /// from another page) do not reload or re-show the loading dialog.
        /// </summary>
        bool IsInitialized;
        /// <summary>
        /// Maps a currency id to its Currency, used to copy each row's decimal places; GetData
        /// replaces the empty instance from the constructor.
        /// </summary>
        private Dictionary<string, Currency> CurrencyDict = null;

        /// <summary>
        /// Filled from the ItemId query parameter; GetData parses it as a Guid.
        /// </summary>
        string itemid;
        public string ItemId
        {
            get { return itemid; }
            // A null value is stored as an empty string, so the IsNullOrWhiteSpace checks in
            // OnAppearing treat a missing parameter as not yet set.
            set { itemid = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        string customerid;
        public string CustomerId
        {
            get { return customerid; }
            set { customerid = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        /// <summary>
        /// Start date as text from the query string; GetData parses it with DateTime.Parse.
        /// </summary>
        string selectedsDate;
        public string SelectedsDate
        {
            get { return selectedsDate; }
            set { selectedsDate = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        /// <summary>
        /// End date as text; GetData moves it to the last second of that day before querying.
        /// </summary>
        string selectedeDate;
        public string SelectedeDate
        {
            get { return selectedeDate; }
            set { selectedeDate = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        string warehouseName;
        public string WarehouseName
        {
            get { return warehouseName; }
            set { warehouseName = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        string itemName;
        public string ItemName
        {
            get { return itemName; }
            set { itemName = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        /// <summary>
        /// Shown as the customer reference id and name joined by a comma; left unchanged if the
        /// customer lookup returns null.
        /// </summary>
        string customerName;

        public string CustomerName
        {
            get { return customerName; }
            set { customerName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Bound to the CollectionView's ItemsSource; each element is one group whose key is a
        /// transaction type.
        /// </summary>
        List<StockLedgerGroupBy> itemHistoryList;
        public List<StockLedgerGroupBy> ItemHistoryList
        {
            get { return itemHistoryList; }
            set { itemHistoryList = value; OnPropertyChanged(); }
        }

        ItemSync item;
        public ItemSync Item
        {
            get { return item; }
            set { item = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Paired with IsVisibleMobileLabel; OnSizeAllocated always sets the two to opposite
        /// values, so only one set of labels shows.
        /// </summary>
        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set { isVisibleTabletLabel = value; OnPropertyChanged(); }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set { isVisibleMobileLabel = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// These instances are shared by the header grid in every group and the grid in every row,
        /// so setting a Width in OnSizeAllocated resizes the matching column in all of them at
        /// once.
        /// </summary>
        ColumnDefinition
            cold = new ColumnDefinition(),
            multi_cold = new ColumnDefinition(),
            exprate_cold = new ColumnDefinition();

        RowDefinition
            rowd = new RowDefinition();

        public ConsignLedgerDetailPage()
        {
            InitializeComponent();

            // Starts with an empty list so the ItemsSource binding has a non-null list before any
            // data loads.
            ItemHistoryList = new List<StockLedgerGroupBy>();
            CurrencyDict = new Dictionary<string, Currency>();

            // Runs before BindingContext is assigned; the bindings set up inside it resolve once
            // the page becomes its own BindingContext on the next line.
            InitializeBody();

            this.BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Guards against running GetData again on a later appearance.
            if (IsInitialized)
            {
                return;
            }

            // All four navigation values must be present; if any is missing, nothing loads and
            // IsInitialized stays false, so a later appearance tries again.
            if (!string.IsNullOrWhiteSpace(ItemId) &&
                !string.IsNullOrWhiteSpace(CustomerId) &&
                !string.IsNullOrWhiteSpace(SelectedsDate) &&
                !string.IsNullOrWhiteSpace(SelectedeDate))
            {
                await GetData();
                // GetData catches its own exceptions, so this is reached even after a failed load
                // and no retry happens.
                IsInitialized = true;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // On a phone, both cold columns collapse to zero width and multi_cold takes the space,
            // so the combined Description/Date/Id header and the refid under the date show instead
            // of a separate Id column. On a tablet the widths are swapped.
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

        private async Task GetData()
        {
            try
            {
                // The loading dialog is hidden in the finally block, whether the load succeeds or
                // fails.
                await Controls.AlertDialog.ShowLoading(AppResources.Loading + "...");

                // Guid.Parse throws on a malformed id; the catch below shows that message.
                Item = await ObjectDataManager.GetItem(Guid.Parse(ItemId));
                // Uses null-conditional access, so if the item is not found the text becomes ", "
                // followed by whatever GenerateItemName returns for null parts.
                ItemName = Item?.item_code + ", " + Functions.GenerateItemName(Item?.item_name, Item?.unit, Item?.color, Item?.size);

                SaleCustomerSync customer = await ObjectDataManager.GetSaleCustomer(Guid.Parse(CustomerId));
                if (customer != null)
                {
                    CustomerName = customer.customer_ref_id + ", " + customer.name;
                }

                CurrencyDict = await DataManager.GetCurrencyDictionary();

                // The warehouse shown comes from the current user's default warehouse, not from
                // the ledger query; reading .Value requires that id to be set.
                Warehouse warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);

                WarehouseName = warehouse?.name;

                DateTime sDate = DateTime.Parse(SelectedsDate);
                DateTime eDate = DateTime.Parse(SelectedeDate);

                // The date labels show the dates as parsed, before the end date is moved to the
                // end of its day.
                lblsDate.Date = sDate;
                lbleDate.Date = eDate;

                // Moves the end date to 23:59:59 of the same day, so rows from any time on the end
                // day are included. For example, an end date parsed as midnight becomes 23:59:59
                // of that day.
                eDate = new DateTime(eDate.Year, eDate.Month, eDate.Day, 23, 59, 59);

                // Ledger rows are filtered by item, customer, date range and the current user's
                // branch.
                IEnumerable<Model.report.item_history> data = await APIAccess.stock_ledger.GetSaleConsignLedgerDetailByCustomer(Guid.Parse(ItemId), Guid.Parse(CustomerId), sDate, eDate, Variables.CurrentUser.branchid);

                List<ItemHistory> temp = data.ToDerived<Model.report.item_history, ItemHistory>();

                // If the conversion yields null, ItemHistoryList keeps its previous value.
                if (temp != null)
                {
                    foreach (ItemHistory history in temp)
                    {
                        // A row keeps its own dec_place when its currid is blank or not in the
                        // dictionary.
                        if (!string.IsNullOrWhiteSpace(history.currid) && CurrencyDict.ContainsKey(history.currid))
                        {
                            history.dec_place = CurrencyDict[history.currid].dec_place;
                        }
                    }

                    // Rows are sorted by transaction_id before grouping. LINQ grouping keeps the
                    // order in which each key first appears and the element order within each
                    // group, so groups and rows follow ascending transaction_id. For example, ids
                    // 1 (sale), 2 (return), 3 (sale) give a sale group [1, 3] followed by a return
                    // group [2].
                    var grouped = from bal in temp.OrderBy(d => d.transaction_id)
                                  group bal by bal.transaction_type into g
                                  select new { key = g.Key, values = g };

                    List<StockLedgerGroupBy> grp = new List<StockLedgerGroupBy>();

                    foreach (var value in grouped)
                    {
                        grp.Add(new StockLedgerGroupBy(value.key, value.values));
                    }

                    // Assigning a new list raises PropertyChanged, which makes the bound
                    // CollectionView pick up the new groups.
                    ItemHistoryList = grp;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above, including parse errors and lookup errors, only
                // shows its message; data already assigned stays.
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                await Controls.AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// Called from the group header template, so every group gets its own column header row
        /// beneath its transaction type title.
        /// </summary>
        private StackLayout InitializeHeader()
        {
            Label desc_label = new Label
            {
                Text = AppResources.Description + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // Bound with this page as the source, not the group, because the header sits inside a
            // group's binding context.
            desc_label.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label descmob_label = new Label
            {
                Text = AppResources.Description + "/" + AppResources.Date + "/" + AppResources.Id,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            descmob_label.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

            Label id_label = new Label
            {
                Text = AppResources.Id,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            id_label.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

            Label qty_label = new Label
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // Columns 0 and 1 use the shared cold definition and column 2 uses multi_cold, so on a
            // phone only the combined label in column 2 has width. On a tablet, the separate
            // description and id labels in columns 0 and 1 have width. Qty always keeps a
            // half-star column.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    }
                },
                ColumnDefinitions =
                {
                    cold,
                    cold,
                    multi_cold,
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.5, GridUnitType.Star)
                    }
                }
            };

            grid.Children.Add(desc_label, 0, 0);
            grid.Children.Add(id_label, 1, 0);
            grid.Children.Add(descmob_label, 2, 0);
            grid.Children.Add(qty_label, 3, 0);

            return new StackLayout
            {
                Padding = 5,
                Spacing = 0,
                Children =
                {
                    new Frame
                    {
                        Style = (Style)Application.Current.Resources["HFrame"],
                        Content = new StackLayout
                        {
                            Children =
                            {
                                grid
                            }
                        }
                    },
                }
            };
        }

        private void InitializeBody()
        {
            // Group header, rows and group footer are each built in code by template factories, so
            // every group and row gets new views.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.None,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    Label trans_type_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 20,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Padding = new Thickness(5, 0, 0, 0)
                    };
                    // Binds to the trans_type of the group object, which is one StockLedgerGroupBy
                    // from ItemHistoryList.
                    trans_type_label.SetBinding(Label.TextProperty, "trans_type");

                    return new StackLayout
                    {
                        Spacing = 0,
                        Padding = 0,
                        Children =
                        {
                            trans_type_label,
                            InitializeHeader()
                        }
                    };
                }),

                ItemTemplate = new DataTemplate(() =>
                {
                    HideEmptyLabel desc_label = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    desc_label.SetBinding(Label.TextProperty, "description");

                    Label date_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    // Formats the row date with the app-wide date-time format.
                    date_label.SetBinding(Label.TextProperty, "date", stringFormat: Variables.DateTimeFormat);

                    Label refid_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    refid_label.SetBinding(Label.TextProperty, "refid");
                    // Rows have their own binding context, so page-level visibility is reached
                    // through the CollectionView's BindingContext, which is this page.
                    refid_label.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    HideEmptyLabel refidmob_label = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    refidmob_label.SetBinding(Label.TextProperty, "refid");
                    // The phone-only copy of refid sits in the first column's stack under the
                    // date; its visibility is bound to the page's IsVisibleMobileLabel.
                    refidmob_label.SetBinding(HideEmptyLabel.IsControlVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    Label qty_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // Quantity uses the configured quantity decimal format, not the currency
                    // dec_place set in GetData.
                    qty_label.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);

                    // Column widths match the header grid: a one-star description column, the
                    // shared cold column for refid, and a half-star qty column, so values line up
                    // under their headers.
                    Grid grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition{Height=GridLength.Auto},
                        },

                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                            cold,
                            new ColumnDefinition{ Width = new GridLength(0.5, GridUnitType.Star)},
                        },

                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    // Description, date and the mobile refid stack vertically in the first column.
                    grid.Children.Add(new StackLayout
                    {
                        Children = { desc_label, date_label, refidmob_label },
                        Padding = 0,
                        Spacing = 0
                    }, 0, 0);
                    grid.Children.Add(refid_label, 1, 0);
                    grid.Children.Add(qty_label, 2, 0);

                    return new StackLayout
                    {
                        Spacing = 0,
                        Padding = 0,

                        Children =
                        {
                            grid,
                            new BoxView{Style=(Style)Application.Current.Resources["SeparatorLine"]}
                        }
                    };
                }),

                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // An empty footer whose bottom padding adds 15 units of space between groups.
                    return new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 15),
                    };
                })
            };
            // Binds by path to this page's ItemHistoryList; the CollectionView takes the page's
            // BindingContext once it is set in the constructor.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "ItemHistoryList");

            mainLayout.Children.Add(collectionView);
        }
    }
}
