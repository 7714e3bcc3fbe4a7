/*
 * Loads one sale voucher, named by a URI-encoded query value, from the server and pairs each of
 * its lines with the item and two stock balances: one for the user's default warehouse and one
 * across the branch's warehouses. The result is shown in a list whose header and rows are built in
 * code. Column and row definitions shared by the header and every row are resized in
 * OnSizeAllocated to switch between phone and tablet layouts. Confirming the order either opens a
 * signature popup, whose sign action calls Save, or calls Save directly. Save posts the voucher,
 * then goes to the order list on success or reloads on a -2 result.
 */
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleOrderEntryPage : ContentPage
    {
        /// <summary>
        /// Bound to the RefreshView's command in InitializeBody, so a pull-to-refresh runs GetData
        /// again.
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        private CollectionView collectionView;

        /// <summary>
        /// Stops InitComponentForSignaturePad from pushing a second popup while one push is still
        /// being awaited. It is cleared once PushAsync has returned.
        /// </summary>
        private bool IsOpenedSignaturePopup = false;

        /// <summary>
        /// Re-entry guard for Yes_Clicked, so repeated taps during the confirmation dialog, popup
        /// push or save are ignored.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Makes OnAppearing load data only on the page's first appearance; later appearances keep
        /// what is already shown.
        /// </summary>
        private bool isInitialized;

        string voucherid;
        public string VoucherId
        {
            get => voucherid;
            set
            {
                // Query values can arrive URI-encoded, so the value is unescaped; for example
                // "a%2Db" becomes "a-b". A null becomes an empty string, which OnAppearing treats
                // as "nothing to load".
                voucherid = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(VoucherId));
            }
        }

        SaleVoucherSync salevoucher;
        /// <summary>
        /// Filled by GetData and then changed and posted by Save. Save returns at once when this is
        /// null. Yes_Clicked and InitComponentForSignaturePad read its voucherid without a null
        /// check, so they depend on a load having succeeded.
        /// </summary>
        public SaleVoucherSync SaleVoucher
        {
            get => salevoucher;
            set
            {
                salevoucher = value;
                OnPropertyChanged(nameof(SaleVoucher));
            }
        }

        Warehouse current_warehouse;
        /// <summary>
        /// The user's default warehouse. The header binds to Current_Warehouse.name, so that column
        /// title stays empty when the user has no default warehouse.
        /// </summary>
        public Warehouse Current_Warehouse
        {
            get => current_warehouse;
            set
            {
                current_warehouse = value;
                OnPropertyChanged(nameof(Current_Warehouse));
            }
        }

        List<SaleVoucherDetail> saleVoucherDetails;
        /// <summary>
        /// ItemsSource of the collection view. GetData replaces the whole list instead of adding to
        /// it, and this setter's change notification is what makes the view show the new lines.
        /// </summary>
        public List<SaleVoucherDetail> SaleVoucherDetails
        {
            get => saleVoucherDetails;
            set
            {
                saleVoucherDetails = value;
                OnPropertyChanged(nameof(SaleVoucherDetails));
            }
        }

        bool showYes;
        /// <summary>
        /// Set from one permission in the constructor and recomputed in GetData from the permission
        /// id for voucher type "s", so its value after a load can differ from its initial value.
        /// </summary>
        public bool ShowYes
        {
            get => showYes;
            set
            {
                showYes = value;
                OnPropertyChanged(nameof(ShowYes));
            }
        }

        bool isVisibleTabletLabel;
        /// <summary>
        /// Always set to the opposite of IsVisibleMobileLabel by OnSizeAllocated. Header and row
        /// labels bind to it by name.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        bool isBusyList;
        /// <summary>
        /// Serves both as GetData's re-entry guard and as the RefreshView's IsRefreshing (one-way).
        /// The spinner shows during a load, and a refresh started while a load is running does
        /// nothing.
        /// </summary>
        public bool IsBusyList
        {
            get => isBusyList;
            set
            {
                isBusyList = value;
                OnPropertyChanged(nameof(IsBusyList));
            }
        }

        /// <summary>
        /// These instances are shared, not copied. cold sits in header columns 0 and 4 and in every
        /// row's last column, multi_cold sits in header column 1, and rowd is every row's third
        /// row. Changing their sizes in OnSizeAllocated resizes all of these places at once.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();
        private ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// Third row of each item row, which holds the phone-only quantity label. The initial 35 is
        /// replaced at the first size allocation.
        /// </summary>
        private RowDefinition rowd = new RowDefinition { Height = 35 };

        /// <summary>
        /// Header and body bindings are created before BindingContext is set to this page, so they
        /// resolve once it is assigned. No data is loaded here, because VoucherId is only set by
        /// query navigation after construction.
        /// </summary>
        public SaleOrderEntryPage()
        {
            InitializeComponent();

            SaleVoucherDetails = new List<SaleVoucherDetail>();

            InitializeHeader();
            InitializeBody();

            ShowYes = Functions.IsAccessPermission("allowToUseOrderConfirmation", PermissionStatus.Add);

            LoadItemsCommand = new Command(async () => await GetData());

            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // isInitialized is set after the first load attempt finishes, even when VoucherId was
            // blank or the load failed, so no later appearance retries.
            if (isInitialized)
                return;

            if (!string.IsNullOrWhiteSpace(VoucherId))
                await GetData();

            isInitialized = true;
        }

        /// <summary>
        /// Runs on every size change, but the layout depends only on Variables.isPhone and not on
        /// the width. On a phone, header column 0 and the last column of header and rows collapse
        /// to zero and multi_cold takes a star share. The quantity row sizes to its content so the
        /// "OrderQty: n" label shows. A tablet gets the reverse.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (Variables.isPhone)
            {
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        private async Task GetData()
        {
            // A load already in progress makes this call return at once. Save's -2 path also
            // relies on this, so its reload can be skipped while a refresh is running.
            if (IsBusyList)
                return;

            IsBusyList = true;

            try
            {
                // The finally block still clears IsBusyList on this early return.
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                    return;

                // A VoucherId that is not a GUID makes Guid.Parse throw. That exception lands in
                // the catch below and its message is shown in an error dialog.
                var s = await APIAccess.sale_voucher.Get(Guid.Parse(VoucherId));
                SaleVoucher = s?.ToDerived<Model.sale_voucher, SaleVoucherSync>();
                SaleVoucher.is_serverdata = true;
                ShowYes = Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add);

                // Current_Warehouse is only assigned when the user has a default warehouse;
                // otherwise it keeps its previous value.
                if (Variables.CurrentUser.default_warehouseid != null)
                    Current_Warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);

                if (SaleVoucher.sale_vouchers_details != null && SaleVoucher.sale_vouchers_details.Any())
                {
                    // Lines without an itemid are left out of the balance query; the loop further
                    // down allows for a null item.
                    IEnumerable<Guid> ids = SaleVoucher.sale_vouchers_details.Where(d => d.itemid != null).Select(d => d.itemid.Value);
                    // Parameter for the branch-wide balance query. ids is a deferred LINQ query,
                    // so each API call that enumerates it evaluates it afresh.
                    var param = new Model.Query1DateIdsParameter
                    {
                        date = DateTime.Now,
                        ids = ids
                    };

                    // Balances for the default warehouse, up to 23:59:59 today. They are null when
                    // there is no default warehouse, which makes every line's is_sufficient_stock
                    // false below.
                    var qres = Variables.CurrentUser.default_warehouseid == null ? null : await APIAccess.item.GetItemsBalanceByWarehouseAsync(ids, Variables.CurrentUser.default_warehouseid.Value, new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59));

                    var current_warehouse_itembalances = qres?.ToDerived<Model.item_balance, ItemBalance>();

                    // qres is reused for the balance of each item across the user's branch. Its
                    // earlier value has already been converted above.
                    qres = await APIAccess.item.GetItemBalanceByBranchWarehouse(Variables.CurrentUser.branchid, param);

                    var all_warehouse_itembalances = qres?.ToDerived<Model.item_balance, ItemBalance>();

                    var details = new List<SaleVoucherDetail>();

                    // Each server line is copied into a new SaleVoucherDetail, and both balances
                    // are matched by itemid. Items are fetched one at a time, awaited inside the
                    // object initializer.
                    foreach (var detail in SaleVoucher.sale_vouchers_details)
                    {
                        var current_warehouse_stock = current_warehouse_itembalances?
                            .FirstOrDefault(b => b.itemid == detail.itemid);
                        var all_warehouse_stock = all_warehouse_itembalances?
                            .FirstOrDefault(b => b.itemid == detail.itemid);
                        var t = new SaleVoucherDetail
                        {
                            voucherid = detail.voucherid,
                            detailno = detail.detailno,
                            discount = detail.discount,
                            dis_plus = detail.dis_plus,
                            foc = detail.foc,
                            itemid = detail.itemid,
                            item = detail.itemid == null ? null : await ObjectDataManager.GetItem(detail.itemid.Value),
                            item_name = detail.item_name,
                            lineamount = detail.lineamount,
                            mmk_costperqty = detail.mmk_costperqty,
                            price = detail.price,
                            priceid = detail.priceid,
                            item_code = detail.item_code,
                            barcode = detail.barcode,
                            color = detail.color,
                            size = detail.size,
                            pro_calculated = detail.pro_calculated,
                            pro_type = detail.pro_type,
                            qty = detail.qty,
                            qtyx = detail.qtyx,
                            remark = detail.remark,
                            sale_vouchers_detail_expires = detail.sale_vouchers_detail_expires,
                            sale_vouchers_detail_product_codess = detail.sale_vouchers_detail_product_codess,
                            tax = detail.tax,
                            warehouseid = detail.warehouseid,
                            is_sufficient_stock = current_warehouse_stock?.stock_balance >= detail.qty
                        };

                        // Lines without an item keep no group name or stock values. For the
                        // others, a missing balance record shows as 0 instead of blank.
                        if (t.item != null)
                        {
                            t.item_group_name = t.item.item_group?.group_name ?? "";
                            t.item.current_warehouse_stock = current_warehouse_stock?.stock_balance ?? decimal.Zero ;
                            t.item.all_warehouse_stock = all_warehouse_stock?.stock_balance ?? decimal.Zero;
                        }

                        details.Add(t);
                    }

                    // Only assigned when the voucher has lines. A voucher with none leaves the
                    // earlier list, initially empty, on screen.
                    SaleVoucherDetails = details;
                }
            }
            catch (Exception ex)
            {
                // Any open popups are closed first, so that the error dialog appears on top of the
                // page.
                if(PopupNavigation.Instance.PopupStack.Count > 0)
                    await PopupNavigation.Instance.PopAllAsync(true);
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusyList = false;
            }
        }

        /// <summary>
        /// Both grids add up to four visible star columns. On a tablet, header widths
        /// star,0,star,star,star line up with row widths star,star,star,star. On a phone,
        /// 0,star,star,star,0 lines up with star,star,star,0.
        /// </summary>
        void InitializeHeader()
        {
            Label tablet_item_column_label = new Label
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            tablet_item_column_label.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

            Label mobile_item_column_label = new Label
            {
                Text = AppResources.OrderInformation,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            mobile_item_column_label.SetBinding(IsVisibleProperty, nameof(IsVisibleMobileLabel));

            Label current_warehouse_name_label = new Label
            {
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Center
            };
            current_warehouse_name_label.SetBinding(Label.TextProperty, "Current_Warehouse.name");

            Label all_warehouse_name_label = new Label
            {
                Text = AppResources.AllWarehouse,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Center
            };

            Label mobile_qty_column_label = new Label
            {
                Text = AppResources.OrderQty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Despite its name, this quantity header follows the tablet flag, matching the tablet
            // quantity column in each row.
            mobile_qty_column_label.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

            Grid headerGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10,10,10,5),
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    cold,
                    multi_cold,
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    cold
                }
            };

            headerGrid.Children.Add(tablet_item_column_label, 0, 0);
            headerGrid.Children.Add(mobile_item_column_label, 1, 0);
            headerGrid.Children.Add(current_warehouse_name_label, 2, 0);
            headerGrid.Children.Add(all_warehouse_name_label, 3, 0);
            headerGrid.Children.Add(mobile_qty_column_label, 4, 0); 

            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        headerGrid
                    }
                }
            };

            headerLayout.Children.Add(frame);
        }

        /// <summary>
        /// Each row shows the item name and its group in column 0, the default-warehouse stock and
        /// the branch-wide stock, and the quantity. The quantity appears either in its own column
        /// (tablet) or under the name (phone).
        /// </summary>
        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,

                ItemTemplate = new DataTemplate(() =>
                {
                    var item_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    item_label.SetBinding(Label.TextProperty, "itemname");
                    // Every text colour in the row comes from is_sufficient_stock through
                    // SyncColorConverter, with red as the fallback colour. A single line is
                    // therefore coloured uniformly.
                    item_label.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter {}, Color.Red));

                    var item_group = new HideEmptyLabel
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };
                    item_group.SetBinding(Label.TextProperty, "item_group_name");
                    item_group.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter {}, Color.Red));

                    var current_warehouse = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    // Stock values use the quantity format from Options, the same one used for
                    // qty.
                    current_warehouse.SetBinding(Label.TextProperty, "item.current_warehouse_stock",
                        stringFormat: Options.options.QtDecFormat);
                    current_warehouse.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter { }, Color.Red));

                    var all_warehouse = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    all_warehouse.SetBinding(Label.TextProperty, "item.all_warehouse_stock", 
                        stringFormat: Options.options.QtDecFormat);
                    all_warehouse.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter { }, Color.Red));

                    var tablet_qty_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    tablet_qty_label.SetBinding(Label.TextProperty, "qty", 
                        stringFormat: Options.options.QtDecFormat);
                    tablet_qty_label.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter { }, Color.Red));
                    tablet_qty_label.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));

                    var mobile_qty_label = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // Prefixes the OrderQty resource text to the same quantity format, so the
                    // value carries its own caption where the phone layout hides the quantity
                    // column.
                    mobile_qty_label.SetBinding(Label.TextProperty, "qty", 
                        stringFormat: $"{AppResources.OrderQty}: {Options.options.QtDecFormat}");
                    mobile_qty_label.SetBinding(Label.TextColorProperty, new Binding("is_sufficient_stock", BindingMode.TwoWay,
                        new SyncColorConverter { }, Color.Red));
                    mobile_qty_label.SetBinding(IsVisibleProperty, nameof(IsVisibleMobileLabel));

                    var row_grid = new Grid
                    {
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            rowd
                        },
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold
                        }
                    };

                    // Row 0 holds the name and the three numbers. Column 0's lower rows hold the
                    // group name and the phone-only quantity.
                    row_grid.Children.Add(item_label, 0, 0);
                    row_grid.Children.Add(item_group, 0, 1);
                    row_grid.Children.Add(mobile_qty_label, 0, 2);
                    row_grid.Children.Add(current_warehouse, 1, 0);
                    row_grid.Children.Add(all_warehouse, 2, 0);
                    row_grid.Children.Add(tablet_qty_label, 3, 0);

                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            row_grid,
                            new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] }
                        }
                    };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "SaleVoucherDetails");

            var refreshView = new RefreshView
            {
                Content = collectionView
            };

            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // One-way, so the page alone decides when the refresh spinner stops, through
            // IsBusyList.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusyList", BindingMode.OneWay);

            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Shows a popup with one signature entry stored as sc_{voucherid}.png. That is the same
        /// file name Save looks for when uploading to cloud storage.
        /// </summary>
        private async Task InitComponentForSignaturePad(bool showSalePersonSign = true)
        {
            if (IsOpenedSignaturePopup)
                return;

            IsOpenedSignaturePopup = true;

            List<Signature> lstModelSign = new List<Signature>();
            Signature salepersonsign = new Signature
            {
                filename = $"sc_{SaleVoucher.voucherid.ToString()}.png",
                title = AppResources.StockCheckerSign,
                IsOnlyShowSignImage = true
            };
            lstModelSign.Add(salepersonsign);


            var page = new PopupSignaturePad(lstModelSign);

            // The popup's SignAction triggers Save; the handler is attached when the popup
            // appears.
            page.Appearing += (sd, er) =>
            {
                page.SignAction += async () => await Save();
            };

            page.Disappearing += (sd, er) =>
            {
                page.SignAction -= () => { };
            };

            await PopupNavigation.Instance.PushAsync(page, false);
            // Cleared as soon as the push completes, so a later call can open the popup again.
            IsOpenedSignaturePopup = false;
        }

        private async Task Save()
        {
            if (SaleVoucher == null) return;

            if (!await Functions.IsValidSystemDateTimeAndShowAlert())
                return;

            // scheck, userid and dirty are set before posting, so the server receives them. They
            // stay set on the in-memory voucher even if the post fails.
            SaleVoucher.scheck = 1;
            SaleVoucher.userid = Variables.CurrentUser.userid;
            if (!SaleVoucher.dirty)
                SaleVoucher.dirty = true;

            try
            {
                // Waits on the app-wide Variables.semaphore around the upload and post, and
                // releases it in finally even when they throw.
                await Variables.semaphore.WaitAsync();

                int result;

                // Uploads only with cloud storage on and a local sc_ signature file present. The
                // uploaded name is {voucherid}_cs.png, and the returned URL is stored on the
                // voucher before it is posted.
                if (Variables.IsCloudStorageUse)
                {
                    string imgName = $"sc_{SaleVoucher.voucherid.ToString()}.png";

                    var img = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(imgName), imgName);

                    if (img != null)
                    {
                        string sign_url = await Functions.UploadToBlob(img, Variables.AppId,
                                                    AzureBlobHelper.BlobStorage.MediaType.image, "i",
                                                    $"{SaleVoucher.voucherid.ToString()}_cs.png");

                        SaleVoucher.url_cs_sign = sign_url;

                    }
                }

                // A positive result counts as saved, -2 triggers a reload of the voucher, and any
                // other value shows the failure toast.
                result = await APIAccess.sale_voucher.SaveFromDesktop(SaleVoucher);

                if (result > 0)
                {
                    SaleVoucher.dirty = false;

                    // A dirty timestamp, when one is returned for this voucher, is copied onto it
                    // after the successful save.
                    var dirtyAt = APIAccess.sale_voucher.GetDirtyAt(SaleVoucher.voucherid);
                    if (dirtyAt != null)
                        SaleVoucher.dirtyat = dirtyAt.Value;

                    // Set after a successful save; the flag's name refers to the order
                    // confirmation list.
                    ShouldRefresh.IsShouldRefreshOrderConfirmation = true;

                    DependencyService.Get<IToast>().LongAlert($"{AppResources.SaveSuccess}");

                    await Shell.Current.GoToAsync("//SaleOrderListPage");
                }
                else if(result == -2)
                {
                    // The user is told the invoice is out of date, then GetData reloads it behind
                    // a loading indicator while the semaphore is still held.
                    await AlertDialog.ShowInformationDialog("Current invoice data is not updated.", AppResources.UpdateInvoice);

                    await AlertDialog.ShowLoading("Updating...");
                    await GetData();
                    await AlertDialog.HideLoading();
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert($"{AppResources.SaveUnsuccess}");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert($"{ex.Message.ToString()}");
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }

        /// <summary>
        /// After the user confirms, this checks for a local image named {voucherid}.png, which is
        /// not the sc_ file the popup and Save use. The popup is shown only when that image is
        /// missing and all three options below hold; otherwise Save runs directly.
        /// </summary>
        private async void Yes_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;

            isBusy = true;

            try
            {
                var response = await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmOrder);

                if (!response)
                    return;

                string imgName = $"{SaleVoucher.voucherid.ToString()}.png";

                var img = Functions.GetFileFromLocal(
                    Functions.GetFolderNameByFileExtension(imgName), 
                    imgName);

                // Requires the MsSps option, cloud storage use, and ValnotecHM equal to "Cloud".
                var showSigChk = Options.options.MsSps && Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud";

                if (img == null && showSigChk)
                    await InitComponentForSignaturePad();
                else
                    await Save();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }
    }
}
