/*
 * Builds the entry form for one stock adjustment line: the user picks an item from a list sorted
 * by name, and the form then shows product code rows for a serial-tracked item or expire date rows
 * with quantities for an expiry-tracked one. Setting StockAdjustment or choosing a new item
 * rebuilds that section through InitializeProCodeAndExpire, which loads the item's codes or expiry
 * balances for the warehouse from the server and sizes the list. Row arrays on StockAdjustment are
 * replaced on each add or delete, and every change is followed by a height recalculation because
 * list heights are set explicitly through bindings. Popups fill a row from server values or a
 * camera scan, and IsProductCodesValid and IsExpireValid check the rows against the absolute
 * adjusted quantity. Boolean flags block repeated taps while an action or popup is in progress.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using static Model.report;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdjustmentEntryView : ContentView
    {
        /// <summary>
        /// Re-entry guards: each handler returns at once while its flag is set, so a double tap
        /// cannot open two dialogs or add or delete two rows. IsTappedAddBtn is shared by both add
        /// buttons, and only one of those buttons is on screen at a time.
        /// </summary>
        private bool IsTappedItem = false;
        private bool IsTappedAddBtn = false;
        private bool IsTappedSerialCodeIcon = false;
        private bool IsTappedProCodeRowDelete = false;
        private bool IsTappedExpireDateIcon = false;
        private bool IsTappedExpireRowDelete = false;

        private StockAdjustment stockAdjustment;
        private List<string> item_Product_Codes;
        private List<item_expire_balance> item_Expire_Balances;

        /// <summary>
        /// Height for both choice popups: 45 units per code or expiry balance. It is set whenever
        /// Item_Product_Codes changes or expiry balances load.
        /// </summary>
        private decimal proCodeExpireListHeight;
        /// <summary>
        /// Backing field of ProductCodeListHeight, the height of the product code rows list.
        /// </summary>
        private double lvHeight;
        private double expireListHeight;
        private string from;

        /// <summary>
        /// Filled once in the constructor from variables._stock_adjustment_type.
        /// </summary>
        public List<string> AdjustmentTypeList { get; set; }
        /// <summary>
        /// Filled asynchronously by GetRequiredData after construction, so it can still be empty if
        /// the item dialog opens very early.
        /// </summary>
        public List<ItemSync> DataItemList { get; set; }
        public StockAdjustment StockAdjustment 
        { 
            // The setter below schedules the rebuild on the main thread instead of running it
            // inline. The product code or expire section is therefore rebuilt after the setter
            // returns and the change notification has gone out.
            get => stockAdjustment;
            set
            {
                stockAdjustment = value;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => { await InitializeProCodeAndExpire(); });
                OnPropertyChanged(nameof(StockAdjustment));
            }
        }
        /// <summary>
        /// Every product code the server returned for the current item and warehouse.
        /// Item_Product_Codes is the subset not yet used by a row.
        /// </summary>
        public List<string> All_Item_Product_Codes { get; set; }
        public List<string> Item_Product_Codes 
        { 
            get => item_Product_Codes;
            set
            {
                item_Product_Codes = value;
                // Keeps the popup height in step with the list, e.g. 4 codes give 45 * 4 = 180.
                ProCodeExpireListHeight = 45 * Item_Product_Codes.Count;
                OnPropertyChanged(nameof(Item_Product_Codes));
            }
        }
        public List<item_expire_balance> Item_Expire_Balances
        {
            get => item_Expire_Balances;
            set
            {
                item_Expire_Balances = value;
                OnPropertyChanged(nameof(Item_Expire_Balances));
            }
        }
        public decimal ProCodeExpireListHeight 
        { 
            get => proCodeExpireListHeight;
            set
            {
                proCodeExpireListHeight = value;
                OnPropertyChanged(nameof(ProCodeExpireListHeight));
            }
        }
        public double ProductCodeListHeight 
        { 
            get => lvHeight;
            set
            {
                lvHeight = value;
                OnPropertyChanged(nameof(ProductCodeListHeight));
            }
        }
        public double ExpireListHeight 
        { 
            get => expireListHeight;
            set
            {
                expireListHeight = value;
                OnPropertyChanged(nameof(ExpireListHeight));
            }
        }
        public string From
        {
            get => from;
            set
            {
                from = value;
                // The value "wt" locks item selection: the item entry turns read-only and gray,
                // and its tap gesture is disabled. Other values change nothing here, and this
                // branch never re-enables the controls.
                if (from == "wt")
                {
                    eItem.IsReadOnly = true;
                    eItem.TextColor = Color.Gray;
                    slItemGesture.IsEnabled = false;
                }
                OnPropertyChanged(nameof(From));
            }
        }

        private bool isEnabledMainLayout = true;
        public bool IsEnabledMainLayout
        {
            get => isEnabledMainLayout;
            set
            {
                isEnabledMainLayout = value;
                OnPropertyChanged(nameof(IsEnabledMainLayout));
            }
        }

        /// <summary>
        /// Builds the view and makes it its own binding context. This lets the XAML and the path
        /// bindings built in code, such as "StockAdjustment.stock_adjustment_product_codes",
        /// resolve against this view's properties.
        /// </summary>
        public StockAdjustmentEntryView()
		{
			InitializeComponent ();
            DataItemList = new List<ItemSync>();
            All_Item_Product_Codes= new List<string>();
            Item_Product_Codes = new List<string>();

            AdjustmentTypeList = variables._stock_adjustment_type.ToList();
            // Not awaited, because GetRequiredData is async void; the item list is filled later,
            // once DataManager returns.
            GetRequiredData();

            BindingContext = this;
		}

        /// <summary>
        /// Reflows the two halves of the upper grid on every size pass. A phone stacks slLeft above
        /// slRight in column 0, rows 0 and 1; any other device puts them side by side in row 0,
        /// columns 0 and 1.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
            }
            else
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
            }
        }

        #region Item
        /// <summary>
        /// Lets the user choose an item and then resets the adjustment's rows for that item. The
        /// tap guard is released as soon as the dialog appears, through a handler that is detached
        /// again once the dialog returns.
        /// </summary>
        private async void ItemEntry_Tapped(object sender, EventArgs e)
        {
            if (IsTappedItem)
                return;
            IsTappedItem = true;

            Action onDialogAppearing = () => { IsTappedItem = false; };
            ItemChooseDialog.DialogAppearing += onDialogAppearing;
            var item = await ItemChooseDialog.ChooseItemData(DataItemList);
            if (item != null)
            {
                StockAdjustment.itemid = item.itemid;
                StockAdjustment.item = item;
                // Display name: the item code and a comma, if a code is present, followed by the
                // generated name. For example, code "A1" gives "A1, " plus the name, and a blank
                // code gives only the name.
                StockAdjustment.d_itemname = (!string.IsNullOrWhiteSpace(item?.item_code) ? item?.item_code + ", " : "") +
                                            Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
                // Rows from a previously chosen item cannot apply to the new one, so both row
                // arrays are emptied before the section is rebuilt.
                StockAdjustment.stock_adjustment_product_codes = new stock_adjustment_product_code[0];
                StockAdjustment.stock_adjustment_expires = new stock_adjustment_expire[0];

                await InitializeProCodeAndExpire();

            }
            ItemChooseDialog.DialogAppearing -= onDialogAppearing;
            IsTappedItem = false;
        }
        private async void GetRequiredData()
        {
            DataItemList.Clear();
            var itemList = await DataManager.GetItems();

            // Sorted by item_name so the choose dialog lists items alphabetically.
            DataItemList.AddRange(itemList.OrderBy(d => d.item_name));
        }
        #endregion

        #region Pro Code & Expire Dates
        /// <summary>
        /// Clears the dynamic section and, when an item is set, builds one sub-view. Serial takes
        /// precedence: an item that is both serial and expire only gets product code rows. The
        /// server data is awaited before the list height is computed, and nothing is added when no
        /// item is chosen.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeProCodeAndExpire()
        {
            slProCodeExpire.Children.Clear();
            if (StockAdjustment.item != null)
            {
                if (StockAdjustment.item.serial)
                {
                    slProCodeExpire.Children.Add(InitializeProCodeView());
                    // Calls .Value on itemid, so this path expects itemid to be set whenever item
                    // is set, as ItemEntry_Tapped does.
                    await GetProductCodeData(StockAdjustment.itemid.Value, StockAdjustment.warehouseid);
                    CalculateProductCodeLvHeight();
                }
                else if (StockAdjustment.item.expire)
                {
                    slProCodeExpire.Children.Add(InitializeExpireView());
                    await GetExpireDateData(StockAdjustment.itemid.Value, StockAdjustment.warehouseid);
                    CalculateExpireListHeight();
                }
            }
        }
        private stock_adjustment_product_code GetNewObjProductCode()
        {
            // A new row starts with a null code, so IsProductCodesValid rejects it until the user
            // fills it in.
            return new stock_adjustment_product_code { stock_adjust_id = StockAdjustment.stock_adjust_id, product_code = null };
        }
        /// <summary>
        /// Returns true at once when no item is chosen or the item is not serial. Otherwise the
        /// rows must exist, none may be blank, and their count must equal the absolute quantity;
        /// for example, qty -3 needs exactly 3 filled rows. Codes must also be distinct, which is
        /// checked with GroupBy after the count check.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsProductCodesValid()
        {
            if (StockAdjustment.item == null || (StockAdjustment.item != null && !StockAdjustment.item.serial))
                return true;

            decimal num = Math.Abs(StockAdjustment.qty);
            if (StockAdjustment.stock_adjustment_product_codes == null || StockAdjustment.stock_adjustment_product_codes.Any(pc => string.IsNullOrWhiteSpace(pc.product_code)) || StockAdjustment.stock_adjustment_product_codes.Length != num)
            {
                await AlertDialog.ShowWarningDialog("Please fill product code for " + num + (num > 1 ? " quantities." : " quantity."));
                return false;
            }

            if (StockAdjustment.stock_adjustment_product_codes.GroupBy(d => d.product_code).Any(res => res.Count() > 1))
            {
                await AlertDialog.ShowInformationDialog("Duplicate product codes exist.");
                return false;
            }
            return true;
        }
        #region Product Code
        /// <summary>
        /// Builds the product code section: a heading with an underline, a list with one editable
        /// row per code, and an add button. Each row template wires a camera scan, a
        /// pick-from-server popup and a delete button to the row's own Entry and data object.
        /// </summary>
        private StackLayout InitializeProCodeView()
        {
            var proCodeLbl = new Label { Text = AppResources.ProductCodes, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lineBox = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };
            var lbl_line_StkLayout = new StackLayout { Children = { proCodeLbl, lineBox }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

            var lvProCode = new CollectionView { SelectionMode = SelectionMode.None, VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            lvProCode.ItemTemplate = new DataTemplate(() =>
            {
                var eProCode = new Entry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
                eProCode.SetBinding(Entry.TextProperty, "product_code");

                var scanIcon = new IconView { Foreground = Xamarin.Forms.Color.Black, WidthRequest = 40, HeightRequest = 40, Source = "scanner.png", VerticalOptions = LayoutOptions.StartAndExpand };
                scanIcon.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // The camera permission is requested only when it is not already granted,
                        // and the scan is dropped if the user refuses.
                        if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
                        {
                            if (!await Functions.RequestPermission<Permissions.Camera>())
                                return;
                        }
                        InitializeProCodeScanner(eProCode);
                    })
                });

                var txtEditIcon = new Image { WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png", VerticalOptions = LayoutOptions.StartAndExpand };
                txtEditIcon.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // Recomputes the pickable codes just before opening, so codes typed or
                        // scanned into other rows since the last open are left out.
                        if (StockAdjustment.itemid.HasValue)
                            ResyncItemProductCodes();

                        if (Item_Product_Codes == null || Item_Product_Codes.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No product code exists.");
                            return;
                        }

                        await OpenProductCodePopup(eProCode);
                    })
                });

                var deleteRowButton = new MyButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnProCodeDelButtonCommand),
                    Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : new Thickness(0)
                };
                // Binding to "." passes the row's own stock_adjustment_product_code object to
                // OnProCodeDelButtonCommand.
                deleteRowButton.SetBinding(Button.CommandParameterProperty, ".");

                // Column layout: the code entry takes the remaining width, and the scan, edit and
                // delete controls get 40 units each.
                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 10, Children = { { eProCode, 0, 0 }, { scanIcon, 1, 0 }, { txtEditIcon, 2, 0 }, { deleteRowButton, 3, 0 }, } };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40d });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40d });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40d });

                return new StackLayout { Padding = new Thickness(0, 15, 0, 0), Children = { grid } };
            });
            lvProCode.SetBinding(CollectionView.ItemsSourceProperty, "StockAdjustment.stock_adjustment_product_codes");
            // HeightRequest comes from ProductCodeListHeight, so CalculateProductCodeLvHeight must
            // run after every add or delete, or the list keeps its old height.
            lvProCode.SetBinding(VisualElement.HeightRequestProperty, "ProductCodeListHeight");

            var addProCodeBtn = new MyButton
            { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddProductCode, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 10, 0, 0) };
            addProCodeBtn.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                    return;
                IsTappedAddBtn = true;

                // The array returned by Add replaces the old one, and the height is recomputed
                // right after.
                StockAdjustment.stock_adjustment_product_codes = StockAdjustment.stock_adjustment_product_codes.Add(GetNewObjProductCode());
                CalculateProductCodeLvHeight();

                IsTappedAddBtn = false;
            };

            return new StackLayout { Padding = new Thickness(0, 10, 0, 0), Spacing = 0d, Children = { lbl_line_StkLayout, lvProCode, addProCodeBtn } };
        }
        /// <summary>
        /// Opens a full-screen popup with a live scanner and a cancel button. The first decoded
        /// value is written to the given Entry, whose Text binding carries it into the row's
        /// product_code, and then the popup closes.
        /// </summary>
        private async void InitializeProCodeScanner(Entry entry)
        {
            var zxing = new ZXing.Net.Mobile.Forms.ZXingScannerView
            {
                IsScanning = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // OnScanResult can fire several times for one code and not on the UI thread. The work
            // is moved to the main thread, and the IsScanning check-and-clear lets only the first
            // result set the text and pop the page.
            zxing.OnScanResult += (result) =>
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!zxing.IsScanning) return;
                    zxing.IsScanning = false;
                    entry.Text = result.Text;
                    await PopupNavigation.Instance.PopAsync();
                });

            var overlay = new ZXingDefaultOverlay();

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zxing,
                    overlay
                }
            };

            var btnCancel = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"] };
            btnCancel.Clicked += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };

            var stkBtnCancel = new StackLayout { Padding = new Thickness(10, 5, 10, 10), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Children = { btnCancel } };

            var pg = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = new StackLayout
                {
                    Children =
                        {
                            grid,
                            stkBtnCancel
                        },
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                }
            };
            await PopupNavigation.Instance.PushAsync(pg);
        }
        /// <summary>
        /// Shows the codes from Item_Product_Codes in a popup and writes the chosen one into the
        /// row's Entry. The guard flag is cleared by the page's Disappearing event, not at the end
        /// of this method, so a second tap is ignored until the popup is closed.
        /// </summary>
        private async System.Threading.Tasks.Task OpenProductCodePopup(Entry entry)
        {
            if (IsTappedSerialCodeIcon)
                return;
            IsTappedSerialCodeIcon = true;

            var lvSerialCodes = new CollectionView { SelectionMode = SelectionMode.Single };
            lvSerialCodes.ItemTemplate = new DataTemplate(() =>
            {
                var serialLbl = new Label();
                serialLbl.Style = (Style)Application.Current.Resources["TextStyle"];
                serialLbl.SetBinding(Label.TextProperty, ".");

                return new StackLayout { Padding = 10, Spacing = 0, Children = { serialLbl } };
            });
            lvSerialCodes.SetBinding(CollectionView.ItemsSourceProperty, new Binding("Item_Product_Codes", source: this));
            // Shares ProCodeExpireListHeight, which is 45 units per listed code.
            lvSerialCodes.SetBinding(VisualElement.HeightRequestProperty, new Binding("ProCodeExpireListHeight", source: this));
            lvSerialCodes.SelectionChanged += async (sd, er) =>
            {
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    return;

                var proCode = er.CurrentSelection.First() as string;

                if (proCode == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }

                entry.Text = proCode;
                await PopupNavigation.Instance.PopAsync();
            };

            var stkBody = new StackLayout { Padding = 10, Children = { lvSerialCodes } };

            var btnCancel = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            btnCancel.Clicked += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };

            var frm = new Frame { Content = new StackLayout { Children = { stkBody, btnCancel } }, BackgroundColor = Color.White, Margin = new Thickness(10), Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };

            var pg = new Rg.Plugins.Popup.Pages.PopupPage { Content = frm };
            pg.Disappearing += (sd, er) => { IsTappedSerialCodeIcon = false; };
            await PopupNavigation.Instance.PushAsync(pg);
        }
        /// <summary>
        /// Removes one row that matches the tapped row's stock_adjust_id and product_code, blank
        /// codes included. The remaining matches are put back through Add after the rows with other
        /// codes. For example, rows [A, blank, B, blank] with a blank row deleted keep A and B and
        /// then one blank.
        /// </summary>
        private void OnProCodeDelButtonCommand(object obj)
        {
            if (IsTappedProCodeRowDelete)
                return;
            IsTappedProCodeRowDelete = true;

            var deletedRow = obj as stock_adjustment_product_code;

            if (deletedRow == null)
            {
                IsTappedProCodeRowDelete = false;
                return;
            }
            // Matching is by value, not by reference, so identical rows, such as several blank
            // ones, count as one group and one of them is dropped.
            var duplicatedItems = StockAdjustment.stock_adjustment_product_codes.Where(pc => pc.stock_adjust_id == deletedRow.stock_adjust_id && pc.product_code == deletedRow.product_code).ToList();

            if (duplicatedItems.Count > 0)
            {
                duplicatedItems.RemoveAt(0);
                // Only rows with this stock_adjust_id and a different code are kept here; the
                // surviving duplicates are added back on the next line.
                StockAdjustment.stock_adjustment_product_codes = StockAdjustment.stock_adjustment_product_codes.Where(pc => pc.stock_adjust_id == deletedRow.stock_adjust_id && pc.product_code != deletedRow.product_code).ToArray();
                StockAdjustment.stock_adjustment_product_codes = StockAdjustment.stock_adjustment_product_codes.Add(duplicatedItems.ToArray());
            }
            CalculateProductCodeLvHeight();

            IsTappedProCodeRowDelete = false;
        }
        /// <summary>
        /// 65 units per row, e.g. 3 rows give 195; the CollectionView height is bound to this
        /// value.
        /// </summary>
        private void CalculateProductCodeLvHeight()
        {
            ProductCodeListHeight = 65 * StockAdjustment.stock_adjustment_product_codes.Length;
        }
        /// <summary>
        /// Loads every product code for the item in the warehouse into All_Item_Product_Codes.
        /// Without a server connection it returns without changing the list, and an exception is
        /// shown in an error dialog and swallowed, so the caller still goes on to size the list.
        /// </summary>
        private async System.Threading.Tasks.Task GetProductCodeData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                var result = await APIAccess.report.Get_Product_Code_By_Item_Warehouse(itemid, warehouseid);
                All_Item_Product_Codes = result != null ? result.ToList() : null;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Item_Product_Codes becomes the full list minus every code already in a row, including
        /// the tapping row's own code. For example, all codes [X, Y, Z] with rows [X, blank] give
        /// [Y, Z]; with no rows, the full list is used as it is.
        /// </summary>
        private void ResyncItemProductCodes()
        {
            var alreadySelected_product_codes = StockAdjustment.stock_adjustment_product_codes.Select(d => d.product_code);

            Item_Product_Codes = alreadySelected_product_codes.Any() ?
                                            All_Item_Product_Codes?.FindAll(d => !alreadySelected_product_codes.Contains(d)) :
                                            All_Item_Product_Codes;
        }
        #endregion

        #region Expire
        private stock_adjustment_expire GetNewObjExpireDate()
        {
            var expireLine = (StockAdjustment.stock_adjustment_expires != null && StockAdjustment.stock_adjustment_expires.Length > 0) ? StockAdjustment.stock_adjustment_expires.Max(p => p.expireline) + 1 : 1;

            // A new row defaults to today's date and a quantity of 1.
            return new stock_adjustment_expire { stock_adjust_id = StockAdjustment.stock_adjust_id, expire = DateTime.Today, qty = 1, expireline = expireLine };
        }
        /// <summary>
        /// Builds the expire section in the same layout as the product code section: a heading, a
        /// list of rows with a date picker, a quantity entry, a pick popup and a delete button, and
        /// an add button. The date and quantity controls are bound to the row's expire and qty.
        /// </summary>
        private StackLayout InitializeExpireView()
        {
            var proCodeLbl = new Label { Text = AppResources.ExpireDates, Style = (Style)Application.Current.Resources["TextStyle"] };
            var lineBox = new BoxView { Color = Color.Black, Style = (Style)Application.Current.Resources["LinkLine"] };
            var lbl_line_StkLayout = new StackLayout { Children = { proCodeLbl, lineBox }, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 10 };

            var lvExpire = new CollectionView { SelectionMode = SelectionMode.None, VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            lvExpire.ItemTemplate = new DataTemplate(() =>
            {
                var datePicker = new DatePicker { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Format = variables._default_date_format };
                datePicker.SetBinding(DatePicker.DateProperty, "expire");

                var qtyEntry = new NumericEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End };
                qtyEntry.SetBinding(NumericEntry.NumberValueProperty, "qty");

                var txtEditIcon = new Image { WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png", VerticalOptions = LayoutOptions.StartAndExpand };
                txtEditIcon.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // Unlike product codes, the expiry balances are not filtered against
                        // existing rows before the popup opens, so the same lot can be picked for
                        // several rows.
                        if (Item_Expire_Balances == null || Item_Expire_Balances.Count < 1)
                        {
                            await AlertDialog.ShowInformationDialog("No expiry date exists.");
                            return;
                        }
                        await OpenExpireDatePopup(datePicker, qtyEntry);
                    })
                });

                var deleteRowButton = new MyButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnExpireDelButtonCommand),
                    Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : new Thickness(0)
                };
                deleteRowButton.SetBinding(Button.CommandParameterProperty, ".");

                // The date and quantity columns split the free width equally; the edit and delete
                // controls get 40 units each.
                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 10, Children = { { datePicker, 0, 0 }, { qtyEntry, 1, 0 }, { txtEditIcon, 2, 0 }, { deleteRowButton, 3, 0 }, } };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40d });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40d });

                return new StackLayout
                {
                    Padding = new Thickness(0, 15, 0, 0),
                    Children = { grid }
                };
            });
            lvExpire.SetBinding(CollectionView.ItemsSourceProperty, "StockAdjustment.stock_adjustment_expires");
            lvExpire.SetBinding(VisualElement.HeightRequestProperty, "ExpireListHeight");

            var addExpireBtn = new MyButton
            { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddExpireDate, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 10, 0, 0) };
            addExpireBtn.Clicked += (sd, er) =>
            {
                if (IsTappedAddBtn)
                    return;
                IsTappedAddBtn = true;

                // Adds a row from GetNewObjExpireDate and then recomputes the list height bound to
                // ExpireListHeight.
                StockAdjustment.stock_adjustment_expires = StockAdjustment.stock_adjustment_expires.Add(GetNewObjExpireDate());
                CalculateExpireListHeight();

                IsTappedAddBtn = false;
            };

            return new StackLayout { Padding = new Thickness(0, 10, 0, 0), Spacing = 0d, Children = { lbl_line_StkLayout, lvExpire, addExpireBtn } };
        }
        /// <summary>
        /// Lists the item's expiry balances, each as its date and its balance in brackets. Choosing
        /// one sets the row's date and a suggested quantity, then closes the popup. As with the
        /// product code popup, the guard is released only when the page disappears.
        /// </summary>
        private async System.Threading.Tasks.Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            if (IsTappedExpireDateIcon)
                return;
            IsTappedExpireDateIcon = true;

            var lvExpireDates = new CollectionView { SelectionMode = SelectionMode.Single };
            lvExpireDates.ItemTemplate = new DataTemplate(() =>
            {
                var dateLbl = new Label();
                dateLbl.Style = (Style)Application.Current.Resources["TextStyle"];
                dateLbl.SetBinding(Label.TextProperty, "expire", stringFormat: Globals.Variables.DateFormat);

                var qtyLbl = new Label();
                qtyLbl.Style = (Style)Application.Current.Resources["TextStyle"];
                qtyLbl.SetBinding(Label.TextProperty, "balance", stringFormat: $" ( {Options.options.QtDecFormat} )");

                return new StackLayout { Padding = 10, Spacing = 0, Children = { dateLbl, qtyLbl }, Orientation = StackOrientation.Horizontal };
            });
            lvExpireDates.SetBinding(CollectionView.ItemsSourceProperty, new Binding("Item_Expire_Balances", source: this));
            lvExpireDates.SetBinding(VisualElement.HeightRequestProperty, new Binding("ProCodeExpireListHeight", source: this));
            lvExpireDates.SelectionChanged += async (sd, er) =>
            {
                if (er.CurrentSelection == null || er.CurrentSelection.Count < 1)
                    return;

                var item = er.CurrentSelection.First() as item_expire_balance;

                if (item == null)
                {
                    await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                    return;
                }

                decimal qty;
                // A balance of 1 or less is taken as the quantity directly, with no suggestion
                // computed from the other rows.
                if (item.balance > 1)
                {
                    // This suggests the quantity still unassigned of the absolute adjusted
                    // quantity (rows are positive for a negative adjustment too), with this row's
                    // current quantity excluded from the sum so it is not counted twice. It is then
                    // capped at the lot balance. For example, qty 10 or -10, rows summing to 7 with
                    // this row at 3, gives 10 - (7 - 3) = 6, and a balance of 4 then caps it at 4.
                    qty = Math.Abs(StockAdjustment.qty) - (StockAdjustment.stock_adjustment_expires.Sum(d => d.qty) - qtyEntry.NumberValue);
                    qty = qty <= item.balance ? qty : item.balance;
                }
                else
                    qty = item.balance;

                // The values go into the row's controls, not the row object, and each control's
                // binding carries them into the row.
                dpExpireDate.Date = Functions.CloneObj(item.expire);
                qtyEntry.NumberValue = Functions.CloneObj(qty);

                await PopupNavigation.Instance.PopAsync();
            };

            var stkBody = new StackLayout
            {
                Padding = 10,
                Children = { lvExpireDates }
            };

            var btnCancel = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            btnCancel.Clicked += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };

            var frm = new Frame { Content = new StackLayout { Children = { stkBody, btnCancel } }, BackgroundColor = Color.White, Margin = new Thickness(10), Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };

            var pg = new Rg.Plugins.Popup.Pages.PopupPage { Content = frm };
            pg.Disappearing += (sd, er) => { IsTappedExpireDateIcon = false; };
            await PopupNavigation.Instance.PushAsync(pg);
        }
        /// <summary>
        /// Loads the item's expiry balances for the warehouse and sizes the popup list at 45 units
        /// per balance, so 6 balances give 270. It returns silently without a server connection,
        /// and any exception ends in an error dialog.
        /// </summary>
        private async System.Threading.Tasks.Task GetExpireDateData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer())
                    return;

                var result = await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid);
                Item_Expire_Balances = result != null ? result.ToList() : null;

                ProCodeExpireListHeight = 45 * Item_Expire_Balances.Count;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Deletes by expireline, which GetNewObjExpireDate keeps unique, so only the tapped row
        /// goes. For example, lines [1, 2, 3] with 2 deleted leave [1, 3]. The height is recomputed
        /// afterwards.
        /// </summary>
        private void OnExpireDelButtonCommand(object obj)
        {
            if (IsTappedExpireRowDelete)
                return;
            IsTappedExpireRowDelete = true;

            var deletedRow = obj as stock_adjustment_expire;

            if (deletedRow == null)
            {
                IsTappedExpireRowDelete = false;
                return;
            }
            
            StockAdjustment.stock_adjustment_expires = StockAdjustment.stock_adjustment_expires.Where(pc => pc.stock_adjust_id == deletedRow.stock_adjust_id && pc.expireline != deletedRow.expireline).ToArray();
            CalculateExpireListHeight();

            IsTappedExpireRowDelete = false;
        }
        /// <summary>
        /// Returns true at once when no item is chosen or the item is not expiry-tracked. Otherwise
        /// the row quantities must add up to the absolute adjusted quantity; for example, qty -5
        /// passes with rows of 2 and 3 and fails with 2 and 2. Dates are not checked for repeats.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsExpireValid()
        {
            if (StockAdjustment.item == null || (StockAdjustment.item != null && !StockAdjustment.item.expire))
                return true;

            decimal num = Math.Abs(StockAdjustment.qty);
            if (StockAdjustment.stock_adjustment_expires == null || StockAdjustment.stock_adjustment_expires.Sum(d => d.qty) != num)
            {
                await AlertDialog.ShowWarningDialog("Please fill expire date for " + num + (num > 1 ? " quantities." : " quantity."));
                return false;
            }
            return true;
        }
        /// <summary>
        /// 65 units per expire row, mirroring CalculateProductCodeLvHeight; for example, 2 rows
        /// give 130.
        /// </summary>
        private void CalculateExpireListHeight()
        {
            ExpireListHeight = 65 * StockAdjustment.stock_adjustment_expires.Length;
        }
        #endregion
        #endregion

    }
}
