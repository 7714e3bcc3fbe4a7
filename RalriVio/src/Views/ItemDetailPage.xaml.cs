/*
 * Shows one item's details, reached with an item id, a price type id and a price as query
 * parameters. Each time the page appears with an item id, GetRequiredData reloads promotions,
 * demand lists and the item and warehouse dictionaries. When the server is reachable it fetches
 * the item and its related records from the API; otherwise it uses the cached item dictionary. It
 * then fills the price text, unit-conversion lists, stock balances, promotions and assembly parts.
 * OnSizeAllocated separately switches the grid between a stacked phone layout and a side-by-side
 * layout.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using APIAccess;
using System.Threading.Tasks;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    [QueryProperty(nameof(PriceId), nameof(PriceId))]
    [QueryProperty(nameof(Price), nameof(Price))]
    public partial class ItemDetailPage : ContentPage
    {
        #region models Def
        private string itemId;
        public string ItemId
        {
            get => itemId;
            set
            {
                // A null query value becomes an empty string, so the whitespace check in
                // OnAppearing skips loading; an escaped value such as "a%20b" is stored as "a b".
                itemId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(ItemId));
            }
        }
        private string priceId;
        public string PriceId
        {
            get => priceId;
            set
            {
                // Later read with int.TryParse in GetRequiredData, so an empty or non-numeric
                // value becomes price type 0.
                priceId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(PriceId));
            }
        }
        private decimal price;
        public decimal Price
        {
            get => price;
            set
            {
                // Kept as the raw number; GetRequiredData formats it into F_Price with the price
                // type's currency decimals.
                price = value;
                OnPropertyChanged(nameof(Price));
            }
        }
        private string f_Price;
        public string F_Price
        {
            get => f_Price;
            set
            {
                f_Price = value;
                OnPropertyChanged(nameof(F_Price));
            }
        }
        private bool IsTappedViewPdf = false;
        private Frame lastElementSelected = null;
        /// <summary>
        /// Replaced wholesale on each load, and used as the offline item source, for
        /// RelationItemList and to attach component items to assembly rows.
        /// </summary>
        private Dictionary<Guid, ItemSync> Item_Dict = new Dictionary<Guid, ItemSync>();
        public Dictionary<Guid, Warehouse> Warehouse_Dict = new Dictionary<Guid, Warehouse>();

        /// <summary>
        /// These four lists are cleared and refilled on every load rather than reassigned, so a
        /// reload does not duplicate entries, and a null result from DataManager leaves the list
        /// empty.
        /// </summary>
        private List<Promotion> AllPromotionList = new List<Promotion>();
        private List<Promotion2> AllPromotion2List = new List<Promotion2>();
        private List<DemandDiscount> AllDemandDiscountList = new List<DemandDiscount>();
        private List<DemandAmount> AllDemandAmountList = new List<DemandAmount>();

        private List<string> urlList = new List<string>();
        public List<string> UrlList
        {
            get => urlList;
            set
            {
                urlList = value;
                OnPropertyChanged(nameof(UrlList));
            }
        }
        private decimal detailImageVideoHeight;
        public decimal DetailImageVideoHeight
        {
            get => detailImageVideoHeight;
            set
            {
                detailImageVideoHeight = value;
                OnPropertyChanged(nameof(DetailImageVideoHeight));
            }
        }
        private decimal? stockbalance;
        public decimal? StockBalance
        {
            get => stockbalance;
            set
            {
                stockbalance = value;
                OnPropertyChanged(nameof(StockBalance));
            }
        }
        private decimal? office_stockbalance;
        public decimal? OfficeStockBalance
        {
            get => office_stockbalance;
            set
            {
                office_stockbalance = value;
                OnPropertyChanged(nameof(OfficeStockBalance));
            }
        }
        private string promo;
        public string ItemPromotionDiscount
        {
            get => promo;
            set
            {
                promo = value;
                OnPropertyChanged(nameof(ItemPromotionDiscount));
            }
        }
        private string _gift;
        public string ItemPromotionGift
        {
            get => _gift;
            set
            {
                _gift = value;
                OnPropertyChanged(nameof(ItemPromotionGift));
            }
        }
        private string sourceUrl;
        public string SourceUrl
        {
            get => sourceUrl;
            set
            {
                sourceUrl = value;
                OnPropertyChanged(nameof(SourceUrl));
            }
        }
        private bool isVisibleInMobileView;
        public bool IsVisibleInMobileView
        {
            get => isVisibleInMobileView;
            set
            {
                isVisibleInMobileView = value;
                OnPropertyChanged(nameof(IsVisibleInMobileView));
            }
        }
        private Item item;
        public Item Item
        {
            get => item;
            set
            {
                item = value;
                OnPropertyChanged(nameof(Item));
            }
        }

        private List<ItemAssembly> itemAssemblyList;
        public List<ItemAssembly> ItemAssemblyList
        {
            get => itemAssemblyList;
            set
            {
                itemAssemblyList = value;
                OnPropertyChanged(nameof(ItemAssemblyList));
            }
        }
        private Warehouse current_warehouse;
        public Warehouse Current_Warehouse
        {
            get => current_warehouse;
            set
            {
                current_warehouse = value;
                OnPropertyChanged(nameof(Current_Warehouse));
            }
        }
        private List<ItemSync> relationItemList;
        public List<ItemSync> RelationItemList
        {
            get => relationItemList;
            set
            {
                relationItemList = value;
                OnPropertyChanged(nameof(RelationItemList));
            }
        }
        #endregion Def
        /// <summary>
        /// Row and column sizes that OnSizeAllocated sets per device type; only left_cold is
        /// attached to UpperLayout in the constructor.
        /// </summary>
        RowDefinition rowd = new RowDefinition();

        ColumnDefinition item_cold = new ColumnDefinition();
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition left_cold = new ColumnDefinition();
        /// <summary>
        /// Group 1 captures the video id: for "youtube.com/watch?v=abc123" the ".*v=" branch
        /// consumes "watch?v=" and captures "abc123"; for "youtu.be/xyz" the empty branch applies
        /// and captures "xyz".
        /// </summary>
        Regex youtubeVideoRegex = new Regex(@"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)");
        List<string> imageExtensions = new List<string>() { ".png", ".jpg", ".jpeg", ".gif" };
        /// <summary>
        /// Field initializers already create these collections; the constructor recreates them
        /// through the public setters before binding.
        /// </summary>
        public ItemDetailPage()
        {
            InitializeComponent();
            RelationItemList = new List<ItemSync>();
            AllDemandAmountList = new List<DemandAmount>();
            AllDemandDiscountList = new List<DemandDiscount>();
            AllPromotionList = new List<Promotion>();
            AllPromotion2List = new List<Promotion2>();
            UrlList = new List<string>();
            Item_Dict = new Dictionary<Guid, ItemSync>();
            Warehouse_Dict = new Dictionary<Guid, Warehouse>();

            // UpperLayout gets two columns: left_cold, whose width OnSizeAllocated sets, followed
            // by a star column that takes the remaining width.
            UpperLayout.ColumnDefinitions.Add(left_cold);
            UpperLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The page is its own binding source, so the XAML binds to these properties and their
            // OnPropertyChanged calls refresh the UI.
            BindingContext = this;
        }
        /// <summary>
        /// Runs on every appearance, so returning to the page repeats the whole load; async void
        /// means any exception not caught in GetRequiredData is not observed here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!string.IsNullOrWhiteSpace(ItemId))
            {
                await GetRequiredData();
            }
        }
        /// <summary>
        /// On a phone, left_cold is 0 wide, so both panels sit in the star column, slLeft in row 0
        /// above slRight in row 1. Otherwise they sit side by side with widths in a 0.7 to 1 ratio,
        /// about 41% and 59%. This can run many times, and each run re-adds both panels.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 1, 0);
                UpperLayout.Children.Add(slRight, 1, 1);
                DetailImageVideoHeight = 250;
                item_cold.Width = left_cold.Width = cold.Width = 0;
                multi_cold.Width = new GridLength(2, GridUnitType.Star);
                rowd.Height = 35;
                IsVisibleInMobileView = true;
            }
            else
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
                DetailImageVideoHeight = 400;
                cold.Width = new GridLength(1, GridUnitType.Star);
                item_cold.Width = new GridLength(2, GridUnitType.Star);
                left_cold.Width = new GridLength(0.7, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleInMobileView = false;
            }
            CalcColumnCount();
        }
        /// <summary>
        /// The loading overlay must be hidden on every exit path: the two early returns, the normal
        /// end and the outer catch each call HideLoading.
        /// </summary>
        private async Task GetRequiredData()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
                // With no default warehouse, Current_Warehouse keeps whatever value it had before.
                if (Variables.CurrentUser.default_warehouseid != null)
                {
                    Current_Warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                }
                AllPromotionList.Clear();
                var AllPromotionList_ = await DataManager.GetPromotions();
                if (AllPromotionList_ != null)
                {
                    AllPromotionList.AddRange(AllPromotionList_);
                }
                AllPromotion2List.Clear();
                var AllPromotion2List_ = await DataManager.GetPromotion2s();
                if (AllPromotion2List_ != null)
                {
                    AllPromotion2List.AddRange(AllPromotion2List_);
                }
                AllDemandDiscountList.Clear();
                var AllDemandDiscountList_ = await DataManager.GetDemandDiscounts();
                if (AllDemandDiscountList_ != null)
                {
                    AllDemandDiscountList.AddRange(AllDemandDiscountList_);
                }
                AllDemandAmountList.Clear();
                var AllDemandAmountList_ = await DataManager.GetDemandAmounts();
                if (AllDemandAmountList_ != null)
                {
                    AllDemandAmountList.AddRange(AllDemandAmountList_);
                }

                // Both dictionaries must be loaded before the offline branch and the relation
                // query below, which read Item_Dict.
                Item_Dict = await DataManager.GetItemDictionary();
                Warehouse_Dict = await DataManager.GetWarehouseDictionary();

                if (await Functions.IsConnectedWithServer())
                {
                    // A non-GUID ItemId makes Guid.Parse throw; the outer catch hides the overlay
                    // and shows the message.
                    var ci = await APIAccess.item.GetAsync(Guid.Parse(ItemId));
                    // The API model is converted to the app's Item, and its group, subgroup,
                    // parent, costing item and prices are then fetched one call at a time.
                    Item = ci != null ? ci.ToDerived<Model.item, Item>() : null;
                    if (Item != null)
                    {
                        if (Item.groupid != null)
                        {
                            Item.item_group = await ObjectDataManager.GetItemGroup(Item.groupid.Value);
                        }
                        if (Item.subgroupid != null)
                        {
                            Item.item_subgroup = await ObjectDataManager.GetItemSubGroup(Item.subgroupid.Value);
                        }
                        if (Item.parent_itemid != null)
                        {
                            Item.parent_item = await ObjectDataManager.GetItem(Item.parent_itemid.Value);
                        }
                        if (Item.costing_itemid != null)
                        {
                            Item.costing_item = await ObjectDataManager.GetItem(Item.costing_itemid.Value);
                        }
                        var cv = await ObjectDataManager.GetItemPriceByItem(Item.itemid);
                        if (cv != null)
                        {
                            Item.item_prices = cv.ToArray();
                        }
                        // Items with detail entries use the URL and note setup; the others show
                        // one image.
                        if (Item.item_details != null && Item.item_details.Length > 0)
                        {
                            InitializeUrlsOnUI();
                            InitializeNote();
                        }
                        else
                        {
                            // The image prefers a locally cached file with the same file name,
                            // then the remote imgurl, and finally the bundled placeholder.
                            SourceUrl = Item.imgurl != null ? Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, Path.GetFileName(Item.imgurl)) ?? Item.imgurl : "noitemimage.png";
                            gridImage.IsVisible = true;
                        }
                    }
                }
                else
                {
                    // Offline, an item missing from the cache ends the load with only the overlay
                    // hidden.
                    if (string.IsNullOrWhiteSpace(ItemId) || !Item_Dict.ContainsKey(Guid.Parse(ItemId)))
                    {
                        await AlertDialog.HideLoading();
                        return;
                    }
                    Item = Item_Dict[Guid.Parse(ItemId)];
                    gridImage.IsVisible = true;
                    // Unlike the online path, a missing local file falls back to the placeholder
                    // instead of the remote URL.
                    SourceUrl = Item.imgurl != null ? Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, Path.GetFileName(Item.imgurl)) ?? "noitemimage.png" : "noitemimage.png";
                }
                // The online fetch or conversion may leave Item null, which ends the load here.
                if (Item == null)
                {
                    await AlertDialog.HideLoading();
                    return;
                }
                // Only the clone has its name blanked; Item.item_name stays intact for the rest of
                // the page.
                var temp = Functions.CloneObj<Item>(Item);
                temp.item_name = "";
                slItemInfoView.Item = temp;
                int.TryParse(PriceId, out int priceTypeId);
                var priceType = await ObjectDataManager.GetPriceType(priceTypeId);
                // Without a matching price type, 0 decimals and a null currency id are passed to
                // the formatter.
                var currid_dec = priceType != null ? Functions.GetDecimalPlace(priceType.currid) : 0;
                F_Price = Functions.GetNumberFormattedString(Price, currid_dec, priceType?.currid);
                InitializeDescriptionUI();
                // Collects the items whose costing_itemid is this item and that have a parent,
                // ordered by costing_sorting_no; ItemId is parsed again for each entry.
                RelationItemList = Item_Dict
                    .Where(d => d.Value.parent_itemid != null && d.Value.costing_itemid == Guid.Parse(ItemId))
                    .Select(d => d.Value)
                    .OrderBy(i => i.costing_sorting_no)
                    .ToList();
                // Each row gets 150 units, so 3 related items give a height of 450.
                cvParentUnitConversion.HeightRequest = 150 * RelationItemList.Count;

                // The && binds tighter than ||, so the section shows when the item has a parent,
                // or has related items and no parent. For example, a child item with no related
                // items still shows it, with the child frame visible and the parent list hidden.
                slUnitConverion.IsVisible = RelationItemList.Count > 0 && Item.parent_itemid == null || Item.parent_itemid != null;
                flChildUnitConversion.IsVisible = Item.parent_itemid != null;
                slParentUnitConversion.IsVisible = RelationItemList.Count > 0 && Item.parent_itemid == null;

                // Balances are loaded only when the MsSsb option is on and the server is
                // reachable, and only for item types 0 and 3. The call is not awaited, so the
                // overlay can close before balances arrive.
                if (Options.options.MsSsb && await Functions.IsConnectedWithServer())
                {
                    if (Item.item_type == 0 || Item.item_type == 3)
                    {
                        slStockBalance.IsVisible = true;
                        GetItemBalances().SafeFireAndForget(false);
                    }
                }
                if (Functions.IsAccessPermission("mobileAllowPromotions", PermissionStatus.Read))
                {
                    // Also not awaited; it runs only when the user has read access to
                    // mobileAllowPromotions.
                    InitializePromotion().SafeFireAndForget(false);
                }
                // Assembly parts are loaded only for type 2 items while online. The inner catch
                // shows an error but lets the method continue and hide the overlay.
                if (Item.item_type == 2 && await Functions.IsConnectedWithServer())
                {

                    try
                    {
                        var data = await item_assembly.GetByItemAsync(Item.itemid);
                        var data_temp = data?.ToDerived<Model.item_assembly, ItemAssembly>();
                        if (data_temp != null && data_temp.Count > 0)
                        {
                            foreach (var ia in data_temp)
                            {
                                // A component missing from the cached dictionary keeps a null
                                // a_item rather than failing.
                                if (Item_Dict.ContainsKey(ia.a_itemid))
                                {
                                    ia.a_item = Item_Dict[ia.a_itemid];
                                }
                            }
                            slItemAssembly.IsVisible = true;
                            // A new list is assigned instead of changing the old one, so the
                            // setter raises the change notification.
                            var l = new List<ItemAssembly>();
                            l.AddRange(data_temp);
                            ItemAssemblyList = l;
                            // Uses the same 150 units per row as the unit-conversion list.
                            cvItemAssembly.HeightRequest = 150 * ItemAssemblyList.Count;
                        }
                    }
                    catch (Exception ex)
                    {
                        await AlertDialog.ShowErrorDialog(ex.Message);
                    }
                }
                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                // The overlay is hidden before the error dialog is shown, so the dialog is not
                // left behind the loading indicator.
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
