/*
 * Runs the page for creating or editing one purchase request and its detail rows. OnAppearing
 * loads item and user lists once, then either builds a new request or loads an existing one by
 * PrId, first from the local store and otherwise from the server API. OnSizeAllocated lays out the
 * same controls as a phone stack or a tablet two-column form by resizing shared row and column
 * definitions. Save and SaveData try the server first and fall back to the local store. A shared
 * semaphore serialises the local write.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static RalriVio.Models.Item;
using PurchaseRequestDA = RalriVio.DataAccess.PurchaseRequest;
using PurchaseRequestDetailDA = RalriVio.DataAccess.PurchaseRequestDetail;
using UserDA = RalriVio.DataAccess.User;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(PrId), nameof(PrId))]
    public partial class PurchaseRequestEntryPage : ContentPage
    {
        #region Properties

        /// <summary>
        /// Item and user lookups loaded by GetRequiredData each time the page first appears; items
        /// are kept sorted by name.
        /// </summary>
        public List<ItemSync> DataItemList { get; set; }
        public List<UserSync> DataUserList { get; set; }

        /// <summary>
        /// Called at the end of every size change to close an open swipe row, if a callback has
        /// been set.
        /// </summary>
        private Action CloseSwipeView;
        private bool isTappedItem = false;
        private bool isTappedListRow = false;
        private bool isBusy = false;
        /// <summary>
        /// Set once OnAppearing finishes, so returning to the page does not reload and overwrite
        /// unsaved edits.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Add-item controls; OnSizeAllocated puts them under slRight on phones and under slLeft on
        /// tablets.
        /// </summary>
        StackLayout addItemLayout;

        string prId;
        public string PrId
        {
            get => prId;
            set
            {
                // Shell query values may arrive URL-encoded, so the value is unescaped. Null
                // becomes empty, which OnAppearing treats as "create a new request".
                prId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(PrId));
            }
        }

        PurchaseRequest purchaseRequest;
        public PurchaseRequest PurchaseRequest
        {
            get => purchaseRequest;
            set
            {
                purchaseRequest = value;
                OnPropertyChanged(nameof(PurchaseRequest));
            }
        }

        /// <summary>
        /// Approval state as loaded. Save compares it with the current value so the approval date
        /// and approver are stamped only when the request changes from unapproved to approved.
        /// </summary>
        bool previousApprove;
        public bool PreviousApprove
        {
            get => previousApprove;
            set
            {
                previousApprove = value;
                OnPropertyChanged(nameof(PreviousApprove));
            }
        }

        bool isShowDelete;
        public bool IsShowDelete
        {
            get => isShowDelete;
            set
            {
                isShowDelete = value;
                OnPropertyChanged(nameof(IsShowDelete));
            }
        }

        bool isShowSave;
        public bool IsShowSave
        {
            get => isShowSave;
            set
            {
                isShowSave = value;
                OnPropertyChanged(nameof(IsShowSave));
            }
        }

        bool isShowLock;
        public bool IsShowLock
        {
            get => isShowLock;
            set
            {
                isShowLock = value;
                OnPropertyChanged(nameof(IsShowLock));
            }
        }

        bool isShowUnLock;
        public bool IsShowUnLock
        {
            get => isShowUnLock;
            set
            {
                isShowUnLock = value;
                OnPropertyChanged(nameof(IsShowUnLock));
            }
        }

        bool isshowPrint;
        public bool IsShowPrint
        {
            get { return isshowPrint; }
            set { isshowPrint = value; OnPropertyChanged(nameof(IsShowPrint)); }
        }

        bool isVisibleTabletLabel;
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

        public ObservableRangeCollection<PurchaseRequestDetail> PurchaseRequestDetailList { get; set; }

        DateTime expectedDate;
        public DateTime ExpectedDate
        {
            get => expectedDate; set
            {
                // Raises PropertyChanged only on a real change, so bindings writing back the same
                // value cause no extra notifications. Qty and Remark below follow the same rule.
                if (expectedDate != value)
                {
                    expectedDate = value;
                    OnPropertyChanged(nameof(ExpectedDate));
                }
            }
        }

        decimal qty;
        public decimal Qty
        {
            get => qty; set
            {
                if (qty != value)
                {
                    qty = value;
                    OnPropertyChanged(nameof(Qty));
                }
            }
        }

        string remark;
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

        private PurchaseRequestDetail selectedDetail;
        public PurchaseRequestDetail SelectedDetail {
            get
            {
                return selectedDetail;
            }
            set
            {
                selectedDetail = value;
                OnPropertyChanged(nameof(SelectedDetail));
            }
        }

        #endregion Properties

        #region RowColDefinition

        /// <summary>
        /// Kept as fields so OnSizeAllocated can resize rows and columns in place. Setting a width
        /// or height to 0 hides that cell for the current device type.
        /// </summary>
        private RowDefinition rowd = new RowDefinition() { Height = 35 };
        private RowDefinition plane_rowd = new RowDefinition() { Height = GridLength.Star };

        private ColumnDefinition itemunit_cold = new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) };
        private ColumnDefinition group_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition barcode_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition expdate_remark_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        private ColumnDefinition multi_cold = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        /// <summary>
        /// No width is given here; OnSizeAllocated gives this column and qty_cold their widths on
        /// tablets and sets both to 0 on phones.
        /// </summary>
        private ColumnDefinition cold = new ColumnDefinition();
        private ColumnDefinition qty_cold = new ColumnDefinition();

        #endregion RowColDefinition

        #region Construction

        public PurchaseRequestEntryPage()
        {
            InitializeComponent();

            // Collections are created before the Initialize calls and before BindingContext is
            // set, so later steps and bindings never see null lists.
            PurchaseRequestDetailList = new ObservableRangeCollection<PurchaseRequestDetail>();

            DataItemList = new List<ItemSync>();
            DataUserList = new List<UserSync>();

            InitializeAddItemLayout();
            InitializeDetailHeader();
            InitializeDetailBody();

            dpPrDate.Format = Model.variables._default_date_format;

            Title = AppResources.PurchaseRequisitionDetail;

            // Save is shown only to users allowed to add purchase requisitions. LockUnlockData can
            // change this later.
            IsShowSave = Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.Add);

            // Users with this permission get an editable date picker; the others see the read-only
            // date panel instead.
            var isAllowToChangeDate = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            slEditableDate.IsVisible = isAllowToChangeDate;
            slReadOnlyDate.IsVisible = !isAllowToChangeDate;

            // The page is its own binding source, so XAML binds directly to the properties above.
            BindingContext = this;
        }

        #endregion Construction

        #region Events

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs on every return to the page; this guard limits loading to the first
            // time.
            if (isInitialized) return;
                
            // Lookups are loaded first, so item and user data exist before the request and its
            // details are built.
            await GetRequiredData();

            if (string.IsNullOrWhiteSpace(PrId))
            {
                PurchaseRequest = await GetNewObj();
            }
            else
            {
                await GetData();
            }

            // Hides the detail list panel when there are no rows: always for a new request, or for
            // a loaded request without details.
            slDetailList.IsVisible = PurchaseRequestDetailList.Count > 0;
            isInitialized = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phone layout: rows get automatic height, tablet-only columns shrink to 0, and the
            // combined columns take the space. slLeft and slRight are stacked in rows 0 and 1 of
            // one column.
            if (Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;

                plane_rowd.Height = 0;

                cold.Width = qty_cold.Width = itemunit_cold.Width = 0;

                barcode_cold.Width = group_cold.Width = remark_cold.Width = 0;

                multi_cold.Width = new GridLength(1.5, GridUnitType.Star);
                expdate_remark_cold.Width = new GridLength(1, GridUnitType.Star);

                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
                slRight.Children.Add(addItemLayout, 0, 2);

                slRight.Padding = new Thickness(0, 10, 0, 0);
                slLeft.Padding = 0;

                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: the combined mobile columns and row are hidden, the separate
                // columns are shown, quantity gets a fixed width of 70, and slLeft and slRight sit
                // side by side in columns 0 and 1.
                rowd.Height = 0;

                plane_rowd.Height = new GridLength(1, GridUnitType.Star);

                barcode_cold.Width = group_cold.Width = remark_cold.Width = new GridLength(1, GridUnitType.Star);

                multi_cold.Width = expdate_remark_cold.Width = 0;

                itemunit_cold.Width = new GridLength(1.5, GridUnitType.Star);
                cold.Width = new GridLength(1, GridUnitType.Star);
                qty_cold.Width = 70;

                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
                slLeft.Children.Add(addItemLayout, 0, 4);

                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);

                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }

            CloseSwipeView?.Invoke();
        }

        #endregion Events

        #region GetObj

        private async Task<PurchaseRequest> GetNewObj()
        {
            // Used only to build the display name. If the user is not found, both parts are null
            // and the name becomes ",".
            var request_by = await ObjectDataManager.GetUser(Variables.CurrentUser.userid);

            return new PurchaseRequest()
            {
                prid = Guid.NewGuid(),
                prdate = DateTime.Now,
                refid = await PurchaseRequestDA.GetNewPurchaseRequestId(),
                appr_by = "",
                appr_date = null,
                branchid = Variables.CurrentUser.branchid,
                requ_by = Variables.CurrentUser.userid,
                requestby_name = request_by?.userid + "," + request_by?.username,
                remark = "",
                is_serverdata = false,
            };
        }

        PurchaseRequestDetail GetNewPurchaseRequestDetailObj(ItemListVir item)
        {
            return new PurchaseRequestDetail
            {
                prdetailid = Guid.NewGuid(),
                prid = PurchaseRequest.prid,
                prdid = Guid.NewGuid(),
                detailno = PurchaseRequestDetailList.Count > 0 ? PurchaseRequestDetailList.Max(v => v.detailno) + 1 : 1,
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
                expecteddate = DateTime.Today
            };
        }

        #endregion GetObj

        #region Methods

        private async Task GetData()
        {
            try
            {
                // Guid.Parse throws on a malformed PrId; the catch below shows that error in a
                // dialog.
                PurchaseRequest = await PurchaseRequestDA.GetWithChildAsync(Guid.Parse(PrId));

                PurchaseRequestDetailList.Clear();

                // Not in the local store, so the request is fetched from the server API and
                // converted to the local model. Each detail's item, group and subgroup are then
                // resolved so the rows can show them.
                if (PurchaseRequest == null)
                {
                    var newPurchaseRequest = await APIAccess.purchase_request.Get(Guid.Parse(PrId));

                    PurchaseRequest = newPurchaseRequest != null ? newPurchaseRequest.ToDerived<Model.purchase_request, PurchaseRequest>() : null;

                    if (PurchaseRequest != null)
                    {
                        var request_by = !string.IsNullOrWhiteSpace(PurchaseRequest.requ_by) ? await ObjectDataManager.GetUser(PurchaseRequest.requ_by) : null;
                        PurchaseRequest.requestby_name = request_by?.userid + "," + request_by?.username;
                        // Marks the request as server-held, so Save requires a server connection
                        // before it continues.
                        PurchaseRequest.is_serverdata = true;

                        if (PurchaseRequest.approved)
                        {
                            PurchaseRequest.appr_user_by = !string.IsNullOrWhiteSpace(PurchaseRequest.appr_by) ? await ObjectDataManager.GetUser(PurchaseRequest.appr_by) : null;
                        }

                        // Built one row at a time and applied with a single ReplaceRange, so the
                        // collection changes once instead of once per row.
                        var detailList = new PurchaseRequestDetail[] { };

                        foreach (var detail in PurchaseRequest.detail)
                        {
                            var purchase_request_detail = new Models.PurchaseRequestDetail();
                            Model.functions.CopyObject(detail, purchase_request_detail);

                            if (purchase_request_detail.itemid.HasValue)
                            {
                                purchase_request_detail.item = await ObjectDataManager.GetItem(purchase_request_detail.itemid.Value);

                                if (purchase_request_detail.item != null)
                                {
                                    if (purchase_request_detail.item.groupid.HasValue)
                                    {
                                        purchase_request_detail.item.item_group = await ObjectDataManager.GetItemGroup(purchase_request_detail.item.groupid.Value);
                                    }

                                    if (purchase_request_detail.item.subgroupid.HasValue)
                                    {
                                        purchase_request_detail.item.item_subgroup = await ObjectDataManager.GetItemSubGroup(purchase_request_detail.item.subgroupid.Value);
                                    }
                                }
                            }

                            detailList = detailList.Add(new PurchaseRequestDetail[] { purchase_request_detail });
                        }

                        PurchaseRequestDetailList.ReplaceRange(detailList);
                    }
                }
                else
                {
                    // Locally stored request: its detail rows come from the local detail store
                    // with their child data. A null result leaves the already-cleared list empty.
                    var purchaseRequestDetailList = await PurchaseRequestDetailDA.GetWithChildAsync(PurchaseRequest.prid);

                    if (purchaseRequestDetailList != null)
                    {
                        PurchaseRequestDetailList.ReplaceRange(purchaseRequestDetailList);
                    }
                }

                // Records the approval state as loaded, for comparison in Save. The approve
                // control is shown only while unapproved, and the approver panel only once
                // approved.
                PreviousApprove = Functions.CloneObj(PurchaseRequest.approved);
                slApprove.IsVisible = !PurchaseRequest.approved;
                slApproveBy.IsVisible = PurchaseRequest.approved;
                // With no approver loaded this shows ",", because null parts join as empty
                // strings.
                eApproveBy.Text = PurchaseRequest.appr_user_by?.userid + "," + PurchaseRequest.appr_user_by?.username;

                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private async Task GetRequiredData()
        {
            DataItemList.Clear();
            List<ItemSync> items = await DataManager.GetItems();
            DataItemList.AddRange(items.OrderBy(d => d.item_name));

            DataUserList.Clear();
            List<UserSync> users = await UserDA.GetAsync();
            DataUserList.AddRange(users);
        }

        void OnDelButtonCommand(object parameter)
        {
            // Command parameters of any other type are ignored.
            if (!(parameter is PurchaseRequestDetail deletedRow)) return;

            // Rows are matched by request id and line number, not by reference. If no row matches,
            // nothing is removed, but visibility is still refreshed.
            var deletedIndex = PurchaseRequestDetailList.FindIndex(w => w.prid == deletedRow.prid && w.detailno == deletedRow.detailno);

            if (deletedIndex >= 0)
            {
                PurchaseRequestDetailList.RemoveAt(deletedIndex);
            }

            slDetailList.IsVisible = PurchaseRequestDetailList.Count > 0;
        }

        public async Task Save()
        {
            if (PurchaseRequest == null) return;

            // A server-held request cannot be saved offline; the helper shows its own alert when
            // the connection check fails.
            if (PurchaseRequest.is_serverdata && !await Functions.IsConnectedWithServerAndShowAlert()) return;

            PurchaseRequest.userid = Variables.CurrentUser?.userid;
            PurchaseRequest.branchid = Variables.CurrentUser.branchid;

            // Marks the request as changed. SaveData clears the flag only after a successful
            // server save.
            if (!PurchaseRequest.dirty)
            {
                PurchaseRequest.dirty = true;
            }

            if (PurchaseRequest.approved && !PreviousApprove)
            {
                PurchaseRequest.appr_date = DateTime.Now;
                PurchaseRequest.appr_by = PurchaseRequest.appr_user_by != null ? PurchaseRequest.appr_user_by.userid : "";
            }

            // The header carries the current rows, so one server save sends the request and its
            // details together.
            PurchaseRequest.detail = PurchaseRequestDetailList.ToArray();

            // Held across the local existence check and the write. It is released on the success
            // path and in each catch, so an exception does not leave it held.
            await Variables.semaphore.WaitAsync();

            // Already stored locally: a successful server save removes the local copy because the
            // server now holds it. Otherwise the local copy is updated.
            if (await PurchaseRequestDA.GetAsync(PurchaseRequest.prid) != null)
            {
                try
                {
                    if (!await SaveData())
                        await PurchaseRequestDA.UpdateAsync(PurchaseRequest);
                    else
                        await PurchaseRequestDA.DeleteAsync(PurchaseRequest.prid);

                    ShouldRefresh.IsShouldRefreshPurchaseRequest = true;
                    UpdateLockUnlockDelete();
                    Variables.semaphore.Release();
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                    Variables.semaphore.Release();
                }
            }
            else
            {
                try
                {
                    // Not stored locally: a local insert happens only when the server save did not
                    // succeed, so a successful online save leaves nothing local.
                    if (!await SaveData())
                        await PurchaseRequestDA.InsertAsync(PurchaseRequest);

                    UpdateLockUnlockDelete();
                    ShouldRefresh.IsShouldRefreshPurchaseRequest = true;
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                    Variables.semaphore.Release();
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                    Variables.semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Returns true only when the server was reachable, the device clock passed the server time
        /// check, and the API reported a positive save result. In every false case the caller keeps
        /// the header locally instead.
        /// </summary>
        private async Task<bool> SaveData()
        {
            var serverDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
            if (serverDateTime != null)
            {
                // When the clock check fails, this returns without writing the detail rows
                // locally, unlike the other false paths.
                if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverDateTime.Value)) return false;

                if (!PurchaseRequest.is_serverdata)
                {
                    // A request created on the device gets a reference id generated from a counter
                    // prefix before its first server save. Ids of server-held requests are left
                    // unchanged.
                    PurchaseRequest.refid = APIAccess.Shared.Helper.GenerateNewStringId("PQ" + Variables.CounterId, "purchase_request", "refid");
                }

                if (await APIAccess.purchase_request.Save(PurchaseRequest) > 0)
                {
                    PurchaseRequest.dirty = false;
                    PurchaseRequest.is_serverdata = true;
                }
                else
                {
                    // Server save failed: each detail row is upserted locally by its detail id, so
                    // rows already stored are updated and new ones inserted.
                    if (PurchaseRequestDetailList.Count > 0)
                    {
                        foreach (var detail in PurchaseRequestDetailList)
                        {
                            if (await PurchaseRequestDetailDA.GetDetailAsync(detail.prdetailid) != null)
                                await PurchaseRequestDetailDA.UpdateAsync(detail);
                            else
                                await PurchaseRequestDetailDA.InsertAsync(detail);
                        }
                    }

                    return false;
                }
            }
            else
            {
                // Server unreachable: the same local upsert of detail rows as above, so offline
                // edits are kept until a later online save.
                if (PurchaseRequestDetailList.Count > 0)
                {
                    foreach (var detail in PurchaseRequestDetailList)
                    {
                        if (await PurchaseRequestDetailDA.GetDetailAsync(detail.prdetailid) != null)
                            await PurchaseRequestDetailDA.UpdateAsync(detail);
                        else
                            await PurchaseRequestDetailDA.InsertAsync(detail);
                    }
                }

                return false;
            }

            return true;
        }

        private async Task LockUnlockData(bool _lock)
        {
            // The chained assignment gives both the lock flag and Save visibility the same value.
            // Save then stores the request, and the lock, unlock and delete buttons are refreshed
            // from the result.
            IsShowSave = PurchaseRequest.@lock = _lock;
            await Save();
            UpdateLockUnlockDelete();
        }

        #endregion Methods
    }
}
