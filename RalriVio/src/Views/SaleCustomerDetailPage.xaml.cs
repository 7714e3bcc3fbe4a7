/*
 * Shows one sale customer's details, chosen by a CustomerId query parameter, with optional tabs
 * for sale options and per-item discounts. The constructor sets tab visibility from permissions,
 * creates empty lists and binds the page to itself; the first OnAppearing then calls GetCustomer
 * once. GetCustomer loads the customer from the server when connected or from local data
 * otherwise, fills the labels, attaches items to the customer's item discounts and builds the
 * brand and group filter lists. FilterCustomerItemDiscount narrows those discounts by group,
 * subgroup and brand, while OnSizeAllocated switches sizes between phone and tablet layouts.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty("CustomerId", "CustomerId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleCustomerDetailPage : ContentPage
    {
        /// <summary>The three bodies of the page, one shown at a time (SetVisibleBodyUI).</summary>
        enum UIView { CusInfo, SaleOption, ItemDiscount }

        UIView SelectedUIView { get; set; }

        /// <summary>
        /// These definitions are kept as shared instances so that OnSizeAllocated can resize them
        /// in place; rowd and unit_rowd always receive the same height there.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition { Height = 35 };
        RowDefinition unit_rowd = new RowDefinition { Height = 35 };

        bool isTappedFilter;
        bool isTappedMap;
        bool isTappedCustomerDashboard;
        bool isTappedLocation;

        double listHeight;
        bool isRefreshing;
        bool isShowList;
        bool isVisibleSaleOptions;
        bool isVisibleTabletLabel;
        bool isVisibleMobileLabel;
        List<SaleCustomerItemDiscount> allCustomerItemDiscountList;
        List<SaleCustomerItemDiscount> customerItemDiscountList;
        double headerHeight;
        bool isInitialized;
        string customerid;
        string location;
        SaleCustomerSync saleCustomer;
        bool isVisibleLayout;
        bool isVisibleBadDebt;
        List<ItemGroup> itemGroupList;
        List<ItemSubGroup> itemSubGroupList;
        ItemGroup selectedItemGroup;
        ItemSubGroup selectedItemSubGroup;
        List<string> brandList;
        string selectedBrand;

        /// <summary>
        /// Each property raises a change notification on set, so bindings against the page
        /// (BindingContext is the page itself) refresh when a whole value or list is replaced.
        /// </summary>
        public double ListHeight { get => listHeight; set { listHeight = value; OnPropertyChanged(); } }
        public bool IsRefreshing { get => isRefreshing; set { isRefreshing = value; OnPropertyChanged(); } }
        public bool IsShowList { get => isShowList; set { isShowList = value; OnPropertyChanged(); } }
        public bool IsVisibleSaleOptions { get => isVisibleSaleOptions; set { isVisibleSaleOptions = value; OnPropertyChanged(); } }
        public bool IsVisibleTabletLabel { get => isVisibleTabletLabel; set { isVisibleTabletLabel = value; OnPropertyChanged(); } }
        public bool IsVisibleMobileLabel { get => isVisibleMobileLabel; set { isVisibleMobileLabel = value; OnPropertyChanged(); } }
        public List<SaleCustomerItemDiscount> AllCustomerItemDiscountList { get => allCustomerItemDiscountList; set { allCustomerItemDiscountList = value; OnPropertyChanged(); } }
        public List<SaleCustomerItemDiscount> CustomerItemDiscountList { get => customerItemDiscountList; set { customerItemDiscountList = value; OnPropertyChanged(); } }
        public double HeaderHeight { get => headerHeight; set { headerHeight = value; OnPropertyChanged(); } }
        /// <summary>
        /// The query value is unescaped before storing, e.g. "a%20b" becomes "a b"; a null value is
        /// stored as an empty string, which OnAppearing treats as no customer.
        /// </summary>
        public string CustomerId { get => customerid; set { customerid = System.Uri.UnescapeDataString(value ?? string.Empty); OnPropertyChanged(); } }
        public string Location { get => location; set { location = value; OnPropertyChanged(); } }
        public SaleCustomerSync SaleCustomer { get => saleCustomer; set { saleCustomer = value; OnPropertyChanged(); } }
        public bool IsVisibleLayout { get => isVisibleLayout; set { isVisibleLayout = value; OnPropertyChanged(); } }
        public bool IsVisibleBadDebt { get => isVisibleBadDebt; set { isVisibleBadDebt = value; OnPropertyChanged(); } }
        public List<ItemGroup> ItemGroupList { get => itemGroupList; set { itemGroupList = value; OnPropertyChanged(); } }
        public List<ItemSubGroup> ItemSubGroupList { get => itemSubGroupList; set { itemSubGroupList = value; OnPropertyChanged(); } }
        public ItemGroup SelectedItemGroup { get => selectedItemGroup; set { selectedItemGroup = value; OnPropertyChanged(); } }
        public ItemSubGroup SelectedItemSubGroup { get => selectedItemSubGroup; set { selectedItemSubGroup = value; OnPropertyChanged(); } }
        public List<string> BrandList { get => brandList; set { brandList = value; OnPropertyChanged(); } }
        public string SelectedBrand { get => selectedBrand; set { selectedBrand = value; OnPropertyChanged(); } }

        public SaleCustomerDetailPage()
        {
            InitializeComponent();
            // The sale option tab is shown only with read permission on promotions.
            slTabSaleOption.IsVisible = Functions.IsAccessPermission("mobileAllowPromotions", Models.PermissionStatus.Read);

            // The item discount tab is made visible and its view is set up only with read
            // permission on fixed discounts; without it the tab keeps its XAML visibility.
            if (Functions.IsAccessPermission("allowToSeeCustomerFixedDiscount", Models.PermissionStatus.Read))
            {
                slTabItemDiscount.IsVisible = true;
                InitializeItemDiscountView();
            }

            // The lists start empty rather than null, so GetCustomer can Clear and AddRange them
            // and FilterCustomerItemDiscount can read them before any data arrives.
            AllCustomerItemDiscountList = new List<SaleCustomerItemDiscount>();
            CustomerItemDiscountList = new List<SaleCustomerItemDiscount>();
            ItemGroupList = new List<ItemGroup>();
            ItemSubGroupList = new List<ItemSubGroup>();
            BrandList = new List<string>();

            SelectedUIView = UIView.CusInfo;
            ChangeSelectedOptionUI(bvCusInfo, lblCusInfo);
            SetVisibleBodyUI();

            // Set last, after all properties have values, so the first binding pass reads the
            // page's own properties.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading happens only on the first appearance; the flag is set even when CustomerId
            // is blank or the load fails, so returning to the page does not reload.
            if (isInitialized) return;

            if (!string.IsNullOrWhiteSpace(CustomerId))
                await GetCustomer();

            isInitialized = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phone layout hides the shared column and lets the rows size to content with a 120
            // header; tablet layout gives the column one star, collapses the rows to 0 and uses a
            // 200 header.
            if (Variables.isPhone)
            {
                cold.Width = 0;
                rowd.Height = unit_rowd.Height = GridLength.Auto;
                HeaderHeight = 120;

                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = unit_rowd.Height = 0;
                HeaderHeight = 200;

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        #region Functions

        async Task GetCustomer()
        {
            // Any exception, including a FormatException from Guid.Parse on a CustomerId that is
            // not a GUID, ends in the catch below, which hides the loading dialog before showing
            // the message.
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                if (await Functions.IsConnectedWithServer(null))
                {
                    // When the server is reachable, the customer comes from the API and is
                    // converted to SaleCustomerSync; the bad-debt marker is checked only in this
                    // branch, so offline loads never change it.
                    var c = await APIAccess.sale_customer.GetAsync(Guid.Parse(CustomerId));
                    SaleCustomer = c?.ToDerived<Model.sale_customer, SaleCustomerSync>();

                    if (SaleCustomer != null)
                    {
                        var isExistsBadDebtOfCustomer = await APIAccess.sale_voucher.IsExistsBadDebtOfCustomer(SaleCustomer.customerid);
                        IsVisibleBadDebt = isExistsBadDebtOfCustomer;
                    }
                }
                else if (!string.IsNullOrWhiteSpace(CustomerId))
                {
                    SaleCustomer = await ObjectDataManager.GetSaleCustomer(Guid.Parse(CustomerId));
                }
                else
                {
                    SaleCustomer = null;
                }

                // With no customer found the layout stays hidden and nothing else is filled.
                if (SaleCustomer == null)
                {
                    await AlertDialog.HideLoading();
                    return;
                }

                IsVisibleLayout = true;
                // Sale options need both a customer that allows credit and edit permission on
                // customers.
                IsVisibleSaleOptions = SaleCustomer.allowcredit && Functions.IsAccessPermission("CustomerToolStripMenuItem", Models.PermissionStatus.Edit);
                // Location reads "-" unless both coordinates exist, e.g. lat 16.8 and lng 96.1
                // give "16.8, 96.1".
                Location = !SaleCustomer.lat.HasValue || !SaleCustomer.lng.HasValue ? "-" : SaleCustomer.lat + ", " + SaleCustomer.lng;

                // Price type and city are resolved from local data by id, and only when the id is
                // present.
                if (SaleCustomer.priceid != null)
                    SaleCustomer.price_type = (await ObjectDataManager.GetPriceType(SaleCustomer.priceid.Value));

                if (SaleCustomer.cityid != null)
                    SaleCustomer.city = (await ObjectDataManager.GetCity(SaleCustomer.cityid.Value));
                // Both are filled in after SaleCustomer was set, so its labels are read again.
                OnPropertyChanged(nameof(SaleCustomer));

                // The label updates are posted to the main thread, since this method resumes after
                // several awaits.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A locked customer gets the lock icon before the name; otherwise the title
                    // begins with the space.
                    Title = (SaleCustomer.@lock ? Variables.LockIcon : "") + " " + SaleCustomer.name;
                    imgBlackLocation.IsVisible = !SaleCustomer.lat.HasValue || !SaleCustomer.lng.HasValue;
                    imgRedLocation.IsVisible = SaleCustomer.lat.HasValue && SaleCustomer.lng.HasValue;

                    lblAllowDiscountOnQty.Text = SaleCustomer.nodemanddis ? AppResources.CustomerNotAllowDemandDiscount : AppResources.CustomerAllowDemandDiscount;
                    lblAllowPromo.Text = SaleCustomer.nopromotion ? AppResources.CustomerNoPromo : AppResources.CustomerPromo;
                    lblAllowItemPromo.Text = SaleCustomer.noipromotion ? AppResources.CustomerNoItemPromo : AppResources.CustomerItemPromo;
                    lblSaleTarget.Text = SaleCustomer.sale_target ? AppResources.CustomerAward : AppResources.NoCustomerAward;
                    lblAllowCreditSale.Text = SaleCustomer.allowcredit ? AppResources.CustomerAllowCredit : AppResources.CustomerNotAllowCredit;
                });

                //Item Discount
                AllCustomerItemDiscountList = await DataManager.GetSaleCustomerItemDiscounts(SaleCustomer.customerid);

                var dic = await DataManager.GetItemDictionary();
                // Discounts whose itemid is missing from the item dictionary get no item assigned
                // here, and FilterCustomerItemDiscount later drops them because every filter
                // branch needs an item.
                foreach (var customerItemDiscount in AllCustomerItemDiscountList)
                {
                    if (dic.ContainsKey(customerItemDiscount.itemid))
                    {
                        customerItemDiscount.item = dic[customerItemDiscount.itemid];
                    }
                }

                //Filter
                BrandList.Clear();
                // The brand list holds each non-blank brand once, with "All" put in front, e.g.
                // brands A, B, A give [All, A, B], so BrandList.First() is always "All".
                var brandNames = AllCustomerItemDiscountList.FindAll(cid => !string.IsNullOrWhiteSpace(cid.item?.brand))
                    .Select(c => c.item?.brand).Distinct();
                BrandList.AddRange(brandNames);
                BrandList.Insert(0, Variables.All);


                ItemGroupList.Clear();
                var groupList = await DataManager.GetItemGroups();
                ItemGroupList.AddRange(groupList);
                // The "All" entry uses Guid.Empty, the value FilterCustomerItemDiscount reads as
                // no group filter; it is inserted at the front only when the loaded groups lack
                // one.
                if (ItemGroupList.Find(ig => ig.groupid == Guid.Empty) == null)
                    ItemGroupList.Insert(0, new ItemGroup
                    {
                        groupid = Guid.Empty,
                        group_name = Variables.All
                    });

                ItemSubGroupList.Clear();
                var subgroupList = await DataManager.GetItemSubGroups();
                ItemSubGroupList.AddRange(subgroupList);

                FilterCustomerItemDiscount();

                // The list is shown only when the filter left at least one discount and promotions
                // may be read.
                IsShowList = CustomerItemDiscountList.Count > 0 && Functions.IsAccessPermission("mobileAllowPromotions", Models.PermissionStatus.Read);

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        void FilterCustomerItemDiscount()
        {
            // With no discounts loaded the method returns before clearing, so the shown list and
            // its height keep their previous values.
            if (AllCustomerItemDiscountList == null || AllCustomerItemDiscountList.Count < 1) return;
            CustomerItemDiscountList.Clear();

            // Missing selections default to the first group and brand; the brand default is always
            // "All", while the group default is whichever entry is first in ItemGroupList.
            if (SelectedItemGroup == null) SelectedItemGroup = ItemGroupList.First();
            if (SelectedBrand == null) SelectedBrand = BrandList.First();

            // A real group keeps discounts whose item is in that group; the Guid.Empty group keeps
            // every discount that has an item, passed through Functions.CloneObj. Either way each
            // kept entry has a non-null item, which the subgroup and brand lambdas below rely on.
            var list = SelectedItemGroup.groupid != Guid.Empty ?
                          AllCustomerItemDiscountList.FindAll(group => group.item?.groupid == SelectedItemGroup.groupid)
                        : Functions.CloneObj(AllCustomerItemDiscountList.FindAll(v => v.item != null));

            // A null subgroup means no subgroup filter.
            list = SelectedItemSubGroup != null ?
                      list.FindAll(sub => sub.item.subgroupid == SelectedItemSubGroup.subgroupid)
                    : list;

            // The brand filter applies unless "All" is selected.
            list = SelectedBrand != Variables.All ?
                      list.FindAll(brand => brand.item.brand == SelectedBrand)
                    : list;

            CustomerItemDiscountList = list;

            // Each row is given 50 units, e.g. 4 discounts give a list height of 200.
            ListHeight = CustomerItemDiscountList.Count * 50;
        }

        #endregion
    }
}
