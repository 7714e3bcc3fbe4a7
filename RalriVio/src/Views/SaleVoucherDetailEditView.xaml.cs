/*
 * Builds, entirely in code, an editing panel for one sale voucher line. The panel covers price
 * type and price, package and quantity, promotion, percentage and amount discounts, line amount,
 * remark, item image, and, for serial or expiring items, editable rows of product codes or expiry
 * dates. The constructor builds and binds the controls, and the host then awaits OnViewAppearing
 * to load price types, the customer, pick lists and stock balances. Edits to quantity, price type,
 * price, discount or FOC flow through AssignAmount or CalculateAmountOnDiscountChange, which
 * rewrite SelectedDetail's price, discount and line amount. Save validates quantity, stock and the
 * rows, copies the rows into SelectedDetail and passes it to OnFinishedEditing; back passes null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;
using RalriVio.Resources;
using RalriVio.Helpers;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Controls;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using RalriVio.Converters;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleVoucherDetailEditView : ContentView
    {
        /// <summary>item.item_type values of the items that hold stock (as StockBalanceViewModel lists them: 0 and 3).</summary>
        static class enum_item_type
        {
            /// <summary>
            /// Compared with item.item_type before the stock balance section is shown and before
            /// the stock check on save; items of any other type skip both.
            /// </summary>
            public const int GOODS = 0;
            public const int KIT = 3;
        }

        /// <summary>
        /// Kept as a field so OnViewAppearing can append the stock balance section after the
        /// constructor has built everything else.
        /// </summary>
        private StackLayout slBodyContent;
        private StackLayout binableProCodeLayout;
        private StackLayout binableExpireLayout;
        private StackLayout binableExpirePopupLayout;
        private StackLayout binableProCodePopupLayout;
        /// <summary>
        /// Set when ticking FOC zeroes the price, so the price entry's change handler skips the
        /// recalculation that change would trigger instead of repricing a line the user just made
        /// free.
        /// </summary>
        private bool isChangedPriceByFoc;

        /// <summary>
        /// Tap guards for the row buttons; IsTappedAddBtn is shared by the product code add button
        /// and both expiry add buttons.
        /// </summary>
        private bool IsTappedAddBtn;
        private bool IsTappedSerialCodeIcon;
        private bool IsTappedProCodeRowDelete;
        private bool IsTappedExpireDateIcon;
        private bool IsTappedExpireRowDelete;
        /// <summary>
        /// Held true while a save runs its awaited checks, so a second tap on the save icon during
        /// that time is ignored.
        /// </summary>
        private bool isTappedSave;

        //Event triggered when a row is finished editing.
        public Func<SaleVoucherDetail, Task> OnFinishedEditing;

        private PriceType saleDetail_SelectedPriceType;
        /// <summary>
        /// Same list instance from construction onward; OnViewAppearing adds the loaded types to
        /// it, and AssignAmount searches it for the type that matches the quantity.
        /// </summary>
        private List<PriceType> priceTypes;
        /// <summary>
        /// Codes supplied by the caller that UpdateItemProductCodes leaves out of the pick list,
        /// together with the codes already entered in the rows.
        /// </summary>
        private string[] ex_productcodes;
        /// <summary>
        /// Demand discounts and demand amounts are passed unchanged to SaleManager when
        /// AssignAmount works out the discount and promotions.
        /// </summary>
        private DemandDiscount[] demand_discounts;
        private DemandAmount[] demand_amounts;
        private List<Promotion2> promotion2_list;
        /// <summary>
        /// Null until OnViewAppearing sets it; AssignAmount returns without doing anything while it
        /// is null.
        /// </summary>
        private SaleCustomer sale_customer;

        /// <summary>
        /// Decimal places of the voucher currency; line amounts are rounded to it and shown with
        /// it, while the price entry uses the detail's own dec_place through price_format.
        /// </summary>
        private int voucher_curdecplace;
        private string _price_format;

        /// <summary>
        /// Quantity at construction, so CheckStockBalance on an existing voucher checks only the
        /// increase.
        /// </summary>
        private decimal origianl_qty;

        private Entry ePromotionValue;
        private StackLayout slPromotion;

        /// <summary>
        /// Full server list of codes for this item and warehouse; Item_Product_Codes holds the
        /// filtered subset shown in the pick popup.
        /// </summary>
        public List<string> All_Item_Product_Codes { get; set; }
        /// <summary>
        /// Full server list of expiry balances; Item_Expire_Balances holds them sorted by date for
        /// the pick popup.
        /// </summary>
        public List<report.item_expire_balance> All_Item_Expire_Balances { get; set; }
        /// <summary>
        /// Working rows edited on screen; they replace the detail's own arrays only when save
        /// passes validation.
        /// </summary>
        public ObservableRangeCollection<sale_voucher_detail_product_code> ProductCodes { get; set; }
        public ObservableRangeCollection<sale_voucher_detail_expire> Expires { get; set; }
        public ObservableRangeCollection<string> Item_Product_Codes { get; set; }
        public ObservableRangeCollection<report.item_expire_balance> Item_Expire_Balances { get; set; }
        public PriceType SaleDetail_SelectedPriceType
        {
            get => saleDetail_SelectedPriceType;
            set
            {
                saleDetail_SelectedPriceType = value;
                OnPropertyChanged(nameof(SaleDetail_SelectedPriceType));
            }
        }
        public List<PriceType> PriceTypes
        {
            get => priceTypes;
            set
            {
                priceTypes = value;
                OnPropertyChanged(nameof(PriceTypes));
            }
        }
        public string price_format
        {
            get => _price_format;
            set
            {
                _price_format = value;
                OnPropertyChanged(nameof(price_format));
            }
        }
        /// <summary>
        /// Supplies currency, rate, customer, invtype and remaining stock flag for every
        /// calculation and for which sections are built.
        /// </summary>
        private SaleVoucherSync SaleVoucher { get; set; }
        /// <summary>
        /// AssignAmount and the price picker replace this with the object
        /// SaleManager.CalculateVoucherDetailPrice returns, so later code always reads the current
        /// instance through the property.
        /// </summary>
        public SaleVoucherDetail SelectedDetail { get; set; }
        public Dictionary<Guid, Warehouse> Warehouse_Dict { get; set; }
        /// <summary>
        /// Starts empty from InitializeVars and is replaced by OnViewAppearing; CheckStockBalance
        /// and AddAutoExpireDates pass it to SaleManager.
        /// </summary>
        public Dictionary<Guid, ItemSync> Item_Dict { get; set; }


        /// <summary>
        /// Promotion column of the discount row; SetPromotionUI sets its width to one star or zero
        /// so a hidden promotion takes no space.
        /// </summary>
        ColumnDefinition promo_cold = new ColumnDefinition();

        /// <summary>
        /// Order matters: BindingContext is this view so every path such as SelectedDetail.qty
        /// resolves against its properties, InitializeVars creates the collections and price_format
        /// that InitializeUI fills and binds, and InitializeComponent creates mainFrame before
        /// InitializeUI sets its content. Nothing is loaded here; the host must await
        /// OnViewAppearing afterwards.
        /// </summary>
        public SaleVoucherDetailEditView(SaleVoucherSync saleVoucher, SaleVoucherDetail svDetail, int voucher_decplace, string[] ex_codes, DemandDiscount[] demand_dis, DemandAmount[] demand_amt, List<Promotion2> promotion2s)
        {
            SaleVoucher = saleVoucher;
            SelectedDetail = svDetail;
            voucher_curdecplace = voucher_decplace;
            ex_productcodes = ex_codes;
            demand_discounts = demand_dis;
            demand_amounts = demand_amt;
            promotion2_list = promotion2s;

            // Recorded before any edit so CheckStockBalance can compare against it; for example 5
            // at open and 8 at save checks stock for 3.
            origianl_qty = svDetail.qty;

            PriceTypes = new List<PriceType>();

            BindingContext = this;

            InitializeVars();
            InitializeComponent();
            InitializeUI();
        }

        /// <summary>
        /// Loads everything that needs awaiting once the controls exist. Price types are sorted by
        /// priceid and the line's current type selected, the customer is loaded, the serial or
        /// expiry pick lists are fetched under the same voucher conditions that built those
        /// sections, and a stock balance section is appended last when option MsSsb is on, the item
        /// is goods or kit and the server answers.
        /// </summary>
        public async Task OnViewAppearing()
        {
            // Shows any promotion already stored on the line before a recalculation happens.
            SetPromotionUI();

            // Added to the list the picker is already bound to, ordered by priceid.
            List<PriceType> result = await DataManager.GetPriceTypes();
            PriceTypes.AddRange(result.OrderBy(d => d.priceid));
            // Find returns null when the line's priceid is not among the loaded types, leaving the
            // picker without a selection.
            SaleDetail_SelectedPriceType = PriceTypes.Find(pt => pt.priceid == SelectedDetail.priceid);

            // Item_Dict replaces the empty dictionary from InitializeVars.
            Warehouse_Dict = await DataManager.GetWarehouseDictionary();
            Item_Dict = await DataManager.GetItemDictionary();

            // A voucher without a customer is priced as for a customer with no price type, type
            // or flags, so AssignAmount still recalculates its lines.
            if (SaleVoucher.customerid.HasValue)
                sale_customer = await ObjectDataManager.GetSaleCustomer(SaleVoucher.customerid.Value);
            else
                sale_customer = new SaleCustomer();

            // Same test as the section building in InitializeUI: not remaining stock and invtype
            // s, r or t, with serial taking precedence over expire.
            if (!SaleVoucher.is_remainingstock)
            {
                if (SaleVoucher.invtype == "s"
                    || SaleVoucher.invtype == "r"
                    || SaleVoucher.invtype == "t")
                {
                    if (SelectedDetail.item != null)
                    {
                        if (SelectedDetail.item.serial)
                        {
                            // Loads the codes the pick popup filters; until this finishes the
                            // popup has nothing to offer.
                            await GetProductCodeData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                        }
                        else if (SelectedDetail.item.expire)
                        {
                            // Loads the balances the expiry pick popup lists.
                            await GetExpireDateData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                        }
                    }

                }
            }

            //Show Stock Balance
            if ((Options.options.MsSsb && SelectedDetail.itemid.HasValue && SelectedDetail.item != null && (SelectedDetail.item.item_type == enum_item_type.GOODS || SelectedDetail.item.item_type == enum_item_type.KIT)) && await Functions.IsConnectedWithServer())
            {
                // Returns null after showing an error, in which case no section is added.
                var stockbalance = await InitializeStockBalance();
                if (stockbalance != null)
                    slBodyContent?.Children.Add(stockbalance);
            }
        }

        /// <summary>
        /// Runs before InitializeComponent and InitializeUI so the collections exist when the
        /// sections copy rows into them and bindings attach.
        /// </summary>
        private void InitializeVars()
        {
            ProductCodes = new ObservableRangeCollection<sale_voucher_detail_product_code>();
            Expires = new ObservableRangeCollection<sale_voucher_detail_expire>();

            All_Item_Product_Codes = new List<string>();
            All_Item_Expire_Balances = new List<report.item_expire_balance>();
            Item_Product_Codes = new ObservableRangeCollection<string>();
            Item_Expire_Balances = new ObservableRangeCollection<report.item_expire_balance>();
            
            Item_Dict = new Dictionary<Guid, ItemSync>();

            // Wraps the detail's currency format in a composite format for the price entry; it is
            // rebuilt whenever repricing changes the detail.
            price_format = "{0:" + functions.GetCurrencyFormat(SelectedDetail.dec_place) + "}";
        }

        /// <summary>
        /// Builds the whole panel in code and puts it into mainFrame. Which blocks show is decided
        /// here from options, user permissions and the line's current values; afterwards only the
        /// promotion block, the discount block's visibility and the FOC-driven enabled state
        /// change.
        /// </summary>
        private void InitializeUI()
        {
            //Item Info
            Controls.ItemInfoView ucItemInfo = new Controls.ItemInfoView() { Item = SelectedDetail.item };

            //FOC controls
            CheckBox cbFoc = new CheckBox();
            // Keeps the box in step with SelectedDetail.foc; the handler below still writes the
            // new value back itself.
            cbFoc.SetBinding(CheckBox.IsCheckedProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.foc));
            cbFoc.CheckedChanged += async (sd, er) =>
            {
                if (er == null)
                    return;

                SelectedDetail.foc = er.Value;

                // A free line gets price and line amount zero, and the flag makes the price entry
                // ignore the change this causes. Unticking goes through AssignAmount, which picks
                // the price type for the quantity again and reprices the line.
                if (SelectedDetail.foc)
                {
                    isChangedPriceByFoc = true;
                    // Setting the price to 0 raises the price entry's change event, which consumes
                    // the flag set above.
                    SelectedDetail.price = 0;
                    SelectedDetail.lineamount = 0;
                }
                else
                    await AssignAmount();
            };

            Label lblFOC = new Label() { Text = "FOC", Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, Padding = new Thickness(0, 5, 0, 0), FontSize = 16 };
            TapGestureRecognizer focTapGesture = new TapGestureRecognizer();
            // Tapping the label flips the box, which raises CheckedChanged, so the FOC logic runs
            // as for a direct tick; nothing happens while the box is disabled.
            focTapGesture.Tapped += (s, e) =>
            {
                if (!cbFoc.IsEnabled)
                    return;

                cbFoc.IsChecked = !cbFoc.IsChecked;
            };
            lblFOC.GestureRecognizers.Add(focTapGesture);

            StackLayout slFOCCheckbox = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Horizontal, Margin = new Thickness(-5, 5, 0, 0), Children = { cbFoc, lblFOC } };
            // Visible only while Options.options.ATSFM is true.
            slFOCCheckbox.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Options.options.ATSFM), source: Options.options));


            //Price controls
            bool price_editPermission = Variables.CurrentUser.userLevel?.permissions?.FirstOrDefault(p => p.formid == "allowToChangeSalePriceInVoucher")?.allow_to_read ?? false;
            bool price_pickerPermission = Variables.CurrentUser.userLevel?.permissions?.FirstOrDefault(p => p.formid == "allowToChangeSalePriceLevel")?.allow_to_read ?? false;


            Label lblPrice = new Label() { Text = AppResources.Price, Style = (Style)Application.Current.Resources["TextStyle"] };

            MyPicker pPrice = new MyPicker() { DisplayMember = nameof(PriceType.price_name), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 10, 0), };
            // Without the price level permission the picker is disabled and greyed.
            pPrice.IsEnable = price_pickerPermission;
            pPrice.entry.TextColor = price_pickerPermission ? Color.Black : Color.Gray;
            pPrice.SetBinding(MyPicker.ItemsSourceProperty, nameof(PriceTypes));
            pPrice.SetBinding(MyPicker.SelectedItemProperty, nameof(SaleDetail_SelectedPriceType));
            // Both handlers show the chosen type as name followed by currency in brackets, so a
            // type Retail in USD reads Retail(USD).
            pPrice.SelectedItemChanged += (sd, er) =>
            {
                if (SaleDetail_SelectedPriceType != null)
                    pPrice.entry.Text = SaleDetail_SelectedPriceType.price_name + "(" + SaleDetail_SelectedPriceType.currid + ")";
            };
            pPrice.SelectionChanged += async (sd, er) =>
            {
                if (SaleDetail_SelectedPriceType != null)
                    pPrice.entry.Text = SaleDetail_SelectedPriceType.price_name + "(" + SaleDetail_SelectedPriceType.currid + ")";

                // Reprices the line for the type the user picked, then AssignAmount(true)
                // recalculates discount and amount without choosing a type from the quantity,
                // which would replace the user's choice.
                SaleVoucherDetail retProd = await SaleManager.CalculateVoucherDetailPrice(SelectedDetail, SaleDetail_SelectedPriceType);
                SelectedDetail = retProd;
                // The returned detail's dec_place drives the price format from here on.
                price_format = "{0:" + functions.GetCurrencyFormat(SelectedDetail.dec_place) + "}";
                await AssignAmount(true);
            };


            NumericEntry nePrice = new NumericEntry() { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, IsReadOnly = !price_editPermission, TextColor = price_editPermission ? Color.Black : Color.Gray };
            nePrice.SetBinding(NumericEntry.FormatStringProperty, nameof(price_format));
            nePrice.SetBinding(NumericEntry.NumberValueProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.price));
            // Typed prices count only with the edit permission; AssignAmount(true) keeps the typed
            // price and recomputes discount and line amount.
            nePrice.NumberValueChanged += async (sd, er) =>
            {
                if (!price_editPermission)
                    return;

                if (isChangedPriceByFoc)
                    isChangedPriceByFoc = false;
                else
                    await AssignAmount(true);
            };

            Grid grdPrice = new Grid { ColumnSpacing = 0, Padding = 0 };
            grdPrice.Children.Add(pPrice, 0, 0);
            grdPrice.Children.Add(nePrice, 1, 0);

            StackLayout slPrice = new StackLayout() { Children = { lblPrice, grdPrice } };


            //Package controls
            Label lblPackage = new Label() { Text = AppResources.Package, Style = (Style)Application.Current.Resources["TextStyle"] };

            Entry ePackage = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 10, 0) };
            ePackage.SetBinding(Entry.TextProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.qtyx));
            // On leaving the field the package text is parsed into a normalized package string and
            // a quantity; blank text is ignored so the quantity stays as it was.
            ePackage.Unfocused += (sd, er) =>
            {
                if (string.IsNullOrWhiteSpace(SelectedDetail.qtyx))
                    return;

                (string qtyx, decimal qty) = SaleManager.CalculateQtyByQtyx(SelectedDetail.qtyx);
                SelectedDetail.qtyx = qtyx;
                SelectedDetail.qty = qty;
            };

            StackLayout slPackage = new StackLayout { Children = { lblPackage, ePackage } };


            //Quantity controls
            Label lblQty = new Label() { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["TextStyle"] };

            ValidationNumericEntry neQty = new ValidationNumericEntry { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, FormatString = Options.options.QtDecFormat };
            neQty.SetBinding(ValidationNumericEntry.NumberValueProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.qty), mode: BindingMode.TwoWay);
            // Negative quantities fail this rule; save calls Validate before any other check.
            neQty.Rules.Add(new ValidationRule { Rule = r => SelectedDetail.qty >= 0, ErrMsg = AppResources.VoucherDetailQtyWarning });
            // Every quantity change reprices, since AssignAmount chooses the price type from the
            // quantity.
            neQty.NumberValueChanged += async (sd, er) =>
            {
                await AssignAmount();
            };


            Button subtractButton = new Button() { Text = "-", BackgroundColor = (Color)Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            subtractButton.Clicked += async (sd, er) =>
            {
                // Stops below 1 so the button never takes the quantity negative; for example 0.5
                // stays 0.5 rather than becoming -0.5.
                if (SelectedDetail.qty < 1)
                    return;

                // Whole units only; AssignAmount then reprices for the new quantity.
                SelectedDetail.qty--;
                await AssignAmount();
            };

            Button addButton = new Button() { Text = "+", BackgroundColor = (Color)Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            addButton.Clicked += async (sd, er) =>
            {
                // Increments by one with no upper bound here; stock is checked only on save.
                SelectedDetail.qty++;
                await AssignAmount();
            };

            StackLayout slQtyEntry = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { subtractButton, neQty, addButton } };

            StackLayout slQty = new StackLayout() { Children = { lblQty, slQtyEntry } };


            //Promotion controls
            Label lblPromotion = new Label() { Text = AppResources.Promotion, Style = (Style)Application.Current.Resources["TextStyle"] };
            // Read-only; SetPromotionUI fills it and decides whether slPromotion shows.
            ePromotionValue = new Entry() { IsReadOnly = true, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.End };

            slPromotion = new StackLayout() { IsVisible = false, Children = { lblPromotion, ePromotionValue }, Padding = new Thickness(0, 0, 10, 0) };


            //Discount controls
            StackLayout slDiscount = new StackLayout() { IsVisible = SelectedDetail.discount > 0 || price_editPermission, Padding = new Thickness(0, 0, 10, 0) };

            Label lblDiscount = new Label() { Text = AppResources.Discount, Style = (Style)Application.Current.Resources["TextStyle"] };

            NumericEntry neDiscount = new NumericEntry() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, FormatString = Options.options.DcPercentDecFormat, TextColor = price_editPermission ? Color.Black : Color.Gray, IsReadOnly = !price_editPermission };
            neDiscount.SetBinding(NumericEntry.NumberValueProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.discount), BindingMode.TwoWay);
            // With the permission a typed discount only recomputes the line amount; without it
            // discounts come from AssignAmount and this just hides the block once the discount
            // drops to 0.
            neDiscount.NumberValueChanged += (sd, er) =>
            {
                if (price_editPermission)
                    CalculateAmountOnDiscountChange();
                else
                    slDiscount.IsVisible = SelectedDetail.discount > 0;
            };

            Label lblDisPercent = new Label() { Text = "%", Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };

            StackLayout slDisPercent = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { neDiscount, lblDisPercent }, Spacing = 3, HorizontalOptions = LayoutOptions.FillAndExpand };

            slDiscount.Children.Add(lblDiscount);
            slDiscount.Children.Add(slDisPercent);


            //Custom Discount controls
            Label lblDisAmount = new Label() { Text = AppResources.CustomizeDiscount, Style = (Style)Application.Current.Resources["TextStyle"] };

            // Editable unless option ATIMD is off and the line already carries a discount amount;
            // formatted for the voucher currency, whose code is shown beside it.
            NumericEntry neDisAmount = new NumericEntry() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, FormatString = Functions.GetDecFormat(SaleVoucher.currid), TextColor = !Options.options.ATIMD && SelectedDetail.discount_amount > 0 ? Color.Gray : Color.Black, IsReadOnly = !Options.options.ATIMD && SelectedDetail.discount_amount > 0 };
            neDisAmount.SetBinding(NumericEntry.NumberValueProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.discount_amount));
            neDisAmount.NumberValueChanged += (sd, er) =>
            {
                CalculateAmountOnDiscountChange();
            };

            Label lblDisAmountCurrency = new Label() { Text = SaleVoucher.currid, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };

            StackLayout slDisAmount = new StackLayout() { Spacing = 3, Orientation = StackOrientation.Horizontal, Children = { neDisAmount, lblDisAmountCurrency }, HorizontalOptions = LayoutOptions.FillAndExpand };

            // Shown when ATIMD is on or an amount discount exists; the third column of grdLayout2
            // follows the same test.
            StackLayout slCustomDiscountControls = new StackLayout() { Children = { lblDisAmount, slDisAmount }, IsVisible = Options.options.ATIMD || SelectedDetail.discount_amount > 0 };


            //Amount and Remark controls
            Label lblAmount = new Label() { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["TextStyle"] };

            Entry eAmount = new Entry() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, TextColor = Color.Gray, IsReadOnly = true };
            // Uses voucher_curdecplace rather than the detail's dec_place, matching the rounding
            // of lineamount in AssignAmount.
            eAmount.SetBinding(Entry.TextProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.lineamount), 
                stringFormat: "{0:" + functions.GetCurrencyFormat(voucher_curdecplace) + "}"
                );

            StackLayout slAmount = new StackLayout { Children = { lblAmount, eAmount } };

            Label lblRemark = new Label() { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["TextStyle"] };

            // Follows option SRCSD for FOC lines and for lines without servicefocid; a non-FOC
            // line with a servicefocid is always editable.
            ValidationEditor edRemark = new ValidationEditor { HeightRequest = 100, HorizontalOptions = LayoutOptions.FillAndExpand, IsEnabled = SelectedDetail.foc || !SelectedDetail.servicefocid.HasValue ? Options.options.SRCSD : true };
            edRemark.SetBinding(ValidationEditor.TextProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.remark));
            // The save handler validates only the quantity entry, so this rule marks the editor
            // when a remark passes 50 characters.
            edRemark.Rules.Add(new ValidationRule
            {
                Rule = t => SelectedDetail.remark.Length <= 50,
                ErrMsg = AppResources.WarningMax_50
            });

            // Hidden when SRCSD is off and the line has no remark.
            StackLayout slRemark = new StackLayout { Children = { lblRemark, edRemark }, IsVisible = Options.options.SRCSD || !string.IsNullOrWhiteSpace(SelectedDetail.remark) };

            //Item Image Control
            Label lblItemImage = new Label() { Text = AppResources.ItemImage, Style = (Style)Application.Current.Resources["TextStyle"] };
            string itemImgPath = null;
            // Only the file name of imgurl is used, looked up in the local item image folder; the
            // image block is hidden when there is no path.
            if (SelectedDetail.item?.imgurl != null)
                itemImgPath = Functions.GetFilePathFromLocal(Variables.LocalItemImageUrlFolderName, Path.GetFileName(SelectedDetail.item.imgurl));
            Image imgItem = new Image() { Source = itemImgPath, Aspect = Aspect.AspectFit, HeightRequest = 200 };
            StackLayout slImage = new StackLayout() { Children = { lblItemImage, imgItem }, IsVisible = !string.IsNullOrWhiteSpace(itemImgPath) };


            //Package-Qty-Discout-DiscountAmount-Amount Layout
            Grid grdLayout1 = new Grid { ColumnSpacing = 0, Padding = 0 };
            // Option UPQSV puts package and quantity side by side; otherwise only quantity shows.
            if (Options.options.UPQSV)
            {
                grdLayout1.Children.Add(slPackage, 0, 0);
                grdLayout1.Children.Add(slQty, 1, 0);
            }
            else
            {
                grdLayout1.Children.Add(slQty, 0, 0);
            }

            //Points-Discout-DiscountAmount Layout
            Grid grdLayout2 = new Grid { ColumnSpacing = 0, Padding = 0 };
            // Three columns: promotion, percentage discount and amount discount; a zero width
            // collapses a block that is hidden.
            grdLayout2.ColumnDefinitions.Add(promo_cold);
            grdLayout2.Children.Add(slPromotion, 0, 0);

            ColumnDefinition col_dis = new ColumnDefinition();
            if ((SelectedDetail.discount > 0 || price_editPermission))
            {
                col_dis.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                col_dis.Width = new GridLength(0);
            }
            grdLayout2.ColumnDefinitions.Add(col_dis);

            grdLayout2.Children.Add(slDiscount, 1, 0);

            ColumnDefinition col_cusdis = new ColumnDefinition();
            if ((Options.options.ATIMD || SelectedDetail.discount_amount > 0))
            {
                col_cusdis.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                col_cusdis.Width = new GridLength(0);
            }
            grdLayout2.ColumnDefinitions.Add(col_cusdis);

            grdLayout2.Children.Add(slCustomDiscountControls, 2, 0);

            StackLayout slBody = new StackLayout() { Padding = 0, Spacing = 10 };
            slBody.Children.Add(slPrice);
            slBody.Children.Add(grdLayout1);
            slBody.Children.Add(grdLayout2);
            slBody.Children.Add(slAmount);
            slBody.Children.Add(slRemark);
            slBody.Children.Add(slImage);
            // A FOC line disables the whole body through the inverse converter, while the FOC box
            // sits outside slBody so it can still be unticked.
            slBody.SetBinding(VisualElement.IsEnabledProperty, nameof(SelectedDetail) + "." + nameof(SelectedDetail.foc), converter: new InverseBoolConverter());
            this.slBodyContent = new StackLayout { Children = { ucItemInfo, slFOCCheckbox, slBody }, Padding = 10, Spacing = 10 };

            //Show Product Code UI if serial is true.
            //Show Expire Date UI if expire is true.
            if (!SaleVoucher.is_remainingstock)
            {
                // Product code or expiry rows are offered only for invtype s, r or t outside
                // remaining stock; the line's stored rows are copied into the working collections
                // first.
                if (SaleVoucher.invtype == "s"
                    || SaleVoucher.invtype == "r"
                    || SaleVoucher.invtype == "t")
                {
                    if (SelectedDetail.item != null)
                    {
                        if (SelectedDetail.item.serial)
                        {
                            ProductCodes.ReplaceRange(SelectedDetail.sale_vouchers_detail_product_codess);
                            slBodyContent.Children.Add(InitializeProCodeView());
                        }
                        else if (SelectedDetail.item.expire)
                        {
                            Expires.ReplaceRange(SelectedDetail.sale_vouchers_detail_expires);
                            slBodyContent.Children.Add(InitializeExpireView());
                        }
                    }
                }
            }

            ScrollView svBody = new ScrollView() { Content = slBodyContent, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            //Header controls
            Image imgSave = new Image() { Source = "save.png", HeightRequest = 30, WidthRequest = 30, HorizontalOptions = LayoutOptions.EndAndExpand };
            TapGestureRecognizer saveTapGesture = new TapGestureRecognizer();
            // The flag blocks overlapping saves while the awaits run, and the finally clears it on
            // every path, early returns and errors included. Checks run in order quantity rule,
            // stock, then code or expiry rows; only when all pass are rows copied into
            // SelectedDetail and the callback invoked.
            saveTapGesture.Tapped += async (sd, er) =>
            {
                if (isTappedSave)
                    return;

                try
                {
                    isTappedSave = true;

                    // CheckStockBalance may show its own message and return false, which ends the
                    // save here.
                    if (!neQty.Validate() || !await CheckStockBalance(SelectedDetail.item))
                        return;

                    // A zero quantity, remaining stock or a line without item skips the row checks
                    // and keeps the arrays the line already had.
                    if (SelectedDetail.qty != 0 && !SaleVoucher.is_remainingstock && SelectedDetail.item != null)
                    {
                        if (SelectedDetail.item.serial)
                        {
                            if (!await IsProductCodesValid(SelectedDetail.qty))
                                return;

                            // Only now do the working rows replace the detail's array.
                            SelectedDetail.sale_vouchers_detail_product_codess = ProductCodes.ToArray();
                        }
                        else if (SelectedDetail.item.expire)
                        {
                            if (!await IsExpireValid(SelectedDetail.qty))
                                return;

                            SelectedDetail.sale_vouchers_detail_expires = Expires.ToArray();
                        }
                    }

                    // The returned task is not awaited, so isTappedSave clears as soon as the
                    // callback has started.
                    OnFinishedEditing?.Invoke(SelectedDetail);
                }
                catch (Exception ex)
                {
                    // Any exception from the checks is shown as an error and the editor stays
                    // open.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isTappedSave = false;
                }
            };
            imgSave.GestureRecognizers.Add(saveTapGesture);

            IconView ivBack = new IconView() { Foreground = Color.White, Source = "back.png", HeightRequest = 30, WidthRequest = 30 };
            TapGestureRecognizer backTapGesture = new TapGestureRecognizer();
            backTapGesture.Tapped += (sd, er) =>
            {
                // Back passes null instead of the detail and does not copy the working rows into
                // it.
                OnFinishedEditing?.Invoke(null);
            };
            ivBack.GestureRecognizers.Add(backTapGesture);

            Label lblTitle = new Label() { Text = AppResources.Edit, FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"], TextColor = Color.White, Padding = new Thickness(10, 0, 0, 0) };

            StackLayout slHeader = new StackLayout() { Padding = 10, Orientation = StackOrientation.Horizontal, BackgroundColor = (Color)Application.Current.Resources["Primary"], Children = { ivBack, lblTitle, imgSave } };

            mainFrame.Content = new StackLayout { Children = { slHeader, svBody } };
        }

        /// <summary>
        /// Builds a two-column table of warehouse name and stock balance at the end of today, one
        /// request per warehouse in sequence. The warehouses are the user's list plus the default
        /// warehouse when it is missing from it, or only the default when the list is empty; for
        /// example list A, B with default C gives A, B, C, and default A gives A, B.
        /// </summary>
        private async Task<StackLayout> InitializeStockBalance()
        {
            try
            {
                List<Guid> warehouses = new List<Guid>();
                if (Variables.CurrentUser?.warehouses != null && Variables.CurrentUser.warehouses.Length > 0)
                {
                    warehouses.AddRange(Variables.CurrentUser?.warehouses);
                    // The Any test adds the default only when absent, so no warehouse is listed
                    // twice.
                    if (Variables.CurrentUser?.default_warehouseid != null && !Variables.CurrentUser.warehouses.Any(d => d == Variables.CurrentUser?.default_warehouseid))
                        warehouses.Add(Variables.CurrentUser.default_warehouseid.Value);
                }
                else if (Variables.CurrentUser?.default_warehouseid != null)
                    warehouses.Add(Variables.CurrentUser.default_warehouseid.Value);

                Label lblTitle = new Label() { Text = AppResources.StockBalance, Style = (Style)Application.Current.Resources["TextStyle"], TextColor = Color.Black  };
                BoxView lineBox = new BoxView() { Style = (Style)Application.Current.Resources["LinkLine"], Color = Color.Black };
                StackLayout slTitle = new StackLayout() { Children = { lblTitle, lineBox }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

                Grid grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                if (warehouses.Count > 0)
                {
                    int row = 0;

                    DateTime today = DateTime.Now;
                    // 23:59:59 today so the balance includes every movement dated today.
                    DateTime endDate = new DateTime(today.Year, today.Month, today.Day, 23, 59, 59);

                    for (int i = 0; i < warehouses.Count; i++)
                    {
                        // OnViewAppearing only calls this when itemid has a value.
                        var item_balance = await APIAccess.item.GetItemBalanceByWarehouse(SelectedDetail.itemid.Value, warehouses[i], endDate);
                        var stock_balance = item_balance?.ToDerived<Model.item_balance, RalriVio.Models.ItemBalance>();
                        var warehouse = await ObjectDataManager.GetWarehouse(warehouses[i]);

                        // Warehouses not found locally get no row; row moves only when a row is
                        // added, so the grid has no gaps.
                        if (warehouse != null)
                        {
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            Label lblWarehouseName = new Label() { Text = warehouse.name, Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap };
                            // A missing balance shows as 0 with SDECP decimals.
                            Label lblBalance = new Label() { Text = Functions.GetNumberFormattedString(stock_balance?.stock_balance ?? 0, Options.options.SDECP), Style = (Style)Application.Current.Resources["TextStyle"] };

                            grid.Children.Add(lblWarehouseName, 0, row);
                            grid.Children.Add(lblBalance, 1, row);

                            row++;
                        }
                    }
                }

                StackLayout slContent = new StackLayout { Children = { slTitle, grid }, Spacing = 15, Padding = new Thickness(0, 15, 0, 0)};

                return slContent;
            }
            catch (Exception ex)
            {
                // Errors are shown and null returned, so OnViewAppearing adds nothing.
                await AlertDialog.ShowErrorDialog(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Recomputes the line in a fixed order: customer item discount, price type and price for
        /// the quantity (skipped when isFromPriceChanged, so a type or price the user set stays),
        /// promotions, total percentage discount, then the line amount rounded to voucher decimals.
        /// </summary>
        private async Task AssignAmount(bool isFromPriceChanged = false)
        {
            // The quantity binding raises a change as soon as the view is built, before
            // OnViewAppearing has loaded the customer the prices depend on.
            if (SelectedDetail.item == null || sale_customer == null)
                return;

            decimal detail_discount = 0;

            // Vouchers without a customer give no customer item discount.
            if (SaleVoucher.customerid.HasValue)
            {
                Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>> saleCusItemDisDict = await DataManager.GetPreparedSaleCustomerItemDiscount(SaleVoucher.customerid.Value);
                detail_discount = SaleManager.GetDetailDiscount(SelectedDetail.item.itemid, saleCusItemDisDict);
            }

            // When the quantity format is the zero-decimal one, the quantity used here is rounded
            // with Math.Round's default to-even rule, so 2.5 becomes 2 and 3.5 becomes 4;
            // SelectedDetail.qty itself is left as typed.
            decimal qty = Options.options.QtDecFormat == "{0:" + functions.GetCurrencyFormat(0) + "}" ? Math.Round(SelectedDetail.qty) : SelectedDetail.qty;

            if (!isFromPriceChanged)
            {
                //Get the appropriate price type based on the given quantity.
                int? priceid = SaleManager.GetPriceId(qty, SelectedDetail.item.currid, sale_customer.priceid, PriceTypes);

                PriceType pType = PriceTypes.Find(d => d.priceid == priceid);
                // If no type matches the computed priceid, the previous selection is kept.
                if (pType != null)
                    SaleDetail_SelectedPriceType = Functions.CloneObj(pType);

                // The detail is replaced by the returned object and price_format follows its
                // dec_place.
                SelectedDetail = await SaleManager.CalculateVoucherDetailPrice(SelectedDetail, SaleDetail_SelectedPriceType);
                price_format = "{0:" + functions.GetCurrencyFormat(SelectedDetail.dec_place) + "}";
            }

            SaleManager.Calculate_Promotion2_DemandAmount_ItemPromotion(promotion2_list, SelectedDetail, SelectedDetail.item, sale_customer, SaleDetail_SelectedPriceType, demand_amounts);

            // Total discount is the customer item discount plus the demand discount, so 5 and 3
            // give 8; a customer flagged nodemanddis is passed as such to the demand calculation.
            SelectedDetail.discount = detail_discount + SaleManager.CalculateDemandDiscount(SelectedDetail.item.itemid, qty, demand_discounts, SaleDetail_SelectedPriceType, sale_customer?.nodemanddis ?? false);

            // rate divided by the voucher's curr_rate relates the line's rate to the voucher's
            // before the amount is rounded.
            decimal lineamt = functions.Calculate_Line_Amount(qty, SelectedDetail.price, SelectedDetail.discount, SelectedDetail.pro_type, SelectedDetail.dis_plus, SelectedDetail.discount_amount, SelectedDetail.rate / SaleVoucher.curr_rate);
            // Away-from-zero rounding: with 2 voucher decimals 12.345 becomes 12.35 and -12.345
            // becomes -12.35.
            SelectedDetail.lineamount = Math.Round(lineamt, voucher_curdecplace, MidpointRounding.AwayFromZero);

            SetPromotionUI();
        }

        /// <summary>
        /// Checks only the added quantity. A new voucher (empty voucherid) checks the whole
        /// quantity; an existing one checks qty minus origianl_qty and passes at once when that is
        /// not positive, so 5 to 4 passes and 5 to 8 checks 3. Offline, or for items that are
        /// neither goods nor kit, it passes.
        /// </summary>
        private async Task<bool> CheckStockBalance(Item item)
        {
            decimal diff_qty;

            if (SelectedDetail.voucherid == Guid.Empty)
                diff_qty = SelectedDetail.qty;
            else
            {
                diff_qty = SelectedDetail.qty - origianl_qty;

                if (diff_qty <= 0)
                    return true;
            }

            // Stock is checked against the branch of the user's default warehouse, or the user's
            // own branch when the user has no default warehouse.
            Warehouse current_warehouse = Variables.CurrentUser.default_warehouseid == null ? null : await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);

            // Offline the check is skipped and save continues.
            if (await Functions.IsConnectedWithServer())
            {
                if (item.item_type == enum_item_type.GOODS || item.item_type == enum_item_type.KIT)
                {
                    // SaleManager decides against the branch worked out above; false stops the
                    // save.
                    bool result = await SaleManager.CheckStockBalance(item.itemid, current_warehouse?.branchid ?? Variables.CurrentUser.branchid, diff_qty, SaleVoucher, Item_Dict);
                    if (result == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used when the user types a discount: same line amount formula, quantity rounding and
        /// voucher rounding as AssignAmount, but without repricing or recomputing the percentage
        /// discount, so the typed value stays.
        /// </summary>
        private void CalculateAmountOnDiscountChange()
        {
            decimal lineamt = functions.Calculate_Line_Amount((Options.options.QtDecFormat == "{0:" + functions.GetCurrencyFormat(0) + "}" ? Math.Round(SelectedDetail.qty) : SelectedDetail.qty), SelectedDetail.price, SelectedDetail.discount, SelectedDetail.pro_type, SelectedDetail.dis_plus, SelectedDetail.discount_amount, SelectedDetail.rate / SaleVoucher.curr_rate);
            SelectedDetail.lineamount = Math.Round(lineamt, voucher_curdecplace, MidpointRounding.AwayFromZero);

            SetPromotionUI();
        }

        /// <summary>
        /// The promotion shows only when dis_plus is positive and pro_type is set and not FQ; the
        /// column width follows so a hidden block takes no space.
        /// </summary>
        private void SetPromotionUI()
        {
            ePromotionValue.Text = SaleManager.GetPromotionString(SelectedDetail, new PromotionLabel { type = "dis", isshow = false, currid = SaleVoucher.currid });
            slPromotion.IsVisible = SelectedDetail.dis_plus > 0 && !string.IsNullOrWhiteSpace(SelectedDetail.pro_type) && SelectedDetail.pro_type != "FQ";

            if (slPromotion.IsVisible)
                promo_cold.Width = new GridLength(1, GridUnitType.Star);
            else
                promo_cold.Width = new GridLength(0);
        }

        /// <summary>
        /// A blank row for this voucher; detailno falls back to 1 when no detail is set.
        /// </summary>
        private sale_voucher_detail_product_code GetNewObjProductCode()
        {
            return new sale_voucher_detail_product_code()
            {
                voucherid = SaleVoucher.voucherid,
                detailno = SelectedDetail?.detailno ?? 1,
                product_code = ""
            };
        }

        /// <summary>
        /// Skips the check for invtype o, items without serial and FOC lines. Otherwise SaleManager
        /// checks the rows against the quantity, then any repeated code rejects the save; for
        /// example A, B, A fails, and so do two blank rows.
        /// </summary>
        private async Task<bool> IsProductCodesValid(decimal qty)
        {
            if (SaleVoucher.invtype == "o"
                || (SelectedDetail.item != null && !SelectedDetail.item.serial)
                || SelectedDetail.foc)
                return true;

            var codes = ProductCodes.ToArray();

            if (!SaleManager.IsValidProductCode(codes, qty))
            {
                // qty 1 reads quantity and 2 reads quantities; 0.5 also reads quantity.
                await AlertDialog.ShowWarningDialog("Please fill product code for " + qty + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }

            if (codes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
            {
                await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the product code section: a header, a bindable list with one row per item in
        /// ProductCodes, and an add button. Each row offers a text entry, a camera scan, a pick
        /// list of server codes and delete; rows reach SelectedDetail only on save.
        /// </summary>
        private StackLayout InitializeProCodeView()
        {
            Label lblProCode = new Label() { Text = AppResources.ProductCodes, Style = (Style)Application.Current.Resources["TextStyle"] };
            BoxView lineBox = new BoxView() { Style = (Style)Application.Current.Resources["LinkLine"], Color = Color.Black };
            StackLayout slProCode = new StackLayout() { Children = { lblProCode, lineBox }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

            DataTemplate dataTemplate = new DataTemplate(() => {

                //Dynamically add or delete "Product Code" rows
                Entry eProCode = new Entry() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                // Entry.Text binds two-way by default, so typed, scanned or picked text lands in
                // the row's product_code.
                eProCode.SetBinding(Entry.TextProperty, nameof(sale_voucher_detail_product_code.product_code));

                IconView ivQRScanner = new IconView() { Foreground = Color.Black, WidthRequest = 40, HeightRequest = 40, Source = "scanner.png", VerticalOptions = LayoutOptions.StartAndExpand };
                TapGestureRecognizer ivQRScannerClickEvent = new TapGestureRecognizer();
                ivQRScannerClickEvent.Tapped += async (sd, er) =>
                {
                    // Asks for camera permission only when it is not already granted; a refusal
                    // leaves the row unchanged.
                    if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
                        if (!await Functions.RequestPermission<Permissions.Camera>())
                            return;

                    // The entry is passed so a scan writes into this row.
                    InitializeProCodeScanner(eProCode);
                };
                ivQRScanner.GestureRecognizers.Add(ivQRScannerClickEvent);

                Image imgProControlOptions = new Image() { WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png", VerticalOptions = LayoutOptions.StartAndExpand};
                imgProControlOptions.Effects.Add(new TintImageEffect() { TintColor = Xamarin.Forms.Color.Black });
                TapGestureRecognizer imgProControlOptionsClickEvent = new TapGestureRecognizer();
                imgProControlOptionsClickEvent.Tapped += async (sd, er) =>
                {
                    // Refreshes the pick list on every opening so it leaves out codes entered
                    // since the previous one.
                    if (SelectedDetail.itemid.HasValue)
                        UpdateItemProductCodes();

                    if(Item_Product_Codes == null || Item_Product_Codes.Count < 1)
                    {
                        await AlertDialog.ShowInformationDialog("No product code exists.");
                        return;
                    }

                    await OpenProductCodePopup(eProCode);
                };
                imgProControlOptions.GestureRecognizers.Add(imgProControlOptionsClickEvent);

                MyButton btnDelPro = new MyButton { WidthRequest = 40, HeightRequest = 40, BackgroundColor = Color.Red, ImageSource = ImageSource.FromFile("delete.png"), VerticalOptions = LayoutOptions.StartAndExpand, Command = new Command(OnProCodeDelButtonCommand), Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : 0 };
                // Binding the parameter to the row lets the shared delete command tell which row
                // was tapped.
                btnDelPro.SetBinding(Button.CommandParameterProperty, ".");

                Grid grdSerial = new Grid() { RowSpacing = 0, ColumnSpacing = 10 };
                grdSerial.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });//eProCode
                grdSerial.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });//Scan
                grdSerial.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });//View
                grdSerial.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });//Del

                grdSerial.Children.Add(eProCode, 0, 0);
                grdSerial.Children.Add(ivQRScanner, 1, 0);
                grdSerial.Children.Add(imgProControlOptions, 2, 0);
                grdSerial.Children.Add(btnDelPro, 3, 0);


                return new StackLayout { Children = { grdSerial }, Padding = new Thickness(0, 15, 0, 0) };
            });

            binableProCodeLayout = new StackLayout();
            BindableLayout.SetItemsSource(binableProCodeLayout, ProductCodes);
            BindableLayout.SetItemTemplate(binableProCodeLayout, dataTemplate);

            MyButton btnAdd = new MyButton() { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddProductCode, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 10, 0, 0) };
            btnAdd.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                    return;

                IsTappedAddBtn = true;

                // Adds a blank row, filled later by typing, scanning or picking.
                ProductCodes.Add(GetNewObjProductCode());

                IsTappedAddBtn = false;
            };

            var tmpStack = new StackLayout() { Children = { slProCode, binableProCodeLayout, btnAdd }, Padding = new Thickness(0, 10, 0, 0), Spacing = 0 };
            return tmpStack;
        }

        /// <summary>
        /// Opens a full-screen scanner popup; the first scan result is written into the row's entry
        /// and closes the popup, while the close button leaves the entry as it was.
        /// </summary>
        private async void InitializeProCodeScanner(Entry entry)
        {
            //Scanner.
            ZXingScannerView zxingScannerView = new ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            zxingScannerView.OnScanResult += (result) =>
            {
                // Results are handled on the main thread and the first one switches scanning off,
                // so later results that arrive before the popup closes are dropped and the popup
                // is popped once.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!zxingScannerView.IsScanning) return;
                    zxingScannerView.IsScanning = false;
                    entry.Text = result.Text;
                    await PopupNavigation.Instance.PopAsync(true);
                });
            };


            ZXingDefaultOverlay pZXingOverlay = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay();

            Grid grdPopup = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            grdPopup.Children.Add(zxingScannerView);
            grdPopup.Children.Add(pZXingOverlay);


            //Close Button at the bottom.
            MyButton btnClose = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"] };
            btnClose.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };

            var slClose = new StackLayout { Children = { btnClose }, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(10, 5, 10, 10) };

            // Pushed without animation; the result handler and the close button pop it with
            // animation.
            await PopupNavigation.Instance.PushAsync(new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = new StackLayout 
                { 
                    Children = { grdPopup, slClose }, 
                    BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand 
                } 
            }, false);
        }

        /// <summary>
        /// Lists Item_Product_Codes in a popup; tapping one writes it into the row's entry. The
        /// flag stops a second popup from opening and is cleared by Disappearing, which covers both
        /// closing and picking.
        /// </summary>
        private async Task OpenProductCodePopup(Entry entry)
        {
            if (IsTappedSerialCodeIcon)
                return;

            IsTappedSerialCodeIcon = true;

            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                var lblProCode = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                lblProCode.SetBinding(Label.TextProperty, ".");

                StackLayout stackLayout = new StackLayout { Children = { lblProCode }, Padding = 5, Spacing = 0 };

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // Each popup row's command captures the entry of the row that opened the popup.
                tapGesture.Command = new Command(async (param) => await ProductCodeLayoutTappedCommand(param, entry));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                stackLayout.GestureRecognizers.Add(tapGesture);

                return stackLayout;
            });

            binableProCodePopupLayout = new StackLayout() { Padding = 10 };
            // Bound to the live collection, so it shows whatever UpdateItemProductCodes last put
            // there.
            BindableLayout.SetItemsSource(binableProCodePopupLayout, Item_Product_Codes);
            BindableLayout.SetItemTemplate(binableProCodePopupLayout, dataTemplate);

            ScrollView scrollView = new ScrollView() { Content = binableProCodePopupLayout, VerticalOptions = LayoutOptions.FillAndExpand };

            var close_btn = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            close_btn.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };


            Frame frame = new Frame { Content = new StackLayout { Children = { scrollView, close_btn } }, BackgroundColor = Color.White, Margin = new Thickness(10), Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };

            Rg.Plugins.Popup.Pages.PopupPage popupPage = new Rg.Plugins.Popup.Pages.PopupPage() { Content = frame };
            popupPage.Disappearing += (sd, er) =>
            {
                IsTappedSerialCodeIcon = false;
            };

            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }

        /// <summary>
        /// param is the tapped code from the template binding; anything that is not a string shows
        /// a warning and leaves the popup open.
        /// </summary>
        private async Task ProductCodeLayoutTappedCommand(object param, Entry entry)
        {
            string selectedItem = param as string;
            if (selectedItem == null)
            {
                await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                return;
            }

            // Setting Text pushes the code into the row through its binding.
            entry.Text = selectedItem;
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Removes the first row whose product_code equals the tapped row's code; the flag is
        /// cleared on each path.
        /// </summary>
        private void OnProCodeDelButtonCommand(object obj)
        {
            if (IsTappedProCodeRowDelete)
                return;
            IsTappedProCodeRowDelete = true;

            sale_voucher_detail_product_code deletedRow = obj as sale_voucher_detail_product_code;

            if (deletedRow == null)
            {
                IsTappedProCodeRowDelete = false;
                return;
            }

            int itemIndex = ProductCodes.FindIndex(d => d.product_code == deletedRow.product_code);

            if (itemIndex >= 0)
                ProductCodes.RemoveAt(itemIndex);

            IsTappedProCodeRowDelete = false;
        }

        /// <summary>
        /// Offline it returns with no change, leaving All_Item_Product_Codes as the empty list from
        /// InitializeVars; a null result stores null, which UpdateItemProductCodes treats as
        /// nothing to offer. Errors are shown, not thrown.
        /// </summary>
        private async Task GetProductCodeData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                var result = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(itemid, warehouseid);
                All_Item_Product_Codes = result?.ToList();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Pick list is the server codes minus ex_productcodes and every code in the rows, the row
        /// being edited included; for example server A, B, C with ex_productcodes A and rows B
        /// gives C.
        /// </summary>
        private void UpdateItemProductCodes()
        {
            var existingProCodeDetail = ex_productcodes.Concat(ProductCodes.Select(c => c.product_code)).ToArray();

            Item_Product_Codes.Clear();
            // Cleared before the null test, so a null source leaves the list empty and the caller
            // shows the no code message.
            if (All_Item_Product_Codes == null) return;

            // Array.IndexOf keeps a server code only when it appears nowhere in the excluded list.
            if(existingProCodeDetail.Length != 0)
                Item_Product_Codes.ReplaceRange(All_Item_Product_Codes.FindAll(d => Array.IndexOf(existingProCodeDetail, d) < 0));
            else
                Item_Product_Codes.ReplaceRange(All_Item_Product_Codes);
        }

        /// <summary>
        /// expireline is one more than the highest existing line, so 1, 2, 5 gives 6 and an empty
        /// list gives 1, which keeps hand-added rows distinct for delete to match on.
        /// </summary>
        private sale_voucher_detail_expire GetNewObjExpireDate(DateTime dateTime, decimal qty)
        {
            int expireline = Expires.Count > 0 ? Expires.Max(p => p.expireline) + 1 : 1;

            return new sale_voucher_detail_expire()
            {
                detailno = SelectedDetail?.detailno ?? 1,
                expire = dateTime,
                qty = qty,
                expireline = expireline
            };
        }

        /// <summary>
        /// Builds the expiry section: a header, one row per item in Expires with a date, a
        /// quantity, a pick list of server balances and delete, and two add buttons, one filling
        /// rows automatically and one adding a single row.
        /// </summary>
        private StackLayout InitializeExpireView()
        {
            Label lblExpireDate = new Label() { Text = AppResources.ExpireDates, Style = (Style)Application.Current.Resources["TextStyle"] };
            BoxView lineBox = new BoxView() { Style = (Style)Application.Current.Resources["LinkLine"], Color = Color.Black };
            StackLayout slExpireDate = new StackLayout() { Children = { lblExpireDate, lineBox }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

            DataTemplate dataTemplate = new DataTemplate(() => {

                //Dynamically add or delete "Expire Date" rows
                DatePicker dpExpireDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, Format = variables._default_date_format };
                // The date binding writes the picked date into the row's expire field.
                dpExpireDate.SetBinding(DatePicker.DateProperty, nameof(sale_voucher_detail_expire.expire));

                NumericEntry neExpireQty = new NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End };
                // Row quantities feed IsValidExpiryDate and the missing quantity sum in
                // LayoutTappedCommand.
                neExpireQty.SetBinding(NumericEntry.NumberValueProperty, nameof(sale_voucher_detail_expire.qty));

                Image imgExpireOptions = new Image() { WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png", VerticalOptions = LayoutOptions.StartAndExpand };
                imgExpireOptions.Effects.Add(new TintImageEffect() { TintColor = Xamarin.Forms.Color.Black });
                TapGestureRecognizer imgExpireOptionsClickEvent = new TapGestureRecognizer();
                imgExpireOptionsClickEvent.Tapped += async (sd, er) =>
                {
                    // The pick list is Item_Expire_Balances as loaded by OnViewAppearing; it is
                    // not refreshed here.
                    if (Item_Expire_Balances == null || Item_Expire_Balances.Count < 1)
                    {
                        await AlertDialog.ShowInformationDialog("No expiry date exists.");
                        return;
                    }

                    // Passes this row's picker and entry so a tapped balance fills them.
                    await OpenExpireDatePopup(dpExpireDate, neExpireQty);
                };
                imgExpireOptions.GestureRecognizers.Add(imgExpireOptionsClickEvent);

                MyButton btnDelExpire = new MyButton { WidthRequest = 40, HeightRequest = 40, BackgroundColor = Color.Red, ImageSource = ImageSource.FromFile("delete.png"), VerticalOptions = LayoutOptions.StartAndExpand, Command = new Command(OnExpireDelButtonCommand), Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : 0 };
                btnDelExpire.SetBinding(Button.CommandParameterProperty, ".");

                Grid grdExpire = new Grid() { RowSpacing = 0, ColumnSpacing = 10 };
                grdExpire.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });//expire date
                grdExpire.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });//expire qty
                grdExpire.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });//expire options
                grdExpire.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });//del button

                grdExpire.Children.Add(dpExpireDate, 0, 0);
                grdExpire.Children.Add(neExpireQty, 1, 0);
                grdExpire.Children.Add(imgExpireOptions, 2, 0);
                grdExpire.Children.Add(btnDelExpire, 3, 0);


                return new StackLayout { Children = { grdExpire }, Padding = new Thickness(0, 15, 0, 0) };
            });

            binableExpireLayout = new StackLayout();
            BindableLayout.SetItemsSource(binableExpireLayout, Expires);
            BindableLayout.SetItemTemplate(binableExpireLayout, dataTemplate);

            MyButton btnAddAuto = new MyButton() { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddAutoExpireDate };
            btnAddAuto.Clicked += async (sd, er) =>
            {
                // The automatic fill needs the server; the shared flag also blocks the manual add
                // button while it runs.
                if (IsTappedAddBtn || !await Functions.IsConnectedWithServer())
                    return;

                IsTappedAddBtn = true;

                try
                {
                    // Replaces every working row with SaleManager's computed rows.
                    await AddAutoExpireDates();
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    IsTappedAddBtn = false;
                }
            };

            MyButton btnAdd = new MyButton() { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddExpireDate };
            btnAdd.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                    return;

                IsTappedAddBtn = true;

                // A manual row starts at today's date with quantity 1.
                Expires.Add(GetNewObjExpireDate(DateTime.Today, 1));

                IsTappedAddBtn = false;
            };

            StackLayout slAddButton = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { btnAddAuto, btnAdd }, Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand };

            var tmpStack = new StackLayout() { Children = { slExpireDate, binableExpireLayout, slAddButton }, Padding = new Thickness(0, 10, 0, 0), Spacing = 0 };
            return tmpStack;
        }

        /// <summary>
        /// Same pattern as OpenProductCodePopup: lists expiry dates with balances, a tap fills the
        /// row's date and quantity, and Disappearing clears the guard.
        /// </summary>
        private async Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            if (IsTappedExpireDateIcon)
                return;

            IsTappedExpireDateIcon = true;

            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                var lblExpireDate = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                lblExpireDate.SetBinding(Label.TextProperty, nameof(report.item_expire_balance.expire), stringFormat: Variables.DateFormat);

                var lblExpireBalance = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                // The balance follows the date in brackets, in the quantity format.
                lblExpireBalance.SetBinding(Label.TextProperty, nameof(report.item_expire_balance.balance), stringFormat: " ( " + Options.options.QtDecFormat + " )");

                StackLayout stackLayout = new StackLayout { Children = { lblExpireDate, lblExpireBalance }, Padding = 5, Spacing = 0, Orientation = StackOrientation.Horizontal };

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // Captures the opening row's picker and quantity entry for LayoutTappedCommand.
                tapGesture.Command = new Command(async (param) => await LayoutTappedCommand(param, dpExpireDate, qtyEntry));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                stackLayout.GestureRecognizers.Add(tapGesture);

                return stackLayout;
            });

            binableExpirePopupLayout = new StackLayout() { Padding = 10 };
            BindableLayout.SetItemsSource(binableExpirePopupLayout, Item_Expire_Balances);
            BindableLayout.SetItemTemplate(binableExpirePopupLayout, dataTemplate);

            ScrollView scrollView = new ScrollView() { Content = binableExpirePopupLayout, VerticalOptions = LayoutOptions.FillAndExpand };

            var close_btn = new MyButton { Style = (Style)Application.Current.Resources["CloseButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            close_btn.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };

            Frame frame = new Frame { Content = new StackLayout { Children = { scrollView, close_btn } }, BackgroundColor = Color.White, Margin = new Thickness(10), Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };

            Rg.Plugins.Popup.Pages.PopupPage popupPage = new Rg.Plugins.Popup.Pages.PopupPage() { Content = frame };
            popupPage.Disappearing += (sd, er) =>
            {
                IsTappedExpireDateIcon = false;
            };

            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }

        /// <summary>
        /// Offline it returns early; otherwise the balances are stored and shown earliest expiry
        /// first. Errors are shown as a dialog.
        /// </summary>
        private async Task GetExpireDateData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                // Cleared first so a failed request leaves an empty pick list rather than dates
                // from an earlier load.
                Item_Expire_Balances.Clear();

                var result = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid);

                All_Item_Expire_Balances = result?.ToList();

                Item_Expire_Balances.ReplaceRange(All_Item_Expire_Balances.OrderBy(d => d.expire));
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// SaleManager writes the computed rows into SelectedDetail.sale_vouchers_detail_expires;
        /// those then replace every working row, including rows entered by hand.
        /// </summary>
        private async Task AddAutoExpireDates()
        {
            await SaleManager.CalculateExpireDates(SaleVoucher, SelectedDetail, Item_Dict);
            Expires.Clear();
            Expires.AddRange(SelectedDetail.sale_vouchers_detail_expires, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Rows are matched by expireline, which GetNewObjExpireDate keeps distinct for rows added
        /// by hand; the flag is cleared on each path.
        /// </summary>
        private void OnExpireDelButtonCommand(object obj)
        {
            if (IsTappedExpireRowDelete)
                return;
            IsTappedExpireRowDelete = true;

            sale_voucher_detail_expire deletedRow = obj as sale_voucher_detail_expire;

            if (deletedRow == null)
            {
                IsTappedExpireRowDelete = false;
                return;
            }

            int itemIndex = Expires.FindIndex(d => d.expireline == deletedRow.expireline);

            if (itemIndex >= 0)
                Expires.RemoveAt(itemIndex);

            IsTappedExpireRowDelete = false;
        }

        /// <summary>
        /// Fills the row with the tapped expiry date and a quantity: the sale quantity still not
        /// covered by the other rows, capped at the balance. For example qty 10 and rows summing 6,
        /// of which this row holds 2: the others hold 4, so 6 is missing, giving 5 for balance 5
        /// and 6 for balance 8. A balance of 1 or less is used as it is.
        /// </summary>
        private async Task LayoutTappedCommand(object param, DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            report.item_expire_balance selectedItem = param as report.item_expire_balance;
            if (selectedItem == null)
            {
                await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                return;
            }

            //Filling "Expire Date" qty automatically until it meets the sale qty.
            decimal expireQty = 0;
            if (selectedItem.balance > 1)
            {
                // This row's current value is added back so it does not count as already covered.
                expireQty = SelectedDetail.qty - (Expires.Sum(d => d.qty) - qtyEntry.NumberValue);
                expireQty = (expireQty <= selectedItem.balance) ? expireQty : selectedItem.balance;
            }
            else
                expireQty = selectedItem.balance;

            // Setting these controls updates the row through its bindings before the popup closes.
            dpExpireDate.Date = Functions.CloneObj(selectedItem.expire);
            qtyEntry.NumberValue = Functions.CloneObj(expireQty);
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Same skips as IsProductCodesValid for invtype o, items without expiry and FOC lines;
        /// otherwise SaleManager decides whether the rows cover the quantity.
        /// </summary>
        private async Task<bool> IsExpireValid(decimal qty)
        {
            if (SaleVoucher.invtype == "o"
                || (SelectedDetail.item != null && !SelectedDetail.item.expire)
                || SelectedDetail.foc)
                return true;

            if (!SaleManager.IsValidExpiryDate(Expires.ToArray(), qty))
            {
                // qty 1 reads quantity and 2 reads quantities, as in the product code message.
                await AlertDialog.ShowInformationDialog("Please fill expiry date for " + qty + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }

            return true;
        }

    }
}
