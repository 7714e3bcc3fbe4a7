/*
 * Backs a Xamarin.Forms page that shows and edits one warehouse transfer, and the page acts as its
 * own binding context. Shell navigation fills StockTransferId, CustomerId, Type and IsFromScan
 * from query parameters of the same names, and Type is URI-decoded on the way in. The constructor
 * creates the empty collections, sets the date formats and builds the add-item layout. It builds
 * the signature and attachment layouts only when cloud storage is in use, then wires the commands
 * and date editability before binding. Most properties just raise PropertyChanged, and a few also
 * resize lists or toggle a panel. OnSizeAllocated switches shared row and column definitions and
 * panel positions between phone and tablet layouts on each size change.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.ViewModels;
using FontConverter;
using Model;
using static Model.report;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(StockTransferId), nameof(StockTransferId))]
    [QueryProperty(nameof(CustomerId), nameof(CustomerId))]
    [QueryProperty(nameof(Type), nameof(Type))]
    [QueryProperty(nameof(IsFromScan), nameof(IsFromScan))]
    public partial class WarehouseTransferDetailPage : ContentPage
    {
        StackLayout slSignatureLayout;
        StackLayout slFooterLayout;
        StackLayout slAddItemLayout;
        AttachFrame attachFrame;
        CollectionView PurchaseRequest_CollectionView;

        string type;
        public Command BackCommand { get; private set; }
        public Command SecondaryToolbarCommand { get; private set; }
        public Command LoadRequestItemsCommand { get; set; }
        bool IsOpenedSignaturePopup = false;
        bool IsOpenedStockAdjustmentPopup = false;
        bool IsTappedItem = false;
        bool IsTappedAddBtn = false;
        bool IsTappedSerialCodeIcon = false;
        bool IsTappedProCodeRowDelete = false;

        bool IsTappedExpireDateIcon = false;
        bool IsTappedExpireRowDelete = false;

        bool IsTappedListRow = false;
        bool IsTappedRequestItemListRow = false;
        bool IsAttachmentDataChange = false;
        bool IsTappedDelete;

        bool isBusy;
        bool IsInitialized = false;
        bool IsTappedPreview;
        bool IsTappedYes;
        bool IsTappedSelectAll;
        bool IsTappedClearSelect;
        bool IsOpenedRequestItems;
        /// <summary>
        /// Optional callback. OnSizeAllocated invokes it, when it is not null, at the end of every
        /// re-layout.
        /// </summary>
        Action CloseSwipeView;

        string PermissionId;

        /// <summary>
        /// One shared instance of each row and column definition is kept in a field so
        /// OnSizeAllocated can change Height and Width in place instead of rebuilding anything.
        /// rowd starts at 35 units but becomes Auto on phones and 0 on tablets, and plane_rowd does
        /// the reverse: 0 on phones and Star on tablets.
        /// </summary>
        RowDefinition rowd = new RowDefinition { Height = 35 };
        RowDefinition plane_rowd = new RowDefinition { Height = GridLength.Star };
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition vno_cold = new ColumnDefinition();
        ColumnDefinition stockin_qty_cold = new ColumnDefinition();
        ColumnDefinition stockin_multi_qty_cold = new ColumnDefinition();
        /// <summary>
        /// These Star widths are only starting values, because OnSizeAllocated overwrites each of
        /// them for the current device. For example, barcode_cold is 0 on a phone and 1* on a
        /// tablet.
        /// </summary>
        ColumnDefinition itemunit_cold = new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) };
        ColumnDefinition group_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition remark_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition barcode_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition expdate_remark_cold = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        ColumnDefinition pi_multi_cold = new ColumnDefinition();
        ColumnDefinition pi_cold = new ColumnDefinition();

        private string stockTransferId;

        /// <summary>
        /// Filled by Shell from the StockTransferId query parameter. The setter raises
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string StockTransferId
        {
            get { return stockTransferId; }
            set
            {
                stockTransferId = value;
                OnPropertyChanged();
            }
        }

        private string customerId;

        /// <summary>
        /// Filled by Shell from the CustomerId query parameter, and it notifies on every assignment
        /// like StockTransferId.
        /// </summary>
        public string CustomerId
        {
            get { return customerId; }
            set
            {
                customerId = value;
                OnPropertyChanged();
            }
        }

        private bool isBusyRequestItems;

        public bool IsBusyRequestItems
        {
            get { return isBusyRequestItems; }
            set { isBusyRequestItems = value; OnPropertyChanged(); }
        }

        private bool isSelectedAll;

        public bool IsSelectedAll
        {
            get { return isSelectedAll; }
            set { isSelectedAll = value; OnPropertyChanged(); }
        }

        private bool showRequestedItems;

        public bool ShowRequestedItems
        {
            get { return showRequestedItems; }
            set { showRequestedItems = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Created empty in the constructor, so bindings never see null for this or the other
        /// collections.
        /// </summary>
        public ObservableRangeCollection<WarehouseTransferDetail> WarehouseTransferDetailList { get; set; }

        public ObservableRangeCollection<PurchaseRequestItem> DataPurchaseRequestItemList { get; set; }

        public List<ItemSync> DataItemList { get; set; }
        /// <summary>
        /// Keyed by Guid and created empty in the constructor, so lookups can start before any data
        /// is loaded.
        /// </summary>
        public Dictionary<Guid, ItemSync> Item_Dict { get; set; }
        public Dictionary<Guid, ItemGroup> Item_Group_Dict { get; set; }

        public Dictionary<Guid, ItemSubGroup> Item_SubGroup_Dict { get; set; }

        public string Type
        {
            get { return type; }
            // Query values arrive percent-escaped, so the setter decodes them before storing. A
            // null value is stored as an empty string, so comparisons such as Type == "in" in
            // OnSizeAllocated never meet null.
            set { type = value != null ? Uri.UnescapeDataString(value) : string.Empty; OnPropertyChanged(); }
        }

        private bool isFromScan;

        public bool IsFromScan
        {
            get { return isFromScan; }
            set { isFromScan = value; OnPropertyChanged();}
        }

        private decimal proCodeExpireListHeight;

        /// <summary>
        /// Derived rather than set directly: the Item_Product_Codes setter assigns it at 45 units
        /// per code. It is a decimal, while the other list heights are doubles.
        /// </summary>
        public decimal ProCodeExpireListHeight
        {
            get { return proCodeExpireListHeight; }
            set { proCodeExpireListHeight = value; OnPropertyChanged(); }
        }

        private double expireListHeight;

        public double ExpireListHeight
        {
            get { return expireListHeight; }
            set { expireListHeight = value; OnPropertyChanged(); }
        }

        private double lvHeight;

        public double ProductCodeListHeight
        {
            get { return lvHeight; }
            set { lvHeight = value; OnPropertyChanged(); }
        }

        private decimal qty;

        public decimal Qty
        {
            get { return qty; }
            // The value is stored and PropertyChanged is raised only on a real change, so a
            // binding writing back the same quantity raises no event.
            set { if (qty != value) { qty = value; OnPropertyChanged(); } }
        }

        private string remark;

        public string Remark
        {
            get { return remark; }
            // Same change check as Qty. String inequality compares by value here, so an equal
            // string from another source notifies nothing.
            set { if (remark != value) { remark = value; OnPropertyChanged(); } }
        }

        private ImageSource imgSource;

        public ImageSource ImgSource
        {
            get { return imgSource; }
            set { imgSource = value; OnPropertyChanged(); }
        }

        private WarehouseTransfer warehouseTransfer;

        public WarehouseTransfer WarehouseTransfer
        {
            get { return warehouseTransfer; }
            set { warehouseTransfer = value; OnPropertyChanged(); }
        }

        private warehouse_transfer_detail_product_code[] productCodes;

        public warehouse_transfer_detail_product_code[] ProductCodes
        {
            get { return productCodes; }
            // CalculateProductCodeLvHeight runs after the field is stored and before
            // PropertyChanged for ProductCodes is raised, so it works on the new array.
            set { productCodes = value; CalculateProductCodeLvHeight(); OnPropertyChanged(); }
        }

        private warehouse_transfer_detail_expire[] expires;

        public warehouse_transfer_detail_expire[] Expires
        {
            get { return expires; }
            // Same order as ProductCodes: CalculateExpireListHeight sees the new array before
            // listeners are told it changed.
            set { expires = value; CalculateExpireListHeight(); OnPropertyChanged(); }
        }

        /// <summary>
        /// A private auto-property serves as the backing store for SaleCustomerList.
        /// </summary>
        private List<SaleCustomerSync> saleCustomerList { get; set; }

        public List<SaleCustomerSync> SaleCustomerList
        {
            get { return saleCustomerList; }
            set { saleCustomerList = value; OnPropertyChanged(); }
        }

        private List<item_expire_balance> item_Expire_Balances;

        public List<item_expire_balance> Item_Expire_Balances
        {
            get { return item_Expire_Balances; }
            set { item_Expire_Balances = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Unlike Item_Product_Codes, assigning this list raises no PropertyChanged and recomputes
        /// no height.
        /// </summary>
        public List<string> All_Item_Product_Codes { get; set; }

        private List<string> item_Product_Codes;

        public List<string> Item_Product_Codes
        {
            get { return item_Product_Codes; }
            // Each code adds 45 units of list height, so 3 codes give 135 and an empty list gives
            // 0. The setter reads Count, so it expects a non-null list, as the constructor
            // supplies.
            set { item_Product_Codes = value; ProCodeExpireListHeight = item_Product_Codes.Count * 45;  OnPropertyChanged(); }
        }

        private List<StockAdjustment> stockAdjustmentList;

        public List<StockAdjustment> StockAdjustmentList
        {
            get { return stockAdjustmentList; }
            // slStockAdjustometList is visible only while the list has entries, so an empty list
            // hides it. Because this touches a XAML-named element, it must be assigned after
            // InitializeComponent, as the constructor does.
            set { stockAdjustmentList = value; slStockAdjustometList.IsVisible = stockAdjustmentList.Count > 0; OnPropertyChanged(); }
        }


        private List<Warehouse> warehouseList;

        public List<Warehouse> WarehouseList
        {
            get { return warehouseList; }
            set { warehouseList = value; OnPropertyChanged(); }
        }

        private WarehouseTransferDetail selectedDetail;

        public WarehouseTransferDetail SelectedDetail
        {
            get { return selectedDetail; }
            set { selectedDetail = value; OnPropertyChanged(); }
        }

        private StockAdjustment selectedStockAdjustmentDetail;

        public StockAdjustment SelectedStockAdjustmentDetail
        {
            get { return selectedStockAdjustmentDetail; }
            set { selectedStockAdjustmentDetail = value;  OnPropertyChanged(); }
        }

        private bool isVisibleStockAdjustment;

        public bool IsVisibleStockAdjustment
        {
            get { return isVisibleStockAdjustment; }
            set { isVisibleStockAdjustment = value; OnPropertyChanged(); }
        }

        private bool isVisibleAttachImage;

        public bool IsVisibleAttachImage
        {
            get { return isVisibleAttachImage; }
            set { isVisibleAttachImage = value; OnPropertyChanged(); }
        }

        private bool isVisibleAddItemLayout;

        public bool IsVisibleAddItemLayout
        {
            get { return isVisibleAddItemLayout; }
            set { isVisibleAddItemLayout = value; OnPropertyChanged(); }
        }


        private bool isVisibleStockIssuerSign;

        public bool IsVisibleStockIssuerSign
        {
            get { return isVisibleStockIssuerSign; }
            set { isVisibleStockIssuerSign = value; OnPropertyChanged(); }
        }

        private bool isShowSave;

        public bool IsShowSave
        {
            get { return isShowSave; }
            set { isShowSave = value; OnPropertyChanged(); }
        }

        private bool isShowReceive;

        public bool IsShowReceive
        {
            get { return isShowReceive; }
            set { isShowReceive = value; OnPropertyChanged(); }
        }

        private bool isShowLock;

        public bool IsShowLock
        {
            get { return isShowLock; }
            set { isShowLock = value; OnPropertyChanged(); }
        }

        private bool isShowUnLock;

        public bool IsShowUnLock
        {
            get { return isShowUnLock; }
            set { isShowUnLock = value; OnPropertyChanged(); }
        }

        private bool isShowDelete;

        public bool IsShowDelete
        {
            get { return isShowDelete; }
            set { isShowDelete = value; OnPropertyChanged(); }
        }

        private bool isshowPrint;

        public bool IsShowPrint
        {
            get { return isshowPrint; }
            set { isshowPrint = value; OnPropertyChanged(); }
        }

        private bool isNullStockIssuer;

        public bool IsNullStockIssuer
        {
            get { return isNullStockIssuer; }
            set { isNullStockIssuer = value; OnPropertyChanged(); }
        }

        private bool isNullStockReceiver;

        public bool IsNullStockReceiver
        {
            get { return isNullStockReceiver; }
            set { isNullStockReceiver = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// OnSizeAllocated sets this together with IsVisibleMobileLabel, and after each layout pass
        /// exactly one of the two is true.
        /// </summary>
        private bool isVisibleTabletLabel;

        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set { isVisibleTabletLabel = value; OnPropertyChanged(); }
        }

        private bool isVisibleMobileLabel;

        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set { isVisibleMobileLabel = value; OnPropertyChanged(); }
        }

        private bool isVisibleAddRequestItem;

        public bool IsVisibleAddRequestItem
        {
            get { return isVisibleAddRequestItem; }
            set { isVisibleAddRequestItem = value; OnPropertyChanged(); }
        }

        private bool isVisibleVnoLabel;

        public bool IsVisibleVnoLabel
        {
            get { return isVisibleVnoLabel; }
            set { isVisibleVnoLabel = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Order matters: every collection and command is created before BindingContext is set at
        /// the end, so the first binding pass finds no null lists or commands.
        /// </summary>
        public WarehouseTransferDetailPage()
        {
            // Must run first, because the StockAdjustmentList setter and the date picker lines
            // below touch XAML-named elements that exist only after it.
            InitializeComponent();
            WarehouseTransferDetailList = new ObservableRangeCollection<WarehouseTransferDetail>();
            DataPurchaseRequestItemList = new ObservableRangeCollection<PurchaseRequestItem>();
            Item_Dict = new Dictionary<Guid, ItemSync>();
            Item_Group_Dict = new Dictionary<Guid, ItemGroup>();
            Item_SubGroup_Dict = new Dictionary<Guid, ItemSubGroup>();
            DataItemList = new List<ItemSync>();
            WarehouseList = new List<Warehouse>();
            StockAdjustmentList = new List<StockAdjustment>();
            All_Item_Product_Codes = new List<string>();
            Item_Product_Codes = new List<string>();
            Item_Expire_Balances = new List<item_expire_balance>();
            SaleCustomerList = new List<SaleCustomerSync>();

            // Both date pickers share one format string.
            dpTransferDate.Format = variables._default_date_format;
            dpReceiveDate.Format = variables._default_date_format;

            InitializeAddItemLayout();


            // Both conditions must hold: cloud storage enabled, and the ValnotecHM option equal to
            // "Cloud". Otherwise neither the signature nor the attachment layout is built here.
            if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
            {
                InitializeSignatureLayout();
                InitializeAttachmentLayout();
            }

            // The commands are created once here. SecondaryToolbarCommand passes its command
            // parameter straight to InitializeCommand, and the other two ignore any parameter.
            BackCommand = new Command(async x => { await ExecuteBackCommand(); });
            SecondaryToolbarCommand = new Command(async parameter => { await InitializeCommand(parameter); });
            LoadRequestItemsCommand = new Command(async () => { await ExecuteLoadRequestItemsCommand(); });
            // A user with Read permission on allowToChangeDate gets the editable date layouts, and
            // anyone else sees the read-only ones. The two pairs are always set to opposite
            // visibility.
            bool IsRead = Globals.Functions.IsAccessPermission("allowToChangeDate", Models.PermissionStatus.Read);
            slEditableTransferDate.IsVisible = slEditableReceiveDate.IsVisible = IsRead;
            slReadOnlyTransferDate.IsVisible = slReadOnlyReceiveDate.IsVisible = !IsRead;
            BindingContext = this;
        }

        /// <summary>
        /// Runs on every size change, including rotation. Each branch therefore sets the
        /// definitions and panel positions it depends on rather than relying on the previous pass.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A view already in its panel is only moved to its cell; it is added (and taken out
            // of its other panel) only when it is not there yet, so no panel lists it twice.
            void Place(Grid panel, View view, int column, int row)
            {
                if (view.Parent != panel)
                {
                    (view.Parent as Grid)?.Children.Remove(view);
                    panel.Children.Add(view, column, row);
                }
                else
                {
                    Grid.SetColumn(view, column);
                    Grid.SetRow(view, row);
                }
            }
            // Variables.isPhone alone picks the branch; the width and height arguments are not
            // consulted.
            if (Variables.isPhone)
            {
                // Phone: rowd becomes Auto and plane_rowd 0, the reverse of the tablet values.
                // cold, pi_cold, itemunit_cold, group_cold, remark_cold and barcode_cold collapse
                // to 0, while pi_multi_cold and expdate_remark_cold take the space.
                rowd.Height = GridLength.Auto;
                plane_rowd.Height = 0;
                cold.Width = 0;
                pi_cold.Width = itemunit_cold.Width = group_cold.Width = remark_cold.Width = remark_cold.Width = barcode_cold.Width = 0;
                pi_multi_cold.Width = new GridLength(1.5, GridUnitType.Star);
                expdate_remark_cold.Width = new GridLength(1, GridUnitType.Star);

                // On a phone the left and right panels stack in column 0, rows 0 and 1. The tablet
                // branch places them side by side in row 0, columns 0 and 1. Both branches place
                // them again on every size change.
                Place(UpperLayout, slLeft, 0, 0);
                Place(UpperLayout, slRight, 0, 1);
                // On a phone, slVehicleNo always sits in slRight at row 3, whatever Type is.
                Place(slRight, slVehicleNo, 0, 3);
                // Only slRight gets a 10-unit top gap here, which separates it from slLeft stacked
                // above it.
                slRight.Padding = new Thickness(0, 10, 0, 0);
                slLeft.Padding = new Thickness(0);

                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;

                // For an "in" transfer, the single-quantity column is hidden and the
                // multi-quantity column takes 1*. For other types, both keep whatever widths they
                // already had.
                if (Type == "in")
                {
                    stockin_qty_cold.Width = 0;
                    stockin_multi_qty_cold.Width = new GridLength(1, GridUnitType.Star);
                }
            }
            else
            {
                // Tablet: the phone row values are reversed, and the detail columns get their Star
                // widths back while pi_multi_cold and expdate_remark_cold collapse to 0.
                rowd.Height = 0;
                plane_rowd.Height = GridLength.Star;
                cold.Width = new GridLength(1, GridUnitType.Star);
                barcode_cold.Width = group_cold.Width = remark_cold.Width = new GridLength(1, GridUnitType.Star);
                pi_cold.Width = new GridLength(1, GridUnitType.Star);
                expdate_remark_cold.Width = pi_multi_cold.Width = 0;
                itemunit_cold.Width = new GridLength(1.5, GridUnitType.Star);

                Place(UpperLayout, slLeft, 0, 0);
                Place(UpperLayout, slRight, 1, 0);

                // An "in" transfer moves slVehicleNo into slLeft at row 4, gives the
                // single-quantity column a fixed 100 units and hides the multi-quantity column.
                // Other types keep slVehicleNo in slRight at row 3. Because Place takes it out of
                // its old panel first, switching between phone and tablet moves it rather than
                // showing it twice.
                if (Type == "in")
                {
                    Place(slLeft, slVehicleNo, 0, 4);
                    stockin_qty_cold.Width = 100;
                    stockin_multi_qty_cold.Width = 0;
                }
                else
                {
                    Place(slRight, slVehicleNo, 0, 3);
                }


                // The two 5-unit inner paddings leave a 10-unit gap between the side-by-side
                // panels.
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }

            // Invoked only after the new layout is in place, and only when a callback has been
            // set.
            if (CloseSwipeView != null)
            {
                CloseSwipeView();
            }
        }
    }
}
