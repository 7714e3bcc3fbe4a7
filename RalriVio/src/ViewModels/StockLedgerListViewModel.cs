/*
 * Loads stock ledger rows for the current user's default warehouse over a date range and narrows
 * them for display by group, subgroup and search text. ExecuteLoadItemsCommand with a null
 * parameter first loads the reference data: item ids, an item lookup, extra barcodes, groups,
 * subgroups, the warehouse name and the saved dates. It then calls GetData, which asks the API for
 * ledger rows, attaches each row's item and stores the rows in AllDataList. FilterData then
 * rebuilds DataList from AllDataList alone, so changing a filter needs no new fetch. A non-null
 * parameter skips the reference load and only fetches again.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ItemGroup = RalriVio.Models.ItemGroup;
using ItemMultiBarcode = RalriVio.Models.ItemMultiBarcode;
using ItemSubGroup = RalriVio.Models.ItemSubGroup;

namespace RalriVio.ViewModels
{
    public class StockLedgerListViewModel : BaseViewModel
    {
        #region Properties and Fields
        private string searchText;
        private string groupSubgroupName;
        private string warehouseName;
        private ItemGroup selectedItemGroup;
        private ItemSubGroup selectedItemSubGroup;
        private DateTime selectedsDate = DateTime.Today;
        private DateTime selectedeDate = DateTime.Today;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        private bool isVisibleGroupSubgroupLabel;
        /// <summary>
        /// Holds every row from the last fetch; FilterData reads only this list, and DataList is
        /// the filtered, name-sorted copy shown to the user.
        /// </summary>
        public ObservableRangeCollection<StockLedger> AllDataList { get; set; }
        public ObservableRangeCollection<StockLedger> DataList { get; set; }
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> DataItemSubGroupList { get; set; }
        /// <summary>
        /// Ids sent with each ledger request; only items whose item_type is not 1 are included.
        /// </summary>
        public Guid[] ItemIdList { get; set; }
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Lookup by itemid used to attach an item to each ledger row; rows with no entry keep a
        /// null item and are dropped by any group or subgroup filter.
        /// </summary>
        public Dictionary<Guid, ItemSync> ItemDict { get; set; }
        /// <summary>
        /// Extra barcodes searched by FilterData; a match is turned into its item_code, so an item
        /// can be found by a barcode other than its own.
        /// </summary>
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
            }
        }
        public string GroupSubgroupName
        {
            get => groupSubgroupName;
            set
            {
                groupSubgroupName = value;
                OnPropertyChanged(nameof(GroupSubgroupName));
            }
        }
        public string WarehouseName
        {
            get => warehouseName;
            set
            {
                // Percent-escapes are decoded, so "Main%20Store" becomes "Main Store"; null
                // becomes an empty string.
                warehouseName = value != null ? Uri.UnescapeDataString(value) : string.Empty;
                OnPropertyChanged(nameof(WarehouseName));
            }
        }
        public ItemGroup SelectedItemGroup
        {
            get => selectedItemGroup;
            set => SetProperty(ref selectedItemGroup, value, nameof(SelectedItemGroup));
        }
        public ItemSubGroup SelectedItemSubGroup
        {
            get => selectedItemSubGroup;
            set => SetProperty(ref selectedItemSubGroup, value, nameof(SelectedItemSubGroup));
        }
        public DateTime SelectedsDate
        {
            get => selectedsDate;
            set => SetProperty(ref selectedsDate, value, nameof(SelectedsDate));
        }
        public DateTime SelectedeDate
        {
            get => selectedeDate;
            set => SetProperty(ref selectedeDate, value, nameof(SelectedeDate));
        }
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }
        public bool IsVisibleGroupSubgroupLabel
        {
            get => isVisibleGroupSubgroupLabel;
            set
            {
                isVisibleGroupSubgroupLabel = value;
                OnPropertyChanged(nameof(IsVisibleGroupSubgroupLabel));
            }
        }
        #endregion
        public StockLedgerListViewModel()
        {
            Title = AppResources.StockLedger;

            AllDataList = new ObservableRangeCollection<StockLedger>();
            DataList = new ObservableRangeCollection<StockLedger>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();
            DataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();
            ItemIdList = new Guid[] { };
            ItemDict = new Dictionary<Guid, ItemSync>();
            LoadItemsCommand = new Command(async obj => await ExecuteLoadItemsCommand(obj));
        }

        #region Commands Execution and Functions
        private async Task ExecuteLoadItemsCommand(object param)
        {
            // A call made while a load is running returns at once and does nothing.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Null means a full reload of the reference data; any other value only refreshes
                // the ledger rows.
                if (param == null)
                {
                    List<ItemSync> Items = await DataManager.GetItems();
                    ItemIdList = Items.FindAll(i => i.item_type != 1).Select(d => d.itemid).ToArray();
                    // ToDictionary throws if two items share an itemid, and the exception ends in
                    // the error dialog below.
                    ItemDict = Items.ToDictionary(d => d.itemid, d => d);
                    AllDataItemMultiBarcode = await DataManager.GetItemMultiBarcodes();

                    DataItemGroupList.Clear();
                    List<ItemGroup> ItemGroup = await DataManager.GetItemGroups();
                    DataItemGroupList.ReplaceRange(ItemGroup.OrderBy(i => i.group_name));
                    // The "All" entry is inserted after sorting, so it is always at index 0; its
                    // Guid.Empty is what FilterData reads as no group filter.
                    DataItemGroupList.Insert(0, new ItemGroup { groupid = Guid.Empty, group_name = Variables.All });

                    DataItemSubGroupList.Clear();
                    List<ItemSubGroup> ItemSubGroup = await DataManager.GetItemSubGroups();
                    DataItemSubGroupList.ReplaceRange(ItemSubGroup.OrderBy(i => i.subgroupname));

                    // Needs the current user to have a default warehouse id, since .Value on an
                    // empty nullable throws.
                    Models.Warehouse warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                    WarehouseName = warehouse?.name;

                    // Saved dates are applied before GetData so the first fetch uses them.
                    await SetFilterFieldData();
                }

                await GetData();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so a failed load never blocks later calls.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Public, so the view can refresh rows directly; on failure it only shows the error,
        /// leaving AllDataList empty and DataList unchanged.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                AllDataList.Clear();
                // Moves the end date to the last second of its day so that day is fully included,
                // e.g. 5 March 00:00 becomes 5 March 23:59:59; writing it back keeps repeated
                // calls stable.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                var param = new Query2DateGuidsParameter { startDate = SelectedsDate, endDate = SelectedeDate, hidezero = true, ids = ItemIdList };
                var data = await APIAccess.stock_ledger.calculate_all_item_of_abranch_items(Variables.CurrentUser.default_warehouseid.Value, param);
                List<StockLedger> stockLedgerList = data.ToDerived<stock_ledger, StockLedger>();

                foreach (StockLedger Ol in stockLedgerList)
                {
                    // Rows whose item is not in ItemDict keep a null item.
                    if (ItemDict.ContainsKey(Ol.itemid))
                        Ol.item = ItemDict[Ol.itemid];
                }

                AllDataList.AddRange(stockLedgerList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                // Applies the current filters to the freshly loaded rows.
                FilterData();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Chains the filters lazily on AllDataList; the query only runs when DataList is replaced
        /// at the end.
        /// </summary>
        public void FilterData()
        {
            // With no group chosen, falls back to the first entry, normally "All"; if the group
            // list is empty the method stops and DataList keeps its old contents.
            if (SelectedItemGroup == null)
            {
                SelectedItemGroup = DataItemGroupList.FirstOrDefault();
                if (SelectedItemGroup == null)
                    return;
            }

            // Lowercased once here; every comparison below lowercases its field too, so the search
            // ignores case.
            string text = searchText?.ToLower();
            var _StockLedgerList = AllDataList.AsEnumerable();

            if (SelectedItemGroup.groupid != Guid.Empty)
                _StockLedgerList = _StockLedgerList.Where(d => d.item != null && d.item.groupid == SelectedItemGroup.groupid);

            if (SelectedItemSubGroup != null)
                _StockLedgerList = _StockLedgerList.Where(d => d.item != null && d.item.subgroupid == SelectedItemSubGroup.subgroupid);

            if (!string.IsNullOrWhiteSpace(text))
            {
                // Item codes of every extra barcode containing the text; this check uses Contains
                // whichever match mode applies below.
                List<string> item_code_list = AllDataItemMultiBarcode.FindAll(b => b.barcode?.ToLower().Contains(text) ?? false).Select(s => s.item_code).Distinct().ToList();

                // When ISMCM is set, name, code and barcode match anywhere in the field; otherwise
                // they must start with the text. For "ap", "Grape" matches only in the first mode
                // and "Apple" matches in both.
                if (Options.options.ISMCM)
                {
                    _StockLedgerList = _StockLedgerList.Where(d => (d.itemname?.ToLower().Contains(text) ?? false)
                                                                || (d.item?.item_code?.ToLower().Contains(text) ?? false)
                                                                || (d.item?.barcode?.ToLower().Contains(text) ?? false)
                                                                || item_code_list.Contains(d.item?.item_code));
                }
                else
                {
                    _StockLedgerList = _StockLedgerList.Where(d => (d.itemname?.ToLower().StartsWith(text, StringComparison.Ordinal) ?? false)
                                                                || (d.item?.item_code?.ToLower().StartsWith(text, StringComparison.Ordinal) ?? false)
                                                                || (d.item?.barcode?.ToLower().StartsWith(text, StringComparison.Ordinal) ?? false)
                                                                || item_code_list.Contains(d.item?.item_code));
                }
            }

            DataList.ReplaceRange(_StockLedgerList.OrderBy(d => d.itemname));
            // The label shows the group name, with ", " and the subgroup name appended when a
            // subgroup is chosen; it is hidden when the result is empty.
            GroupSubgroupName = SelectedItemGroup?.groupname;
            if (SelectedItemSubGroup != null && !string.IsNullOrWhiteSpace(GroupSubgroupName))
                GroupSubgroupName = GroupSubgroupName + ", " + SelectedItemSubGroup?.subgroupname;

            IsVisibleGroupSubgroupLabel = !string.IsNullOrWhiteSpace(GroupSubgroupName);

        }
        /// <summary>
        /// Copies the saved start and end dates into the filters; when nothing is saved, the
        /// current dates, today by default, stay.
        /// </summary>
        private async Task SetFilterFieldData()
        {
            Models.FilterField FF = await DataAccess.FilterField.GetAsync();

            if (FF != null)
            {
                SelectedsDate = FF.sdate;
                SelectedeDate = FF.edate;
            }
        }
        #endregion
    }
}
