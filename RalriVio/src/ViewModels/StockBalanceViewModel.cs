/*
 * Builds a stock balance list for the user's default warehouse as of a chosen day, one item group
 * at a time. ExecuteLoadItemsCommand restores the saved date, loads items, barcodes, groups,
 * subgroups and the local balance amounts through GetData, and then calls FilterData. FilterData
 * fetches the balances of the selected group through GetAndPrepareDataAsync the first time that
 * group is asked for, caches them in dataDict under the group id, and then applies the search text
 * and item type filter to fill DataList. When connected, the fetched balances are enriched from
 * the item list, raised by the local amounts and written to the ItemBalance table; when not
 * connected, that table is read instead. FilterDataByDate empties the cache and reloads the local
 * amounts, so groups are fetched again for a new date.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using Model;
using RalriVio.Globals;
using Xamarin.Forms;
using ItemBalance = RalriVio.Models.ItemBalance;
using ItemGroup = RalriVio.Models.ItemGroup;
using ItemMultiBarcode = RalriVio.Models.ItemMultiBarcode;
using Warehouse = RalriVio.Models.Warehouse;

namespace RalriVio.ViewModels
{
    public class StockBalanceViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps item id to the local balance amount for SelectedDate; GetAndPrepareDataAsync adds
        /// these amounts onto the balances returned by the server.
        /// </summary>
        public Dictionary<Guid, decimal> OfflineVdDict;

        /// <summary>
        /// Caches prepared balances per group id, with Guid.Empty standing for items without a
        /// group. It is cleared on each load and each date change, so cached groups never mix
        /// dates.
        /// </summary>
        private Dictionary<Guid, List<ItemBalance>> dataDict;
        /// <summary>
        /// Maps item id to item so that each server balance row can be given its name, code, type
        /// and group.
        /// </summary>
        private Dictionary<Guid, ItemSync> itemDict;

        private DateTime selectedDate = DateTime.Today;
        private string searchText;
        private ItemGroup selectedItemGroup;
        private Warehouse current_warehouse;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;

        public ObservableRangeCollection<ItemBalance> DataList { get; set; }
        public List<ItemBalance> AllDataList { get; set; }
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }

        public List<ItemSync> AllItemList { get; set; }
        public Dictionary<Guid, string> GroupDict { get; set; }
        public Dictionary<Guid, string> SubGroupDict { get; set; }
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Setting the text does not refilter; the list changes only on the next FilterData call.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
            }
        }

        public ItemGroup SelectedItemGroup { get => selectedItemGroup; set => SetProperty(ref selectedItemGroup, value); }

        public Warehouse Current_Warehouse
        {
            get => current_warehouse;
            set
            {
                current_warehouse = value;
                OnPropertyChanged("Current_Warehouse");
            }
        }

        public DateTime SelectedDate
        {
            // The getter returns the stored day at 23:59:59, so a value set at 00:00:00 reads back
            // at the end of that day; both the server request and the local amounts use this
            // value.
            get => new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, 23, 59, 59);
            set
            {
                selectedDate = value;
                OnPropertyChanged("SelectedDate");
            }
        }

        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }

        public StockBalanceViewModel()
        {
            Title = AppResources.StockBalance;

            dataDict = new Dictionary<Guid, List<ItemBalance>>();

            AllDataList = new List<ItemBalance>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();
            DataList = new ObservableRangeCollection<ItemBalance>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();
            AllItemList = new List<ItemSync>();
            itemDict = new Dictionary<Guid, ItemSync>();

            GroupDict = new Dictionary<Guid, string>();
            SubGroupDict = new Dictionary<Guid, string>();
            OfflineVdDict = new Dictionary<Guid, decimal>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy) return; IsBusy = true;

            try
            {
                dataDict.Clear(); //Clear Current data

                // The saved date is restored before GetData, because GetData reads the local
                // amounts for SelectedDate.
                await SetFilterFieldData();

                await GetData();

                await FilterData();
            }
            catch (Exception ex)
            {
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
            finally { IsBusy = false; }
        }

        //Get All Item List/Group /SubGroup
        public async Task GetData()
        {
            AllItemList = await Globals.DataManager.GetItems();//Get All item list

            // Item ids must be unique; a duplicate makes ToDictionary throw, which ends the load
            // with the error dialog.
            itemDict = AllItemList.ToDictionary(i => i.itemid, i => i);

            AllDataItemMultiBarcode = await Globals.DataManager.GetItemMultiBarcodes();

            //Item Group
            List<ItemGroup> itemGroupList = await Globals.DataManager.GetItemGroups();

            DataItemGroupList.ReplaceRange(itemGroupList.OrderBy(i => i.group_name));

            // GroupDict is built before the Unknown entry is inserted, so it holds no Guid.Empty
            // key; GetAndPrepareDataAsync therefore passes a null group id for that entry and
            // never indexes GroupDict with it.
            GroupDict = DataItemGroupList.ToDictionary(g => g.groupid, g => g.group_name);

            //SubGroup
            List<Models.ItemSubGroup> itemSubGroupList = await Globals.DataManager.GetItemSubGroups();

            SubGroupDict = itemSubGroupList.ToDictionary(s => s.subgroupid, s => s.subgroupname);

            //Offline Voucher Detail
            await GetOfflineVoucherDetailByDate();

            //Null GroupId Item Group
            if (AllItemList.Any(i => i.groupid == null))
            {
                // Placed first, so when any item has no group this entry becomes the default
                // selection in FilterData.
                DataItemGroupList.Insert(0, new ItemGroup { groupid = Guid.Empty, group_name = AppResources.Unknown });
            }

            if (Variables.CurrentUser.default_warehouseid != null)
                Current_Warehouse = await ObjectDataManager.GetWarehouse((Guid)Variables.CurrentUser.default_warehouseid);

        }

        async Task GetOfflineVoucherDetailByDate()
        {
            var offlinevds = await DataAccess.Item.GetItemBalancesAsync((Guid)Variables.CurrentUser.default_warehouseid, SelectedDate);
            // Keyed by item id; two rows for the same item would make ToDictionary throw.
            OfflineVdDict = offlinevds.ToDictionary(g => g.itemid, g => g.stock_balance);
        }

        public async Task FilterDataByDate()
        {
            // While another operation is running, the date change is ignored; otherwise the cache
            // is emptied, so the selected group and any group picked later are fetched again for
            // the new date.
            if (IsBusy) return; IsBusy = true;

            try
            {
                dataDict.Clear();
                await GetOfflineVoucherDetailByDate();
                await FilterData();
            }
            catch (Exception ex)
            {
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
            finally { IsBusy = false; }
        }

        public async Task FilterData()
        {
            // With no selection, the first group is used: Unknown when present, otherwise the
            // first group by name. With no groups at all, DataList is left as it was.
            if (SelectedItemGroup == null)
            {
                SelectedItemGroup = DataItemGroupList.FirstOrDefault();
                if (SelectedItemGroup == null) return;
            }

            // A cache hit skips any fetch. A miss fetches the group, mapping Guid.Empty to a null
            // group id, and stores the result under the selected id.
            if (!dataDict.TryGetValue(SelectedItemGroup.groupid, out List<ItemBalance> itemBalances))
            {
                Guid? groupid = null;
                if (selectedItemGroup.groupid != Guid.Empty)
                    groupid = selectedItemGroup.groupid;

                itemBalances = await GetAndPrepareDataAsync(groupid);
                dataDict.Add(SelectedItemGroup.groupid, itemBalances);
            }

            AllDataList = itemBalances;

            List<ItemBalance> filteredList;

            var searchedString = searchText?.ToLower();

            // An empty or whitespace search shows the whole group.
            if (string.IsNullOrWhiteSpace(searchedString))
            {
                filteredList = AllDataList;
            }
            else
            {
                // Item codes whose extra barcodes contain the text are collected first, so an item
                // also matches through any of its multi barcodes.
                List<string> item_code_list =
              AllDataItemMultiBarcode.FindAll(b => (b.barcode?.ToLower().Contains(searchedString) ?? false)).Select(s => s.item_code).Distinct().ToList();

                // With ISMCM the name, code and barcode match on a substring, otherwise only on a
                // prefix; the search ab matches cab in the first case but not in the second.
                if (Options.options.ISMCM)
                {
                    filteredList = AllDataList.FindAll(d => (d.item_d_name?.ToLower().Contains(searchedString) ?? false) ||
                (d.item_code?.ToLower().Contains(searchedString) ?? false) ||
                (d.barcode?.ToLower().Contains(searchedString) ?? false) || item_code_list.Contains(d.item_code));
                }
                else
                {
                    filteredList = AllDataList.FindAll(d => (d.item_d_name?.ToLower().StartsWith(searchedString, StringComparison.Ordinal) ?? false) ||
(d.item_code?.ToLower().StartsWith(searchedString, StringComparison.Ordinal) ?? false) ||
(d.barcode?.ToLower().StartsWith(searchedString, StringComparison.Ordinal) ?? false) || item_code_list.Contains(d.item_code));
                }


            }

            // Only item types 0 and 3 are shown, sorted by display name.
            DataList.ReplaceRange(filteredList.FindAll(d => d.item_type == 0 || d.item_type == 3).OrderBy(d => d.item_d_name));
        }

        private async Task<List<ItemBalance>> GetAndPrepareDataAsync(Guid? groupid)
        {
            var branchid = Variables.CurrentUser.branchid;
            var warehouseid = (Guid)Variables.CurrentUser.default_warehouseid;
            var requestDate = SelectedDate;

            // Offline (the shell lets the page open when the ItemBalance table holds rows), the
            // group's balances last read from the server are shown.
            if (!await Functions.IsConnectedWithServer())
                return (await DataAccess.ItemBalance.GetAsync()).FindAll(b => b.groupid == (groupid ?? Guid.Empty));

            // The online path asks the server for this branch, warehouse, group and day, and
            // converts each row to an ItemBalance.
            var itemBalances = (await APIAccess.item.GetItemBalanceByBranchWarehouseAndGroup(branchid, warehouseid, groupid, requestDate))
                    ?.ToDerived<item_balance, ItemBalance>();

            // Ungrouped items get an empty group name.
            var groupName = groupid != null ? GroupDict[(Guid)groupid] : "";

            foreach (var item in itemBalances)
            {
                // Rows whose item is not in itemDict keep the server values unchanged and get no
                // local amount added.
                itemDict.TryGetValue(item.itemid, out ItemSync c);
                if (c != null)
                {
                    item.item_d_name = c.item_name.GenerateItemName(c.unit, c.color, c.size);
                    item.item_code = c.item_code;
                    item.item_type = c.item_type;
                    item.groupid = c.groupid ?? Guid.Empty;
                    item.group_name = groupName;
                    // The subgroup name is empty when the item has no subgroup or its id is not in
                    // SubGroupDict.
                    item.subgroupname = c.subgroupid != null && SubGroupDict.ContainsKey((Guid)c.subgroupid) ? SubGroupDict[(Guid)c.subgroupid] : "";

                    //Get Offline Balance And Add
                    OfflineVdDict.TryGetValue(item.itemid, out decimal offlinebalance);
                    // TryGetValue yields 0 for an item with no local amount; otherwise a server
                    // balance of 10 with a local amount of 5 becomes 15.
                    if (offlinebalance != 0)
                    {
                        item.stock_balance += offlinebalance;
                    }
                }
            }

            // The prepared balances are kept in the ItemBalance table for the offline stock balance.
            foreach (var item in itemBalances)
                await DataAccess.ItemBalance.DeleteAsync(item.itemid);
            // Each item's earlier stored rows are deleted by item id before the insert, so a
            // refetch replaces them instead of adding to them.
            await DataAccess.ItemBalance.InsertAsync(itemBalances);

            return itemBalances;
        }

        //Filter Data
        public async Task SetFilterFieldData()
        {
            var filter = await DataAccess.FilterField.GetAsync();
            if (filter != null)
            {
                // Only the stock balance date is used from the saved filter; a null value keeps
                // the current date.
                if (filter.stockbalancedate != null) SelectedDate = (DateTime)filter.stockbalancedate;
            }
        }
    }
}
