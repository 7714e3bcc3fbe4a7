/*
 * Lets the user edit one purchase voucher line: price, package and quantity, up to three kinds of
 * discount, warehouse, remark and, for serial or expiring items, a list of product codes or expiry
 * rows. The whole UI is built in code after InitializeComponent, and every control binds to
 * SelectedDetail because the view is its own BindingContext. Each change to price, quantity or a
 * discount calls CalculateAmount, which recomputes the line amount and landed cost on the same
 * detail object. The host should await OnViewAppearing to load the supplier, warehouses and
 * server-side code or expiry lists. It gets the result through OnFinishedEditing: the validated
 * detail on save, or null on back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using static Model.report;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class PurchaseVoucherDetailEditView : ContentView
   {
      /// <summary>
      /// Backing store for price_format; the setter raises a change notification so the bound price
      /// entry picks up a new format.
      /// </summary>
      string _price_format;

      /// <summary>
      /// Root of the scrollable body; the product-code or expiry section is appended to it after
      /// the common fields, depending on the item.
      /// </summary>
      StackLayout slBodyContent;
      /// <summary>
      /// Bindable layouts that render one row per entry of ProductCodes and Expires; they are
      /// assigned only when their section is built.
      /// </summary>
      StackLayout binableProCodeLayout;
      StackLayout binableExpireLayout;

      /// <summary>
      /// Bindable layouts inside the selection popups, listing Item_Expire_Balances and
      /// Item_Product_Codes.
      /// </summary>
      StackLayout binableExpirePopupLayout;
      StackLayout binableProCodePopupLayout;

      ScrollView svBody;
      /// <summary>
      /// Re-entrancy guards, each set at the start of a handler and cleared at its end, so a double
      /// tap does not run the handler twice. IsTappedAddBtn is shared by both add buttons, and at
      /// most one of those two sections is built for a given item.
      /// </summary>
      bool IsTappedAddBtn = false;
      bool IsTappedSerialCodeIcon = false;
      bool IsTappedProCodeRowDelete = false;
      bool IsTappedExpireDateIcon = false;
      bool IsTappedExpireRowDelete = false;
      bool isTappedSave = false;

      /// <summary>
      /// Completion callback: receives the edited detail after a successful save, or null when the
      /// user taps back.
      /// </summary>
      public Func<PurchaseVoucherDetail, Task> OnFinishedEditing;
      Guid voucherid;
      string invtype;
      string currid;
      Guid? supplierid;
      bool is_remainingstock;
      List<Warehouse> warehouse_list;
      /// <summary>
      /// Product codes supplied by the caller; UpdateItemProductCodes leaves them out of the
      /// selectable list together with the codes already entered on this line.
      /// </summary>
      string[] ex_productcodes;
      PurchaseSupplier supplier;
      /// <summary>
      /// Product codes returned by the server for the item and warehouse; UpdateItemProductCodes
      /// filters this list into Item_Product_Codes.
      /// </summary>
      public List<string> All_Item_Product_Codes { get; set; }
      /// <summary>
      /// Expiry balances returned by the server; GetExpireDateData copies them, ordered by date,
      /// into Item_Expire_Balances.
      /// </summary>
      public List<item_expire_balance> All_Item_Expire_Balances { get; set; }
      /// <summary>
      /// Working copies of the detail's product-code and expiry rows. The row lists bind to them,
      /// and on save they are written back to SelectedDetail as arrays.
      /// </summary>
      public ObservableRangeCollection<purchase_voucher_detail_product_code> ProductCodes { get; set; }
      public ObservableRangeCollection<purchase_voucher_detail_expire> Expires { get; set; }
      /// <summary>
      /// Observable lists shown in the product-code and expiry selection popups.
      /// </summary>
      public ObservableRangeCollection<string> Item_Product_Codes { get; set; }
      public ObservableRangeCollection<item_expire_balance> Item_Expire_Balances { get; set; }
      /// <summary>
      /// Numeric format for the unit price, taken from the detail's currency in InitializeVars.
      /// </summary>
      public string price_format
      {
         get => _price_format;
         set
         {
            _price_format = value;
            OnPropertyChanged(nameof(price_format));
         }
      }
      public PurchaseVoucherDetail SelectedDetail { get; set; }
      public Dictionary<Guid, Warehouse> Warehouse_Dict { get; set; }
      int voucher_curdecplace;
      decimal voucher_curr_rate;

      /// <summary>
      /// Only stores the arguments and builds the UI; it does no data access. Loading from the
      /// server happens later, in OnViewAppearing.
      /// </summary>
      public PurchaseVoucherDetailEditView(PurchaseVoucherDetail svDetail, Guid vid, string type, Guid? sid, bool is_remainstock, string _currid, int voucher_decplace, decimal _voucher_curr_rate, string[] ex_codes, List<Warehouse> warehouses)
      {
         SelectedDetail = svDetail;
         voucherid = vid;
         invtype = type;
         supplierid = sid;
         is_remainingstock = is_remainstock;
         currid = _currid;
         voucher_curdecplace = voucher_decplace;
         voucher_curr_rate = _voucher_curr_rate;
         ex_productcodes = ex_codes;
         warehouse_list = warehouses;

         // Set before any binding is created, so that paths such as "SelectedDetail.qty" resolve
         // against this view.
         BindingContext = this;
         // Order matters: InitializeVars needs SelectedDetail, already assigned above, to derive
         // price_format, and it creates the collections InitializeUI binds to. InitializeUI writes
         // into mainFrame, which exists only after InitializeComponent.
         InitializeVars();
         InitializeComponent();
         InitializeUI();
      }

      /// <summary>
      /// Loads data that needs awaiting and is not done in the constructor. The supplier is fetched
      /// only when a supplier id was given. The warehouse dictionary is always fetched. The server
      /// lists of product codes or expiry balances are fetched only for voucher types "p" and "r"
      /// when the line is not remaining stock.
      /// </summary>
      public async Task OnViewAppearing()
      {
         if (supplierid.HasValue)
         {
            supplier = await ObjectDataManager.GetPurchaseSupplier(supplierid.Value);
         }
         Warehouse_Dict = await DataManager.GetWarehouseDictionary();
         // Mirrors the conditions InitializeUI uses to decide which sub-section to build, so data
         // is fetched only for a section that exists.
         if (!is_remainingstock)
         {
            if (invtype == "p" || invtype == "r")
            {
               if (SelectedDetail.item != null)
               {
                  // An item flagged both serial and expire is treated as serial only; the else-if
                  // skips expiry data.
                  if (SelectedDetail.item.serial)
                  {
                     await GetProductCodeData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                  }
                  else if (SelectedDetail.item.expire)
                  {
                     await GetExpireDateData(SelectedDetail.itemid.Value, SelectedDetail.warehouseid);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Creates every collection empty, so bindings and LINQ calls in the handlers never see null
      /// before OnViewAppearing fills the server lists.
      /// </summary>
      private void InitializeVars()
      {
         ProductCodes = new ObservableRangeCollection<purchase_voucher_detail_product_code>();
         Expires = new ObservableRangeCollection<purchase_voucher_detail_expire>();
         All_Item_Product_Codes = new List<string>();
         All_Item_Expire_Balances = new List<item_expire_balance>();
         Item_Product_Codes = new ObservableRangeCollection<string>();
         Item_Expire_Balances = new ObservableRangeCollection<item_expire_balance>();

        // Price format follows the line's own currency id. The discount-amount and line-amount
        // fields below use the voucher currency passed to the constructor instead.
        price_format = Functions.GetDecFormat(SelectedDetail.currid);
      }

      /// <summary>
      /// Builds the editor from code. The order of children in the final layout is: item info,
      /// price, package/quantity, discounts, line amount, warehouse, remark, and then an optional
      /// product-code or expiry section. A header with back and save actions sits above the scroll
      /// view.
      /// </summary>
      private void InitializeUI()
      {
         //Item Name + Item-Stock
         Controls.ItemInfoView itemInfoGrid = new Controls.ItemInfoView
         {
            Item = SelectedDetail.item
         };

         // Price
         Label priceLabel = new Label() { Text = AppResources.Price, Style = (Style)Application.Current.Resources["TextStyle"] };
         NumericEntry peUnitPrice = new NumericEntry()
         {
            HorizontalOptions = LayoutOptions.FillAndExpand
         };
         peUnitPrice.HorizontalTextAlignment = TextAlignment.End;
         // Format and value both bind to this view, so a later change to price_format reformats
         // the entry.
         peUnitPrice.SetBinding(NumericEntry.FormatStringProperty, new Binding("price_format", source: this));
         peUnitPrice.SetBinding(NumericEntry.NumberValueProperty, new Binding("SelectedDetail.price", source: this));
         // Any change to the value, whether typed or pushed in by the binding, recalculates the
         // line amount and landed cost.
         peUnitPrice.NumberValueChanged += (sd, er) =>
         {
            CalculateAmount();
         };

         StackLayout priceLayout = new StackLayout();
         priceLayout.Children.Add(priceLabel);
         priceLayout.Children.Add(peUnitPrice);

         //Package-Quantity
         Label packageLabel = new Label { Text = AppResources.Package, Style = (Style)Application.Current.Resources["TextStyle"] };
         Entry packageEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
         packageEntry.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.qtyx", source: this));
         // The package text is normalised only when focus leaves the field, so partial input is
         // not rewritten while the user is still typing. Blank text leaves qtyx and qty untouched.
         packageEntry.Unfocused += (sd, er) =>
         {
            if (string.IsNullOrWhiteSpace(SelectedDetail.qtyx)) return;

            (string qtyx, decimal qty) = SaleManager.CalculateQtyByQtyx(SelectedDetail.qtyx);

            // SaleManager.CalculateQtyByQtyx returns both the normalised text and the quantity it
            // implies; both are written back, and the quantity binding then updates neQty.
            SelectedDetail.qtyx = qtyx;
            SelectedDetail.qty = qty;
         };

         StackLayout packageLayout = new StackLayout();
         packageLayout.Children.Add(packageLabel);
         packageLayout.Children.Add(packageEntry);

         Label qtyLabel = new Label { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["TextStyle"] };
         ValidationNumericEntry neQty = new ValidationNumericEntry
         {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            FormatString = Options.options.QtDecFormat
         };
         // Quantity is bound to the detail. The validation rule reads SelectedDetail.qty directly
         // rather than its argument, and is checked by neQty.Validate() when saving.
         neQty.SetBinding(ValidationNumericEntry.NumberValueProperty, new Binding("SelectedDetail.qty", source: this));
         neQty.Rules.Add(new ValidationRule()
         {
            Rule = r => SelectedDetail.qty >= 0,
            ErrMsg = AppResources.VoucherDetailQtyWarning
         });
         neQty.NumberValueChanged += (sd, er) =>
         {
            CalculateAmount();
         };

         Button btnMinus = new Button
         {
            Text = "-",
            BackgroundColor = (Color)Application.Current.Resources["HfColor"],
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 40,
            HeightRequest = 40,
            FontSize = 16,

         };
         // The minus button only subtracts whole units, and only when at least 1 remains. For
         // example, a qty of 1 becomes 0, while a qty of 0.5 is left unchanged.
         btnMinus.Clicked += (sd, er) =>
         {
            if (SelectedDetail.qty < 1) return;
            SelectedDetail.qty -= 1;
            CalculateAmount();
         };

         Button btnPlus = new Button
         {
            Text = "+",
            BackgroundColor = (Color)Application.Current.Resources["HfColor"],
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 40,
            HeightRequest = 40,
            FontSize = 16
         };
         // The plus button has no upper limit; like minus, it recalculates right away instead of
         // waiting for the entry's change event.
         btnPlus.Clicked += (sd, er) =>
         {
            SelectedDetail.qty += 1;
            CalculateAmount();
         };

         StackLayout amountLayout = new StackLayout() { Orientation = StackOrientation.Horizontal };
         amountLayout.Children.Add(btnMinus);
         amountLayout.Children.Add(neQty);
         amountLayout.Children.Add(btnPlus);

         StackLayout quantityLayout = new StackLayout();
         quantityLayout.Children.Add(qtyLabel);
         quantityLayout.Children.Add(amountLayout);

         //discount1
         //discount pp
         Label discountLabel = new Label { Text = AppResources.Discount, Style = (Style)Application.Current.Resources["TextStyle"] };
         NumericEntry ppEntry = new NumericEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, FormatString = Options.options.DcPercentDecFormat };
         // The first discount is a percentage bound TwoWay. Every change recalculates the line
         // amount.
         ppEntry.SetBinding(NumericEntry.NumberValueProperty, new Binding("SelectedDetail.discount", mode: BindingMode.TwoWay, source: this));
         ppEntry.NumberValueChanged += (sd, er) =>
         {
            CalculateAmount();
         };
         Label percentLb = new Label { Text = "%", Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
         StackLayout ppLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 3, HorizontalOptions = LayoutOptions.FillAndExpand };
         ppLayout.Children.Add(ppEntry);
         ppLayout.Children.Add(percentLb);

         StackLayout ddLayout = new StackLayout();
         ddLayout.Children.Add(discountLabel);
         ddLayout.Children.Add(ppLayout);

         //discount2
         //discount pp
         Label dp2Label = new Label { Text = AppResources.Discount + " +", Style = (Style)Application.Current.Resources["TextStyle"] };
         // The second percentage discount is editable when option UDPPV is on. When UDPPV is off,
         // the field is read-only if the line already carries a value, so such values are shown
         // but cannot be changed here.
         NumericEntry dpp2Entry = new NumericEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, FormatString = Options.options.DcPercentDecFormat, IsReadOnly = !Options.options.UDPPV && SelectedDetail.dis_plus > 0 };
         dpp2Entry.SetBinding(NumericEntry.NumberValueProperty, new Binding("SelectedDetail.dis_plus", source: this));
         dpp2Entry.NumberValueChanged += (sd, er) =>
         {
            CalculateAmount();
         };
         Label pp2Lb = new Label { Text = "%", Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
         StackLayout pp2Layout = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 3, HorizontalOptions = LayoutOptions.FillAndExpand };
         pp2Layout.Children.Add(dpp2Entry);
         pp2Layout.Children.Add(pp2Lb);

         StackLayout dd2Layout = new StackLayout();
         dd2Layout.Children.Add(dp2Label);
         dd2Layout.Children.Add(pp2Layout);
         // The block is shown when UDPPV is on or when the detail already has a second discount;
         // the same test decides below whether it is placed in the grid.
         dd2Layout.IsVisible = Options.options.UDPPV || SelectedDetail.dis_plus > 0;

         //Discount
         //count
         Label dcLabel = new Label { Text = AppResources.CustomizeDiscount, Style = (Style)Application.Current.Resources["TextStyle"] };
         // The discount amount is in the voucher currency (currid) and is formatted with that
         // currency's decimals. Its currency id is shown as the label beside it.
         NumericEntry dcEntry = new NumericEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, FormatString = Functions.GetDecFormat(currid) };
         dcEntry.SetBinding(NumericEntry.NumberValueProperty, new Binding("SelectedDetail.discount_amount", source: this));
         dcEntry.NumberValueChanged += (sd, er) =>
         {
            CalculateAmount();
         };
         Label curLb = new Label { Text = currid, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center };
         StackLayout amtLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, Spacing = 3, HorizontalOptions = LayoutOptions.FillAndExpand };
         amtLayout.Children.Add(dcEntry);
         amtLayout.Children.Add(curLb);

         StackLayout amtDiscountLayout = new StackLayout();
         amtDiscountLayout.Children.Add(dcLabel);
         amtDiscountLayout.Children.Add(amtLayout);
         // Visible under option UCDIP or when the detail already has a discount amount.
         amtDiscountLayout.IsVisible = Options.options.UCDIP || SelectedDetail.discount_amount > 0;

         // Line Amount
         Label la = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["TextStyle"] };
         Entry txtLineAmt = new Entry
         {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HorizontalTextAlignment = TextAlignment.End,
            TextColor = Color.Gray,
            IsReadOnly = true,
         };
         // Read-only display of the line amount that CalculateAmount maintains, formatted for the
         // voucher currency.
         txtLineAmt.SetBinding(Entry.TextProperty, new Binding("SelectedDetail.lineamount", stringFormat: Functions.GetDecFormat(currid), source: this));

         StackLayout lineAmount = new StackLayout();
         lineAmount.Children.Add(la);
         lineAmount.Children.Add(txtLineAmt);

         // Warehouse
         Label WareHouseLabel = new Label { Text = AppResources.Warehouse, Style = (Style)Application.Current.Resources["TextStyle"] };
         PopupPicker wareHousePicker = new PopupPicker
         {
            ItemsSource = warehouse_list,
            DisplayMember = "name",
            TitleName = AppResources.ChooseWarehouse,
            HorizontalOptions = LayoutOptions.FillAndExpand
         };
         // The selected warehouse binds straight to SelectedDetail.warehouse, with warehouse_list
         // as the choices. The warehouse id used in OnViewAppearing is read from
         // SelectedDetail.warehouseid.
         wareHousePicker.SetBinding(PopupPicker.SelectedItemProperty, new Binding("SelectedDetail.warehouse", source: this));

         StackLayout layoutWhere = new StackLayout() { Padding = 0 };
         layoutWhere.Children.Add(WareHouseLabel);
         layoutWhere.Children.Add(wareHousePicker);

         //Item Description
         Label remarkLb = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["TextStyle"] };
         // The remark editor is enabled only under option SRCSD. It binds through the view's
         // BindingContext, because this binding passes no explicit source.
         ValidationEditor txtRemark = new ValidationEditor
         {
            HeightRequest = 100,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            IsEnabled = Options.options.SRCSD
         };
         txtRemark.SetBinding(ValidationEditor.TextProperty, "SelectedDetail.remark");
         // The 50-character rule reads SelectedDetail.remark directly. The save handler does not
         // call this editor's Validate, so the rule only drives the editor's own feedback.
         txtRemark.Rules.Add(new ValidationRule
         {
            Rule = t => SelectedDetail.remark.Length <= 50,
            ErrMsg = AppResources.WarningMax_50
         });

         StackLayout spRemark = new StackLayout();
         spRemark.Children.Add(remarkLb);
         spRemark.Children.Add(txtRemark);
         // The remark is shown when option SRCPD is on or when the line already has a remark.
         spRemark.IsVisible = Options.options.SRCPD || !string.IsNullOrWhiteSpace(SelectedDetail.remark);

         #region Adding
         //create grid qty discount
         Grid qtyDcLayout = new Grid() { ColumnSpacing = 10, Padding = 0 };
         // The package field gets its own column before quantity only under option UPQPV;
         // otherwise quantity alone takes column 0.
         if (Options.options.UPQPV)
         {
            qtyDcLayout.Children.Add(packageLayout, 0, 0);
            qtyDcLayout.Children.Add(quantityLayout, 1, 0);
         }
         else
         {
            qtyDcLayout.Children.Add(quantityLayout, 0, 0);
         }

         Grid dgclayout = new Grid() { ColumnSpacing = 10, Padding = 0 };
         dgclayout.Children.Add(ddLayout, 0, 0);
         // The discount grid fills its columns from the left. Example: with the second discount
         // shown, the amount discount goes to column 2; without it, the amount discount moves to
         // column 1 so no empty column is left.
         if (Options.options.UDPPV || SelectedDetail.dis_plus > 0)
         {
            dgclayout.Children.Add(dd2Layout, 1, 0);
         }
         if (Options.options.UCDIP || SelectedDetail.discount_amount > 0)
         {
            dgclayout.Children.Add(amtDiscountLayout, Options.options.UDPPV || SelectedDetail.dis_plus > 0 ? 2 : 1, 0);
         }

         StackLayout layout = new StackLayout { Spacing = 10, Padding = 0 };
         layout.Children.Add(priceLayout);
         layout.Children.Add(qtyDcLayout);
         layout.Children.Add(dgclayout);
         layout.Children.Add(lineAmount);
         layout.Children.Add(layoutWhere);
         layout.Children.Add(spRemark);
         #endregion

         slBodyContent = new StackLayout() { Children = { itemInfoGrid, layout }, Padding = 10, Spacing = 10 };

         // Only for voucher types "p" and "r", non-remaining-stock lines with an item. Serial
         // items get product-code rows and expiring items get expiry rows. The rows are copied
         // from the detail into the working collections before the section that binds to them is
         // built.
         if (!is_remainingstock)
         {
            if (invtype == "p"
                     || invtype == "r")
            {
               if (SelectedDetail.item != null)
               {
                  if (SelectedDetail.item.serial)
                  {
                     ProductCodes.ReplaceRange(SelectedDetail.purchase_vouchers_detail_product_codess);
                     slBodyContent.Children.Add(InitializeProCodeView());
                  }
                  else if (SelectedDetail.item.expire)
                  {
                     Expires.ReplaceRange(SelectedDetail.purchase_vouchers_detail_expires);
                     slBodyContent.Children.Add(InitializeExpireView());
                  }
               }
            }
         }

         // Only the body scrolls; the header added to mainFrame below stays fixed.
         svBody = new ScrollView
         {
            Content = slBodyContent,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
         };

         Image saveDetailBtn = new Image
         {
            Source = "save.png",
            HeightRequest = 30,
            WidthRequest = 30,
            HorizontalOptions = LayoutOptions.EndAndExpand,
         };

         TapGestureRecognizer saveDetailTGR = new TapGestureRecognizer();
         // Save handler. isTappedSave blocks a second tap while an awaited dialog or callback is
         // still running, and the finally block always clears it, including after the early
         // returns.
         saveDetailTGR.Tapped += async (sd, er) =>
         {
            if (isTappedSave) return;

            try
            {
               isTappedSave = true;

               // A failed quantity rule aborts the save without calling OnFinishedEditing, and the
               // user stays in the editor.
               if (!neQty.Validate()) return;
               // The sub-lists are checked and written back only for a non-zero quantity on a
               // non-remaining-stock line with an item. Otherwise the detail is passed on with
               // whatever arrays it already had.
               if (SelectedDetail.qty != 0 && is_remainingstock == false && SelectedDetail.item != null)
               {
                  if (SelectedDetail.item.serial)
                  {
                     if (!await IsProductCodesValid(SelectedDetail.qty)) return;
                     // The observable rows are copied into the detail only after validation
                     // passes, so a rejected save leaves the detail's stored arrays unchanged.
                     SelectedDetail.purchase_vouchers_detail_product_codess = ProductCodes.ToArray();
                  }
                  else if (SelectedDetail.item.expire)
                  {
                     if (!await IsExpireValid(SelectedDetail.qty)) return;
                     SelectedDetail.purchase_vouchers_detail_expires = Expires.ToArray();
                  }
               }

               // The callback is awaited nowhere; Invoke starts the returned task and the handler
               // moves on to its finally block. Exceptions thrown synchronously by the callback
               // are shown in the error dialog.
               OnFinishedEditing?.Invoke(SelectedDetail);
            }
            catch (Exception ex)
            {
               await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
               isTappedSave = false;
            }
         };
         saveDetailBtn.GestureRecognizers.Add(saveDetailTGR);

         IconView backbtn = new IconView()
         {
            Foreground = Color.White,
            Source = $"back.png",
            HeightRequest = 30,
            WidthRequest = 30
         };

         TapGestureRecognizer backtgr = new TapGestureRecognizer();
         backtgr.Tapped += (sd, er) =>
         {
            // Back reports null, which the host can tell apart from a saved detail. Edits already
            // pushed into SelectedDetail through bindings are not undone here.
            OnFinishedEditing?.Invoke(null);
         };
         backbtn.GestureRecognizers.Add(backtgr);

         StackLayout stHeader = new StackLayout()
         {
            Padding = 10,
            Orientation = StackOrientation.Horizontal,
            BackgroundColor = (Color)Application.Current.Resources["Primary"],
            Children = {
               backbtn,
               new Label
               {
                  Text = AppResources.Edit,
                  FontSize = 18,
                  Style = (Style)Application.Current.Resources["BoldTextStyle"],
                  TextColor = Color.White,
                  Padding = new Thickness(10,0,0,0)
               },
               saveDetailBtn
            }
         };

         // mainFrame is the container from the XAML; its content is replaced with the header and
         // the scrolling body.
         mainFrame.Content = new StackLayout()
         {
            Children = {
               stHeader,
               svBody
            },
            Spacing = 0
         };
      }

      /// <summary>
      /// Called from every price, quantity and discount change. The line amount is stored first,
      /// and then landed cost is computed in the voucher currency on the same detail.
      /// </summary>
      private void CalculateAmount()
      {
         SelectedDetail.lineamount = PurchaseManager.CalculateLineAmount(SelectedDetail);
         PurchaseManager.CalculateLandedCost(SelectedDetail, currid);
      }

      private purchase_voucher_detail_product_code GetNewObjProductCode()
      {
         // A blank product-code row for this voucher. detailno falls back to 1 when the detail or
         // its detailno is null.
         return new purchase_voucher_detail_product_code()
         {
            voucherid = voucherid,
            detailno = (SelectedDetail?.detailno).GetValueOrDefault(1),
            product_code = ""
         };
      }

      /// <summary>
      /// Returns true without checks for voucher type "o" or for non-serial items. Otherwise the
      /// rows must first pass PurchaseManager.IsValidProductCode for the quantity, and then no
      /// product_code may appear twice. Each failure shows a dialog and returns false.
      /// </summary>
      private async Task<bool> IsProductCodesValid(decimal qty)
      {
         if (invtype == "o"
            || (SelectedDetail.item != null && !SelectedDetail.item.serial)) return true;

         if (!PurchaseManager.IsValidProductCode(ProductCodes.ToArray(), qty))
         {
            await AlertDialog.ShowWarningDialog("Please fill product code for " + qty + (qty > 1 ? " quantities." : " quantity."));
            return false;
         }

         // Grouping by the code text counts repeats. For example, codes A, B, A form group A with
         // two members, and the save is refused.
         if (ProductCodes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
         {
            await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
            return false;
         }

         return true;
      }

      // ProductCodes 
      private StackLayout InitializeProCodeView()
      {
         // Builds the product-code section: a header, one row per ProductCodes entry (code entry,
         // scan icon, delete button) and an add button. Because rows bind to the entries, typed or
         // scanned text lands in product_code directly.
         Label tvProCode = new Label { Text = AppResources.ProductCodes, Style = (Style)Application.Current.Resources["TextStyle"] };
         BoxView boxProCode = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };
         StackLayout proCodeHeader = new StackLayout
         {
            Children = { tvProCode, boxProCode },
            Spacing = 10,
            HorizontalOptions = LayoutOptions.StartAndExpand
         };

         // The template runs once per row, so each row's scan handler closes over that row's own
         // Entry.
         DataTemplate dataTemplate = new DataTemplate(() =>
         {
            Entry eProCode = new Entry() { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            eProCode.SetBinding(Entry.TextProperty, "product_code");

            IconView scanIconView = new IconView
            {
               Foreground = Color.Black,
               WidthRequest = 40,
               HeightRequest = 40,
               Source = $"scanner.png",
               VerticalOptions = LayoutOptions.StartAndExpand,
            };
            TapGestureRecognizer scantgr = new TapGestureRecognizer();
            scantgr.Tapped += async (sd, er) =>
            {
               // The scanner opens only when camera permission is already granted or is granted on
               // request; a refusal ends the tap silently.
               if (!await Functions.CheckPermissionStatus<Xamarin.Essentials.Permissions.Camera>())
               {
                  if (!await Functions.RequestPermission<Xamarin.Essentials.Permissions.Camera>()) return;
               }

               InitializeProCodeScanner(eProCode);
            };
            scanIconView.GestureRecognizers.Add(scantgr);

            // The delete button gets the row object itself as its command parameter through the
            // "." binding.
            Controls.MyButton btnDel = new Controls.MyButton
            {
               WidthRequest = 40,
               HeightRequest = 40,
               BackgroundColor = Color.Red,
               ImageSource = ImageSource.FromFile("delete.png"),
               VerticalOptions = LayoutOptions.StartAndExpand,
               Command = new Command(OnProCodeDelButtonCommand),
               Margin = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : 0
            };
            btnDel.SetBinding(Controls.MyButton.CommandParameterProperty, ".");

            Grid detailLayout = new Grid { RowSpacing = 0, ColumnSpacing = 10 };
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            detailLayout.Children.Add(eProCode, 0, 0);
            detailLayout.Children.Add(scanIconView, 1, 0);
            detailLayout.Children.Add(btnDel, 2, 0);

            StackLayout result = new StackLayout();
            result.Children.Add(detailLayout);
            result.Padding = new Thickness(0, 15, 0, 0);

            return result;
         });

         binableProCodeLayout = new StackLayout();
         // BindableLayout adds and removes row views as ProductCodes changes, so adding or
         // deleting an entry needs no manual UI update.
         BindableLayout.SetItemsSource(binableProCodeLayout, ProductCodes);
         BindableLayout.SetItemTemplate(binableProCodeLayout, dataTemplate);

         Controls.MyButton btnAdd = new Controls.MyButton
         {
            Style = (Style)Application.Current.Resources["CustomButton"],
            Text = AppResources.AddProductCode,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0, 10, 0, 0),
         };
         // Each tap appends one blank row; the guard only blocks a re-entrant call within the same
         // handler run.
         btnAdd.Clicked += (sd, er) =>
         {
            if (IsTappedAddBtn) return;
            IsTappedAddBtn = true;
            ProductCodes.Add(GetNewObjProductCode());
            IsTappedAddBtn = false;
         };


         StackLayout layout = new StackLayout { Padding = new Thickness(0, 10, 0, 0), Spacing = 0 };
         layout.Children.Add(proCodeHeader);
         layout.Children.Add(binableProCodeLayout);
         layout.Children.Add(btnAdd);

         return layout;
      }

      /// <summary>
      /// Shows a full-screen popup with a ZXing scanner and a close button. The first decoded code
      /// is written to the given entry and the popup closes.
      /// </summary>
      private async void InitializeProCodeScanner(Entry entry)
      {
         ZXing.Net.Mobile.Forms.ZXingScannerView zing = new ZXing.Net.Mobile.Forms.ZXingScannerView
         {
            IsScanning = true,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
         };

         // Results can arrive repeatedly and off the UI thread, so handling is marshalled to the
         // main thread. IsScanning is turned off on the first result, so later results in the
         // queue are ignored and the popup is popped only once.
         zing.OnScanResult += (result) =>
             Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
             {
                if (!zing.IsScanning) return;
                zing.IsScanning = false;
                entry.Text = result.Text;
                await PopupNavigation.Instance.PopAsync(true);
             });

         Grid grid = new Grid
         {
            Children = {
                        zing,
                        new ZXingDefaultOverlay()
                    },
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
         };

         Controls.MyButton btnClose = new Controls.MyButton { Style = (Style)Application.Current.Resources["CancelButton"] };
         btnClose.Clicked += async (sd, er) =>
         {
            await PopupNavigation.Instance.PopAsync(true);
         };

         StackLayout btngroup = new StackLayout { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Children = { btnClose }, Padding = new Thickness(10, 5, 10, 10) };

         var popup = new PopupPage()
         {
            Content = new StackLayout { Children = { grid, btngroup }, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }
         };

         // The method is async void, so the caller's tap handler does not wait for the popup.
         await PopupNavigation.Instance.PushAsync(popup, false);
      }

      /// <summary>
      /// Shows a popup listing Item_Product_Codes. Tapping a code copies it into the given entry
      /// and closes the popup.
      /// </summary>
      private async Task OpenProductCodePopup(Entry entry)
      {
         // The guard is cleared in the popup's Disappearing handler rather than at the end of this
         // method, so a second popup cannot open while one is shown.
         if (IsTappedSerialCodeIcon) return;
         IsTappedSerialCodeIcon = true;

         DataTemplate dataTemplate = new DataTemplate(() =>
         {
            Label tvItemName = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
            tvItemName.SetBinding(Label.TextProperty, new Binding("."));

            StackLayout result = new StackLayout();
            result.Padding = new Thickness(5);
            result.Spacing = 0;
            result.Children.Add(tvItemName);

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // Each row's tap command gets the row's string through the "." binding and hands it on
            // together with the target entry captured here.
            tgr.Command = new Command(async (object param) => await ProductCodeLayoutTappedCommand(param, entry));
            tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            result.GestureRecognizers.Add(tgr);
            return result;
         });

         binableProCodePopupLayout = new StackLayout { Padding = new Thickness(10) };
         // The list shows the current contents of Item_Product_Codes; UpdateItemProductCodes is
         // what fills it from the server list.
         BindableLayout.SetItemsSource(binableProCodePopupLayout, Item_Product_Codes);
         BindableLayout.SetItemTemplate(binableProCodePopupLayout, dataTemplate);

         ScrollView listViewProCodes = new ScrollView
         {
            Content = binableProCodePopupLayout,
            VerticalOptions = LayoutOptions.FillAndExpand
         };

         Controls.MyButton btnClose = new Controls.MyButton
         {
            Style = (Style)Application.Current.Resources["CancelButton"],
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 10, 10)
         };
         btnClose.Clicked += async (sd, er) =>
         {
            await PopupNavigation.Instance.PopAsync(true);
         };

         Frame popupFrame = new Frame
         {
            BackgroundColor = Color.White,
            Margin = 10,
            Padding = 0,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 400,
            Content = new StackLayout { Children = { listViewProCodes, btnClose } }
         };

         PopupPage popup = new PopupPage { Content = popupFrame };
         // Closing the popup in any way, whether by the close button or by selecting a code,
         // clears the guard.
         popup.Disappearing += (sd, er) =>
         {
            IsTappedSerialCodeIcon = false;
         };
         await PopupNavigation.Instance.PushAsync(popup, false);
      }

      /// <summary>
      /// Writes the chosen code into the row's entry, which updates product_code through its
      /// binding, and closes the popup. A parameter that is not a string shows a warning and leaves
      /// the popup open.
      /// </summary>
      private async Task ProductCodeLayoutTappedCommand(object param, Entry entry)
      {
         if (!(param is string product_code))
         {
            await AlertDialog.ShowWarningDialog("Selected item can't be null.");
            return;
         }

         entry.Text = product_code;
         await PopupNavigation.Instance.PopAsync(true);
      }

      /// <summary>
      /// Removes the tapped product-code row. The guard flag is cleared on both exits.
      /// </summary>
      private void OnProCodeDelButtonCommand(object obj)
      {
         if (IsTappedProCodeRowDelete) return;
         IsTappedProCodeRowDelete = true;
         var deletedRow = obj as purchase_voucher_detail_product_code;
         if (deletedRow == null)
         {
            IsTappedProCodeRowDelete = false;
            return;
         }
         // The row is located by its product_code value, not by reference, and only the first
         // match is removed.
         var index = ProductCodes.FindIndex(d => d.product_code == deletedRow.product_code);
         if (index >= 0)
         {
            ProductCodes.RemoveAt(index);
         }
         IsTappedProCodeRowDelete = false;
      }

      /// <summary>
      /// Fetches the product codes available for the item in the warehouse. With no server
      /// connection it returns quietly and leaves the previous list. Errors are shown in a dialog
      /// and are not rethrown.
      /// </summary>
      private async Task GetProductCodeData(Guid itemid, Guid warehouseid)
      {
         try
         {
            bool isConnected = await Functions.IsConnectedWithServer();
            if (!isConnected) return;

            IEnumerable<string> tempList = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(itemid, warehouseid);

            // A null result from the API leaves All_Item_Product_Codes null.
            All_Item_Product_Codes = tempList?.ToList();
         }
         catch (Exception deargException)
         {
            await AlertDialog.ShowErrorDialog(deargException.Message);
         }
      }

      /// <summary>
      /// Rebuilds the selectable product codes: every server code that is neither in
      /// ex_productcodes nor already typed on this line.
      /// </summary>
      private void UpdateItemProductCodes()
      {
         // Example: server codes A, B, C, caller codes A, and rows holding C give the selectable
         // list B.
         var existing_product_codes = ex_productcodes.Concat(
            ProductCodes.Select(c => c.product_code)
         ).ToArray();

         Item_Product_Codes.Clear();

         // With nothing to exclude, the full server list is used.
         if (existing_product_codes.Length == 0)
         {
            Item_Product_Codes.ReplaceRange(All_Item_Product_Codes);
         }
         else
         {
            Item_Product_Codes.ReplaceRange(
               All_Item_Product_Codes.FindAll(d => !existing_product_codes.Contains(d))
            );
         }
      }

      // ExpireDates 
      private purchase_voucher_detail_expire GetNewObjExpireDate(DateTime dateTime, decimal qty)
      {
         int line = Expires.Count > 0 ? (Expires.Max(p => p.expireline) + 1) : 1;
         return new purchase_voucher_detail_expire()
         {
            voucherid = voucherid,
            detailno = (SelectedDetail?.detailno).GetValueOrDefault(1),
            expire = dateTime,
            qty = qty,
            expireline = line
         };
      }

      /// <summary>
      /// Builds the expiry section: a header, one row per Expires entry (date picker, quantity,
      /// delete button) and an add button that appends a row for today with quantity 1.
      /// </summary>
      private StackLayout InitializeExpireView()
      {
         Label tvExpire = new Label { Text = AppResources.ExpireDates, Style = (Style)Application.Current.Resources["TextStyle"] };
         BoxView boxExpire = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };
         StackLayout expireHeader = new StackLayout
         {
            Children = { tvExpire, boxExpire },
            Spacing = 10,
            HorizontalOptions = LayoutOptions.StartAndExpand
         };

         DataTemplate dataTemplate = new DataTemplate(() =>
         {
            DatePicker dpExpireDate = new DatePicker
            {
               HorizontalOptions = LayoutOptions.FillAndExpand,
               Format = variables._default_date_format
            };
            // Date and quantity bind to the row object, so edits go straight into the
            // purchase_voucher_detail_expire entries that are copied to the detail on save.
            dpExpireDate.SetBinding(DatePicker.DateProperty, "expire");

            NumericEntry peQuantity = new NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End };
            peQuantity.SetBinding(NumericEntry.NumberValueProperty, "qty");

            Controls.MyButton btnDel = new Controls.MyButton
            {
               WidthRequest = 40,
               HeightRequest = 40,
               BackgroundColor = Color.Red,
               ImageSource = ImageSource.FromFile("delete.png"),
               VerticalOptions = LayoutOptions.StartAndExpand,
               Command = new Command(OnExpireDelButtonCommand),
               Margin = Xamarin.Forms.Device.RuntimePlatform == "iOS" ? new Thickness(0, 0, 0, 5) : 0
            };
            btnDel.SetBinding(Controls.MyButton.CommandParameterProperty, ".");

            Grid detailLayout = new Grid { RowSpacing = 0, ColumnSpacing = 10 };
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            detailLayout.Children.Add(dpExpireDate, 0, 0);
            detailLayout.Children.Add(peQuantity, 1, 0);
            detailLayout.Children.Add(btnDel, 2, 0);

            StackLayout result = new StackLayout();
            result.Children.Add(detailLayout);
            result.Padding = new Thickness(0, 15, 0, 0);

            return result;
         });

         binableExpireLayout = new StackLayout();
         BindableLayout.SetItemsSource(binableExpireLayout, Expires);
         BindableLayout.SetItemTemplate(binableExpireLayout, dataTemplate);

         Controls.MyButton btnAdd = new Controls.MyButton
         {
            Style = (Style)Application.Current.Resources["CustomButton"],
            Text = AppResources.AddExpireDate
         };
         btnAdd.Clicked += (sd, er) =>
         {
            if (IsTappedAddBtn) return;
            IsTappedAddBtn = true;
            // New rows default to today's date and quantity 1; GetNewObjExpireDate assigns the
            // next expireline.
            Expires.Add(GetNewObjExpireDate(DateTime.Today, 1));
            IsTappedAddBtn = false;
         };

         StackLayout expireBtnLayout = new StackLayout
         {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Children = { btnAdd }
         };

         StackLayout layout = new StackLayout { Padding = new Thickness(0, 10, 0, 0), Spacing = 0 };
         layout.Children.Add(expireHeader);
         layout.Children.Add(binableExpireLayout);
         layout.Children.Add(expireBtnLayout);

         return layout;
      }

      /// <summary>
      /// Shows a popup listing the expiry balances with their dates and remaining quantities.
      /// Tapping one fills the given row's date picker and quantity entry through
      /// LayoutTappedCommand.
      /// </summary>
      private async Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
      {
         if (IsTappedExpireDateIcon) return;
         IsTappedExpireDateIcon = true;

         DataTemplate dataTemplate = new DataTemplate(() =>
         {
            Label expireDate = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
            // Each item shows its date followed by its balance in parentheses, formatted with the
            // quantity decimal format.
            expireDate.SetBinding(Label.TextProperty, "expire", stringFormat: Variables.DateFormat);

            Label qtyLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
            qtyLabel.SetBinding(Label.TextProperty, "balance", stringFormat: $" ( {Options.options.QtDecFormat} )");

            StackLayout result = new StackLayout();
            result.Padding = 5;
            result.Spacing = 0;
            result.Orientation = StackOrientation.Horizontal;
            result.Children.Add(expireDate);
            result.Children.Add(qtyLabel);

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // Each popup item captures the target row's date picker and quantity entry, and
            // receives the balance object as its parameter.
            tgr.Command = new Command(async (object param) => await LayoutTappedCommand(param, dpExpireDate, qtyEntry));
            tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            result.GestureRecognizers.Add(tgr);

            return result;
         });

         binableExpirePopupLayout = new StackLayout { Padding = new Thickness(10) };
         BindableLayout.SetItemsSource(binableExpirePopupLayout, Item_Expire_Balances);
         BindableLayout.SetItemTemplate(binableExpirePopupLayout, dataTemplate);

         ScrollView listViewProCodes = new ScrollView
         {
            Content = binableExpirePopupLayout,
            VerticalOptions = LayoutOptions.FillAndExpand
         };

         Controls.MyButton btnClose = new Controls.MyButton
         {
            Style = (Style)Application.Current.Resources["CloseButton"],
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 10, 10)
         };
         btnClose.Clicked += async (sd, er) =>
         {
            await PopupNavigation.Instance.PopAsync(true);
         };

         Frame popupFrame = new Frame
         {
            BackgroundColor = Color.White,
            Margin = 10,
            Padding = 0,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 400,
            Content = new StackLayout { Children = { listViewProCodes, btnClose } }
         };

         PopupPage popup = new PopupPage { Content = popupFrame };
         // As with the product-code popup, the guard is cleared only when the popup disappears.
         popup.Disappearing += (sd, er) =>
         {
            IsTappedExpireDateIcon = false;
         };
         await PopupNavigation.Instance.PushAsync(popup, false);
      }

      /// <summary>
      /// Fetches expiry balances for the item in the warehouse and shows them ordered by ascending
      /// expiry date. With no connection it returns before clearing anything, so the previous list
      /// stays. Errors are shown in a dialog.
      /// </summary>
      private async Task GetExpireDateData(Guid itemid, Guid warehouseid)
      {
         try
         {
            bool isConnected = await Functions.IsConnectedWithServer();
            if (!isConnected) return;

            // The list is cleared before the fetch, so a failed request leaves it empty rather
            // than stale.
            Item_Expire_Balances.Clear();

            IEnumerable<item_expire_balance> tempList = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid);
            All_Item_Expire_Balances = tempList?.ToList();
            Item_Expire_Balances.ReplaceRange(All_Item_Expire_Balances.OrderBy(d => d.expire));
         }
         catch (Exception deargException)
         {
            await AlertDialog.ShowErrorDialog(deargException.Message);
         }
      }

      /// <summary>
      /// Removes the tapped expiry row, matching it by expireline, which GetNewObjExpireDate keeps
      /// unique among current rows. The guard is cleared on both exits.
      /// </summary>
      private void OnExpireDelButtonCommand(object obj)
      {
         if (IsTappedExpireRowDelete) return;
         IsTappedExpireRowDelete = true;
         var deletedRow = obj as purchase_voucher_detail_expire;
         if (deletedRow == null)
         {
            IsTappedExpireRowDelete = false;
            return;
         }
         var index = Expires.FindIndex(d => d.expireline == deletedRow.expireline);
         if (index >= 0)
         {
            Expires.RemoveAt(index);
         }
         IsTappedExpireRowDelete = false;
      }

      /// <summary>
      /// Fills an expiry row from the chosen balance and closes the popup. A parameter that is not
      /// a balance object shows a warning and leaves the popup open.
      /// </summary>
      private async Task LayoutTappedCommand(object param, DatePicker dpExpireDate, NumericEntry qtyEntry)
      {
         if (!(param is item_expire_balance expireBalance))
         {
            await AlertDialog.ShowWarningDialog("Selected item can't be null.");
            return;
         }

         decimal qty = 0;
         // If there is more than one Quantity left, the sum of the vouchers will be subtracted.
         // If equal to 1, qty must be 1.
         if (expireBalance.balance > 1)
         {
            // The quantity still needed is the line quantity minus what the other rows hold, where
            // the other rows are the total less this row's current value. Example: a line qty of
            // 10, rows summing to 7 and this row at 3 leave other rows at 4, so 6 is still needed.
            qty = SelectedDetail.qty - (Expires.Sum(d => d.qty) - qtyEntry.NumberValue);
            // The result is capped at the balance. In the example above, a balance of 5 gives 5
            // and a balance of 8 gives 6. The result is not floored at zero.
            qty = (qty <= expireBalance.balance) ? qty : expireBalance.balance;
         }
         else
         {
            // With a balance of 1 or less, the row takes the balance as it is.
            qty = expireBalance.balance;
         }
         // The date is set before the quantity. Both controls are bound, so the values reach the
         // row's expire and qty.
         dpExpireDate.Date = Functions.CloneObj(expireBalance.expire);
         qtyEntry.NumberValue = Functions.CloneObj(qty);
         await PopupNavigation.Instance.PopAsync(true);
      }

      /// <summary>
      /// Skipped for voucher type "o" and for items without the expire flag. Otherwise
      /// PurchaseManager.IsValidExpiryDate decides whether the rows match the quantity, and a
      /// failure shows a warning and returns false.
      /// </summary>
      private async Task<bool> IsExpireValid(decimal qty)
      {
         if (invtype == "o"
            || (SelectedDetail.item != null && !SelectedDetail.item.expire)) return true;

         // Unlike the product-code check, no duplicate test is made here, so two rows may carry
         // the same date.
         if (!PurchaseManager.IsValidExpiryDate(Expires.ToArray(), qty))
         {
            await AlertDialog.ShowWarningDialog("Please fill expiry date for " + qty + (qty > 1 ? " quantities." : " quantity."));
            return false;
         }

         return true;
      }
   }
}
