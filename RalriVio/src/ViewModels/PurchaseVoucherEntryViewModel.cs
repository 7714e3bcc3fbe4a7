/*
 * Backs a purchase voucher entry screen by loading item, group, pricing, promotion, account,
 * warehouse, currency and tag data from DataManager and turning the item catalogue into a
 * filtered, sorted list of display rows. LoadItemsCommand drives the main flow: a full load
 * replaces AllDataItem, then GetData fills the lookup lists and the id dictionaries, and
 * FilterData rebuilds DataItemList from the selected group, sub-group and search text.
 * LoadRequestItemsCommand fetches the branch's purchase request items from the server and attaches
 * item, group and sub-group objects from those dictionaries, so it relies on GetData having run
 * first. Save, Delete and LockUnlock persist a voucher, and the many bindable flags decide which
 * page actions are shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APIAccess;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using Extensions = RalriVio.Globals.Extensions;
using AzureBlobHelper;
using System.IO;
using Account = RalriVio.Models.Account;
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
using PurchaseSupplier = RalriVio.Models.PurchaseSupplier;
using Tag = RalriVio.Models.Tag;
using TaskInfo = RalriVio.Models.TaskInfo;
using Warehouse = RalriVio.Models.Warehouse;


namespace RalriVio.ViewModels
{
    public class PurchaseVoucherEntryViewModel:BaseViewModel
    {
        /// <summary>
        /// Resolved from DependencyService in the constructor, so it is null if no
        /// IAudioPlayerService implementation is registered on the platform.
        /// </summary>
        public IAudioPlayerService AudioPlayer;
        /// <summary>
        /// Invoked only after a full reload, once GetData has finished; a filter-only run of
        /// LoadItemsCommand does not raise it.
        /// </summary>
        public Action GetDataSuccess;
        Command secondaryToolbarCommand;
        
        /// <summary>
        /// Read directly by FilterData; assigning the SearchText property instead also triggers a
        /// refilter.
        /// </summary>
        private string searchText;
        private decimal totalLandedCost;
        private bool isBusyRequestItems;
        private bool isSelectedAll;
        /// <summary>
        /// Starts true while every other Show flag starts false, so only the save action is visible
        /// until the page sets the rest.
        /// </summary>
        private bool showSave = true;
        private bool showDeliver;
        private bool showPayment;
        private bool showSecondaryDetail;
        private bool showPrev;
        private bool showNext;
        private bool showNew;
        private bool showRequestedItems;
        private bool showChangeToPurchaseInvoice;
        private bool showChangeToProforma;
        private bool showDelete;
        private bool showUnlock;
        private bool showLock;
        private bool showPrint;
        private bool showAttachment;
        private bool showPreview;
        private bool showExpenseList;
        private bool showExpenseEntry;
        private bool showSupplierDashboard;
        private bool showPurchaseVoucherList;
        private bool isnewvoucher;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        private bool isVisibleTag;
        private bool isSigned;
        private ItemGroup selectedItemGroup;
        private ItemSubGroup selectedItemSubGroup;
        private PurchaseSupplier saleCustomer;

        private List<PriceType> priceTypeList;
        private List<DemandAmount> dataDemandAmountList;
        private List<DemandDiscount> dataDemandDiscountList;
        private List<Promotion> dataPromotionList;
        private List<Promotion2> dataPromotion2List;

        /// <summary>
        /// Every collection is created up front so bindings and FilterData see empty lists instead
        /// of null before GetData runs. GetData later assigns new instances to
        /// AllDataItemMultiBarcode and the three dictionaries, so references taken to those before
        /// loading go stale.
        /// </summary>
        public PurchaseVoucherEntryViewModel()
        {
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            AllDataItem = new ObservableRangeCollection<Item>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();

            AllDataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();

            AllDataTaskList = new ObservableRangeCollection<TaskInfo>();
            DataTaskList = new ObservableRangeCollection<TaskInfo>();

            DataPurchaseRequestItemList = new ObservableRangeCollection<PurchaseRequestItem>();

            DataOptionValueList = new List<OptionValue>();

            AllDataTagList = new ObservableRangeCollection<Tag>();
            DataTagList = new ObservableRangeCollection<Tag>();
            SelectableDataTagList = new ObservableRangeCollection<Tag>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();

            DataPriceTypeList = new List<PriceType>();

            DataDemandAmountList = new List<DemandAmount>();

            DataDemandDiscountList = new List<DemandDiscount>();

            DataPromotionList = new List<Promotion>();

            DataPromotion2List = new List<Promotion2>();

            DataAccountList = new List<Account>();

            DataWarehouseList = new List<Warehouse>();

            DataCurrencyList = new List<Currency>();

            Item_Dict = new Dictionary<Guid,ItemSync>();

            Item_Group_Dict = new Dictionary<Guid, ItemGroup>();

            Item_SubGroup_Dict = new Dictionary<Guid, ItemSubGroup>();

            // The command parameter becomes isFilter: null asks for a full reload from
            // DataManager, while any non-null value only refilters the items already held.
            LoadItemsCommand = new Command(async (obj) => await ExecuteLoadItemsCommand(obj));
            LoadRequestItemsCommand = new Command(async ()=>await ExecuteLoadRequestItemsCommand());

            AudioPlayer = DependencyService.Get<IAudioPlayerService>();
        }

        /// <summary>
        /// The IsBusy guard drops a call made while another is running; it does not queue it.
        /// Exceptions from loading or filtering are logged and swallowed, and the finally block
        /// always clears IsBusy, so the command can run again after a failure.
        /// </summary>
        private async Task ExecuteLoadItemsCommand(object isFilter)
        {
            
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {

                // Full reload path: AllDataItem must be filled before FilterData reads it, and
                // GetData must finish before GetDataSuccess fires, so listeners see the lookup
                // lists already loaded.
                if (isFilter == null)
                {
                    AllDataItem.Clear();
                    var data = await DataManager.GetItems();
                    AllDataItem.ReplaceRange(data);

                    await GetData();

                    GetDataSuccess?.Invoke();
                }

                // Runs on both paths, so a filter-only call still rebuilds DataItemList from the
                // current AllDataItem.
                FilterData();


            }
            catch (Exception ex)
            {
                Logger.Log("ExecuteLoadItemsCommand error => " + ex.Message, "PurchaseVoucherViewModel");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Uses its own IsBusyRequestItems flag, so it can run alongside an item load but not
        /// alongside itself. An early return when the server is unreachable still passes through
        /// the finally block and clears the flag, leaving the previous request list untouched.
        /// </summary>
        private async Task ExecuteLoadRequestItemsCommand()
        {

            if (IsBusyRequestItems)
                return;

            IsBusyRequestItems = true;

            try
            {

                if (!await Functions.IsConnectedWithServer())
                {
                    return;
                }
                // The list is cleared only after the connection check succeeds, so an offline
                // attempt keeps the old rows on screen.
                DataPurchaseRequestItemList.Clear();
                var data = (await APIAccess.purchase_request.GetPurchaseRequestItems(Variables.CurrentUser.branchid)).ToDerived<Model.purchase_request_item, PurchaseRequestItem>();
                // Lookups go through the dictionaries GetData fills; before GetData runs they are
                // empty, so rows keep their itemid but get no item object. Any id missing from a
                // dictionary leaves that reference unset rather than throwing.
                foreach (var d in data)
                {
                    if (d.itemid.HasValue)
                    {
                        if (Item_Dict.ContainsKey(d.itemid.Value))
                        {
                            // The group and sub-group are written onto the ItemSync object held in
                            // Item_Dict, so every request row that points at the same item shares
                            // and updates that one instance.
                            d.item = Item_Dict[d.itemid.Value];
                            if (d.item is not null)
                            {
                                if (d.item.groupid.HasValue)
                                {
                                    if (Item_Group_Dict.ContainsKey(d.item.groupid.Value))
                                    {
                                        d.item.item_group = Item_Group_Dict[d.item.groupid.Value];
                                    }
                                }

                                if (d.item.subgroupid.HasValue)
                                {
                                    if (Item_SubGroup_Dict.ContainsKey(d.item.subgroupid.Value))
                                    {
                                        d.item.item_subgroup = Item_SubGroup_Dict[d.item.subgroupid.Value];
                                    }
                                }
                            }
                        }
                    }
                }
                DataPurchaseRequestItemList.ReplaceRange(data);

            }
            catch (Exception ex)
            {
                Logger.Log("ExecuteLoadRequestItemsCommand error => " + ex.Message, "PurchaseVoucherViewModel");
            }
            finally
            {
                IsBusyRequestItems = false;
            }
        }
        
        /// <summary>
        /// Loads each lookup set in a fixed order and stops at the first exception, which is logged
        /// and swallowed. Lists already cleared and refilled keep their new data, and the later
        /// ones keep whatever they held before.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                AllDataItemMultiBarcode = await DataManager.GetItemMultiBarcodes();
               
                DataItemGroupList.Clear();
                var groupList = await DataManager.GetItemGroups();
                // The list is sorted by name, and then the Guid.Empty entry labelled Variables.All
                // is put at index 0. FilterData picks the first entry as its default group and
                // treats Guid.Empty as no group filter, so this entry must stay first.
                DataItemGroupList.ReplaceRange(groupList?.OrderBy(i => i.group_name));
                DataItemGroupList.Insert(0, new ItemGroup { groupid = Guid.Empty, group_name = Variables.All });

                AllDataItemSubGroupList.Clear();
                var subGroupList = await DataManager.GetItemSubGroups();
                AllDataItemSubGroupList.ReplaceRange(subGroupList?.OrderBy(i => i.subgroupname));

                DataPriceTypeList.Clear();
                var priceList = await DataManager.GetPriceTypes();
                // Sorted by priceid so price types appear in id order and not in storage order.
                DataPriceTypeList.AddRange(priceList.OrderBy(d=>d.priceid));

                DataPromotionList.Clear();
                var promotionList = await DataManager.GetPromotions();
                DataPromotionList.AddRange(promotionList);

                DataPromotion2List.Clear();
                var promotionList2 = await DataManager.GetPromotion2s();
                DataPromotion2List.AddRange(promotionList2);
               

                DataDemandDiscountList.Clear();
                var demandDiscountList = await DataManager.GetDemandDiscounts();
                // Only entries whose creditnote flag is false are kept; the same rule is applied
                // to demand amounts below.
                DataDemandDiscountList.AddRange(demandDiscountList.FindAll(dd => !dd.creditnote));

                DataDemandAmountList.Clear();
                var demandAmountList = await DataManager.GetDemandAmounts();
                DataDemandAmountList.AddRange(demandAmountList.FindAll(dd=>!dd.creditnote));

                DataOptionValueList.Clear();
                var optionValueList = await DataManager.GetOptionVaues();
                // Keeps only option values whose otype is exactly "P", which is a case-sensitive
                // match.
                DataOptionValueList.AddRange(optionValueList.FindAll(d => d.otype == "P"));

               

                DataAccountList.Clear();
               
                var accountList = await DataManager.GetAccountsByBranchAndPermission();
                DataAccountList.AddRange(accountList);

                DataWarehouseList.Clear();
               
                var warehouseList = await DataManager.GetWarehousesByBranchAndPermission();
                DataWarehouseList.AddRange(warehouseList);

                DataCurrencyList.Clear();

                var currencyList = await DataManager.GetCurrencies();
                DataCurrencyList.AddRange(currencyList);

                AllDataTagList.Clear();
                var tagList = await DataManager.GetTags();
                // Keeps only tags of type "purchase_voucher", and the tag area is shown only when
                // at least one remains.
                AllDataTagList.ReplaceRange(tagList.FindAll(d => d.tag_type == "purchase_voucher"));

                IsVisibleTag = AllDataTagList.Count > 0;

                // These replace the dictionaries created in the constructor.
                // LoadRequestItemsCommand reads them to attach items, groups and sub-groups to
                // request rows.
                Item_Dict = await DataManager.GetItemDictionary();
                Item_Group_Dict = await DataManager.GetItemGroupDictionary();
                Item_SubGroup_Dict = await DataManager.GetItemSubGroupDictionary();
                // Calls .Value on default_warehouseid, so a user with no default warehouse throws
                // here. The catch logs it, and CurrentWarehouse keeps its previous value, while
                // every list above is already loaded.
                var warehouse= await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                CurrentWarehouse = warehouse;
            }
            catch (Exception ex)
            {
                Logger.Log("GetData error => " + ex.Message, "SaleVoucherViewModel");
            }
        }

        /// <summary>
        /// Rebuilds DataItemList from AllDataItem in four stages: group filter, sub-group filter,
        /// text search, then extra rows for multi-barcode matches. Each row is then mapped to
        /// ItemListVir and sorted by name. Any exception is shown in an error dialog rather than
        /// logged, and DataItemList stays empty because it was cleared first.
        /// </summary>
        public void FilterData()
        {
            try
            {
               
                DataItemList.Clear();

                if (SelectedItemGroup == null)
                {
                    // Falls back to the first group, which GetData makes the "All" entry. If
                    // GetData has not filled DataItemGroupList, First() throws and the error
                    // dialog is shown.
                    SelectedItemGroup = DataItemGroupList.First();
                }

                var searchLower = searchText?.ToLower();

                // A Guid.Empty groupid means the "All" entry, so no group filter is applied. For
                // example, choosing a real group G keeps only items whose groupid equals G.
                IEnumerable<Item> all_data_item = SelectedItemGroup.groupid != Guid.Empty 
                                                ? AllDataItem.Where(group => group.groupid == SelectedItemGroup.groupid)
                                                : AllDataItem;

                // A null sub-group means no sub-group filter. Otherwise the sub-group filter is
                // added to the group filter, so both must match.
                all_data_item = SelectedItemSubGroup !=null? all_data_item.Where(sub=>sub.subgroupid==SelectedItemSubGroup.subgroupid): all_data_item;

                if (!string.IsNullOrWhiteSpace(searchLower))
                {
                   
                    // Three search modes depend on options. With MsBsm, the name must contain the
                    // text but the code or barcode must equal it exactly. With ISMCM, name, code
                    // and barcode may all contain it. Otherwise each must start with it, compared
                    // ordinally. For the text "ab", an item named "Cab" matches in the first two
                    // modes but not the third.
                    if (Options.options.MsBsm)
                    {
                        all_data_item = all_data_item.Where(d => (d.item_name?.ToLower().Contains(searchLower) ?? false) || (d.item_code?.ToLower() == searchLower) || (d.barcode?.ToLower() == searchLower));
                    }
                    else if (Options.options.ISMCM)
                    {
                        all_data_item = all_data_item.Where(d => (d.item_name?.ToLower().Contains(searchLower) ?? false) || (d.item_code?.ToLower().Contains(searchLower) ?? false) || (d.barcode?.ToLower().Contains(searchLower) ?? false));
                    }
                    else
                    {
                        all_data_item = all_data_item.Where(d => (d.item_name?.ToLower().StartsWith(searchLower, StringComparison.Ordinal) ?? false) || (d.item_code?.ToLower().StartsWith(searchLower, StringComparison.Ordinal) ?? false) || (d.barcode?.ToLower().StartsWith(searchLower, StringComparison.Ordinal) ?? false));
                    }
                   
                }

                if (!string.IsNullOrWhiteSpace(searchLower))
                {
                    // Multi-barcode rows match on an exact, case-insensitive code or barcode. The
                    // item used for every clone is looked up from the first match's item_code
                    // only.
                    var findItms=AllDataItemMultiBarcode.FindAll(imb => imb.item_code?.ToLower() == searchLower || imb.barcode?.ToLower() == searchLower);

                    Item item = null;
                    var m_barcode = findItms.FirstOrDefault();
                    if (m_barcode is not null)
                        item=AllDataItem.FirstOrDefault(imb=>imb.item_code?.ToLower() == m_barcode.item_code?.ToLower());

                    // Each matching row whose item_code exactly equals the looked-up item's code,
                    // with case counted, adds a clone of that item with the row's barcode shown as
                    // its item_code. For example, searching "x9" with a row {item_code "P1",
                    // barcode "X9"} and an item coded "P1" adds a copy of P1 listed under code
                    // "X9". The clone leaves the item in AllDataItem unchanged.
                    if(findItms.Count>0 && item!=null)
                    {
                        foreach (var itm in findItms)
                        {
                            Item tmp_item = Globals.Functions.CloneObj<Item>(item);
                            if(tmp_item.item_code == itm.item_code)
                            {
                                tmp_item.item_code = itm.barcode;
                                // The Add extension's returned sequence replaces all_data_item, so
                                // the clones go through the same projection and sorting below.
                                all_data_item=all_data_item.Add(tmp_item);
                            }
                            
                        }
                    }
                   
                }

                if (all_data_item == null)
                {
                    return;
                }

                // The projection is lazy and only runs when AddRange enumerates it, so all the
                // filters above are evaluated at that point. Each row starts with the default
                // currency and a price of 0, so pricing is left for later steps to fill in.
                var hh = all_data_item.Select(x => new ItemListVir
                {
                    itemid = x.itemid,
                    costing_sorting_no = x.costing_sorting_no,
                    costing_require_qty = x.costing_require_qty,
                    costing_itemid = x.costing_itemid,
                    parent_require_qty = x.parent_require_qty,
                    parent_itemid = x.parent_itemid,

                    @lock = x.@lock,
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
                    imgurl = x.imgurl,
                    imgsource = x.imgurl != null ? Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, Path.GetFileNameWithoutExtension(x.imgurl) + "_t" + Path.GetExtension(x.imgurl)) ?? "noitemimage.png" : "noitemimage.png",
                    userid = x.userid,
                    weight = x.weight,
                    dirty = x.dirty,
                    dirtyat = x.dirtyat,
                    isshowimageview = Options.options.SiiMa,
                    mo = x.mo,
                    currid=Variables.DefaultCurrencyId,
                    price=0,
                    package = x.package
                });

                // Sorting by name comes last, so a multi-barcode clone sits beside its name-mates
                // rather than at the end.
                hh = hh.OrderBy(l => l.item_name);

                // The whole range is added in a single call using the Add change action.
                DataItemList.AddRange(hh, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            catch (Exception ex)
            {
                AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        public ObservableRangeCollection<ItemListVir> DataItemList { get; set; }
        public ObservableRangeCollection<Item> AllDataItem { get; set; }
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }

        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }

        public ObservableRangeCollection<ItemSubGroup> AllDataItemSubGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> DataItemSubGroupList { get; set; }

        public ObservableRangeCollection<TaskInfo> AllDataTaskList { get; set; }
        public ObservableRangeCollection<TaskInfo> DataTaskList { get; set; }
        public ObservableRangeCollection<PurchaseRequestItem> DataPurchaseRequestItemList { get; set; }
        public ObservableRangeCollection<Tag> AllDataTagList { get; set; }
        public ObservableRangeCollection<Tag> DataTagList { get; set; }
        public ObservableRangeCollection<Tag> SelectableDataTagList { get; set; }
        public List<OptionValue> DataOptionValueList { get; set; }
        public List<Account> DataAccountList { get; set; }
        public List<Warehouse> DataWarehouseList { get; set; }
        public List<Currency> DataCurrencyList { get; set; }
        /// <summary>
        /// Item ids map to ItemSync objects used to give request rows their item. The group and
        /// sub-group dictionaries below are used the same way.
        /// </summary>
        public Dictionary<Guid, ItemSync> Item_Dict { get; set; }
        public Dictionary<Guid, ItemGroup> Item_Group_Dict { get; set; }
        public Dictionary<Guid, ItemSubGroup> Item_SubGroup_Dict { get; set; }
        public Warehouse CurrentWarehouse { get; set; }










            #region Save
        /// <summary>
        /// Returns PurchaseManager's result. Only a successful save clears IsNewVoucher, so a
        /// failed save keeps the voucher treated as new.
        /// </summary>
        public async Task<bool> Save(Models.PurchaseVoucher purchaseVoucher)
        {
            var result=await PurchaseManager.SaveVoucher(purchaseVoucher);
            if (result)
            {
                IsNewVoucher = false;
                return true;
            }
                
            return false;
        }
        #endregion

        #region Delete 
        /// <summary>
        /// Holds the shared Variables.semaphore for the whole delete, and the finally block
        /// releases it on every return path, including the early offline return and exceptions.
        /// Server vouchers go through the API, and others are removed from local storage. Any path
        /// that returns true also marks the voucher list for refresh.
        /// </summary>
        public async Task<bool> Delete(Models.PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher == null)
                return false;

            await Variables.semaphore.WaitAsync();
            try
            {
                if (purchaseVoucher.is_serverdata)
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                    {
                        return false;
                    }
                    var result=await APIAccess.purchase_voucher.Delete(purchaseVoucher);
                    // The API result picks the branch. Zero means the server refused, so the user
                    // is told and nothing changes. A positive result means it was deleted on the
                    // server, so the voucher is marked clean and any stored attachment blob is
                    // removed. A negative result deletes only the local copy.
                    if (result == 0)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.CannotDeleteVoucher);
                        return false;
                    }
                    else if (result > 0)
                    {
                        purchaseVoucher.dirty = false;

                        if (!string.IsNullOrWhiteSpace(purchaseVoucher.imgurl))
                        {
                            await BlobStorage.DeleteFileAsync(purchaseVoucher.imgurl);
                        }
                    }
                    else
                    { await DataAccess.PurchaseVoucher.DeleteAsync(purchaseVoucher.voucherid); };
                }
                else
                {
                    await DataAccess.PurchaseVoucher.DeleteAsync(purchaseVoucher.voucherid);
                }
                ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = true;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the API, blob or local delete are shown to the user and reported
                // as false; the semaphore is still released.
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }
        #endregion

        #region LockUnlock
        /// <summary>
        /// Sets the lock flag on the voucher object before saving it, so the change stays on the
        /// in-memory voucher even when the save returns false or throws. Exceptions are shown as a
        /// long toast instead of propagating.
        /// </summary>
        public async Task<bool> LockUnlock(Models.PurchaseVoucher purchaseVoucher, bool isLock)
        {
            if (purchaseVoucher == null)
                return false;

            purchaseVoucher.@lock = isLock;

            try
            {
                return await PurchaseManager.SaveVoucher(purchaseVoucher);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message.ToString());
                return false;
            }
        }
        #endregion

#region Properties
        public Command LoadItemsCommand { get; set; }
        public Command LoadRequestItemsCommand { get; set; }
        public Command<SwipeDirection> SwipeCommand { get; set; }
        public Command SecondaryToolbarCommand
        {
            get => secondaryToolbarCommand;
            set
            {
                secondaryToolbarCommand = value;
                OnPropertyChanged(nameof(SecondaryToolbarCommand));
            }
        }

        /// <summary>
        /// Refilters only when the text actually changes, so assigning the same value does not
        /// rebuild DataItemList.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged("SearchText");
                    FilterData();
                }
            }
        }

        public decimal TotalLandedCost
        {
            get { return totalLandedCost; }
            set { totalLandedCost = value; OnPropertyChanged("TotalLandedCost"); }
        }

        /// <summary>
        /// The guard flag for ExecuteLoadRequestItemsCommand, raised through SetProperty so the
        /// page can bind a loading indicator to it.
        /// </summary>
        public bool IsBusyRequestItems
        {
            get { return isBusyRequestItems; }
            set { SetProperty(ref isBusyRequestItems, value); }
        }

        public bool IsSelectedAll
        {
            get { return isSelectedAll; }
            set { SetProperty(ref isSelectedAll, value); }
        }

        public bool ShowSave
        {
            get { return showSave; }
            set { SetProperty(ref showSave, value); }
        }

        public bool ShowDeliver
        {
            get { return showDeliver; }
            set { SetProperty(ref showDeliver, value); }
        }

        public bool ShowPayment
        {
            get { return showPayment; }
            set { SetProperty(ref showPayment, value); }
        }

        public bool ShowSecondaryDetail
        {
            get { return showSecondaryDetail; }
            set { SetProperty(ref showSecondaryDetail, value); }
        }

        public bool ShowPrev
        {
            get { return showPrev; }
            set { SetProperty(ref showPrev, value); }
        }

        public bool ShowNext
        {
            get { return showNext; }
            set { SetProperty(ref showNext, value); }
        }

        public bool ShowNew
        {
            get { return showNew; }
            set { SetProperty(ref showNew, value); }
        }

        public bool ShowRequestedItems
        {
            get { return showRequestedItems; }
            set { SetProperty(ref showRequestedItems, value); }
        }

        public bool ShowChangeToPurchaseInvoice
        {
            get { return showChangeToPurchaseInvoice; }
            set { SetProperty(ref showChangeToPurchaseInvoice, value); }
        }

        public bool ShowChangeToProforma
        {
            get { return showChangeToProforma; }
            set { SetProperty(ref showChangeToProforma, value); }
        }

        public bool ShowDelete
        {
            get { return showDelete; }
            set { SetProperty(ref showDelete, value); }
        }

        public bool ShowUnlock
        {
            get { return showUnlock; }
            set { SetProperty(ref showUnlock, value); }
        }

        public bool ShowLock
        {
            get { return showLock; }
            set { SetProperty(ref showLock, value); }
        }

        public bool ShowPrint
        {
            get { return showPrint; }
            set { SetProperty(ref showPrint, value); }
        }

        public bool ShowAttachment
        {
            get { return showAttachment; }
            set { SetProperty(ref showAttachment, value); }
        }

        public bool ShowPreview
        {
            get { return showPreview; }
            set { SetProperty(ref showPreview, value); }
        }


        public bool ShowExpenseList
        {
            get { return showExpenseList; }
            set { SetProperty(ref showExpenseList, value); }
        }

        public bool ShowExpenseEntry
        {
            get { return showExpenseEntry; }
            set { SetProperty(ref showExpenseEntry, value); }
        }

        public bool ShowSupplierDashboard
        {
            get { return showSupplierDashboard; }
            set { SetProperty(ref showSupplierDashboard, value); }
        }

        public bool ShowPurchaseVoucherList
        {
            get { return showPurchaseVoucherList; }
            set { SetProperty(ref showPurchaseVoucherList, value); }
        }

        /// <summary>
        /// Cleared by Save after a successful save; the shown code does not set it to true.
        /// </summary>
        public bool IsNewVoucher
        {
            get { return isnewvoucher; }
            set { SetProperty(ref isnewvoucher, value); }
        }

        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set { isVisibleTabletLabel = value; OnPropertyChanged("IsVisibleTabletLabel"); }
        }

        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set { isVisibleMobileLabel = value; OnPropertyChanged("IsVisibleMobileLabel"); }
        }

        /// <summary>
        /// Set by GetData to whether any purchase voucher tags were loaded.
        /// </summary>
        public bool IsVisibleTag
        {
            get { return isVisibleTag; }
            set { isVisibleTag = value; OnPropertyChanged("IsVisibleTag"); }
        }

        public bool IsSigned
        {
            get { return isSigned; }
            set { isSigned = value; OnPropertyChanged("IsSigned"); }
        }

        /// <summary>
        /// Changing the group or sub-group does not refilter by itself. FilterData reads these on
        /// its next call, and it sets the group to the "All" entry when it is null.
        /// </summary>
        public ItemGroup SelectedItemGroup
        {
            get { return selectedItemGroup; }
            set { SetProperty(ref selectedItemGroup, value); }
        }

        public ItemSubGroup SelectedItemSubGroup
        {
            get { return selectedItemSubGroup; }
            set { SetProperty(ref selectedItemSubGroup, value); }
        }

        /// <summary>
        /// The supplier chosen for the voucher, stored in the saleCustomer field.
        /// </summary>
        public PurchaseSupplier Supplier
        {
            get { return saleCustomer; }
            set { SetProperty(ref saleCustomer, value); }
        }

        /// <summary>
        /// These lookup lists notify on reassignment only. GetData refills them in place with Clear
        /// and AddRange, which raises no change notification because they are plain List instances.
        /// </summary>
        public List<PriceType> DataPriceTypeList
        {
            get { return priceTypeList; }
            set { priceTypeList = value; OnPropertyChanged("DataPriceTypeList"); }
        }
        public List<DemandAmount> DataDemandAmountList
        {
            get { return dataDemandAmountList; }
            set { dataDemandAmountList = value; OnPropertyChanged("DataDemandAmountList"); }
        }
        public List<DemandDiscount> DataDemandDiscountList
        {
            get { return dataDemandDiscountList; }
            set { dataDemandDiscountList = value; OnPropertyChanged("DataDemandDiscountList"); }
        }
        public List<Promotion> DataPromotionList
        {
            get { return dataPromotionList; }
            set { dataPromotionList = value; OnPropertyChanged("DataPromotionList"); }
        }
        public List<Promotion2> DataPromotion2List
        {
            get { return dataPromotion2List; }
            set { dataPromotion2List = value; OnPropertyChanged("DataPromotion2List"); }
        }
#endregion

    }
}
