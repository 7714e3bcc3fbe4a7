/*
 * Shows one supplier's data in a mode picked by the Type query value: credit purchase vouchers or
 * returns grouped by currency, purchase orders, a ledger over a date range in one currency, or
 * items with remaining stock. Shell fills the query properties, OnAppearing runs LoadItemsCommand,
 * and ExecuteLoadItemsCommand guards GetData. GetData checks the server connection, builds the
 * header and CollectionView for the mode on the first load only, fetches the records and fills the
 * bound collections. OnSizeAllocated sets the shared column widths and visibility flags for a
 * phone or tablet layout. Row selections open voucher or cash payment popups, or navigate to
 * PurchasePaymentEntryPage.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using static Model.report;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(SupplierId), nameof(SupplierId))]
    [QueryProperty(nameof(CurrencyId), nameof(CurrencyId))]
    [QueryProperty(nameof(SelectedsDate), nameof(SelectedsDate))]
    [QueryProperty(nameof(SelectedeDate), nameof(SelectedeDate))]
    [QueryProperty(nameof(Type), nameof(Type))]
    public partial class SupplierDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the CollectionView built for the current mode. It stays null until GetData builds
        /// the body. GetData tests for null so that a refresh reuses the existing list instead of
        /// adding a second RefreshView to bodyLayout.
        /// </summary>
        private CollectionView collectionView;

        #region props
        /// <summary>
        /// Bound to every RefreshView this page builds and also run from OnAppearing, so
        /// pull-to-refresh and each appearance of the page both go through ExecuteLoadItemsCommand.
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        private string supplierid;
        public string SupplierId
        {
            get { return supplierid; }
            set
            {
                // Shell passes query values escaped, so the setter unescapes them, and a null
                // value is stored as an empty string. GetData parses this value with Guid.Parse,
                // so text that is not a Guid throws and ends up in the error dialog.
                supplierid = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(SupplierId));
            }
        }

        private string currencyId;
        public string CurrencyId
        {
            get { return currencyId; }
            set
            {
                // The ledger branch passes this to the server as the ledger currency. Each ledger
                // row also reads it to choose the decimal format for debit and credit.
                currencyId = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(CurrencyId));
            }
        }

        private string selectedeDate;
        public string SelectedeDate
        {
            get { return selectedeDate; }
            set
            {
                // End of the ledger date range. GetData parses it with DateTime.Parse and moves it
                // to 23:59:59 of the same day.
                selectedeDate = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(SelectedeDate));
            }
        }

        private string selectedsDate;
        public string SelectedsDate
        {
            get { return selectedsDate; }
            set
            {
                // Start of the ledger date range, parsed with DateTime.Parse in GetData. Unlike
                // the end date, it keeps the time it was parsed with.
                selectedsDate = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(SelectedsDate));
            }
        }

        private string type;
        public string Type
        {
            get { return type; }
            set
            {
                // Chooses the mode: GetData switches on "p", "r", "o", "l" and "do", and
                // OnSizeAllocated reads it to size the columns. Any other value fills no list, but
                // the supplier name is still loaded.
                type = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(Type));
            }
        }

        private string supplierName;
        public string SupplierName
        {
            get { return supplierName; }
            set
            {
                // Filled from the supplier record at the end of GetData. slCustomer is made
                // visible only when that record is found.
                supplierName = value;
                OnPropertyChanged(nameof(SupplierName));
            }
        }

        private string currencyName;
        public string CurrencyName
        {
            get { return currencyName; }
            set
            {
                // Filled only in ledger mode, from the currency looked up by CurrencyId.
                currencyName = value;
                OnPropertyChanged(nameof(CurrencyName));
            }
        }

        private double listHeight;
        public double ListHeight
        {
            get { return listHeight; }
            set
            {
                listHeight = value;
                OnPropertyChanged(nameof(ListHeight));
            }
        }

        private decimal count = 0;
        public decimal Count
        {
            get { return count; }
            set
            {
                // AssignData sets this to the number of vouchers in the flat list before grouping,
                // so it counts vouchers, not currency groups.
                count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        /// <summary>
        /// Flat list of vouchers for the voucher, return and order modes. GetData clears it and
        /// refills it from the server. AssignData then sets display fields on each voucher and
        /// groups the list into PurchaseVoucherList.
        /// </summary>
        private List<PurchaseVoucher> AllPurchaseVoucherList = new List<PurchaseVoucher>();
        /// <summary>
        /// Grouped items source of the voucher CollectionView. It holds one group per currency,
        /// each with that currency's vouchers and their summed totals, ordered by the currency
        /// sorting value.
        /// </summary>
        public ObservableRangeCollection<PurchaseVoucherGroupByCurrency> PurchaseVoucherList { get; set; }
        /// <summary>
        /// Items source of the ledger CollectionView. It is cleared on each ledger load and
        /// refilled in sortno order.
        /// </summary>
        public ObservableRangeCollection<ledger> LedgerList { get; set; }

        private bool isRefreshing = false;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                // Bound one way to each RefreshView's IsRefreshing, so only the page decides when
                // the spinner shows. ExecuteLoadItemsCommand also uses it to ignore a load that
                // starts while another is still running.
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Every remaining-stock row fetched for the supplier, with item names filled in.
        /// FilterDeliverOrderData picks the rows to display from it.
        /// </summary>
        public ObservableRangeCollection<ItemBalanceRemaining> AllDeliveryItemBalanceList { get; set; }
        /// <summary>
        /// Items source of the remaining-stock CollectionView, holding only the rows whose balance
        /// is above zero.
        /// </summary>
        public ObservableRangeCollection<ItemBalanceRemaining> DeliveryItemBalanceList { get; set; }

        bool isNotFirstTime = false;
        public bool IsNotFirstTime
        {
            get { return isNotFirstTime; }
            set
            {
                isNotFirstTime = value;
                OnPropertyChanged(nameof(IsNotFirstTime));
            }
        }

        /// <summary>
        /// The same definition objects are placed in the header grid and in every row and footer
        /// grid that a template creates. When OnSizeAllocated changes a Width or Height here, every
        /// grid holding that object changes with it, so header columns stay lined up with the rows.
        /// </summary>
        RowDefinition rowd = new RowDefinition();
        /// <summary>
        /// The voucher and order branches of GetData set sup_cold to zero width and clear
        /// IsVisibleCustomerLabel, so the supplier column is hidden in those modes. OnSizeAllocated
        /// never changes sup_cold.
        /// </summary>
        ColumnDefinition nocold = new ColumnDefinition(), sup_cold = new ColumnDefinition(), amt_cold = new ColumnDefinition(), bal_cold = new ColumnDefinition(),
            ld_multicold_tablet = new ColumnDefinition(), ld_multicold_mobile = new ColumnDefinition(), cold = new ColumnDefinition();

        /// <summary>
        /// GetData sets this true in the voucher, return and order modes and false in the ledger
        /// and remaining-stock modes.
        /// </summary>
        private bool showQuestionMark = false;
        public bool ShowQuestionMark
        {
            get { return showQuestionMark; }
            set
            {
                showQuestionMark = value;
                OnPropertyChanged(nameof(ShowQuestionMark));
            }
        }

        /// <summary>
        /// Template bindings read these flags through paths such as
        /// "BindingContext.IsVisibleTabletLabel" with the CollectionView as source. A row's own
        /// BindingContext is its data item, so the binding goes through the CollectionView, which
        /// inherits the page as its BindingContext. OnSizeAllocated sets the flags for phone or
        /// tablet.
        /// </summary>
        bool isVisibleTabletLabel = false;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel = false;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        /// <summary>
        /// Controls the supplier header and row labels. The voucher and order branches of GetData
        /// set it to false.
        /// </summary>
        bool isVisibleCustomerLabel = false;
        public bool IsVisibleCustomerLabel
        {
            get { return isVisibleCustomerLabel; }
            set
            {
                isVisibleCustomerLabel = value;
                OnPropertyChanged(nameof(IsVisibleCustomerLabel));
            }
        }

        bool isVisibleAmtLabel = false;
        public bool IsVisibleAmtLabel
        {
            get { return isVisibleAmtLabel; }
            set
            {
                isVisibleAmtLabel = value;
                OnPropertyChanged(nameof(IsVisibleAmtLabel));
            }
        }

        bool isVisibleBalanceLabel = false;
        public bool IsVisibleBalanceLabel
        {
            get { return isVisibleBalanceLabel; }
            set
            {
                isVisibleBalanceLabel = value;
                OnPropertyChanged(nameof(IsVisibleBalanceLabel));
            }
        }

        /// <summary>
        /// Guards against repeated row taps: while a tap is being handled, further selections
        /// return at once. Every exit path of the two handlers sets its flag back to false so later
        /// taps work.
        /// </summary>
        bool IsTappedListRow = false, IsTappedLedgerListRow = false;
        /// <summary>
        /// The cash payment currently shown. LedgerCollectionView_SelectionChanged sets it before
        /// calling OpenCashPaymentPopup, which reads its currid while building the popup and binds
        /// its labels to its fields.
        /// </summary>
        private PurchaseVoucherCashReceive purchaseVoucherCashReceive;
        public PurchaseVoucherCashReceive PurchaseVoucherCashReceive
        {
            get { return purchaseVoucherCashReceive; }
            set
            {
                purchaseVoucherCashReceive = value;
                OnPropertyChanged(nameof(PurchaseVoucherCashReceive));
            }
        }

        private List<ItemSync> itemList;
        public List<ItemSync> ItemList
        {
            get { return itemList; }
            set
            {
                itemList = value;
                OnPropertyChanged(nameof(ItemList));
            }
        }
        private List<Promotion> promotionList;
        public List<Promotion> PromtoionList
        {
            get { return promotionList; }
            set
            {
                promotionList = value;
                OnPropertyChanged(nameof(PromtoionList));
            }
        }
        #endregion

        /// <summary>
        /// Creates every collection before BindingContext is set to the page. The collections are
        /// created once and afterwards only cleared and refilled, never replaced, so the bound
        /// lists follow their change notifications. No data is loaded here; loading waits for
        /// OnAppearing.
        /// </summary>
        public SupplierDashboardDetailPage()
        {
            InitializeComponent();
            AllPurchaseVoucherList = new List<PurchaseVoucher>();
            ItemList = new List<ItemSync>();
            PromtoionList = new List<Promotion>();
            PurchaseVoucherList = new ObservableRangeCollection<PurchaseVoucherGroupByCurrency>();
            LedgerList = new ObservableRangeCollection<ledger>();
            AllDeliveryItemBalanceList = new ObservableRangeCollection<ItemBalanceRemaining>();
            DeliveryItemBalanceList = new ObservableRangeCollection<ItemBalanceRemaining>();
            // Wraps the async load in a Command so it can be bound and executed. Execute does not
            // await it, so ExecuteLoadItemsCommand must handle its own exceptions.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // Replaces the Shell back button action: tapping back calls
            // Functions.RemovePageFromNavigationStack with this page's type.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                Command = new Command(() =>
                {
                    Functions.RemovePageFromNavigationStack(typeof(SupplierDashboardDetailPage));
                })
            });
            // The page is its own binding source. Bare paths used in the body, such as
            // "PurchaseVoucherList", "LoadItemsCommand" and "IsRefreshing", resolve against it.
            BindingContext = this;
        }

        /// <summary>
        /// Runs one load at a time: it returns at once while IsRefreshing is true. The finally
        /// block clears IsRefreshing even when GetData throws, so the spinner is turned off after
        /// every load. GetData shows its own errors.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsRefreshing)
                return;

            IsRefreshing = true;

            try
            {
                await GetData();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Loads the active mode in several steps. It checks the server connection and stops with
        /// an alert if that fails, then sets header visibility from Type. Next it runs the branch
        /// for Type, which builds its header and body on the first call only and fills its
        /// collection. Finally it looks up the supplier name and, in ledger mode only, the currency
        /// name. An early return inside a branch also skips those two lookups.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                    return;

                if (Type != null)
                {
                    // Both are set from Type on every load: the date range row shows only in
                    // ledger mode, and the footer is hidden in the ledger and remaining-stock
                    // modes.
                    slDate.IsVisible = Type == "l";
                    ShowQuestionMark = Type == "p" || Type == "r" || Type == "o";
                    if (Type == "l" || Type == "do")
                        footerLayout.IsVisible = false;

                    switch (Type)
                    {
                        // Credit vouchers and returns share one server call. For Type "p" the
                        // branch keeps voucher types "p" and "b"; for Type "r" it keeps type "r".
                        // It also sets the matching title. Example: a fetched list with types p, b
                        // and r shows two rows under Type "p" and one under Type "r".
                        case "p":
                        case "r":

                            if (SupplierId == null)
                                return;

                            // Built once: after the first load collectionView is set, so later
                            // refreshes only refill AllPurchaseVoucherList and regroup it.
                            if (collectionView == null)
                                InitializeVoucherBody();

                            AllPurchaseVoucherList.Clear();

                            // With the ?. operator, a null server result stays null. The branch
                            // then shows an empty list instead of failing.
                            var voucherdG = (await purchase_voucher.GetCreditVouchersOfSupplier(Guid.Parse(SupplierId), Variables.CurrentUser.branchid))?.ToDerived<Model.purchase_voucher, PurchaseVoucher>();
                            if (voucherdG != null)
                            {
                                if (Type == "p")
                                {
                                    Title = AppResources.CreditPurchaseVoucher;
                                    AllPurchaseVoucherList.AddRange(voucherdG.Where(d => d.invtype == "p" || d.invtype == "b"));
                                }

                                if (Type == "r")
                                {
                                    Title = AppResources.CreditPurchaseReturn;
                                    AllPurchaseVoucherList.AddRange(voucherdG.Where(d => d.invtype == "r"));
                                }
                            }

                            sup_cold.Width = 0;
                            IsVisibleCustomerLabel = false;
                            // Regroups the freshly filled flat list into PurchaseVoucherList and
                            // updates Count.
                            AssignData();

                            break;

                        // Purchase orders come from a separate server call. All of them are kept
                        // without filtering by voucher type, then grouped by currency like the
                        // credit vouchers.
                        case "o":

                            if (SupplierId == null)
                                return;

                            Title = AppResources.PurchaseOrder;

                            if (collectionView == null)
                                InitializeVoucherBody();

                            AllPurchaseVoucherList.Clear();

                            var voucherdO = (await purchase_voucher.GetOrderVouchersOfSupplier(Guid.Parse(SupplierId), Variables.CurrentUser.branchid))?.ToDerived<Model.purchase_voucher, PurchaseVoucher>();
                            if (voucherdO != null)
                                AllPurchaseVoucherList.AddRange(voucherdO);

                            sup_cold.Width = 0;
                            IsVisibleCustomerLabel = false;
                            AssignData();

                            break;

                        // Ledger mode places its own header in headerLayout and builds a flat list
                        // body. LedgerList is cleared before the date check, so a missing start or
                        // end date leaves the list empty.
                        case "l":

                            if (SupplierId == null)
                                return;

                            Title = AppResources.SupplierLedger;

                            if (collectionView == null)
                            {
                                InitializeLedgerHeader();
                                InitializeLedgerBody();
                            }

                            LedgerList.Clear();

                            if (SelectedsDate == null || SelectedeDate == null)
                                return;

                            // DateTime.Parse uses the current culture and throws on text it cannot
                            // read. That exception goes to the error dialog in the catch below.
                            var sd1 = DateTime.Parse(SelectedsDate);
                            var ed1 = DateTime.Parse(SelectedeDate);
                            lblsdate.Text = string.Format(Variables.DateFormat, sd1);
                            lbledate.Text = string.Format(Variables.DateFormat, ed1);
                            // Moves the end to the last second of its day so that records made
                            // later on that day are included. An end date parsed as midnight
                            // becomes 23:59:59 of the same day; the start keeps its parsed time.
                            ed1 = new DateTime(ed1.Year, ed1.Month, ed1.Day, 23, 59, 59);

                            // CurrencyId falls back to Variables.DefaultCurrencyId only when it is
                            // null, which is the case when the query never set it.
                            var data = await report.Get_Supplier_Ledger(Guid.Parse(SupplierId), sd1, ed1, CurrencyId ?? Variables.DefaultCurrencyId, Variables.CurrentUser.branchid);
                            // Replaces a null refid with an empty string on each row before
                            // display, because the ledger row template binds two labels to refid.
                            foreach (var l in data)
                                l.refid = l.refid ?? "";
                            // Rows are shown in sortno order as returned for the range; they are
                            // not re-sorted by date here.
                            LedgerList.AddRange(data.OrderBy(l => l.sortno), System.Collections.Specialized.NotifyCollectionChangedAction.Add);

                            break;

                        // Remaining-stock mode: the server supplies item ids and balances. The
                        // item and subgroup dictionaries from DataManager supply the display name,
                        // code and subgroup name.
                        case "do":

                            if (SupplierId == null)
                                return;

                            Title = AppResources.StockRemaining;
                            // The navigation bar shadow is turned off in this mode only.
                            Shell.SetNavBarHasShadow(this, false);

                            if (collectionView == null)
                            {
                                InitializeDeliveryOrderHeader();
                                InitializeDeliveryOrderBody();
                            }

                            AllDeliveryItemBalanceList.Clear();

                            var deliveryItemBalances = (await item.GetRemainingStockSupplier(Guid.Parse(SupplierId)))?.ToDerived<Model.item_balance_remaining, ItemBalanceRemaining>();

                            if (deliveryItemBalances != null)
                            {
                                Dictionary<Guid, ItemSync> item_dict = await DataManager.GetItemDictionary();
                                Dictionary<Guid, ItemSubGroup> item_sgclsdict = await DataManager.GetItemSubGroupDictionary();

                                foreach (ItemBalanceRemaining obj in deliveryItemBalances)
                                {
                                    Guid itemID = obj.itemid;
                                    // A balance row whose item is missing from the local
                                    // dictionary keeps its fields as the server sent them. The
                                    // subgroup name is set only when the item has a subgroup id
                                    // found in the subgroup dictionary; a null subgroup entry
                                    // gives an empty name.
                                    if (item_dict.ContainsKey(itemID))
                                    {
                                        var data1 = item_dict[itemID];
                                        if (data1 != null)
                                        {
                                            // Functions.GenerateItemName builds the displayed name
                                            // from the item's name, unit, color and size.
                                            obj.item_d_name = Functions.GenerateItemName(data1.item_name, data1.unit, data1.color, data1.size);
                                            obj.item_code = data1.item_code;

                                            if (data1.subgroupid.HasValue)
                                                if (item_sgclsdict.ContainsKey((Guid)data1.subgroupid))
                                                    obj.subgroupname = item_sgclsdict[(Guid)data1.subgroupid]?.subgroupname ?? "";
                                        }
                                    }
                                }

                                // The full enriched list is kept here. FilterDeliverOrderData then
                                // selects the rows to display from it.
                                AllDeliveryItemBalanceList.AddRange(deliveryItemBalances, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                                FilterDeliverOrderData();
                            }

                            break;
                    }
                }

                // Runs after any branch that did not return early. The supplier header appears
                // only when the server finds the record.
                if (SupplierId != null)
                {
                    var supplier = (await purchase_supplier.GetAsync(Guid.Parse(SupplierId)))?.ToDerived<Model.purchase_supplier, PurchaseSupplier>();
                    if (supplier != null)
                    {
                        SupplierName = supplier.name;
                        slCustomer.IsVisible = true;
                    }
                }

                // In modes other than ledger, or when CurrencyId is null, the currency row is
                // hidden. In ledger mode, a currency that is not found leaves the row's visibility
                // as it was.
                if (CurrencyId != null && Type == "l")
                {
                    var curr = (await currency.GetByNaturalIDAsync(CurrencyId))?.ToDerived<Model.currency, Currency>();
                    if (curr != null)
                    {
                        CurrencyName = curr.curr_name;
                        slCurrency.IsVisible = true;
                    }
                }
                else
                    slCurrency.IsVisible = false;
            }
            catch (Exception ex)
            {
                // Errors from any branch, including Guid or date parse failures, appear here as a
                // dialog. ExecuteLoadItemsCommand's finally block still clears IsRefreshing
                // afterwards.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        #region Voucher
        /// <summary>
        /// Builds the header for one currency group. It is called through GroupHeaderTemplate, so
        /// each group gets its own header with that group as BindingContext. The first label binds
        /// to the group's currid, so its text is the Voucher caption followed by the currency id in
        /// parentheses. The other labels bind their visibility through the CollectionView to the
        /// page's flags.
        /// </summary>
        private StackLayout InitializeVoucherHeader()
        {
            var Documentlbl = new Label
            {
                Text = AppResources.Voucher,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            Documentlbl.SetBinding(Label.TextProperty, "currid", stringFormat: AppResources.Voucher + "({0})");
            var supplierLbl = new Label
            {
                Text = AppResources.Supplier,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // The source is the collectionView field as it stands when the header is created. That
            // happens when the list realizes its groups, after InitializeVoucherBody has assigned
            // the field.
            supplierLbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleCustomerLabel", source: collectionView));
            var amtLbl = new Label
            {
                Text = AppResources.Amount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            amtLbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleAmtLabel", source: collectionView));
            var paymentLbl = new Label
            {
                Text = AppResources.Payment,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            paymentLbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
            var balanceLbl = new Label
            {
                Text = AppResources.Balance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            balanceLbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleBalanceLabel", source: collectionView));
            // Uses the shared columns in the order nocold, sup_cold, amt_cold, cold, bal_cold, the
            // same order as the row and footer grids, so each caption sits above its values. The
            // payment caption goes in cold.
            var headerd = new Grid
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
                        nocold,
                        sup_cold,
                        amt_cold,
                        cold,
                        bal_cold
                    }
            };
            headerd.Children.Add(Documentlbl, 0, 0);
            headerd.Children.Add(supplierLbl, 1, 0);
            headerd.Children.Add(amtLbl, 2, 0);
            headerd.Children.Add(paymentLbl, 3, 0);
            headerd.Children.Add(balanceLbl, 4, 0);

            var header = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerd } } };

            return new StackLayout { Padding = 0, Spacing = 0, Children = { header } };
        }

        /// <summary>
        /// Builds the grouped voucher list: a header per currency group, one row per voucher and a
        /// footer with the group's summed totals. The list is wrapped in a RefreshView that runs
        /// LoadItemsCommand and added to bodyLayout. Selecting a row opens the voucher detail
        /// popup.
        /// </summary>
        private void InitializeVoucherBody()
        {
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return InitializeVoucherHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    // The left column stacks the voucher number over its date in a nested two-row
                    // grid.
                    var voucherNo_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        VerticalTextAlignment = TextAlignment.Start
                    };

                    voucherNo_lbl.SetBinding(Label.TextProperty, "voucher_no");

                    var date_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        VerticalTextAlignment = TextAlignment.Start
                    };

                    date_lbl.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);

                    var supplier_name_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    supplier_name_lbl.SetBinding(Label.TextProperty, "supplier_name");
                    supplier_name_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleCustomerLabel", source: collectionView));

                    var total_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    total_lbl.SetBinding(Label.TextProperty, "f_total");
                    total_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleAmtLabel", source: collectionView));

                    var payment_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    payment_lbl.SetBinding(Label.TextProperty, "f_total_payment");
                    payment_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var balance_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    balance_lbl.SetBinding(Label.TextProperty, "f_total_balance");
                    balance_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleBalanceLabel", source: collectionView));

                    var multiline_grid = new Grid
                    {
                        RowSpacing = 0,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                        },
                    };
                    multiline_grid.Children.Add(voucherNo_lbl, 0, 0);
                    multiline_grid.Children.Add(date_lbl, 0, 1);

                    Grid grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                        },
                        ColumnDefinitions =
                        {
                            nocold,
                            sup_cold,
                            amt_cold,
                            cold,
                            bal_cold
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // Each row's background comes from the voucher's color property.
                    grid.SetBinding(BackgroundColorProperty, "color");
                    grid.Children.Add(multiline_grid, 0, 0);
                    grid.Children.Add(supplier_name_lbl, 1, 0);
                    grid.Children.Add(total_lbl, 2, 0);
                    grid.Children.Add(payment_lbl, 3, 0);
                    grid.Children.Add(balance_lbl, 4, 0);

                    var stack = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                            grid,
                            new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] }
                        }
                    };

                    return stack;
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    var total_line_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };

                    total_line_lbl.SetBinding(Label.TextProperty, "f_total_total");
                    total_line_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleAmtLabel", source: collectionView));

                    var total_line_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    var total_payment_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    total_payment_lbl.SetBinding(Label.TextProperty, "f_total_total_payment");
                    total_payment_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var total_payment_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    var total_balance_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    total_balance_lbl.SetBinding(Label.TextProperty, "f_total_total_balance");
                    total_balance_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleBalanceLabel", source: collectionView));

                    var total_balance_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    var footer_grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            nocold,
                            sup_cold,
                            amt_cold,
                            cold,
                            bal_cold
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // In columns 2 to 4 the line goes in the top row and the total below it;
                    // columns 0 and 1 stay empty.
                    footer_grid.Children.Add(total_line_line, 2, 0);
                    footer_grid.Children.Add(total_line_lbl, 2, 1);
                    footer_grid.Children.Add(total_payment_line, 3, 0);
                    footer_grid.Children.Add(total_payment_lbl, 3, 1);
                    footer_grid.Children.Add(total_balance_line, 4, 0);
                    footer_grid.Children.Add(total_balance_lbl, 4, 1);

                    return new StackLayout
                    {
                        Children = { footer_grid },
                        Padding = new Thickness(0, 0, 0, 10)
                    };
                })
            };
            // The ItemsSource binding resolves against the page through the inherited
            // BindingContext.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "PurchaseVoucherList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            var rv = new RefreshView
            {
                Content = collectionView
            };
            rv.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // OneWay, so the RefreshView does not write back to the page; only
            // ExecuteLoadItemsCommand turns IsRefreshing on and off.
            rv.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            bodyLayout.Children.Add(rv);
        }

        /// <summary>
        /// Shows one purchase voucher read-only in a popup. It reads the voucher by id, then its
        /// supplier, warehouse and currency, marks it as server data, converts its detail lines
        /// with PurchaseManager and recalculates its total before building
        /// PurchaseVoucherDetailView. Both the voucher list and the ledger call it. IsTappedListRow
        /// blocks a second call while one is running and is reset on every return path.
        /// </summary>
        private async Task ShowVoucherDetailPopup(Guid voucherid)
        {
            try
            {
                if (IsTappedListRow)
                    return;

                IsTappedListRow = true;

                var vouobj = (await purchase_voucher.Get(voucherid))?.ToDerived<Model.purchase_voucher, PurchaseVoucher>();

                if (vouobj == null)
                {
                    IsTappedListRow = false;
                    return;
                }

                // The supplier and currency are looked up only when their ids are present; the
                // warehouse lookup always runs.
                if (vouobj.supplierid != null)
                    vouobj.purchase_supplier = (await purchase_supplier.GetAsync((Guid)vouobj.supplierid))?.ToDerived<Model.purchase_supplier, PurchaseSupplier>();

                vouobj.warehouse = (await warehouse.GetAsync(vouobj.warehouseid))?.ToDerived<Model.warehouse, Warehouse>();

                if (vouobj.currid != null)
                    vouobj.currency = (await currency.GetByNaturalIDAsync(vouobj.currid))?.ToDerived<Model.currency, Currency>();

                vouobj.is_serverdata = true;
                // The total is recalculated only after the detail lines have been converted with
                // the voucher's currency.
                vouobj.purchase_vouchers_details = await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(vouobj.purchase_vouchers_details, vouobj.currid);
                vouobj.total = PurchaseManager.CalculateTotal(vouobj);

                var _popup = new Rg.Plugins.Popup.Pages.PopupPage
                {
                    Padding = new Thickness(10),
                    Content = new Frame
                    {
                        Content = new StackLayout
                        {
                            Children = {
                                new PurchaseVoucherDetailView(vouobj)
                                {
                                    // The view opens read-only, in popup form and marked as server
                                    // data. The same voucher object is also passed as
                                    // OrderQtyConfirm_Voucher.
                                    IsEditable = false,
                                    IsPopup = true,
                                    IsServerData = true,
                                    OrderQtyConfirm_Voucher = vouobj
                                },
                            }
                        },
                        BackgroundColor = Color.White,
                        Padding = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        CornerRadius = 5
                    },
                    CloseWhenBackgroundIsClicked = false
                };

                _popup.Appearing += async (sd, er) =>
                {
                    await Task.Delay(100);
                };

                // Pushed without animation. The popup does not close when its background is
                // tapped.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_popup, false);

                // Clearing the selection lets the same row raise SelectionChanged again on its
                // next tap. Ledger taps also come through here, because they share the
                // collectionView field.
                if (collectionView != null)
                {
                    collectionView.SelectedItem = null;
                }
                IsTappedListRow = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                IsTappedListRow = false;
            }


        }

        /// <summary>
        /// Builds the displayed voucher number: the stock-remaining icon if is_remainingstock is
        /// set, then the lock icon if the voucher is locked, then voucher_ref_id. Example: a locked
        /// voucher that is not remaining stock gives the lock icon followed by its reference id.
        /// </summary>
        private string GetVoucherNo(PurchaseVoucher pv)
        {
            string voucherno = "";

            if (pv.is_remainingstock)
                voucherno += Variables.StockRemainingIcon;

            if (pv.@lock)
                voucherno += Variables.LockIcon;

            voucherno += pv.voucher_ref_id;

            return voucherno;
        }

        /// <summary>
        /// Turns the flat voucher list into currency groups. For each voucher it fills
        /// supplier_name from the supplier record, voucher_no and total, and makes the amounts
        /// negative for returns. Vouchers are then grouped by currid and ordered by invdate within
        /// each group. Each group's amounts are summed, and the groups are ordered by
        /// Functions.GetCurrencySorting. The sign flip changes the objects themselves, so this
        /// relies on GetData refilling the list from the server before each call; a second call on
        /// the same objects would flip return amounts back.
        /// </summary>
        private void AssignData()
        {
            PurchaseVoucherList.Clear();

            foreach (var pv in AllPurchaseVoucherList)
            {
                if (pv.purchase_supplier != null)
                {
                    pv.supplier_name = pv.purchase_supplier.supplier_ref_id + ", " + pv.purchase_supplier.name;
                }
                pv.voucher_no = GetVoucherNo(pv);
                pv.total = PurchaseManager.CalculateTotal(pv);
                // Sign rule: for invtype "r", each of these four amounts is multiplied by -1, so a
                // return with total_balance 150 shows -150. Every other type keeps its sign. total
                // is recomputed just above and is not negated.
                pv.total_lineamount *= pv.invtype == "r" ? -1 : 1;
                pv.discount_amount *= pv.invtype == "r" ? -1 : 1;
                pv.total_payment *= pv.invtype == "r" ? -1 : 1;
                pv.total_balance *= pv.invtype == "r" ? -1 : 1;
            }

            Count = AllPurchaseVoucherList.Count();

            // Example: two vouchers in currency A with totals 100 and 50, plus one in currency B
            // with total 70, give two groups. Group A sums to 150 and group B to 70, and each
            // lists its vouchers oldest first.
            var groupbycurrency = AllPurchaseVoucherList.GroupBy(bal => bal.currid)
                .Select(g => new
                {
                    key = g.Key,
                    values = g.OrderBy(v => v.invdate)
                })
                .Select(x => new PurchaseVoucherGroupByCurrency(
                    x.key, 
                    Functions.GetCurrencySorting(x.key),
                    x.values.Sum(d => d.total),
                    x.values.Sum(d => d.discount_amount),
                    x.values.Sum(d=>d.total_payment),
                    x.values.Sum(d=>d.total_balance),
                    x.values));

            // Replaces the list's contents with the new groups in ascending sorting value.
            PurchaseVoucherList.ReplaceRange(groupbycurrency.OrderBy(d => d.sorting));
        }
        #endregion

        #region Ledger
        /// <summary>
        /// Builds the ledger header in headerLayout above the list, not as a group header. On
        /// tablet it shows the description/date caption and separate Id and balance captions. On
        /// phone it shows one combined description/date/Id caption in ld_multicold_mobile. The
        /// Debit and Credit captions have no visibility binding. OnSizeAllocated zeroes one of the
        /// first two columns depending on the device.
        /// </summary>
        private void InitializeLedgerHeader()
        {
            var dateLbl = new Label
            {
                Text = AppResources.Description + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // These bindings have no source, so they resolve against the page's BindingContext,
            // which the header inherits through headerLayout.
            dateLbl.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
            var date2Lbl = new Label
            {
                Text = AppResources.Description + "/" + AppResources.Date + "/" + AppResources.Id,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            date2Lbl.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");
            var refLbl = new Label
            {
                Text = AppResources.Id,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            refLbl.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
            var debitLbl = new Label
            {
                Text = "Debit",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            var creditLbl = new Label
            {
                Text = "Credit",
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            var balanceDesLbl = new Label
            {
                Text = AppResources.Balance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            balanceDesLbl.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            var headerd = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                ColumnDefinitions =
                    {
                        ld_multicold_tablet,
                        ld_multicold_mobile,
                        cold,
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        cold
                    }
            };
            headerd.Children.Add(dateLbl, 0, 0);
            headerd.Children.Add(date2Lbl, 1, 0);
            headerd.Children.Add(refLbl, 2, 0);
            headerd.Children.Add(debitLbl, 3, 0);
            headerd.Children.Add(creditLbl, 4, 0);
            headerd.Children.Add(balanceDesLbl, 5, 0);

            var header = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerd } } };
            headerLayout.Children.Add(header);
        }

        /// <summary>
        /// Builds the flat ledger list. The first column stacks description, date and, on phone
        /// only, the reference id in three rows. The reference id (tablet), debit and credit labels
        /// sit in columns spanning all three rows. Selecting a row is handled by
        /// LedgerCollectionView_SelectionChanged according to the row's type.
        /// </summary>
        private void InitializeLedgerBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var description_lbl = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    description_lbl.SetBinding(Label.TextProperty, "description");

                    var date_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    date_lbl.SetBinding(Label.TextProperty, "date", stringFormat: Variables.DateTimeFormat);

                    var ref_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    ref_lbl.SetBinding(Label.TextProperty, "refid");
                    ref_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var refid_lbl = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    refid_lbl.SetBinding(Label.TextProperty, "refid");
                    refid_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var debit_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // The decimal format is taken from CurrencyId each time a row is created, so
                    // every row uses the page's currency format.
                    debit_lbl.SetBinding(Label.TextProperty, "debit", stringFormat: Functions.GetDecFormat(CurrencyId));

                    var credit_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    credit_lbl.SetBinding(Label.TextProperty, "credit", stringFormat: Functions.GetDecFormat(CurrencyId));

                    // The third row uses the shared rowd, which OnSizeAllocated sets to Auto on
                    // phone and 0 on tablet, so the phone-only reference id row collapses on
                    // tablet. The second column is the shared cold, which has zero width on phone.
                    Grid grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            rowd,
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    grid.Children.Add(description_lbl, 0, 0);
                    grid.Children.Add(date_lbl, 0, 1);
                    grid.Children.Add(refid_lbl, 0, 2);
                    grid.Children.Add(ref_lbl, 1, 0);
                    // The reference, debit and credit labels span all three rows so they stay
                    // level with the whole left stack.
                    Grid.SetRowSpan(ref_lbl, 3);
                    grid.Children.Add(debit_lbl, 2, 0);
                    Grid.SetRowSpan(debit_lbl, 3);
                    grid.Children.Add(credit_lbl, 3, 0);
                    Grid.SetRowSpan(credit_lbl, 3);

                    var stack = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                            grid,
                            new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] }
                        }
                    };

                    return stack;
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "LedgerList");
            collectionView.SelectionChanged += LedgerCollectionView_SelectionChanged;

            var rv = new RefreshView
            {
                Content = collectionView
            };
            rv.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            rv.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            bodyLayout.Children.Add(rv);
        }

        /// <summary>
        /// Builds and shows a read-only popup for the selected cash payment: a title with a close
        /// image, then rows for voucher id, date, discount and payment. The popup's BindingContext
        /// is the page, so paths such as "PurchaseVoucherCashReceive.date" read the page property.
        /// That property must be set before this runs, because its currid is read here to choose
        /// the decimal format. Background taps do not close the popup; the close image pops it.
        /// </summary>
        private async Task OpenCashPaymentPopup()
        {
            var A_blueline = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var close_image = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"], };

            var close_tap = new TapGestureRecognizer();
            // PopAsync removes the top popup with an animation.
            close_tap.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            };
            close_image.GestureRecognizers.Add(close_tap);

            var popupStr = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = AppResources.CashPayment, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, close_image }
            };

            var CV_IDStr = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Row
            };
            var CV_IDTitleLbl = new Label() { Text = AppResources.VoucherId, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            var CV_IDValue = new Label { Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            CV_IDValue.SetBinding(Label.TextProperty, "PurchaseVoucherCashReceive.voucherno");
            // Each row is a horizontal FlexLayout in which the title grows by 0.6 and the value by
            // 1, so the value gets the larger share of spare width.
            FlexLayout.SetGrow(CV_IDTitleLbl, 0.6f);
            FlexLayout.SetGrow(CV_IDValue, 1f);
            CV_IDStr.Children.Add(CV_IDTitleLbl);
            CV_IDStr.Children.Add(CV_IDValue);

            var CV_DateStr = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Row
            };
            var CV_DateTitleLbl = new Label() { Text = AppResources.Date, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            var CV_DateValue = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 16 };
            CV_DateValue.SetBinding(Label.TextProperty, "PurchaseVoucherCashReceive.date", stringFormat: Variables.DateTimeFormat);
            FlexLayout.SetGrow(CV_DateTitleLbl, 0.6f);
            FlexLayout.SetGrow(CV_DateValue, 1f);
            CV_DateStr.Children.Add(CV_DateTitleLbl);
            CV_DateStr.Children.Add(CV_DateValue);

            var CV_DiscountStr = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Row
            };
            var CV_DiscountTitleLbl = new Label() { Text = AppResources.Discount, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            var CV_DiscountValue = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 16 };
            // PurchaseVoucherCashReceive.currid is read now, while the popup is built, so the
            // property must not be null at this point.
            CV_DiscountValue.SetBinding(Label.TextProperty, "PurchaseVoucherCashReceive.discount", stringFormat: Functions.GetDecFormat(PurchaseVoucherCashReceive.currid));
            FlexLayout.SetGrow(CV_DiscountTitleLbl, 0.6f);
            FlexLayout.SetGrow(CV_DiscountValue, 1f);
            CV_DiscountStr.Children.Add(CV_DiscountTitleLbl);
            CV_DiscountStr.Children.Add(CV_DiscountValue);

            var CV_ReceiviceStr = new FlexLayout
            {
                Padding = new Thickness(5, 0, 5, 5),
                Direction = FlexDirection.Row
            };
            var CV_ReceiviceTitleLbl = new Label() { Text = AppResources.Payment, Style = (Style)Application.Current.Resources["TextStyle"], FontSize = 16 };
            var CV_ReceiviceValue = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 16 };
            CV_ReceiviceValue.SetBinding(Label.TextProperty, "PurchaseVoucherCashReceive.receive", stringFormat: Functions.GetDecFormat(PurchaseVoucherCashReceive.currid));
            FlexLayout.SetGrow(CV_ReceiviceTitleLbl, 0.6f);
            FlexLayout.SetGrow(CV_ReceiviceValue, 1f);
            CV_ReceiviceStr.Children.Add(CV_ReceiviceTitleLbl);
            CV_ReceiviceStr.Children.Add(CV_ReceiviceValue);

            var content = new StackLayout
            {
                Padding = 10,
                Children = { CV_IDStr, CV_DateStr, CV_DiscountStr, CV_ReceiviceStr }
            };

            var body = new ScrollView { Content = content };

            var _popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children = {
                            popupStr,
                            A_blueline,
                            body
                        }
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    CornerRadius = 5,
                    WidthRequest = 450
                },
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_popup, false);
        }
        #endregion

        #region Delivery order
        /// <summary>
        /// Header for remaining stock: captions for item name/unit, barcode and subgroup (the last
        /// two on tablet only) and item balance. The grid uses 2*, cold, cold and 1* columns to
        /// match the rows. Both middle columns use cold, so both collapse on phone.
        /// </summary>
        private void InitializeDeliveryOrderHeader()
        {
            var itemsDesLbl = new Label
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            var barCodeLbl = new Label
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            barCodeLbl.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
            var subgroupLbl = new Label
            {
                Text = AppResources.SubGroup,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            subgroupLbl.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");
            var balLbl = new Label
            {
                Text = AppResources.ItemBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            var headerd = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        cold,
                        cold,
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
            };
            headerd.Children.Add(itemsDesLbl, 0, 0);
            headerd.Children.Add(barCodeLbl, 1, 0);
            headerd.Children.Add(subgroupLbl, 2, 0);
            headerd.Children.Add(balLbl, 3, 0);

            var header = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerd } } };
            headerLayout.Children.Add(header);
        }

        /// <summary>
        /// Rows show item name, code, subgroup and balance. On phone the code moves under the name
        /// into a second row sized by rowd, and the middle columns collapse. SelectionMode is None,
        /// so rows are display-only and no selection handler is attached.
        /// </summary>
        private void InitializeDeliveryOrderBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var itemdesc_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    itemdesc_lbl.SetBinding(Label.TextProperty, "item_d_name");

                    var barcode_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    barcode_lbl.SetBinding(Label.TextProperty, "item_code");
                    barcode_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var barcode2_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    barcode2_lbl.SetBinding(Label.TextProperty, "item_code");
                    barcode2_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));

                    var subgroup_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    subgroup_lbl.SetBinding(Label.TextProperty, "subgroupname");
                    subgroup_lbl.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var total_lbl = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // The balance uses the quantity decimal format from Options.
                    total_lbl.SetBinding(Label.TextProperty, "stock_balance", stringFormat: Options.options.QtDecFormat);

                    Grid grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            rowd
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                            cold,
                            cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        }
                    };
                    grid.Children.Add(itemdesc_lbl, 0, 0);
                    grid.Children.Add(barcode2_lbl, 0, 1);
                    grid.Children.Add(barcode_lbl, 1, 0);
                    grid.Children.Add(subgroup_lbl, 2, 0);
                    grid.Children.Add(total_lbl, 3, 0);

                    var stack = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                            grid,
                            new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] }
                        }
                    };

                    return stack;
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DeliveryItemBalanceList");

            var rv = new RefreshView
            {
                Content = collectionView
            };
            rv.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            rv.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            bodyLayout.Children.Add(rv);
        }

        /// <summary>
        /// Rebuilds the displayed list from AllDeliveryItemBalanceList. It keeps only rows with
        /// stock_balance above zero, passes them through Functions.CloneObj, applies Math.Abs to
        /// each result's balance and adds them. Example: balances 5, 0 and -2 display one row, with
        /// 5.
        /// </summary>
        private void FilterDeliverOrderData()
        {
            DeliveryItemBalanceList.Clear();
            var incinstock = Functions.CloneObj(AllDeliveryItemBalanceList.Where(d => d.stock_balance > 0));
            var data = incinstock;
            foreach (ItemBalanceRemaining x in data)
            {
                x.stock_balance = Math.Abs(x.stock_balance);
            }
            DeliveryItemBalanceList.AddRange(data, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }
        #endregion

        #region events
        /// <summary>
        /// Reloads each time the page appears, through the same command that pull-to-refresh uses.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Sets the phone or tablet layout on each size change, after waiting 50 ms. On phone, rowd
        /// is Auto so the extra row shows; nocold and ld_multicold_mobile take 2*, while cold and
        /// ld_multicold_tablet collapse. The amount and balance columns depend on Type. On tablet,
        /// rowd collapses and the wide ledger column switches to ld_multicold_tablet. Because the
        /// definitions are shared, every existing header, row and footer grid resizes at the same
        /// time.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            await Task.Delay(50);

            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                nocold.Width = ld_multicold_mobile.Width = new GridLength(2, GridUnitType.Star);
                cold.Width = ld_multicold_tablet.Width = 0;

                // On phone, vouchers and returns show amount and balance, while orders show amount
                // only. The payment column, cold, is zero width for all types.
                if (Type == "p" || Type == "r")
                {
                    amt_cold.Width = new GridLength(1, GridUnitType.Star);
                    bal_cold.Width = new GridLength(1, GridUnitType.Star);
                    IsVisibleAmtLabel = true;
                    IsVisibleBalanceLabel = true;
                }

                if (Type == "o")
                {
                    amt_cold.Width = new GridLength(1, GridUnitType.Star);
                    bal_cold.Width = 0;
                    IsVisibleAmtLabel = true;
                    IsVisibleBalanceLabel = false;
                }
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // On tablet, the voucher columns all get 1* and the ledger's wide first column
                // gets 2*. The Type check below then hides columns for orders.
                rowd.Height = 0;
                nocold.Width = new GridLength(1, GridUnitType.Star);
                ld_multicold_tablet.Width = new GridLength(2, GridUnitType.Star);
                ld_multicold_mobile.Width = 0;
                cold.Width = amt_cold.Width = bal_cold.Width = new GridLength(1, GridUnitType.Star);
                IsVisibleAmtLabel = true;
                IsVisibleBalanceLabel = true;

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;

                // For Type "o", the payment and balance columns and their labels are hidden on
                // tablet, as they are on phone.
                if (Type == "o" || Type == "od")
                {
                    cold.Width = 0;
                    bal_cold.Width = 0;
                    IsVisibleTabletLabel = false;
                    IsVisibleBalanceLabel = false;
                }
            }
        }

        /// <summary>
        /// Opens the detail popup for a tapped voucher row. The pattern match returns early on an
        /// empty selection or an item that is not a PurchaseVoucher. Rows of voucher type "b",
        /// which appear under Type "p", do not open a popup.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1 || !(args.CurrentSelection.First() is PurchaseVoucher selectedItem))
                return;

            if (selectedItem.invtype == "b")
                return;

            await ShowVoucherDetailPopup(selectedItem.voucherid);
        }

        private async void LedgerCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                // FirstOrDefault and the type test make an empty or non-ledger selection return
                // before the tap guard is set.
                if (args.CurrentSelection == null || args.CurrentSelection.Count < 1 || !(args.CurrentSelection.FirstOrDefault() is ledger selectedItem))
                    return;

                if (IsTappedLedgerListRow)
                    return;

                IsTappedLedgerListRow = true;

                // Dispatches on the row type. A cash paid row navigates to
                // PurchasePaymentEntryPage with its id as CashPaidId. A voucher row opens the
                // detail popup. A cash receive row loads the payment and shows the cash payment
                // popup. Any other type only clears the selection and the guard.
                if (selectedItem.type == "purchase_cash_paid")
                    await Shell.Current.GoToAsync(string.Format("PurchasePaymentEntryPage?CashPaidId={0}", selectedItem.id));
                else if (selectedItem.type == "purchase_voucher")
                    await ShowVoucherDetailPopup(selectedItem.id);
                else if (selectedItem.type == "purchase_voucher_cashreceive")
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                    {
                        IsTappedLedgerListRow = false;
                        return;
                    }

                    // Fetched by the ledger row's voucher id and detailno. A null result ends the
                    // tap without showing anything.
                    var detial = (await purchase_voucher.GetPurchaseVoucherCashPayment(selectedItem.id, selectedItem.detailno))?.ToDerived<Model.purchase_voucher_cashreceive, PurchaseVoucherCashReceive>();

                    if (detial == null)
                    {
                        IsTappedLedgerListRow = false;
                        return;
                    }

                    // The account and the voucher reference id are added before the object is
                    // assigned to the property, because the popup reads them while it is being
                    // built.
                    detial.account = await ObjectDataManager.GetAccount(detial.accid);
                    detial.voucherno = await purchase_voucher.GetVoucherRefId(selectedItem.id);

                    // Must be set before OpenCashPaymentPopup, which reads its currid.
                    PurchaseVoucherCashReceive = detial;

                    await OpenCashPaymentPopup();
                }

                // Clearing the selection lets the same ledger row be tapped again. The catch below
                // does the same, so an error leaves neither the row selected nor the guard set.
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }
        }
        #endregion
    }

}
