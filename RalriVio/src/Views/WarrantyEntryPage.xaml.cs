/*
 * Shows one warranty with its detail lines and lets the user print, preview, lock, unlock or
 * delete it. Shell passes the record ids as query values; OnAppearing loads the lookup data once
 * and then picks a source: the server record when ServerWarrantyId is set, else the local record
 * for WarrantyId, else a fresh warranty. Properties raise change notifications because the page is
 * its own BindingContext and the XAML binds to them. OnSizeAllocated rebuilds the grid for phone
 * or tablet, and the toolbar command routes each action through one busy guard. Print renders the
 * warranty to an image, prints the set number of copies and may upload the PDF.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("WarrantyId", "WarrantyId")]
    [QueryProperty("ServerWarrantyId", "ServerWarrantyId")]
    [QueryProperty("CustomerId", "CustomerId")]
    [QueryProperty("SalepersonId", "SalepersonId")]
    public partial class WarrantyEntryPage : ContentPage
    {
        public List<SalePerson> DataSalePersonList { get; set; }
        public List<Route> DataRouteList { get; set; }
        public List<ItemSync> DataItemList { get; set; }
        /// <summary>
        /// Keyed by warehouse id; GetServerData looks up each server detail line's warehouseid
        /// here.
        /// </summary>
        public Dictionary<Guid, Warehouse> Warehouse_Dict { get; set; }

        private string warrantyId;
        /// <summary>
        /// Shell passes query values URL-escaped, so the setter unescapes them. A null becomes an
        /// empty string, so after any assignment the getter never returns null, and the OnAppearing
        /// checks use IsNullOrWhiteSpace.
        /// </summary>
        public string WarrantyId
        {
            get => warrantyId;
            set
            {
                warrantyId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(WarrantyId));
            }
        }

        private string serverWarrantyId;
        public string ServerWarrantyId
        {
            get => serverWarrantyId;
            set
            {
                serverWarrantyId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(ServerWarrantyId));
            }
        }

        private string customerId;
        public string CustomerId
        {
            get => customerId;
            set
            {
                customerId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(CustomerId));
            }
        }

        private string salepersonId;
        public string SalepersonId
        {
            get => salepersonId;
            set
            {
                salepersonId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(SalepersonId));
            }
        }

        /// <summary>
        /// Plain bindable flags: each setter stores the value and raises the change for the XAML,
        /// with no equality check.
        /// </summary>
        private bool isShowSalePerson;
        public bool IsShowSalePerson
        {
            get => isShowSalePerson;
            set
            {
                isShowSalePerson = value;
                OnPropertyChanged(nameof(IsShowSalePerson));
            }
        }

        private bool isShowRoute;
        public bool IsShowRoute
        {
            get => isShowRoute;
            set
            {
                isShowRoute = value;
                OnPropertyChanged(nameof(IsShowRoute));
            }
        }

        private bool isShowDelete;
        public bool IsShowDelete
        {
            get => isShowDelete;
            set
            {
                isShowDelete = value;
                OnPropertyChanged(nameof(IsShowDelete));
            }
        }

        /// <summary>
        /// In the code shown, only isBusy (the InitializeCommand guard) and IsInitialized (which
        /// stops OnAppearing from loading again) are read.
        /// </summary>
        private bool isTappedItem;
        private bool IsTappedListRow;
        private bool IsTappedPreview;
        private bool IsOpenedSignaturePopup;
        private bool IsTappedDelete;
        private bool isBusy;
        private bool IsTappedAddBtn;
        private bool IsTappedSerialCodeIcon;
        private bool IsTappedProCodeRowDelete;
        private bool IsTappedExpireDateIcon;
        private bool IsTappedExpireRowDelete;
        private bool IsInitialized;

        /// <summary>
        /// addItemLayout is a single view that OnSizeAllocated places in slRight on phones or in
        /// slLeft on tablets. When CloseSwipeView is set, it is invoked after each relayout.
        /// </summary>
        private StackLayout addItemLayout;
        private DataTemplate dataTemplate;
        private Action CloseSwipeView;

        private Warranty warranty;
        /// <summary>
        /// IsShowRoute is computed only in this setter from the route held at assignment time.
        /// Later changes to route on the same object, such as the one in GetServerData, do not
        /// update it.
        /// </summary>
        public Warranty Warranty
        {
            get => warranty;
            set
            {
                warranty = value;
                IsShowRoute = Warranty.route != null;
                OnPropertyChanged(nameof(Warranty));
            }
        }

        private bool isShowSave;
        public bool IsShowSave
        {
            get => isShowSave;
            set
            {
                isShowSave = value;
                OnPropertyChanged(nameof(IsShowSave));
            }
        }

        private bool isShowLock;
        public bool IsShowLock
        {
            get => isShowLock;
            set
            {
                isShowLock = value;
                OnPropertyChanged(nameof(IsShowLock));
            }
        }

        private bool isShowUnLock;
        public bool IsShowUnLock
        {
            get => isShowUnLock;
            set
            {
                isShowUnLock = value;
                OnPropertyChanged(nameof(IsShowUnLock));
            }
        }

        private bool isshowPrint;
        public bool IsShowPrint
        {
            get => isshowPrint;
            set
            {
                isshowPrint = value;
                OnPropertyChanged(nameof(IsShowPrint));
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

        private Command secondaryToolbarCommand;
        public Command SecondaryToolbarCommand
        {
            get => secondaryToolbarCommand;
            set
            {
                secondaryToolbarCommand = value;
                OnPropertyChanged(nameof(SecondaryToolbarCommand));
            }
        }

        /// <summary>
        /// A range collection, so the loaders can clear it and then fill it with ReplaceRange in
        /// one step instead of adding rows one by one.
        /// </summary>
        public Helpers.ObservableRangeCollection<WarrantyDetail> WarrantyDetailList { get; set; }

        private Model.warranty_detail_product_code[] productCodes;
        /// <summary>
        /// The setter stores the array and recalculates the list height before it raises the
        /// change, so the binding sees both together.
        /// </summary>
        public Model.warranty_detail_product_code[] ProductCodes
        {
            get => productCodes;
            set
            {
                productCodes = value;
                CalculateProductCodeLvHeight();
                OnPropertyChanged(nameof(ProductCodes));
            }
        }

        private Model.warranty_detail_expire[] expires;
        public Model.warranty_detail_expire[] Expires
        {
            get => expires;
            set
            {
                expires = value;
                CalculateExpireListHeight();
                OnPropertyChanged(nameof(Expires));
            }
        }

        private List<Model.report.item_expire_balance> item_Expire_Balances;
        public List<Model.report.item_expire_balance> Item_Expire_Balances
        {
            get => item_Expire_Balances;
            set
            {
                item_Expire_Balances = value;
                OnPropertyChanged(nameof(Item_Expire_Balances));
            }
        }

        public List<string> All_Item_Product_Codes { get; set; }

        private List<string> item_Product_Codes;
        /// <summary>
        /// Each code gets a 45-unit row in the height. For example, 3 codes give
        /// ProCodeExpireListHeight 135, and the empty list set in the constructor gives 0.
        /// </summary>
        public List<string> Item_Product_Codes
        {
            get => item_Product_Codes;
            set
            {
                item_Product_Codes = value;
                ProCodeExpireListHeight = 45 * item_Product_Codes.Count;
                OnPropertyChanged(nameof(Item_Product_Codes));
            }
        }

        private double productCodeListHeight;
        public double ProductCodeListHeight
        {
            get => productCodeListHeight;
            set
            {
                productCodeListHeight = value;
                OnPropertyChanged(nameof(ProductCodeListHeight));
            }
        }

        private decimal proCodeExpireListHeight;
        public decimal ProCodeExpireListHeight
        {
            get => proCodeExpireListHeight;
            set
            {
                proCodeExpireListHeight = value;
                OnPropertyChanged(nameof(ProCodeExpireListHeight));
            }
        }

        private double expireListHeight;
        public double ExpireListHeight
        {
            get => expireListHeight;
            set
            {
                expireListHeight = value;
                OnPropertyChanged(nameof(ExpireListHeight));
            }
        }

        private decimal qty;
        /// <summary>
        /// Qty, IsReturned, ReturnDate and Remark raise a change only when the value actually
        /// differs.
        /// </summary>
        public decimal Qty
        {
            get => qty;
            set
            {
                if (qty != value)
                {
                    qty = value;
                    OnPropertyChanged(nameof(Qty));
                }
            }
        }

        private bool isReturned;
        public bool IsReturned
        {
            get => isReturned;
            set
            {
                if (isReturned != value)
                {
                    isReturned = value;
                    // Auto shows the return-details row when IsReturned is true, and height 0
                    // collapses it when false. isreturn_rowd is a field initializer, so it exists
                    // before any setter runs.
                    isreturn_rowd.Height = isReturned == true ? GridLength.Auto : (GridLength)0;

                    OnPropertyChanged(nameof(IsReturned));
                }
            }
        }

        private DateTime? returnDate;
        public DateTime? ReturnDate
        {
            get => returnDate;
            set
            {
                if (returnDate != value)
                {
                    returnDate = value;
                    OnPropertyChanged(nameof(ReturnDate));
                }
            }
        }

        private string remark;
        public string Remark
        {
            get => remark;
            set
            {
                if (remark != value)
                {
                    remark = value;
                    OnPropertyChanged(nameof(Remark));
                }
            }
        }

        private WarrantyDetail selectedDetail;
        public WarrantyDetail SelectedDetail
        {
            get => selectedDetail;
            set
            {
                selectedDetail = value;
                OnPropertyChanged(nameof(SelectedDetail));
            }
        }

        private Warehouse warehouse;
        public Warehouse Warehouse
        {
            get => warehouse;
            set
            {
                warehouse = value;
                OnPropertyChanged(nameof(Warehouse));
            }
        }


        /// <summary>
        /// cold is set to width 0 on phones and one star on tablets in OnSizeAllocated, which
        /// collapses or opens the second column.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        RowDefinition isreturn_rowd = new RowDefinition();
        /// <summary>
        /// The collections are created before the Initialize* helpers run and before BindingContext
        /// is set. Assigning Item_Product_Codes here runs its setter, which sets the height to 0.
        /// The Add permission for the warranty title decides IsShowSave. The date permission shows
        /// either the editable date or the read-only date, never both.
        /// </summary>
        public WarrantyEntryPage()
        {
            InitializeComponent();
            WarrantyDetailList = new Helpers.ObservableRangeCollection<WarrantyDetail>();
            DataItemList = new List<ItemSync>();
            DataSalePersonList = new List<SalePerson>();
            DataRouteList = new List<Route>();
            All_Item_Product_Codes = new List<string>();
            Item_Product_Codes = new List<string>();
            Item_Expire_Balances = new List<Model.report.item_expire_balance>();
            Warehouse_Dict = new Dictionary<Guid, Warehouse>();
            InitializeAddItemLayout();
            InitializeDetailHeader();
            InitializeDetailBody();
            Title = AppResources.WarrantyDetail;
            dpWarrantyDate.Format = Model.variables._default_date_format;
            IsShowSave = Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Add);
            bool getPermission = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            slEditableDate.IsVisible = getPermission;
            slReadOnlyDate.IsVisible = !getPermission;

            // The toolbar passes its action name as the command parameter, and InitializeCommand
            // dispatches on it.
            SecondaryToolbarCommand = new Command(
                async (parameter) =>
                {
                    await InitializeCommand(parameter);
                });
            // The back button removes this page type from the navigation stack through Functions,
            // instead of using the default back behaviour.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
            {
                Command = new Command(() => 
                {
                    Functions.RemovePageFromNavigationStack(typeof(WarrantyEntryPage));
                })
            });
            BindingContext = this;
        }
        /// <summary>
        /// OnAppearing runs each time the page is shown. IsInitialized is set only after a load
        /// finishes without an exception, so a failed load is tried again on the next appearance. A
        /// server id takes priority over a local id. Query salesperson and customer ids are applied
        /// only to local or new warranties, and Guid.Empty values are skipped.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (IsInitialized)
                return;
            try
            {
                await _loadDataList();
                if (!string.IsNullOrWhiteSpace(serverWarrantyId))
                {
                    await GetServerData();
                }
                else
                {
                    if (!String.IsNullOrWhiteSpace(WarrantyId))
                    {
                        await GetData();
                    }
                    else
                    {
                        Warranty = await GetNewObj();
                    }

                    if (!string.IsNullOrWhiteSpace(SalepersonId) && Guid.Parse(SalepersonId) != Guid.Empty)
                    {
                        Warranty.salepersonid = Guid.Parse(SalepersonId);
                        if (Warranty.salepersonid != null)
                            Warranty.sale_person = await ObjectDataManager.GetSalePerson(Warranty.salepersonid.Value);
                    }
                    if (!string.IsNullOrWhiteSpace(CustomerId) && Guid.Parse(CustomerId) != Guid.Empty)
                    {
                        Warranty.customerid = Guid.Parse(CustomerId);
                        if (Warranty.customerid != null)
                            Warranty.sale_customer = await ObjectDataManager.GetSaleCustomer(Warranty.customerid.Value);

                    }
                    // The detail section is shown only when the warranty has at least one line.
                    slDetailList.IsVisible = WarrantyDetailList.Count > 0;

                }
                IsInitialized = true;

            }

            catch (Exception ex)
            {
                // On an exception the error message is shown and IsInitialized stays false.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Runs on every size change. After a 50 ms delay it re-adds slLeft and slRight to
        /// UpperLayout. On a phone they stack in one column (rows 0 and 1) and the add-item layout
        /// goes to slRight row 3. On a tablet they sit side by side (columns 0 and 1) and it goes
        /// to slLeft row 2. The mobile and tablet label flags switch with the layout.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await Task.Delay(50);
            if (Variables.isPhone)
            {
                cold.Width = 0;
                slLeft.Padding = 0;
                slRight.Padding = new Thickness(0, 10, 0, 0);
                slCustomer.Padding = new Thickness(0, 5, 0, 0);
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
                slRight.Children.Add(addItemLayout, 0, 3);
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                cold.Width = new GridLength(1, GridUnitType.Star);
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);
                slCustomer.Padding = 0;
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
                slLeft.Children.Add(addItemLayout, 0, 2);
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
            if (CloseSwipeView != null)
                CloseSwipeView();
        }


        /// <summary>
        /// Builds an unsaved warranty with a new Guid, a reference id from the local Warranty data
        /// access, and the current date and time. It uses the default route only when that route's
        /// id is not Guid.Empty. The salesperson comes from the current user's default, and that
        /// salesperson's record is loaded only when the id is set.
        /// </summary>
        private async Task<Warranty> GetNewObj()
        {
            Warranty wty = new Warranty()
            {
                warrantyid = Guid.NewGuid(),
                warranty_ref_id = await DataAccess.Warranty.GetNewWarrantyId(),
                wdate = System.DateTime.Now,
                route = Variables.DefaultRoute != null && Variables.DefaultRoute.routeid != Guid.Empty ? Variables.DefaultRoute : null,
                salepersonid = Variables.CurrentUser.default_salepersonid
            };
            if (wty.salepersonid != null)
            {
                wty.sale_person = await ObjectDataManager.GetSalePerson(wty.salepersonid.Value);
            }
            return wty;
        }

        /// <summary>
        /// Copies the item's identity, price and attributes into a new line for the current
        /// Warranty, which must already be set. The line is marked dirty and starts as not
        /// returned, with no warehouse, the default currency and that currency's rate.
        /// </summary>
        private WarrantyDetail GetNewWarrantyDetailObj(ItemListVir item)
        {
            WarrantyDetail warrantyDetail = new WarrantyDetail()
            {
                warrantyid = Warranty.warrantyid,
                warrantydetailid = Guid.NewGuid(),
                itemid = item.itemid,
                item_name = item.item_name,
                item_price = item.price,
                item_code = item.item_code,
                barcode = item.barcode,
                color = item.color,
                size = item.size,
                qty = 1,
                item = item,
                remark = "",
                currid = Variables.DefaultCurrencyId
            };
            warrantyDetail.dirty = true;
            // Uses the detail's own qty of 1, so the line cost starts at the item price.
            warrantyDetail.linecost = item.price * warrantyDetail.qty;
            warrantyDetail.returned_cus = false;
            warrantyDetail.returned_cus_date = null;
            warrantyDetail.warehouseid = null;
            warrantyDetail.curr_rate = Functions.GetCurrencyRate(warrantyDetail.currid);
            return warrantyDetail;
        }

        /// <summary>
        /// Loads the local warranty and its lines by the parsed WarrantyId. The list is cleared
        /// first so lines from an earlier load do not remain, and it is refilled only when lines
        /// come back. Errors are shown in a dialog instead of being rethrown.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                Warranty = await DataAccess.Warranty.GetWithChildAsync(Guid.Parse(WarrantyId));
                WarrantyDetailList.Clear();
                var warrantyDetails = await DataAccess.WarrantyDetail.GetWithChildAsync(Warranty.warrantyid);
                if (warrantyDetails != null)
                    WarrantyDetailList.ReplaceRange(warrantyDetails);
                slDetailList.IsVisible = WarrantyDetailList.Count > 0;
                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }


        /// <summary>
        /// Returns without loading when the server connection check fails. Otherwise it fetches the
        /// header and its lines through the API and marks both as server data. For each line it
        /// attaches the warehouse from Warehouse_Dict and loads the item one line at a time. The
        /// customer, salesperson and route are fetched from the API rather than from local storage.
        /// </summary>
        private async Task GetServerData()
        {
            try
            {
                bool isConnect = await Functions.IsConnectedWithServerAndShowAlert();
                if (!isConnect)
                    return;
                var result = await APIAccess.warranty.GetAsync(Guid.Parse(serverWarrantyId));
                Warranty = result != null ? result.ToDerived<Model.warranty, Models.Warranty>() : null;
                Warranty.is_serverdata = true;
                WarrantyDetailList.Clear();
                var response = await APIAccess.warranty_detail.GetByWarrantyId(Guid.Parse(serverWarrantyId));
                var warrantyDetails = response?.ToDerived<Model.warranty_detail, Models.WarrantyDetail>();

                if (warrantyDetails != null)
                {
                    foreach (var item in warrantyDetails)
                    {
                        item.is_serverdata = true;
                        if (item.warehouseid != null)
                        {
                            // A line's warehouse is resolved from the dictionary filled by
                            // _loadDataList; an id not found there leaves the warehouse unset.
                            if (Warehouse_Dict.ContainsKey(item.warehouseid.Value))
                            {
                                item.warehouse = Warehouse_Dict[item.warehouseid.Value];
                            }
                        }
                        if (item.itemid != null)
                            item.item = await ObjectDataManager.GetItem(item.itemid.Value);
                    }
                    WarrantyDetailList.ReplaceRange(warrantyDetails);
                }
                if (Warranty.customerid != null)
                {
                    var r1 = await APIAccess.sale_customer.GetAsync(Warranty.customerid.Value);
                    Warranty.sale_customer = r1 != null ? r1.ToDerived<Model.sale_customer, SaleCustomerSync>() : null;
                }

                if (Warranty.salepersonid != null)
                {
                    var r2 = await APIAccess.sale_person.GetAsync(Warranty.salepersonid.Value);
                    Warranty.sale_person = r2 != null ? r2.ToDerived<Model.sale_person, SalePerson>() : null;
                }
                if (Warranty.routeid != null)
                {
                    var r3 = await APIAccess.route.GetAsync(Warranty.routeid);
                    Warranty.route = r3 != null ? r3.ToDerived<Model.route, Route>() : null;
                }

                slDetailList.IsVisible = WarrantyDetailList.Count > 0;
                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// isBusy ignores a second toolbar tap while an action is still running. The finally block
        /// clears it even when the action throws. An action name outside the five cases does
        /// nothing. A parameter that is not a string fails the cast, and that exception is shown in
        /// the error dialog.
        /// </summary>
        private async Task InitializeCommand(object parameter)
        {
            if (isBusy)
                return;
            isBusy = true;
            try
            {
                switch ((string)parameter)
                {
                    case "print":
                        await CheckSignOption();
                        break;

                    case "preview":
                        await InitComponentForPreview();
                        break;

                    case "lock":
                        await LockUnlockData(true);
                        break;

                    case "unlock":
                        await LockUnlockData(false);
                        break;

                    case "delete":
                        await Delete();
                        break;
                }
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

        /// <summary>
        /// The signature pad is used only when cloud storage is on and at least one of the two
        /// signature options is set. Otherwise the warranty is printed straight away.
        /// </summary>
        private async Task CheckSignOption()
        {
            if (Variables.IsCloudStorageUse && (Options.options.MsSps || Options.options.MsCs))
                await InitComponentForSignaturePad();
            else
                await Print();
        }

        /// <summary>
        /// Stops quietly when there is no warranty, when the printer option check fails, or when no
        /// image path is produced.
        /// </summary>
        private async Task Print()
        {
            if (Warranty == null)
                return;
            if (!await Functions.CheckPrinterOption())
                return;
            try
            {
                string imgPath = await Helpers.PdfHelper.InitPrintImageForWarranty(Warranty, WarrantyDetailList.ToList());
                if (string.IsNullOrWhiteSpace(imgPath))
                {
                    return;
                }
                bool printSuccess = false;

                // The print counts as a success if any copy prints. For example, copy_count 3 with
                // results false, true, false gives true. A copy_count of 0 skips the loop and
                // shows the not-printed toast.
                for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
                {
                    bool prnSuccess = await Functions.Print(imgPath);
                    printSuccess = prnSuccess || printSuccess;
                }
                if (!printSuccess)
                {
                    Functions.ShowToastForAndroidNotPrint(AppResources.NotPrintWarranty);
                    return;
                }
                // The PDF named after the warranty id is uploaded only in Cloud mode, with a live
                // connection and cloud storage on. The warranty is marked clean and as server data
                // only when the URL update returns a positive count.
                if (Options.options.ValnotecHM == "Cloud" && Functions.LookupConnection() && Variables.IsCloudStorageUse)
                {
                    string pdfFile = Warranty.warrantyid.ToString() + ".pdf";
                    var ms = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(pdfFile), pdfFile);
                    if (ms != null)
                    {
                        Warranty.url_w_pdf = await Functions.UploadToBlob(ms, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.Documents, "w", pdfFile);
                        if (!string.IsNullOrWhiteSpace(Warranty.url_w_pdf))
                        {
                            var urlpdfresult = await APIAccess.warranty.UpdateUrlPdf(Warranty);
                            if (urlpdfresult > 0)
                            {
                                Warranty.dirty = false;
                                Warranty.is_serverdata = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Print errors appear as a long toast, while the other handlers use the error
                // dialog.
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }
    }
}
