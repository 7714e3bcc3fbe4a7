/*
 * A Xamarin.Forms view that shows one sale voucher's detail rows and summary amounts, and acts as
 * its own binding context so the XAML binds directly to these properties. Assigning Data drives
 * everything else: it refills the detail row collection, builds the customer label, sets the
 * visibility flags and recalculates the voucher through SaleManager. Reference data (items,
 * promotions, demand discounts and amounts, promotion2 lists) is either loaded here from
 * DataManager or taken from FormParent.viewModel, and then filtered by the voucher's invoice date.
 * Setting IsEditable recolours whichever summary frame set is active and re-evaluates whether
 * exchange is allowed.
 */
using System;
using System.Linq;
using System.Text.Json;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Controls;

using Model;
using static Model.report;
using RalriVio.Helpers;
using System.Collections.Generic;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleVoucherDetailView : ContentView
    {
        /// <summary>
        /// The owning entry page. While it is null, reference data comes from the lists loaded by
        /// GetRequiredData. Once it is set, every Get*Data helper reads from its viewModel instead.
        /// </summary>
        public SaleVoucherEntryPage FormParent { get; set; }

        /// <summary>
        /// Public callback that other code can invoke with a key and a value. The shown code never
        /// invokes it.
        /// </summary>
        public Action<string, object> OnDataChanged;
        Action CloseSwipeView;

        /// <summary>
        /// The setter raises no change notification. The Data setter therefore refills this
        /// existing instance with ReplaceRange instead of assigning a new collection, so bindings
        /// attached to the original instance see the new rows.
        /// </summary>
        private ObservableRangeCollection<sale_voucher_detail> _saleVoucherDetailList;
        public ObservableRangeCollection<sale_voucher_detail> SaleVoucherDetailList
        {
            get { return _saleVoucherDetailList; }
            set { _saleVoucherDetailList = value; }
        }

        /// <summary>
        /// Like the detail list, this collection is created empty in GetRequiredData and its setter
        /// does not notify bindings.
        /// </summary>
        private ObservableRangeCollection<item_expire_balance> _item_expire_balances;
        public ObservableRangeCollection<item_expire_balance> Item_Expire_Balances
        {
            get { return _item_expire_balances; }
            set { _item_expire_balances = value; }
        }

        /// <summary>
        /// Created empty in GetRequiredData. Replacing the instance through this setter does not
        /// notify bindings.
        /// </summary>
        private ObservableRangeCollection<sale_voucher_detail_expire> _expires;
        public ObservableRangeCollection<sale_voucher_detail_expire> Expires
        {
            get { return _expires; }
            set { _expires = value; }
        }

        private SaleVoucherSync data;
        public SaleVoucherSync Data
        {
            get
            {
                return data;
            }
            // Setting a null value stores it and raises PropertyChanged but leaves the detail
            // rows, customer label and flags as they were. Setting a non-null value rebuilds all
            // of them from the new voucher.
            set
            {
                data = value;
                if (data != null)
                {
                    // The editable state, voucher type and title are updated first, and the detail
                    // rows are swapped in after them. The recalculation in InitializeRequiredData
                    // runs last, on the fully assigned voucher.
                    AssignEditable();
                    ChangeVoucherType(data.invtype);
                    AssignTitle();
                    // The label reads "ref id, name"; for example, customer_ref_id C001 and name
                    // Ko Aung give "C001, Ko Aung". A voucher without a customer clears the label
                    // to an empty string.
                    CustomerIdName = data.sale_customer != null ? $"{data.sale_customer?.customer_ref_id}, {data.sale_customer?.name}" : "";

                    // SaleVoucherDetailList must already exist here. Both constructors call
                    // GetRequiredData first, and that method creates the collection before its
                    // first await, so the collection is in place before the Data assignment.
                    SaleVoucherDetailList.ReplaceRange(Data.sale_vouchers_details);
                }

                // This runs only when the new value is not null.
                if (data != null) InitializeRequiredData();
                // Raised even when the new value is null, so bindings to Data refresh in both
                // cases.
                OnPropertyChanged();
            }
        }

        private SaleVoucherSync orderQtyConfirm_Voucher;
        /// <summary>
        /// Plain notifying property; the shown code only stores the value and raises
        /// PropertyChanged.
        /// </summary>
        public SaleVoucherSync OrderQtyConfirm_Voucher
        {
            get
            {
                return orderQtyConfirm_Voucher;
            }
            set
            {
                orderQtyConfirm_Voucher = value;
                OnPropertyChanged();
            }
        }

        private SaleVoucherDetail[] orderQtyConfirm_FOC_Details;
        public SaleVoucherDetail[] OrderQtyConfirm_FOC_Details
        {
            get
            {
                return orderQtyConfirm_FOC_Details;
            }
            set
            {
                orderQtyConfirm_FOC_Details = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty list from GetRequiredData rather than null.
        /// </summary>
        private IEnumerable<SaleVoucherSync> exchangeVoucherList;
        public IEnumerable<SaleVoucherSync> ExchangeVoucherList
        {
            get
            {
                return exchangeVoucherList;
            }
            set
            {
                exchangeVoucherList = value;
                OnPropertyChanged();
            }
        }

        private Item[] items;
        public Item[] Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged();
            }
        }

        private Promotion[] promotions;
        public Promotion[] Promotions
        {
            get
            {
                return promotions;
            }
            set
            {
                promotions = value;
                OnPropertyChanged();
            }
        }


        private SaleVoucherSync selectedExchangeVoucher;
        public SaleVoucherSync SelectedExchangeVoucher
        {
            get
            {
                return selectedExchangeVoucher;
            }
            set
            {
                selectedExchangeVoucher = value;
                OnPropertyChanged();
            }
        }

        private DemandDiscount[] demandDiscountList;
        public DemandDiscount[] DemandDiscountList
        {
            get
            {
                return demandDiscountList;
            }
            set
            {
                demandDiscountList = value;
                OnPropertyChanged();
            }
        }

        private DemandAmount[] demandAmountList;
        public DemandAmount[] DemandAmountList
        {
            get
            {
                return demandAmountList;
            }
            set
            {
                demandAmountList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A List rather than an array, because GetPromotion2Data filters it with List.FindAll.
        /// </summary>
        private List<Promotion2> promotion2List;
        public List<Promotion2> Promotion2List
        {
            get
            {
                return promotion2List;
            }
            set
            {
                promotion2List = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Driven by IsPopup: black inside a popup and white otherwise.
        /// </summary>
        private Color txtColor;
        public Color TxtColor
        {
            get
            {
                return txtColor;
            }
            set
            {
                txtColor = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get
            {
                return isVisibleTabletLabel;
            }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get
            {
                return isVisibleMobileLabel;
            }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleConvertBtn;
        public bool IsVisibleConvertBtn
        {
            get
            {
                return isVisibleConvertBtn;
            }
            set
            {
                isVisibleConvertBtn = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleTempIcon;
        public bool IsVisibleTempIcon
        {
            get
            {
                return isVisibleTempIcon;
            }
            set
            {
                isVisibleTempIcon = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleStatusFrame;
        public bool IsVisibleStatusFrame
        {
            get
            {
                return isVisibleStatusFrame;
            }
            set
            {
                isVisibleStatusFrame = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleBadDebt;
        public bool IsVisibleBadDebt
        {
            get
            {
                return isVisibleBadDebt;
            }
            set
            {
                isVisibleBadDebt = value;
                OnPropertyChanged();
            }
        }

        private bool isReadonlyDiscountAmount;
        public bool IsReadonlyDiscountAmount
        {
            get
            {
                return isReadonlyDiscountAmount;
            }
            set
            {
                isReadonlyDiscountAmount = value;
                OnPropertyChanged();
            }
        }

        private string customerIdName;
        /// <summary>
        /// The equality check means PropertyChanged fires only when the text actually changes, so
        /// reassigning the same customer causes no rebinding.
        /// </summary>
        public string CustomerIdName
        {
            get
            {
                return customerIdName;
            }
            set
            {
                if (customerIdName != value)
                {
                    customerIdName = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool isNewVoucher;
        public bool IsNewVoucher
        {
            get
            {
                return isNewVoucher;
            }
            // Each assignment also calls AssignEditable, even when the value is unchanged.
            set
            {
                isNewVoucher = value;
                AssignEditable();
                OnPropertyChanged();
            }
        }

        private bool isEditable;
        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            // The order is: store the value, recolour the frames, then recompute IsEnableExchange.
            // AssignIsEnableExchange reads IsEditable, so the field must be stored before that
            // call.
            set
            {
                isEditable = value;
                ChangeUIOnEditable();
                AssignIsEnableExchange();
                OnPropertyChanged();
            }
        }

        private bool isPopup;
        public bool IsPopup
        {
            get
            {
                return isPopup;
            }
            // A popup gets black text on a transparent background; the embedded view gets white
            // text on dark grey #424242. ChangeVoucherType is rerun only when a voucher is loaded,
            // because it needs Data.invtype.
            set
            {
                isPopup = value;
                TxtColor = isPopup ? Color.Black : Color.White;
                BackgroundColor = isPopup ? Color.Transparent : Color.FromHex("#424242");

                if (Data != null)
                {
                    ChangeVoucherType(Data.invtype);
                }

                OnPropertyChanged();
            }
        }

        private bool isEnableExchange;
        /// <summary>
        /// Set by AssignIsEnableExchange whenever IsEditable changes, and not recomputed when Data
        /// changes.
        /// </summary>
        public bool IsEnableExchange
        {
            get
            {
                return isEnableExchange;
            }
            set
            {
                isEnableExchange = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleEditBtn;
        public bool IsVisibleEditBtn
        {
            get
            {
                return isVisibleEditBtn;
            }
            set
            {
                isVisibleEditBtn = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleSReturnElement;
        /// <summary>
        /// Chooses which summary frame set ChangeUIOnEditable recolours: the sales-return set when
        /// true, and the cash-info set when false.
        /// </summary>
        public bool IsVisibleSReturnElement
        {
            get
            {
                return isVisibleSReturnElement;
            }
            set
            {
                isVisibleSReturnElement = value;
                OnPropertyChanged();
            }
        }

        private bool isVisibleVoucherDetailRightView;
        public bool IsVisibleVoucherDetailRightView
        {
            get
            {
                return isVisibleVoucherDetailRightView;
            }
            set
            {
                isVisibleVoucherDetailRightView = value;
                OnPropertyChanged();
            }
        }

        bool isServerData;
        public bool IsServerData
        {
            get
            {
                return isServerData;
            }
            set
            {
                isServerData = value;
                OnPropertyChanged();
            }
        }

        bool isVisibleAddBtn;
        public bool IsVisibleAddBtn
        {
            get
            {
                return isVisibleAddBtn;
            }
            set
            {
                isVisibleAddBtn = value;
                OnPropertyChanged();
            }
        }
        #region ViewField Variables
        string voucherid;
        public string VoucherId
        {
            get
            {
                return voucherid;
            }
            set
            {
                voucherid = value;
                OnPropertyChanged();
            }
        }

        decimal price;
        public decimal Price
        {
            get
            {
                return price;
            }
            set
            {
                price = value;
                OnPropertyChanged();
            }
        }

        decimal discount;
        public decimal Discount
        {
            get
            {
                return discount;
            }
            set
            {
                discount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Like the other amount properties below it, this notifies only on a real change; setting
        /// 0 when it is already 0 raises nothing.
        /// </summary>
        decimal discountPercent;
        public decimal DiscountPercent
        {
            get
            {
                return discountPercent;
            }
            set
            {
                if (discountPercent != value)
                {
                    discountPercent = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal discountAmt;
        public decimal DiscountAmt
        {
            get
            {
                return discountAmt;
            }
            set
            {
                if (discountAmt != value)
                {
                    discountAmt = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal adjustmentAmt;
        public decimal AdjustmentAmt
        {
            get
            {
                return adjustmentAmt;
            }
            set
            {
                if (adjustmentAmt != value)
                {
                    adjustmentAmt = value;
                    // Passes the property name explicitly, which has the same effect as the
                    // caller-member-name form used by the sibling properties.
                    OnPropertyChanged(nameof(AdjustmentAmt));
                }
            }
        }

        decimal freightCharge;
        public decimal FreightCharge
        {
            get
            {
                return freightCharge;
            }
            set
            {
                if (freightCharge != value)
                {
                    freightCharge = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal serviceCharge;
        public decimal ServiceCharge
        {
            get
            {
                return serviceCharge;
            }
            set
            {
                if (serviceCharge != value)
                {
                    serviceCharge = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal taxPercent;
        public decimal TaxPercent
        {
            get
            {
                return taxPercent;
            }
            set
            {
                if (taxPercent != value)
                {
                    taxPercent = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal taxAmt;
        public decimal TaxAmt
        {
            get
            {
                return taxAmt;
            }
            set
            {
                if (taxAmt != value)
                {
                    taxAmt = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal pointAmt;
        public decimal PointAmt
        {
            get
            {
                return pointAmt;
            }
            set
            {
                if (pointAmt != value)
                {
                    pointAmt = value;
                    OnPropertyChanged();
                }
            }
        }

        decimal amt;
        public decimal Amount
        {
            get
            {
                return amt;
            }
            set
            {
                if (amt != value)
                {
                    amt = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts at 0 rather than null, so a binding shows zero until a balance is assigned.
        /// </summary>
        decimal? office_stockbalance = default(decimal);
        public decimal? OfficeStockBalance
        {
            get
            {
                return office_stockbalance;
            }
            set
            {
                office_stockbalance = value;
                OnPropertyChanged();
            }
        }
        #endregion
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        string VoucherType = string.Empty;
        /// <summary>
        /// Number of decimal places for the voucher's currency. InitializeRequiredData sets it from
        /// Data.currid before recalculating the voucher with it.
        /// </summary>
        int Voucher_CurrDecplace;

        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition();

        /// <summary>
        /// Created hidden with a fixed height of 5, stretching horizontally and pinned to the top
        /// of its container.
        /// </summary>
        BoxView boxview = new BoxView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Start,
            IsVisible = false,
            HeightRequest = 5
        };

        /// <summary>
        /// All fifteen flags start false.
        /// </summary>
        bool IsTappedListRow = false,
             IsTappedPrintedView = false,
             IsTappedRowDelete = false,
             IsDeletingRow = false,
             IsTappedEdit = false,
             IsTappedConvertToVoucher = false,
             IsTappedDiscount = false,
             IsTappedAdjustment = false,
             IsTappedTax = false,
             IsTappedFreightCharge = false,
             IsTappedPoint = false,
             IsTappedExchange = false,
             IsTappedServiceCharge = false,
             IsOpenedOrderQtyConfirmPopup = false,
             IsOpenedChooseConvertVoucherPopup = false;

        double _width;
        public double DataTemplateWidth
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Sets the binding context first, then starts loading data and builds the view without a
        /// voucher. FormParent is always null while a constructor body runs, so GetRequiredData
        /// always fetches from DataManager here.
        /// </summary>
        public SaleVoucherDetailView()
        {
            BindingContext = this;

            GetRequiredData();
            InitializeView();
        }

        /// <summary>
        /// GetRequiredData must run before Data is assigned, because the Data setter fills
        /// SaleVoucherDetailList. A null argument is replaced with an empty SaleVoucherSync, so the
        /// Data setter always takes its non-null branch. The binding context is set only after the
        /// view is initialised.
        /// </summary>
        public SaleVoucherDetailView(SaleVoucherSync datavd)
        {
            GetRequiredData();
            Data = datavd != null ? datavd : new SaleVoucherSync();
            InitializeView();

            BindingContext = this;
        }

        /// <summary>
        /// Created with the view, before either constructor body runs.
        /// </summary>
        private NumericEntry eDiscountAmt = new NumericEntry();

        Rg.Plugins.Popup.Pages.PopupPage itemDetailPopup;

        #region UI
        #region Cash Info
        /// <summary>
        /// Summary frames for ordinary vouchers. ChangeUIOnEditable checks only fDiscount for null
        /// and then assumes every frame and label in this set has been created.
        /// </summary>
        Frame fVoucherStatus,
              fDiscount,
              fPoint,
              fTTax,
              fExchange,
              fFreightCharge,
              fAdjustment,
              fServiceCharge;

        Label tempVoucherIcon,
              lblDiscount,
              lblDiscountValue,
              lblPoint,
              lblPointValue,
              lblTax,
              lblTaxValue,
              lblExchange,
              lblExchangeValue,
              lblFreightCharge,
              lblFreightChargeValue,
              lblAdjustment,
              lblAdjustmentValue,
              lblServiceCharge,
              lblServiceChargeValue;

        #endregion

        #region Sales Return Info

        /// <summary>
        /// Summary frames for sales returns, used instead of the cash-info set when
        /// IsVisibleSReturnElement is true. Here too only frDiscount is null-checked before the
        /// whole set is recoloured.
        /// </summary>
        Frame frDiscount,
              frTTax,
              frFreightCharge,
              frAdjustment,
              frServiceCharge;

        Label lblrDiscount,
              lblrDiscountValue,
              lblrTax,
              lblrTaxValue,
              lblrFreightCharge,
              lblrFreightChargeValue,
              lblrAdjustment,
              lblrAdjustmentValue,
              lblrServiceCharge,
              lblrServiceChargeValue;
        #endregion
        #endregion
        #region Converting Columns / Services

        /// <summary>
        /// Starts as an empty string.
        /// </summary>
        string SelectedCovertTo = "";

        #endregion

        #region SaleReturn Columns / Services
        /// <summary>
        /// The four collections are created synchronously, before the first await, so callers can
        /// use them as soon as this method returns. The DataManager fetches then finish later and
        /// set each list in turn. Being async void, the loads cannot be awaited, and no exception
        /// from them reaches the constructor.
        /// </summary>
        private async void GetRequiredData()
        {
            //Initiallize DataSource
            SaleVoucherDetailList = new ObservableRangeCollection<sale_voucher_detail>();
            ExchangeVoucherList = new List<SaleVoucherSync>();
            Expires = new ObservableRangeCollection<sale_voucher_detail_expire>();
            Item_Expire_Balances = new ObservableRangeCollection<item_expire_balance>();
            // FormParent is only checked here, and in a constructor it is always null, so without
            // a parent the local lists are loaded.
            if (FormParent == null)
            {
                var item_list = await DataManager.GetItems();
                Items = item_list.ToArray();
                Promotions = (await DataManager.GetPromotions()).ToArray();
                DemandDiscountList = (await DataManager.GetDemandDiscounts()).ToArray();
                DemandAmountList = (await DataManager.GetDemandAmounts()).ToArray();
                Promotion2List = await DataManager.GetPromotion2s();
            }
        }
        /// <summary>
        /// Without a parent this returns the locally loaded array, which is null until the
        /// DataManager fetch has completed.
        /// </summary>
        private Item[] GetItemData() => FormParent == null ? Items : FormParent.viewModel.AllDataItem.ToArray();
        /// <summary>
        /// Without a parent this keeps only promotions whose range includes Data.invdate at both
        /// ends. For example, an invdate equal to active_to is kept. With a parent the date filter
        /// is delegated to its viewModel.
        /// </summary>
        private Promotion[] GetPromotionData() => FormParent == null ? Promotions.Where(d => Data.invdate >= d.active_from && Data.invdate <= d.active_to).ToArray() : FormParent.viewModel.GetPromotionsByInvdate(Data.invdate);
        /// <summary>
        /// Uses the same inclusive invdate filter as GetPromotionData; it needs Data and, without a
        /// parent, DemandDiscountList to be set.
        /// </summary>
        private DemandDiscount[] GetDemandDiscountData() => FormParent == null ? DemandDiscountList.Where(d => Data.invdate >= d.active_from && Data.invdate <= d.active_to).ToArray() : FormParent.viewModel.GetDemandDiscountsByInvdate(Data.invdate);
        /// <summary>
        /// Uses the same inclusive invdate filter on demand amounts, delegating to the parent's
        /// viewModel when one is set.
        /// </summary>
        private DemandAmount[] GetDemandAmountData() => FormParent == null ? DemandAmountList.Where(d => Data.invdate >= d.active_from && Data.invdate <= d.active_to).ToArray() : FormParent.viewModel.GetDemandAmountsByInvdate(Data.invdate);
        /// <summary>
        /// Uses List.FindAll with the same inclusive date range, so the result is a new List that
        /// the caller can change without affecting Promotion2List.
        /// </summary>
        private List<Promotion2> GetPromotion2Data() => FormParent == null ? Promotion2List.FindAll(d => Data.invdate >= d.active_from && Data.invdate <= d.active_to) : FormParent.viewModel.GetPromotion2sByInvdate(Data.invdate);
        /// <summary>
        /// Narrows the date-filtered promotion2 list to the current customer's type. It needs
        /// Data.sale_customer to be set, because custype is read from it directly.
        /// </summary>
        private promotion2_item[] GetPromotion2DataByCusType() => SaleManager.GetPromotion2ItemByCustomerType(GetPromotion2Data(), Data.sale_customer.custype);
        /// <summary>
        /// Without a parent every call returns a new, empty dictionary, so any change made to it is
        /// not kept.
        /// </summary>
        private Dictionary<Guid, List<item_expire_balance>> GetItemExpireBalanceDict() => FormParent == null ? new Dictionary<Guid, List<item_expire_balance>>() : FormParent.viewModel.Item_Expire_Balance_Dict;
        /// <summary>
        /// Called from the Data setter only for a non-null voucher. It derives the flags from the
        /// voucher's fields and then recalculates the voucher.
        /// </summary>
        private void InitializeRequiredData()
        {
            Voucher_CurrDecplace = Functions.GetDecimalPlace(Data.currid);

            // The edit button needs three things: an unlocked voucher, a balance above zero, and
            // Edit permission for this type and date. A fully paid voucher with total_balance 0
            // therefore hides it.
            IsVisibleEditBtn = !Data.@lock && Data.total_balance > decimal.Zero && SaleManager.IsAccessSVPermission(Data.invtype, Data.invdate, PermissionStatus.Edit);
            IsVisibleConvertBtn = Data.invtype == "o";
            IsVisibleTempIcon = Data.invtype == "t";
            IsVisibleBadDebt = Data.baddebt_date != null;

            // The status frame shows for type "t" or when any of the delivered or remaining-stock
            // flags is set. For example, a type "o" voucher with isdelivered true still shows it.
            IsVisibleStatusFrame = Data.invtype == "t" || Data.isdelivered || Data.isdelivered2 || Data.is_remainingstock;

            // Runs after Voucher_CurrDecplace is set, because the voucher is calculated with that
            // number of decimal places.
            SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);
        }
        /// <summary>
        /// Applies the editable colours to the active summary set: the "Primary" application
        /// resource as background with white text when editable, and a white background with black
        /// text otherwise. If the frames do not exist yet, it returns without changing anything, so
        /// it can be called safely before the view is built.
        /// </summary>
        private void ChangeUIOnEditable()
        {
            if (IsVisibleSReturnElement)
            {
                if (frDiscount == null) return;
                // The chained assignment gives all five frames the same colour. The "Primary" key
                // must exist in the application resources when IsEditable is true.
                frDiscount.BackgroundColor = frTTax.BackgroundColor = frFreightCharge.BackgroundColor = frAdjustment.BackgroundColor = frServiceCharge.BackgroundColor
                    = IsEditable ? (Color)Xamarin.Forms.Application.Current.Resources["Primary"] : Color.White;

                lblrDiscount.TextColor = lblrDiscountValue.TextColor = lblrTax.TextColor = lblrTaxValue.TextColor = lblrFreightCharge.TextColor = lblrFreightChargeValue.TextColor
                    = lblrAdjustment.TextColor = lblrAdjustmentValue.TextColor = lblrServiceCharge.TextColor = lblrServiceChargeValue.TextColor
                    = IsEditable ? Color.White : Color.Black;
            }
            else
            {
                // Same early return as the sales-return branch, for when the cash-info frames have
                // not been created yet.
                if (fDiscount == null) return;

                fDiscount.BackgroundColor = fPoint.BackgroundColor = fTTax.BackgroundColor = fExchange.BackgroundColor
                    = fFreightCharge.BackgroundColor = fAdjustment.BackgroundColor = fServiceCharge.BackgroundColor
                    = IsEditable ? (Color)Xamarin.Forms.Application.Current.Resources["Primary"] : Color.White;

                lblDiscount.TextColor = lblDiscountValue.TextColor = lblPoint.TextColor = lblPointValue.TextColor = lblTax.TextColor = lblTaxValue.TextColor
               = lblExchange.TextColor = lblExchangeValue.TextColor = lblFreightCharge.TextColor = lblFreightChargeValue.TextColor = lblAdjustment.TextColor
               = lblAdjustmentValue.TextColor = lblServiceCharge.TextColor = lblServiceChargeValue.TextColor
               = IsEditable ? Color.White : Color.Black;
            }
        }
        /// <summary>
        /// Exchange is allowed only while the voucher is editable, loaded, and has no cash
        /// receipts; a null array and an empty array both count as no receipts. For example, an
        /// editable voucher with one cash receive cannot exchange.
        /// </summary>
        private void AssignIsEnableExchange()
        {
            IsEnableExchange = IsEditable && Data != null && (Data.sale_vouchers_cashreceives == null || Data.sale_vouchers_cashreceives.Length == 0);
        }
        #endregion
    }
}
