/*
 * Loads the item catalogue and shows a filtered, priced and sorted view of it for display.
 * ExecuteLoadItemsCommand fills AllData, and GetData fills the group, subgroup, price-type,
 * currency and multi-barcode lookups. FilterData then narrows AllData by group, subgroup and
 * search text. It prices each item from a per-price-type cache and builds promotion text. The
 * result is written into DataItemList. Changing SearchText starts a filter in the background.
 * Overlapping filters are settled by filterRun, so only the newest one publishes its result.
 */
using RalriVio.Controls;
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

namespace RalriVio.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Cache of item prices, keyed by price type id, then by item id; filled lazily by
        /// GetPreparedPrices and emptied on every item reload.
        /// </summary>
        private readonly Dictionary<int, Dictionary<Guid, decimal>> ItemPrices;

        /// <summary>
        /// Counts filter runs; only the latest run replaces the bound list.
        /// </summary>
        private int filterRun;

        #endregion
        #region Properties
        /// <summary>
        /// Unfiltered item source; FilterData reads it and never modifies it.
        /// </summary>
        public ObservableRangeCollection<Item> AllData { get; set; }
        /// <summary>
        /// Display list; FilterData replaces its whole contents with priced, sorted rows.
        /// </summary>
        public ObservableRangeCollection<ItemListVir> DataItemList { get; set; }
        public ObservableRangeCollection<ItemGroup> DataItemGroupList { get; set; }
        public ObservableRangeCollection<ItemSubGroup> AllDataItemSubGroupList { get; set; }
        public ObservableRangeCollection<PriceType> DataPriceTypeList { get; set; }

        public ObservableRangeCollection<Currency> DataCurrencyList { get; set; }
        /// <summary>
        /// Extra barcodes per item; the search matches them and maps each hit back to its
        /// item_code.
        /// </summary>
        public List<ItemMultiBarcode> AllDataItemMultiBarcode { get; set; }

        public Command LoadItemsCommand { get; set; }

        private ItemGroup selectedItemGroup;
        public ItemGroup SelectedItemGroup
        {
            get => selectedItemGroup;
            set => SetProperty(ref selectedItemGroup, value);
        }

        private ItemSubGroup selectedItemSubGroup;
        public ItemSubGroup SelectedItemSubGroup
        {
            get => selectedItemSubGroup;
            set => SetProperty(ref selectedItemSubGroup, value);
        }

        private PriceType selectedPriceType;
        public PriceType SelectedPriceType
        {
            get => selectedPriceType;
            set => SetProperty(ref selectedPriceType, value);
        }

        private string searchText;
        public string SearchText { 
            get => searchText;
            set {
                searchText = value; 
                // While a load is running the filter is skipped here; the load loop compares the
                // text before and after each filter and runs again if it changed.
                if(IsBusy) {
                    return;
                }
                FilterData().SafeFireAndForget(false);
            } 
        }

        private bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }
        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }
        #endregion

        public ItemsViewModel()
        {
            Title = AppResources.ItemList;
            
            AllData = new ObservableRangeCollection<Item>();
            AllDataItemMultiBarcode = new List<ItemMultiBarcode>();
            DataItemList = new ObservableRangeCollection<ItemListVir>();
            DataItemGroupList = new ObservableRangeCollection<ItemGroup>();
            AllDataItemSubGroupList = new ObservableRangeCollection<ItemSubGroup>();
            DataPriceTypeList = new ObservableRangeCollection<PriceType>();
            DataCurrencyList = new ObservableRangeCollection<Currency>();

            ItemPrices = new Dictionary<int, Dictionary<Guid, decimal>>();
            
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Busy-guarded reload. It empties the price cache so that prices are fetched again. Any
        /// error is shown in a dialog, and IsBusy is always reset in finally.
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            
            try
            {
                AllData.Clear();

                var items = await DataManager.GetItems();

                // Cleared after the fetch succeeds, so cached prices are dropped only when new
                // items are in place.
                ItemPrices.Clear();
                AllData.ReplaceRange(items);

                string filteredText;
                // Example: the filter starts with "a" and the user types "ab" while it awaits. The
                // setter skipped its own filter because IsBusy is set, so "a" != "ab" forces a
                // second pass.
                do
                {
                    filteredText = searchText;
                    await FilterData();
                }
                while(filteredText != searchText);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the lookup lists; each list is left empty when its source returns null, and any
        /// exception is shown in a dialog rather than rethrown.
        /// </summary>
        public async Task GetData()
        {
            try
            {
                AllDataItemMultiBarcode = await DataManager.GetItemMultiBarcodes();

                DataItemGroupList.Clear();
                var groups = await DataManager.GetItemGroups();
                if (groups != null)
                {
                    DataItemGroupList.ReplaceRange(groups.OrderBy(i => i.group_name));
                    // Sentinel "All" group with an empty Guid; FilterData treats that id as no
                    // group filter, and being at index 0 it is the default selection.
                    DataItemGroupList.Insert(0, new ItemGroup()
                    {
                        groupid = System.Guid.Empty,
                        group_name = Variables.All,
                    });
                }

                AllDataItemSubGroupList.Clear();
                var subgroups = await DataManager.GetItemSubGroups();
                if (subgroups != null)
                {
                    AllDataItemSubGroupList.ReplaceRange(subgroups.OrderBy(i => i.subgroupname));
                }


                DataPriceTypeList.Clear();
                var prices = await DataManager.GetPriceTypes();
                if (prices != null)
                {
                    DataPriceTypeList.ReplaceRange(prices);
                    // The first price type is preselected, because FilterData produces nothing
                    // without a price type.
                    SelectedPriceType = DataPriceTypeList.FirstOrDefault();
                }


                DataCurrencyList.Clear();
                var currencies = await DataManager.GetCurrencies();
                if (currencies != null)
                {
                    DataCurrencyList.ReplaceRange(currencies);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Returns null only when no price type is selected. Otherwise it returns the cached
        /// dictionary for that price id, or fetches and caches it on first use.
        /// </summary>
        private async Task<Dictionary<Guid, decimal>> GetPreparedPrices()
        {
            if(SelectedPriceType == null)
            {
                return null;
            }
            var ptype = selectedPriceType.priceid;

            if(ItemPrices.ContainsKey(ptype))
            {
                return ItemPrices[ptype];
            }

            var raw = await DataAccess.ItemPrice.GetByPriceTypeAsync(ptype);
            // ToDictionary throws if one price type returns the same itemid twice.
            var prices = raw.ToDictionary(d => d.itemid, d => d.price);
            ItemPrices[ptype] = prices;

            return prices;
        }

        public async Task FilterData()
        {
            // Each call takes a new run number; it is compared again after all awaits.
            var run = ++filterRun;
            // Defaults to the first group, the "All" sentinel when GetData has run, and to the
            // first price type.
            if(SelectedItemGroup == null && DataItemGroupList.Count > 0)
            {
                SelectedItemGroup = DataItemGroupList.First();
            }
            if(SelectedPriceType == null && DataPriceTypeList.Count > 0)
            {
                SelectedPriceType = DataPriceTypeList.First();
            }

            // With no price types loaded the list is left as it was, which also means prices below
            // is never null.
            if(SelectedPriceType == null)
            {
                return;
            }

            var txt = searchText?.ToLower();

            // The query is lazy; group, subgroup and text filters are only evaluated in the
            // foreach below.
            IEnumerable<Item> list = (SelectedItemGroup == null || SelectedItemGroup.groupid == System.Guid.Empty) ?
                AllData : AllData.Where(group => group.groupid == SelectedItemGroup.groupid);

            // The subgroup filter applies on its own, even when the group is "All".
            list = SelectedItemSubGroup != null ? list.Where(sub => sub.subgroupid == SelectedItemSubGroup.subgroupid) : list;

            if(!string.IsNullOrWhiteSpace(txt))
            {
                // Item codes whose extra barcodes contain the text, case-insensitively; an item
                // matches through this list in either search mode.
                var item_code_list = AllDataItemMultiBarcode.FindAll(b => b.barcode?.ToLower().Contains(txt) ?? false).Select(s => s.item_code).Distinct().ToList();
                // ISMCM switches between substring and prefix matching. Example: text "ab" matches
                // name "Abc" in both modes, but "Xab" only in substring mode.
                if(Options.options.ISMCM)
                {
                    list = list.Where(i => (i.item_name?.ToLower().Contains(txt) ?? false) || (i.item_code?.ToLower().Contains(txt) ?? false) || 
                    (i.barcode?.ToLower().Contains(txt) ?? false) || item_code_list.Contains(i.item_code));
                }
                else
                {
                    list = list.Where(i => (i.item_name?.ToLower().StartsWith(txt, StringComparison.Ordinal) ?? false) || (i.item_code?.ToLower().StartsWith(txt, StringComparison.Ordinal) ?? false) || 
                    (i.barcode?.ToLower().StartsWith(txt, StringComparison.Ordinal) ?? false) || item_code_list.Contains(i.item_code));

                }
            }

            var prices = await GetPreparedPrices();
            var toBindList = new List<ItemListVir>();
            
            foreach (var d in list)
            {
                // Decimal places come from the currency of the selected price type, or 0 when that
                // currency is not in DataCurrencyList.
                var currency = DataCurrencyList.FirstOrDefault(c => c.currid == SelectedPriceType.currid);

                var data = new ItemListVir()
                {
                    itemid = d.itemid,
                    unit = d.unit,
                    item_code = d.item_code,
                    barcode = d.barcode,
                    color = d.color,
                    size = d.size,
                    item_name = d.item_name,
                    item_type = d.item_type,
                    subgroupid = d.subgroupid,
                    groupid = d.groupid,
                    item_subgroup = d.item_subgroup,
                    item_group = d.item_group,
                    price = FindItemPrice(prices, d.itemid),
                    dec_place = currency?.dec_place ?? 0,
                    pro_value = (d.pro_value),
                    costing_sorting_no = d.costing_sorting_no,
                    costing_require_qty = d.costing_require_qty,
                    costing_itemid = d.costing_itemid,
                    parent_require_qty = d.parent_require_qty,
                    parent_itemid = d.parent_itemid,
                    subgroup_name = d.item_subgroup?.subgroupname ?? "",
                    @lock = d.@lock,
                    has_pro = d.has_pro,
                    pro_type = d.pro_type,
                    is_selected_to_print = d.is_selected_to_print,
                    fqitemid = d.fqitemid,
                    currid = d.currid,
                    i_currid = currency?.currid
                };
                Item free_item = null;
                // The free-quantity item is fetched one item at a time, only for items that
                // reference one, and is used only for the "FQ" text.
                if(d.fqitemid != null)
                {
                    free_item = await ObjectDataManager.GetItem(d.fqitemid.Value);
                }
                // Promotion text appears only when a promotion is flagged with a positive value.
                // "FQ" shows the quantity and the free item. "P" and "P+" show a percentage with
                // the promotion type name. "A" shows an amount with the default currency id. Any
                // other type gets an empty string.
                if(d.has_pro && d.pro_value > 0m)
                {
                    if(d.pro_type == "FQ")
                    {
                        data.promo_value = "Buy " + string.Format(Options.options.QtDecFormat, d.pro_value) + " " +
                            "Get " + free_item?.item_name + (string.IsNullOrWhiteSpace(free_item?.unit) ? "" : "/" + free_item?.unit);
                    }
                    else if(d.pro_type == "P" || d.pro_type == "P+")
                    {
                        data.promo_value = AppResources.Discount + ": " + string.Format(Options.options.DcPercentDecFormat, d.pro_value) +
                        " " + Model.variables._default_item_promotion_type.FirstOrDefault(p => p.id == d.pro_type)?.name;
                    }
                    else if(d.pro_type == "A")
                    {
                        data.promo_value = AppResources.Discount + ": " + string.Format(Options.options.DcDecFormat, d.pro_value) + " " + Variables.DefaultCurrencyId;
                    }
                    else
                    {
                        data.promo_value = "";
                    }

                }
                else
                {
                    data.promo_value = "";
                }

                toBindList.Add(data);
            }

            // A newer FilterData started during the awaits, so this run's rows are dropped to keep
            // the newer result.
            if(run != filterRun)
            {
                return;
            }
            // Rows are published in item_name order.
            DataItemList.ReplaceRange(toBindList.OrderBy(l => l.item_name));
        }

        /// <summary>
        /// Items with no price under the selected price type show 0.
        /// </summary>
        private decimal FindItemPrice(Dictionary<Guid, decimal> prices, Guid itemid)
        {
            if(prices.TryGetValue(itemid, out var price))
            {
                return price;
            }

            return 0m;
        }
    }
}
