/*
 * Backs a sale voucher entry screen. It loads items and reference data from the local data layer,
 * filters the item list by group, subgroup and search text, and saves, temp-saves, deletes or
 * locks vouchers. A null command parameter reloads every item and then runs GetData, which fills
 * the groups, price types, promotions, demand lists, tags and the currency and price-type
 * dictionaries; any other parameter only refilters. FilterData turns each matching Item into an
 * ItemListVir, using those dictionaries for the price, currency, decimal places and rate, so rows
 * priced before GetData has run lack those values. Delete takes the shared Variables.semaphore and
 * releases it on every exit.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static RalriVio.Globals.Variables;
using Currency = RalriVio.Models.Currency;
using DemandAmount = RalriVio.Models.DemandAmount;
using DemandDiscount = RalriVio.Models.DemandDiscount;
using Item = RalriVio.Models.Item;
using ItemGroup = RalriVio.Models.ItemGroup;
using ItemMultiBarcode = RalriVio.Models.ItemMultiBarcode;
using ItemSubGroup = RalriVio.Models.ItemSubGroup;
using OptionValue = RalriVio.Models.OptionValue;
using PriceType = RalriVio.Models.PriceType;
using Promotion = RalriVio.Models.Promotion;
using Promotion2 = RalriVio.Models.Promotion2;
using SaleCustomer = RalriVio.Models.SaleCustomer;
using SalePerson = RalriVio.Models.SalePerson;
using Tag = RalriVio.Models.Tag;
using TaskInfo = RalriVio.Models.TaskInfo;
using Warehouse = RalriVio.Models.Warehouse;

namespace RalriVio.ViewModels
{
    public class SaleVoucherEntryViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor through DependencyService.
        /// </summary>
        public IAudioPlayerService AudioPlayer;
        /// <summary>
        /// Invoked after a full reload finishes GetData. GetData catches and logs its own errors,
        /// so this fires even when part of the reference data failed to load.
        /// </summary>
        public Action GetDataSuccess;

        /// <summary>
        /// Maps a currency id to its Currency. FilterData reads dec_place and rate from it, and
        /// GetData replaces the whole dictionary on each full reload.
        /// </summary>
        private Dictionary<string, Currency> CurrencyDict;
        /// <summary>
        /// Maps a price id to its PriceType. FilterData uses it to find a currency for items that
        /// have no currid of their own.
        /// </summary>
        private Dictionary<int, PriceType> PriceTypeDict;
        /// <summary>
        /// Replaced as a whole by GetData on each full reload.
        /// </summary>
        public Dictionary<Guid, ItemSync> ItemDict;
        /// <summary>
        /// Per-item lists of expiry balance rows, keyed by item id; the constructor creates it
        /// empty.
        /// </summary>
        public Dictionary<Guid, List<Model.report.item_expire_balance>> Item_Expire_Balance_Dict;

        #region Properties

        /// <summary>
        /// The filtered, projected rows bound to the view. FilterData clears and rebuilds them on
        /// every call.
        /// </summary>
        public ObservableRangeCollection<ItemListVir> DataItemList { get; set; }
        /// <summary>
        /// Full item source. It is replaced only on a full reload and is never narrowed by
        /// filtering.
        /// </summary>
        public ObservableRangeCollection<Item> AllDataItem { get; set; }
        /// <summary>
        /// Extra barcode rows. FilterData matches them exactly against the search text and adds
        /// cloned items for each match.
        /// </summary>
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }

        /// <summary>
        /// Item groups sorted by name, with a synthetic "All" entry (Guid.Empty) inserted at index
        /// 0 by GetData.
        /// </summary>
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }

        /// <summary>
        /// Every subgroup, sorted by subgroupname, refilled by GetData.
        /// </summary>
        public ObservableRangeCollection<ItemSubGroup> AllDataItemSubGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> DataItemSubGroupList { get; set; }

        public ObservableRangeCollection<SalePerson> DataSalePersonList { get; set; }

        public ObservableRangeCollection<TaskInfo> AllDataTaskList { get; set; }
        public ObservableRangeCollection<TaskInfo> DataTaskList { get; set; }

        /// <summary>
        /// Holds only option values whose otype is "S".
        /// </summary>
        public ObservableRangeCollection<OptionValue> DataOptionValueList { get; set; }

        /// <summary>
        /// Temp vouchers loaded by GetTempSaleVoucherData at the start of GetData.
        /// </summary>
        public ObservableRangeCollection<SaleVoucherSync> DataTempSaleVoucherList { get; set; }

        /// <summary>
        /// Holds only tags whose tag_type is "sale_voucher". Its count decides IsVisibleTag.
        /// </summary>
        public ObservableRangeCollection<Tag> AllDataTagList { get; set; }
        public ObservableRangeCollection<Tag> DataTagList { get; set; }
        public ObservableRangeCollection<Tag> SelectableDataTagList { get; set; }

        /// <summary>
        /// Loaded from the current user's default warehouse at the end of GetData.
        /// </summary>
        public Warehouse CurrentWarehouse { get; set; }

        /// <summary>
        /// A null parameter means a full reload; any non-null parameter only reruns FilterData over
        /// the data already loaded.
        /// </summary>
        public Command LoadItemsCommand { get; set; }
        public Command<SwipeDirection> SwipeCommand { get; set; }

        private Command secondaryToolbarCommand;
        public Command SecondaryToolbarCommand
        {
            get { return secondaryToolbarCommand; }
            set { secondaryToolbarCommand = value; OnPropertyChanged(nameof(SecondaryToolbarCommand)); }
        }

        private string searchText;
        /// <summary>
        /// The setter acts only when the text actually changes. It raises the notification and then
        /// runs FilterData synchronously, so each edit rebuilds DataItemList.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    FilterData();
                }
            }
        }

        /// <summary>
        /// Save and temp-save buttons start visible; the other Show flags start false.
        /// </summary>
        private bool showSave = true;
        public bool ShowSave { get { return showSave; } set { SetProperty(ref showSave, value); } }

        private bool showTempSave = true;
        public bool ShowTempSave { get { return showTempSave; } set { SetProperty(ref showTempSave, value); } }

        private bool showDeliver;
        public bool ShowDeliver { get { return showDeliver; } set { SetProperty(ref showDeliver, value); } }

        private bool showDeliverToGate;
        public bool ShowDeliverToGate { get { return showDeliverToGate; } set { SetProperty(ref showDeliverToGate, value); } }

        private bool showPayment;
        public bool ShowPayment { get { return showPayment; } set { SetProperty(ref showPayment, value); } }

        private bool showPrev;
        public bool ShowPrev { get { return showPrev; } set { SetProperty(ref showPrev, value); } }

        private bool showNext;
        public bool ShowNext { get { return showNext; } set { SetProperty(ref showNext, value); } }

        private bool showNew;
        public bool ShowNew { get { return showNew; } set { SetProperty(ref showNew, value); } }

        private bool showChangeToSaleInvoice;
        public bool ShowChangeToSaleInvoice { get { return showChangeToSaleInvoice; } set { SetProperty(ref showChangeToSaleInvoice, value); } }

        private bool showChangeToProforma;
        public bool ShowChangeToProforma { get { return showChangeToProforma; } set { SetProperty(ref showChangeToProforma, value); } }

        private bool showTempVoucherList;
        public bool ShowTempVoucherList { get { return showTempVoucherList; } set { SetProperty(ref showTempVoucherList, value); } }

        private bool showDelete;
        public bool ShowDelete { get { return showDelete; } set { SetProperty(ref showDelete, value); } }

        private bool showUnlock;
        public bool ShowUnlock { get { return showUnlock; } set { SetProperty(ref showUnlock, value); } }

        private bool showLock;
        public bool ShowLock { get { return showLock; } set { SetProperty(ref showLock, value); } }

        private bool showPrint;
        public bool ShowPrint { get { return showPrint; } set { SetProperty(ref showPrint, value); } }

        private bool showAttachment;
        public bool ShowAttachment { get { return showAttachment; } set { SetProperty(ref showAttachment, value); } }

        private bool showPreview;
        public bool ShowPreview { get { return showPreview; } set { SetProperty(ref showPreview, value); } }

        private bool showAttachImage;
        public bool ShowAttachImage { get { return showAttachImage; } set { SetProperty(ref showAttachImage, value); } }

        private bool showCustomerDashboard;
        public bool ShowCustomerDashboard { get { return showCustomerDashboard; } set { SetProperty(ref showCustomerDashboard, value); } }

        private bool showSaleVoucherList;
        public bool ShowSaleVoucherList { get { return showSaleVoucherList; } set { SetProperty(ref showSaleVoucherList, value); } }

        private bool isnewvoucher;
        /// <summary>
        /// Set to false after a successful Save or TempSave.
        /// </summary>
        public bool IsNewVoucher { get { return isnewvoucher; } set { SetProperty(ref isnewvoucher, value); } }

        private bool isVisibleTabletLabel;
        /// <summary>
        /// Unlike the SetProperty-based flags, this setter and the next two raise the notification
        /// on every set, even when the value is unchanged.
        /// </summary>
        public bool IsVisibleTabletLabel { get { return isVisibleTabletLabel; } set { isVisibleTabletLabel = value; OnPropertyChanged("IsVisibleTabletLabel"); } }

        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel { get { return isVisibleMobileLabel; } set { isVisibleMobileLabel = value; OnPropertyChanged("IsVisibleMobileLabel"); } }

        private bool isVisibleTag;
        /// <summary>
        /// Set by GetData to whether any sale_voucher tags exist.
        /// </summary>
        public bool IsVisibleTag { get { return isVisibleTag; } set { isVisibleTag = value; OnPropertyChanged("IsVisibleTag"); } }

        private ItemGroup selectedItemGroup;
        /// <summary>
        /// FilterData replaces a null value with the first group. A group whose groupid is
        /// Guid.Empty turns off group filtering.
        /// </summary>
        public ItemGroup SelectedItemGroup { get { return selectedItemGroup; } set { SetProperty(ref selectedItemGroup, value); } }

        private ItemSubGroup selectedItemSubGroup;
        /// <summary>
        /// A null value means no subgroup filter is applied.
        /// </summary>
        public ItemSubGroup SelectedItemSubGroup { get { return selectedItemSubGroup; } set { SetProperty(ref selectedItemSubGroup, value); } }

        private SaleCustomer saleCustomer;
        /// <summary>
        /// Its priceid, or null when no customer is set, is passed to SaleManager.GetPriceId for
        /// every row FilterData builds.
        /// </summary>
        public SaleCustomer SaleCustomer { get { return saleCustomer; } set { SetProperty(ref saleCustomer, value); } }

        private List<PriceType> priceTypeList;
        /// <summary>
        /// GetData refills these lists in place with Clear and AddRange rather than through the
        /// setters, so that refill raises no property notification.
        /// </summary>
        public List<PriceType> DataPriceTypeList { get { return priceTypeList; } set { priceTypeList = value; OnPropertyChanged(nameof(DataPriceTypeList)); } }
        private List<DemandAmount> dataDemandAmountList;
        public List<DemandAmount> DataDemandAmountList { get { return dataDemandAmountList; } set { dataDemandAmountList = value; OnPropertyChanged(nameof(DataDemandAmountList)); } }
        private List<DemandDiscount> dataDemandDiscountList;
        public List<DemandDiscount> DataDemandDiscountList { get { return dataDemandDiscountList; } set { dataDemandDiscountList = value; OnPropertyChanged(nameof(DataDemandDiscountList)); } }
        private List<Promotion> dataPromotionList;
        /// <summary>
        /// The promotion lists are narrowed per voucher date by GetPromotionsByInvdate and
        /// GetPromotion2sByInvdate.
        /// </summary>
        public List<Promotion> DataPromotionList { get { return dataPromotionList; } set { dataPromotionList = value; OnPropertyChanged(nameof(DataPromotionList)); } }
        private List<Promotion2> dataPromotion2List;
        public List<Promotion2> DataPromotion2List { get { return dataPromotion2List; } set { dataPromotion2List = value; OnPropertyChanged(nameof(DataPromotion2List)); } }
        #endregion

        /// <summary>
        /// Creates every collection and dictionary empty, so bindings and FilterData find non-null
        /// instances before the first load.
        /// </summary>
        public SaleVoucherEntryViewModel()
        {
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            AllDataItem = new ObservableRangeCollection<Item>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();

            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();

            AllDataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();

            DataSalePersonList = new ObservableRangeCollection<SalePerson>();

            AllDataTaskList = new ObservableRangeCollection<TaskInfo>();
            DataTaskList = new ObservableRangeCollection<TaskInfo>();

            DataOptionValueList = new ObservableRangeCollection<OptionValue>();

            DataTempSaleVoucherList = new ObservableRangeCollection<SaleVoucherSync>();

            AllDataTagList = new ObservableRangeCollection<Tag>();
            DataTagList = new ObservableRangeCollection<Tag>();
            SelectableDataTagList = new ObservableRangeCollection<Tag>();

            DataPriceTypeList = new List<PriceType>();
            DataDemandAmountList = new List<DemandAmount>();
            DataDemandDiscountList = new List<DemandDiscount>();
            DataPromotionList = new List<Promotion>();
            DataPromotion2List = new List<Promotion2>();

            CurrencyDict = new Dictionary<string, Currency>();
            PriceTypeDict = new Dictionary<int, PriceType>();
            ItemDict = new Dictionary<Guid, ItemSync>();
            Item_Expire_Balance_Dict = new Dictionary<Guid, List<Model.report.item_expire_balance>>();

            // The async lambda is not awaited by the Command itself. ExecuteLoadItemsCommand
            // catches its own exceptions so they do not escape here.
            LoadItemsCommand = new Command(async (obj) => await ExecuteLoadItemsCommand(obj));

            AudioPlayer = DependencyService.Get<IAudioPlayerService>();
        }

        /// <summary>
        /// IsBusy makes overlapping calls return at once; they are dropped, not queued. Both the
        /// reload path and the filter path end in FilterData, errors are only logged, and the
        /// finally block always clears IsBusy.
        /// </summary>
        async Task ExecuteLoadItemsCommand(object isFilter)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (isFilter == null)
                {
                    AllDataItem.Clear();
                    var items = await DataManager.GetItems();
                    AllDataItem.ReplaceRange(items);

                    // GetData runs before FilterData so that the group list, price types and
                    // dictionaries used to price each row are already filled.
                    await GetData();

                    GetDataSuccess?.Invoke();
                }

                FilterData();
            }
            catch (Exception ex)
            {
                Logger.Log("ExecuteLoadItemsCommand error => " + ex.Message, "SaleVoucherViewModel");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds DataItemList in five steps. It narrows AllDataItem by group, subgroup and
        /// search text, appends clones for exact multi-barcode hits, projects each item to an
        /// ItemListVir with price and currency data, and adds the rows sorted by name. Exceptions
        /// appear in an error dialog rather than being logged.
        /// </summary>
        public void FilterData()
        {
            try
            {
                DataItemList.Clear();

                // After GetData the first group is the synthetic "All" entry, so by default no
                // group filter applies.
                if (SelectedItemGroup == null)
                    SelectedItemGroup = DataItemGroupList.First();

                // Lowercased once here; it stays null when there is no search text.
                var lowSearch = searchText?.ToLower();

                IEnumerable<Item> itemList = SelectedItemGroup.groupid == Guid.Empty ? AllDataItem : AllDataItem.Where(group => group.groupid == SelectedItemGroup.groupid);
                itemList = SelectedItemSubGroup != null ? itemList.Where(sub => sub.subgroupid == SelectedItemSubGroup.subgroupid) : itemList;

                // The matching mode depends on options. MsBsm matches a name that contains the
                // text, or a code or barcode equal to it; ISMCM matches when any of the three
                // contains it; otherwise any of the three must start with it. For a search of
                // "12", code "1234" matches under ISMCM and the default mode but not under MsBsm,
                // while barcode "5012" matches only under ISMCM.
                if (!string.IsNullOrWhiteSpace(lowSearch))
                {
                    if (Options.options.MsBsm)
                        itemList = itemList.Where(d => (d.item_name?.ToLower().Contains(lowSearch) == true) || (d.item_code?.ToLower() == lowSearch) || (d.barcode?.ToLower() == lowSearch));
                    else if (Options.options.ISMCM)
                        itemList = itemList.Where(d => (d.item_name?.ToLower().Contains(lowSearch) == true) || (d.item_code?.ToLower().Contains(lowSearch) == true) || (d.barcode?.ToLower().Contains(lowSearch) == true));
                    else
                        itemList = itemList.Where(d => (d.item_name?.ToLower().StartsWith(lowSearch, StringComparison.Ordinal) == true) || (d.item_code?.ToLower().StartsWith(lowSearch, StringComparison.Ordinal) == true) || (d.barcode?.ToLower().StartsWith(lowSearch, StringComparison.Ordinal) == true));
                }

                // Multi-barcode rows must equal the search text exactly, by item_code or barcode.
                // The first hit's item_code then finds the base item, compared case-insensitively.
                if (!string.IsNullOrWhiteSpace(lowSearch))
                {
                    var iMBs = AllDataItemMultiBarcode.FindAll(imb => imb.item_code?.ToLower() == lowSearch || imb.barcode?.ToLower() == lowSearch);
                    Item item = null;
                    var iMB = iMBs.FirstOrDefault();
                    if (iMB != null)
                    {
                        item = AllDataItem.FirstOrDefault(imb => imb.item_code?.ToLower() == iMB.item_code?.ToLower());
                    }
                    // Each hit whose item_code equals the base item's code exactly
                    // (case-sensitive) adds one clone, with item_code replaced by that row's
                    // barcode. The clones are appended after the group and subgroup filters, so
                    // they show up even outside the selected group.
                    if (iMBs.Count > 0 && item != null)
                    {
                        foreach (var barcode in iMBs)
                        {
                            var itemCloned = item.CloneObj();
                            if (itemCloned.item_code == barcode.item_code)
                            {
                                itemCloned.item_code = barcode.barcode;
                                itemList = itemList.Add(itemCloned);
                            }
                        }
                    }
                }

                if (itemList == null)
                    return;

                // Select is lazy: the projection, including the per-item price lookup, runs while
                // AddRange enumerates it below.
                var q = itemList.Select(x =>
                {
                    // For the thumbnail, an imgurl of "photos/a.jpg" looks for "a_t.jpg" in the
                    // local item image folder. It falls back to "noitemimage.png" when imgurl is
                    // null or GetFilePathFromLocal returns null.
                    var itemVir = new ItemListVir
                    {
                        @lock = x.@lock,
                        itemid = x.itemid,
                        is_selected_to_print = x.is_selected_to_print,
                        unit = x.unit,
                        item_code = x.item_code,
                        barcode = x.barcode,
                        color = x.color,
                        size = x.size,
                        item_name = x.item_name,
                        item_type = x.item_type,
                        subgroupid = x.subgroupid,
                        groupid = x.groupid,
                        item_subgroup = x.item_subgroup,
                        item_group = x.item_group,
                        has_pro = x.has_pro,
                        pro_type = x.pro_type,
                        pro_value = x.pro_value,
                        expire = x.expire,
                        serial = x.serial,
                        costing_sorting_no = x.costing_sorting_no,
                        costing_require_qty = x.costing_require_qty,
                        costing_itemid = x.costing_itemid,
                        parent_require_qty = x.parent_require_qty,
                        parent_itemid = x.parent_itemid,
                        imgurl = x.imgurl,
                        imgsource = x.imgurl == null ? "noitemimage.png" : Functions.GetFilePathFromLocal(LocalItemImageUrlFolderName, Path.GetFileNameWithoutExtension(x.imgurl) + "_t" + Path.GetExtension(x.imgurl)) ?? "noitemimage.png",
                        userid = x.userid,
                        weight = x.weight,
                        dirty = x.dirty,
                        dirtyat = x.dirtyat,
                        isshowimageview = Options.options.SiiMa,
                        mo = x.mo,
                        currid = x.currid,
                        package = x.package,
                    };

                    // The price id comes from GetPriceId, given 1m, the item's currid, the
                    // customer's price id and the loaded price types. The price shown is the one
                    // stored for that item and price id.
                    itemVir.priceid = SaleManager.GetPriceId(1m, itemVir.currid, SaleCustomer?.priceid, DataPriceTypeList);
                    itemVir.price = DataManager.GetPriceByItemPriceType(itemVir.itemid, itemVir.priceid);

                    // The item's own currid wins. Otherwise the currency of its price type is used
                    // if that price id is in PriceTypeDict; failing both, i_currid is left unset.
                    if (string.IsNullOrWhiteSpace(itemVir.currid))
                    {
                        if (itemVir.priceid.HasValue && PriceTypeDict.ContainsKey(itemVir.priceid.Value))
                            itemVir.i_currid = PriceTypeDict[itemVir.priceid.Value].currid;
                    }
                    else
                        itemVir.i_currid = itemVir.currid;

                    // dec_place and rate are copied only when the resolved currency is in
                    // CurrencyDict; otherwise they keep their defaults.
                    if (!string.IsNullOrWhiteSpace(itemVir.i_currid) && CurrencyDict.ContainsKey(itemVir.i_currid))
                    {
                        var currency = CurrencyDict[itemVir.i_currid];
                        itemVir.dec_place = currency.dec_place;
                        itemVir.rate = currency.rate;
                    }

                    return itemVir;
                }
                );
                {
                    // Sorting runs after projection, so multi-barcode clones sort next to their
                    // base item, which has the same name.
                    q = q.OrderBy(l => l.item_name);
                    DataItemList.AddRange(q, NotifyCollectionChangedAction.Add);
                }
            }
            catch (Exception ex)
            {
                Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Returns 0 for a null dictionary or a missing item id, so a missing price cannot be told
        /// apart from a stored price of zero.
        /// </summary>
        decimal FindItemPrice(Dictionary<Guid, decimal> prices, Guid itemid)
        {
            if (prices == null)
                return 0;

            if (prices.TryGetValue(itemid, out decimal price))
                return price;
            else
                return 0;
        }

        /// <summary>
        /// Loads every reference list in sequence inside one try block. A failure stops the
        /// remaining steps, leaves the later collections as the previous load left them, and is
        /// only logged.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                // Temp voucher errors are shown in a dialog inside GetTempSaleVoucherData and not
                // rethrown, so loading continues past them.
                await GetTempSaleVoucherData();

                AllDataItemMultiBarcode = await DataManager.GetItemMultiBarcodes();

                DataItemGroupList.Clear();

                var itemGroups = await DataManager.GetItemGroups();
                DataItemGroupList.ReplaceRange(itemGroups?.OrderBy(i => i.group_name));

                // The "All" entry uses Guid.Empty, which FilterData treats as "no group filter"
                // and picks as the default selection.
                DataItemGroupList.Insert(0, new ItemGroup { groupid = Guid.Empty, group_name = All });

                AllDataItemSubGroupList.Clear();

                var itemSubGroup = await DataManager.GetItemSubGroups();
                AllDataItemSubGroupList.ReplaceRange(itemSubGroup?.OrderBy(i => i.subgroupname));

                DataPriceTypeList.Clear();
                var priceTypes = await DataManager.GetPriceTypes();
                DataPriceTypeList.AddRange(priceTypes);

                DataSalePersonList.Clear();
                var salepeople = await DataManager.GetSalePeople();
                DataSalePersonList.ReplaceRange(salepeople);

                DataPromotionList.Clear();
                var promotions = await DataManager.GetPromotions();
                DataPromotionList.AddRange(promotions);

                DataPromotion2List.Clear();
                var promotion2s = await DataManager.GetPromotion2s();
                DataPromotion2List.AddRange(promotion2s);

                // These dictionaries are replaced as a whole rather than updated entry by entry.
                CurrencyDict = await DataManager.GetCurrencyDictionary();
                ItemDict = await DataManager.GetItemDictionary();
                PriceTypeDict = await DataManager.GetPriceTypeDictionary();

                DataDemandDiscountList.Clear();

                var demandDiscounts = await DataManager.GetDemandDiscounts();
                // Credit-note entries are dropped; only rows with creditnote false are kept, here
                // and for demand amounts below.
                DataDemandDiscountList.AddRange(demandDiscounts.FindAll(dd => dd.creditnote == false));

                DataDemandAmountList.Clear();

                var demandAmounts = await DataManager.GetDemandAmounts();
                DataDemandAmountList.AddRange(demandAmounts.FindAll(dd => dd.creditnote == false));

                DataOptionValueList.Clear();
                var optionValues = await DataManager.GetOptionVaues();
                DataOptionValueList.ReplaceRange(optionValues.FindAll(d => d.otype == "S"));

                AllDataTagList.Clear();
                var tags = await DataManager.GetTags();
                AllDataTagList.ReplaceRange(tags.FindAll(d => d.tag_type == "sale_voucher"));

                IsVisibleTag = AllDataTagList.Count > 0;

                // Needs the current user to have a default warehouse id. Calling .Value on a null
                // id throws; the catch logs it, and CurrentWarehouse keeps its previous value.
                var warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                CurrentWarehouse = warehouse;
            }
            catch (Exception ex)
            {
                Logger.Log("GetData error => " + ex.Message, "SaleVoucherViewModel");
            }
        }

        /// <summary>
        /// Clears the temp voucher list before reloading it. A failure shows an error dialog and
        /// leaves the list empty.
        /// </summary>
        public async Task GetTempSaleVoucherData()
        {
            try
            {
                DataTempSaleVoucherList.Clear();

                var resultList = await DataAccess.SaleVoucher.GetTempVoucherAsync();

                DataTempSaleVoucherList.ReplaceRange(resultList);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
        }

        /// <summary>
        /// The date windows are inclusive at both ends and compare full date-time values. If
        /// active_to holds midnight of the last day, an invdate later that same day falls outside.
        /// </summary>
        public DemandAmount[] GetDemandAmountsByInvdate(DateTime invdate)
        {
            return DataDemandAmountList.FindAll(d => invdate >= d.active_from && invdate <= d.active_to).ToArray();
        }

        public DemandDiscount[] GetDemandDiscountsByInvdate(DateTime invdate)
        {
            return DataDemandDiscountList.FindAll(d => invdate >= d.active_from && invdate <= d.active_to).ToArray();
        }

        public Promotion[] GetPromotionsByInvdate(DateTime invdate)
        {
            return DataPromotionList.FindAll(d => invdate >= d.active_from && invdate <= d.active_to).ToArray();
        }

        /// <summary>
        /// Unlike the three methods above, this returns the new List from FindAll instead of an
        /// array.
        /// </summary>
        public List<Promotion2> GetPromotion2sByInvdate(DateTime invdate)
        {
            return DataPromotion2List.FindAll(d => invdate >= d.active_from && invdate <= d.active_to);
        }

        /// <summary>
        /// Delegates to SaleManager.SaveVoucher, and IsNewVoucher is cleared only on success.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> Save(SaleVoucherSync saleVoucher)
        {
            if (await Globals.SaleManager.SaveVoucher(saleVoucher))
            {
                IsNewVoucher = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as Save, but through SaveTempVoucher with false as its second argument.
        /// </summary>
        public async Task<bool> TempSave(SaleVoucherSync saleVoucher)
        {
            if (await Globals.SaleManager.SaveTempVoucher(saleVoucher, false))
            {
                IsNewVoucher = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for a null voucher. Otherwise it holds the shared semaphore for the whole
        /// delete, and the finally block releases it on every return path.
        /// </summary>
        public async Task<bool> Delete(SaleVoucherSync saleVoucher)
        {
            if (saleVoucher == null)
                return false;

            await Variables.semaphore.WaitAsync();

            try
            {
                // Only server-side vouchers whose invtype is not "t" go through the API; all
                // others are deleted from local storage only.
                if (saleVoucher.is_serverdata && saleVoucher.invtype != "t")
                {
                    // Returns false without touching any data when the connection check fails.
                    if (!await Globals.Functions.IsConnectedWithServerAndShowAlert())
                        return false;

                    // The API result decides the next step. Zero shows a cannot-delete message and
                    // returns false. A positive result marks the voucher not dirty and deletes its
                    // PDF and attachment blobs when their URLs are set. A negative result deletes
                    // the local record.
                    var result = await APIAccess.sale_voucher.Delete(saleVoucher);
                    if (result == 0)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.CannotDeleteVoucher);
                        return false;
                    }

                    if (result > 0)
                    {
                        saleVoucher.dirty = false;

                        if (!string.IsNullOrWhiteSpace(saleVoucher.url_v_pdf))
                        {
                            await AzureBlobHelper.BlobStorage.DeleteFileAsync(saleVoucher.url_v_pdf);
                        }

                        if (!string.IsNullOrWhiteSpace(saleVoucher.url_attach))
                        {
                            await AzureBlobHelper.BlobStorage.DeleteFileAsync(saleVoucher.url_attach);
                        }
                    }
                    else
                        await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);
                }
                else
                    await DataAccess.SaleVoucher.DeleteAsync(saleVoucher.voucherid);

                // Set on every successful path so the sale voucher list reloads its data.
                Globals.ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }


        public async Task<bool> LockUnlock(SaleVoucherSync saleVoucher, bool isLock)
        {
            if (saleVoucher == null)
                return false;

            saleVoucher.@lock = isLock;
            try
            {
                return await Globals.SaleManager.SaveVoucher(saleVoucher);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                return false;
            }
        }
    }
}
