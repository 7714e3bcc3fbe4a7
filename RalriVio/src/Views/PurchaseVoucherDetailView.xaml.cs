/*
 * Shows one purchase voucher and keeps its bindable state in step with it, switching on the type
 * codes "r", "o" and "p". Assigning PurchaseVoucher drives the refresh: it re-evaluates
 * editability, picks the type label and colour strip, builds the title, copies the detail lines
 * into PurchaseVoucherDetailList, sums their quantities, and sets the edit and convert buttons and
 * the currency decimal places. The view is its own binding context, and most properties raise
 * change notifications for the layout. Item, warehouse and currency lists are loaded
 * asynchronously by the view itself; when a parent page is set, warehouses and currencies come
 * from its view model instead. The detail list must exist before a voucher is assigned.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseVoucherDetailView : ContentView
    {
        #region Propertyies

        /// <summary>
        /// Null while a constructor runs, since it can only be assigned afterwards; once set,
        /// GetWarehouseData and GetCurrencyData return the parent view model's lists instead of
        /// this view's own.
        /// </summary>
        public PurchaseVoucherEntryPage FormParent { get; set; }
        /// <summary>
        /// Created in GetRequiredData and refilled through ReplaceRange on each voucher assignment,
        /// so bindings keep pointing at the same collection instance.
        /// </summary>
        public ObservableRangeCollection<Model.purchase_voucher_detail> PurchaseVoucherDetailList { get; set; }
        public Action<string, object> OnDataChanged;
        Action CloseSwipeView;
        bool IsTappedListRow, IsTappedRowDelete, IsDeletingRow, IsTappedEdit,IsTappedConvertToVoucher, IsTappedCurrRate, IsTappedDiscount, IsTappedTax, IsTappedFreightCharge;
        bool IsOpenedOrderQtyConfirmPopup = false;
        string VoucherType;
        bool IsTappedCurrency = false;
        /// <summary>
        /// Decimal places for the voucher's own currency, taken from currid in
        /// InitializeRequiredData; CalculateTotalByReportingCurr uses the default currency's places
        /// instead.
        /// </summary>
        int Voucher_CurrDecplace;

        ColumnDefinition cold;
        ColumnDefinition multi_cold;
        ColumnDefinition curr_cold;
        RowDefinition rowd;
        NumericEntry eDiscountAmt;
        PopupPage itemDetailPopup;
        Grid gridFooter;
        Grid h_grid;
        Grid gridrFooter;
        StackLayout slCurrency_Exrate;
        /// <summary>
        /// Thin strip built in each constructor; ChangeVoucherType shows and colours it only while
        /// IsPopup is true.
        /// </summary>
        BoxView boxview;
        /// <summary>
        /// Null until the layout is built, which is why ChangeVoucherType checks it before setting
        /// its visibility.
        /// </summary>
        Frame fVoucherStatus;
        Frame fDiscount;
        Frame fTTax;
        Frame fFreightCharge;
        Frame fTotal;
        Frame fTotalByReportingCurr;
        Label lblDiscount;
        Label lblDiscountValue;
        Label lblTax;
        Label lblTaxValue;
        Label lblFreightCharge;
        Label lblFreightChargeValue;
        /// <summary>
        /// Discount frame and labels used for returns; ChangeUIOnEditable restyles these instead of
        /// the discount, tax and freight frames when IsVisibleSReturnElement is true.
        /// </summary>
        Frame frDiscount;
        Frame frTotal;
        Frame frTotalByReportingCurr;
        Label lblrDiscount;
        Label lblrDiscountValue;

        private PurchaseVoucher purchaseVoucher;
        public PurchaseVoucher PurchaseVoucher
        {
            get { return purchaseVoucher; }
            set
            {
                // The order of the steps below matters: ChangeVoucherType sets VoucherType before
                // AssignTitle reads it, and ReplaceRange needs the list created by
                // GetRequiredData. A null value skips every refresh step and only stores the field
                // and raises the notification.
                purchaseVoucher = value;
                if (purchaseVoucher != null)
                {
                    AssignEditable();
                    ChangeVoucherType(purchaseVoucher.invtype);
                    AssignTitle();
                    CheckToShowTotalByReportingCurr();
                    if (purchaseVoucher.purchase_supplier != null)
                    {
                        // For example, supplier_ref_id "S01" and name "Main Store" give "S01, Main
                        // Store"; a voucher without a supplier shows an empty string.
                        SupplierIdName = purchaseVoucher.purchase_supplier.supplier_ref_id + ", " + purchaseVoucher.purchase_supplier.name;
                    }
                    else
                    {
                        SupplierIdName = "";
                    }
                    // Replaces the displayed lines with the voucher's lines instead of creating a
                    // new collection.
                    PurchaseVoucherDetailList.ReplaceRange(purchaseVoucher.purchase_vouchers_details);
                    // Quantities are summed over all lines; an empty detail list gives a total of
                    // 0.
                    TotalQty = PurchaseVoucherDetailList.Sum(d => d.qty);
                }
                // This runs only when the voucher is not null, as it reads PurchaseVoucher.
                if (purchaseVoucher != null) InitializeRequiredData();
                // Raised for a null voucher as well, so bindings see that the voucher was cleared.
                OnPropertyChanged("PurchaseVoucher");
            }
        }

        private PurchaseVoucher orderQtyConfirm_Voucher;
        public PurchaseVoucher OrderQtyConfirm_Voucher
        {
            get { return orderQtyConfirm_Voucher; }
            set
            {
                orderQtyConfirm_Voucher = value;
                OnPropertyChanged("OrderQtyConfirm_Voucher");
            }
        }

        string supplierIdName;
        public string SupplierIdName
        {
            get { return supplierIdName; }
            set
            {
                // Notification is raised only when the text actually changes, so reassigning the
                // same supplier is silent.
                if (supplierIdName != value)
                {
                    supplierIdName = value;
                    OnPropertyChanged("SupplierIdName");
                }
            }
        }

        Item[] items;
        public Item[] Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        List<Warehouse> warehouses;
        public List<Warehouse> Warehouses
        {
            get { return warehouses; }
            set
            {
                warehouses = value;
                OnPropertyChanged("Warehouses");
            }
        }

        List<Currency> currencies;
        public List<Currency> Currencies
        {
            get { return currencies; }
            set
            {
                currencies = value;
                OnPropertyChanged("Currencies");
            }
        }

        Color txtColor;
        public Color TxtColor
        {
            get { return txtColor; }
            set
            {
                txtColor = value;
                OnPropertyChanged("TxtColor");
            }
        }

        decimal totalQty;
        public decimal TotalQty
        {
            get { return totalQty; }
            set
            {
                totalQty = value;
                OnPropertyChanged("TotalQty");
            }
        }

        decimal pointBalance;
        public decimal PointBalance
        {
            get { return pointBalance; }
            set
            {
                pointBalance = value;
                OnPropertyChanged("PointBalance");
            }
        }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }

        bool isVisibleConvertBtn;
        public bool IsVisibleConvertBtn
        {
            get { return isVisibleConvertBtn; }
            set
            {
                isVisibleConvertBtn = value;
                OnPropertyChanged("IsVisibleConvertBtn");
            }
        }

        bool isVisibleCurrRate;
        public bool IsVisibleCurrRate
        {
            get { return isVisibleCurrRate; }
            set
            {
                isVisibleCurrRate = value;
                OnPropertyChanged("IsVisibleCurrRate");
            }
        }

        bool isEditableCurrency;
        public bool IsEditableCurrency
        {
            get { return isEditableCurrency; }
            set
            {
                isEditableCurrency = value;
                OnPropertyChanged("IsEditableCurrency");
            }
        }

        bool isReadonlyDiscountAmount;
        public bool IsReadonlyDiscountAmount
        {
            get { return isReadonlyDiscountAmount; }
            set
            {
                isReadonlyDiscountAmount = value;
                OnPropertyChanged("IsReadonlyDiscountAmount");
            }
        }

        bool isNewVoucher;
        public bool IsNewVoucher
        {
            get { return isNewVoucher; }
            set
            {
                // Re-evaluates IsEditable, because AssignEditable checks the Add permission for a
                // new voucher and the Edit permission otherwise. AssignEditable reads
                // PurchaseVoucher directly, so a voucher is expected to be assigned before this
                // flag is set.
                isNewVoucher = value;
                AssignEditable();
                OnPropertyChanged("IsNewVoucher");
            }
        }

        bool isEditable;
        /// <summary>
        /// Specifed the Voucher will be editable or not if the value equals to true.
        /// </summary>
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                // Restyles the editable frames before notifying, so the colours are already in
                // place when bindings react.
                isEditable = value;
                ChangeUIOnEditable();
                OnPropertyChanged("IsEditable");
            }
        }

        bool isPopup;
        /// <summary>
        /// Specified the the view is popup view or not.
        /// </summary>
        public bool IsPopup
        {
            get { return isPopup; }
            set
            {
                isPopup = value;
                // Popup mode uses black text on a transparent background; the full view uses white
                // text on dark grey.
                TxtColor = isPopup ? Color.Black : Color.White;
                BackgroundColor = isPopup ? Color.Transparent : Color.FromHex("#424242");
                if (PurchaseVoucher != null)
                {
                    // Re-run so the colour strip, which ChangeVoucherType handles only in popup
                    // mode, follows the new IsPopup value.
                    ChangeVoucherType(PurchaseVoucher.invtype);
                }
                OnPropertyChanged("IsPopup");
            }
        }

        bool isVisibleEditBtn;
        public bool IsVisibleEditBtn
        {
            get { return isVisibleEditBtn; }
            set
            {
                isVisibleEditBtn = value;
                OnPropertyChanged("IsVisibleEditBtn");
            }
        }

        bool isVisibleSReturnElement;
        public bool IsVisibleSReturnElement
        {
            get { return isVisibleSReturnElement; }
            set
            {
                isVisibleSReturnElement = value;
                OnPropertyChanged("IsVisibleSReturnElement");
            }
        }

        bool isServerData;
        public bool IsServerData
        {
            get { return isServerData; }
            set
            {
                isServerData = value;
                OnPropertyChanged("IsServerData");
            }
        }

        bool isVisibleAddBtn;
        public bool IsVisibleAddBtn
        {
            get { return isVisibleAddBtn; }
            set
            {
                isVisibleAddBtn = value;
                OnPropertyChanged("IsVisibleAddBtn");
            }
        }

        string voucherid;
        public string VoucherId
        {
            get { return voucherid; }
            set
            {
                voucherid = value;
                OnPropertyChanged("VoucherId");
            }
        }

        decimal exchangeRate;
        public decimal ExchangeRate
        {
            get { return exchangeRate; }
            set
            {
                exchangeRate = value;
                OnPropertyChanged("ExchangeRate");
            }
        }

        decimal discountPercent;
        public decimal DiscountPercent
        {
            get { return discountPercent; }
            set
            {
                // Like the other amount setters, this raises a notification only on a real change;
                // assigning the same value again is silent.
                if (discountPercent != value)
                {
                    discountPercent = value;
                    OnPropertyChanged("DiscountPercent");
                }
            }
        }

        decimal discountAmt;
        public decimal DiscountAmt
        {
            get { return discountAmt; }
            set
            {
                if (discountAmt != value)
                {
                    discountAmt = value;
                    OnPropertyChanged("DiscountAmt");
                }
            }
        }

        decimal adjustmentAmt;
        public decimal AdjustmentAmt
        {
            get { return adjustmentAmt; }
            set
            {
                if (adjustmentAmt != value)
                {
                    adjustmentAmt = value;
                    OnPropertyChanged("AdjustmentAmt");
                }
            }
        }

        decimal freightCharge;
        public decimal FreightCharge
        {
            get { return freightCharge; }
            set
            {
                if (freightCharge != value)
                {
                    freightCharge = value;
                    OnPropertyChanged("FreightCharge");
                }
            }
        }

        decimal serviceCharge;
        public decimal ServiceCharge
        {
            get { return serviceCharge; }
            set
            {
                if (serviceCharge != value)
                {
                    serviceCharge = value;
                    OnPropertyChanged("ServiceCharge");
                }
            }
        }

        decimal taxPercent;
        public decimal TaxPercent
        {
            get { return taxPercent; }
            set
            {
                if (taxPercent != value)
                {
                    taxPercent = value;
                    OnPropertyChanged("TaxPercent");
                }
            }
        }

        decimal taxAmt;
        public decimal TaxAmt
        {
            get { return taxAmt; }
            set
            {
                if (taxAmt != value)
                {
                    taxAmt = value;
                    OnPropertyChanged("TaxAmt");
                }
            }
        }

        decimal pointAmt;
        public decimal PointAmt
        {
            get { return pointAmt; }
            set
            {
                if (pointAmt != value)
                {
                    pointAmt = value;
                    OnPropertyChanged("PointAmt");
                }
            }
        }

        decimal amt;
        public decimal Amount
        {
            get { return amt; }
            set
            {
                if (amt != value)
                {
                    amt = value;
                    OnPropertyChanged("Amount");
                }
            }
        }

        string totalByReportingCurr;
        public string TotalByReportingCurr
        {
            get { return totalByReportingCurr; }
            set
            {
                totalByReportingCurr = value;
                OnPropertyChanged("TotalByReportingCurr");
            }
        }

        decimal? office_stockbalance;
        public decimal? OfficeStockBalance
        {
            get { return office_stockbalance; }
            set
            {
                office_stockbalance = value;
                OnPropertyChanged("OfficeStockBalance");
            }
        }

        double _width;
        public double DataTemplateWidth
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("DataTemplateWidth");
            }
        }

        #endregion


        #region Constructor Methods

        /// <summary>
        /// Blank Constructor
        /// </summary>
        public PurchaseVoucherDetailView()
        {
            // Stays empty until ChangeVoucherType meets a known type code, so AssignTitle would
            // then show only " : " plus the reference on tablets.
            VoucherType = string.Empty;
            cold = new ColumnDefinition();
            multi_cold = new ColumnDefinition();
            curr_cold = new ColumnDefinition();
            rowd = new RowDefinition();
            boxview = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, IsVisible = false, HeightRequest = 5 };
            // Starts at 0 rather than null, so the stock balance binding shows a number before any
            // balance is loaded.
            office_stockbalance = default(decimal);
            BindingContext = this;

            // GetRequiredData is async void and not awaited: the detail list is created
            // synchronously before its first await, while Items, Warehouses and Currencies arrive
            // later and notify when assigned. FormParent is always null at this point, so the
            // loading branch runs.
            GetRequiredData();
            InitializeView();
        }

        /// <summary>
        /// Constructor with PurchaseVoucher data.
        /// </summary>
        public PurchaseVoucherDetailView(PurchaseVoucher datavd)
        {
            VoucherType = string.Empty;
            cold = new ColumnDefinition();
            multi_cold = new ColumnDefinition();
            curr_cold = new ColumnDefinition();
            rowd = new RowDefinition();
            boxview = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, IsVisible = false, HeightRequest = 5 };
            office_stockbalance = default(decimal);
            GetRequiredData();
            // Comes after GetRequiredData so PurchaseVoucherDetailList already exists for
            // ReplaceRange; a null argument is replaced with an empty PurchaseVoucher so the
            // setter's refresh steps still run.
            PurchaseVoucher = datavd ?? new PurchaseVoucher();
            InitializeView();

            // Here the binding context is set after the voucher and layout are prepared, whereas
            // the blank constructor sets it before loading.
            BindingContext = this;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Converting title by voucher type and doc no.
        /// </summary>
        private void AssignTitle()
        {
            if (PurchaseVoucher == null)
                return;
            // The lock icon, when present, always comes first. For example, an unlocked voucher
            // with reference "0012" shows "0012" on a phone and VoucherType + " : 0012" on a
            // tablet.
            VoucherId = PurchaseVoucher.@lock ? Variables.LockIcon : "";
            if (Variables.isPhone)
            {
                VoucherId += PurchaseVoucher.voucher_ref_id;
            }
            else
            {
                VoucherId += VoucherType + " : " + PurchaseVoucher.voucher_ref_id;
            }
        }

        private void AssignEditable()
        {
            // Editable only when the voucher is unlocked, not delivered, and the user holds the
            // type-specific permission for the voucher date: Add for a new voucher, Edit
            // otherwise.
            IsEditable = !PurchaseVoucher.@lock && !PurchaseVoucher.isdelivered && Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), IsNewVoucher ? PermissionStatus.Add : PermissionStatus.Edit, PurchaseVoucher.invdate);
        }

        /// <summary>
        /// Get items, warehouses and currencies data.
        /// </summary>
        private async void GetRequiredData()
        {
            // Assigned before the first await, so it is ready synchronously for the constructor
            // that assigns a voucher straight afterwards.
            PurchaseVoucherDetailList = new ObservableRangeCollection<Model.purchase_voucher_detail>();

            if (FormParent == null)
            {
                // Each await resumes on the caller's context; Items, Warehouses and Currencies are
                // filled one after another and each notifies its bindings as it lands.
                var data = await DataManager.GetItems();
                Item[] itemArray = data.ToArray();
                Items = itemArray;
                Warehouses = await DataManager.GetWarehouses();
                Currencies = await DataManager.GetCurrencies();
            }
        }

        private List<Warehouse> GetWarehouseData()
        {
            if (FormParent == null)
            {
                return Warehouses;
            }
            else
            {
                // With a parent page the view reuses the parent's already loaded list instead of
                // its own copy.
                return FormParent.viewModel.DataWarehouseList;
            }
        }

        private List<Currency> GetCurrencyData()
        {
            if (FormParent == null)
            {
                return Currencies;
            }
            else
            {
                return FormParent.viewModel.DataCurrencyList;
            }
        }

        private void CalculateTotalByReportingCurr()
        {
            // Converts the voucher total with the voucher's rate and formats it to the default
            // currency's decimal places; for example, a total of 200 at curr_rate 0.5 becomes 100
            // before formatting.
            TotalByReportingCurr = Functions.GetNumberFormattedString((PurchaseVoucher.total * PurchaseVoucher.curr_rate), Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }

        /// <summary>
        /// Showing the element by voucher type
        /// </summary>
        private void ChangeVoucherType(string type)
        {
            // Each known code sets its own label: "r" a return, "o" an order, "p" a purchase
            // invoice. Any other code leaves VoucherType and the colour strip as they were.
            if (type == "r")
            {
                if (IsPopup)
                {
                    boxview.IsVisible = true;
                    boxview.Color = SaleManager.GetColorByType(type);
                }
                VoucherType = AppResources.PurReturnInvoiceId;
            }
            else if (type == "o")
            {
                if (IsPopup)
                {
                    boxview.IsVisible = true;
                    boxview.Color = SaleManager.GetColorByType(type);
                }
                VoucherType = AppResources.PurOrderInvoiceId;
            }
            else if (type == "p")
            {
                if (IsPopup)
                {
                    boxview.IsVisible = true;
                    boxview.Color = SaleManager.GetColorByType(type);
                }
                // A purchase invoice that carries remaining stock is titled with the proforma
                // label instead.
                if (PurchaseVoucher != null && PurchaseVoucher.is_remainingstock)
                {
                    VoucherType = AppResources.ProformaPurInvoiceId;
                }
                else
                {
                    VoucherType = AppResources.PurchaseInvoiceId;
                }
            }

            if (fVoucherStatus != null)
            {
                // The status badge appears for delivered vouchers or those with remaining stock,
                // whatever the type code.
                fVoucherStatus.IsVisible = (PurchaseVoucher.isdelivered || PurchaseVoucher.is_remainingstock) ? true : false;
            }

            // Only returns switch the view to the return-specific elements; this flag also decides
            // which frames ChangeUIOnEditable restyles.
            IsVisibleSReturnElement = type == "r";
        }

        private void ChangeUIOnEditable()
        {
            if (IsVisibleSReturnElement)
            {
                // Returns early while the frames are still null; these early returns also skip the
                // IsEditableCurrency update at the end.
                if (frDiscount == null)
                    return;
                // Editable frames use the app's Primary colour with white text; read-only frames
                // are white with black text.
                frDiscount.BackgroundColor = IsEditable ? (Color)Application.Current.Resources["Primary"] : Color.White;
                lblrDiscount.TextColor = lblrDiscountValue.TextColor = IsEditable ? Color.White : Color.Black;
            }
            else
            {
                if (fDiscount == null)
                    return;
                fDiscount.BackgroundColor = fTTax.BackgroundColor = fFreightCharge.BackgroundColor = IsEditable ? (Color)Application.Current.Resources["Primary"] : Color.White;
                lblDiscount.TextColor = lblDiscountValue.TextColor = lblTax.TextColor = lblTaxValue.TextColor = lblFreightCharge.TextColor = lblFreightChargeValue.TextColor = IsEditable ? Color.White : Color.Black;
            }
            // Currency can be changed only when the voucher is editable and the current user's
            // level allows foreign currency.
            IsEditableCurrency = IsEditable && Variables.CurrentUser.userLevel.allowforeigncurr;
        }

        private void InitializeRequiredData()
        {
            // The edit button appears only for an unlocked voucher with an outstanding balance
            // above zero when the user holds the Edit permission for its type and date. Unlike
            // AssignEditable, this check ignores isdelivered and always uses the Edit permission.
            IsVisibleEditBtn = !PurchaseVoucher.@lock && PurchaseVoucher.total_balance > 0 && Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), PermissionStatus.Edit, PurchaseVoucher.invdate);
            // Only orders offer conversion to another voucher.
            IsVisibleConvertBtn = PurchaseVoucher.invtype == "o";
            // Stored for formatting amounts in the voucher's own currency rather than the
            // reporting currency.
            Voucher_CurrDecplace = Functions.GetDecimalPlace(PurchaseVoucher.currid);
        }

        #endregion
    }
}
