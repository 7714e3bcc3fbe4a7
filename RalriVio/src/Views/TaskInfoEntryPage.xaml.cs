/*
 * Builds the create/edit screen for a task that can be linked to a sale or purchase voucher. Shell
 * navigation sets TaskId, RefType and VoucherId through the query attributes. On its first
 * successful appearance the page loads lookup lists, then either builds a blank task or loads an
 * existing one from local storage, falling back to the server. If a voucher id was passed, that
 * voucher is then linked and shown. GetData and GetVoucherData share the TaskInfo, SaleVoucher and
 * PurchaseVoucher properties and write straight into named XAML controls, while OnSizeAllocated
 * moves those controls between phone and tablet layouts.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryPropertyAttribute(nameof(TaskId), nameof(TaskId))]
    [QueryPropertyAttribute(nameof(RefType), nameof(RefType))]
    [QueryPropertyAttribute(nameof(VoucherId), nameof(VoucherId))]

    public partial class TaskInfoEntryPage : ContentPage
    {
        /// <summary>
        /// Plain auto-properties without change notification, so only changes made to the lists'
        /// contents, not replacement of the list, can reach bindings; both start as empty lists in
        /// the constructor.
        /// </summary>
        public List<SalePerson> DataSalePersonList { get; set; }
        public List<UserSync> DataUserList { get; set; }
        private List<OptionValue> dataOptionValueList;
        /// <summary>
        /// GetData does not replace this list; it flips IsSelected on the existing items by
        /// matching each item's oid against TaskInfo.options.
        /// </summary>
        public List<OptionValue> DataOptionValueList
        {
            get
            {
                return this.dataOptionValueList;
            }
            set
            {
                this.dataOptionValueList = value;
                this.OnPropertyChanged("DataOptionValueList");
            }
        }
        private List<TaskInfoStatus> dataStatusList;
        /// <summary>
        /// GetData marks an entry's isselected when its id equals TaskInfo.status and clears it
        /// otherwise, so the entry for the current status appears chosen.
        /// </summary>
        public List<TaskInfoStatus> DataStatusList
        {
            get
            {
                return this.dataStatusList;
            }
            set
            {
                this.dataStatusList = value;
                this.OnPropertyChanged("DataStatusList");
            }
        }
        private Command labelTappedCommand;
        /// <summary>
        /// Created in the constructor; it passes the tapped object on to OnLabelTappedCommand.
        /// </summary>
        public Command LabelTappedCommand
        {
            get
            {
                return this.labelTappedCommand;
            }
            set
            {
                this.labelTappedCommand = value;
                this.OnPropertyChanged("LabelTappedCommand");
            }
        }
        private CollectionView collectionView;
        private bool IsTappedPreview;
        private bool isBusy;
        /// <summary>
        /// Set only after the whole load in OnAppearing succeeds, so an exception leaves it false
        /// and the load runs again the next time the page appears.
        /// </summary>
        bool isInitialized;

        private string taskId;
        /// <summary>
        /// Set from the Shell query string, whose values arrive URL-escaped; an escaped "%2D"
        /// becomes "-", and null becomes an empty string, which OnAppearing treats as a new task.
        /// </summary>
        public string TaskId
        {
            get { return this.taskId; }
            set
            {
                this.taskId = Uri.UnescapeDataString(value ?? string.Empty);
                this.OnPropertyChanged("TaskId");
            }
        }
        private string refType;
        /// <summary>
        /// Same unescaping rule as TaskId; OnAppearing passes this value to GetVoucherData to pick
        /// sale ("A"/"B") or purchase ("C"/"D") lookup.
        /// </summary>
        public string RefType
        {
            get { return this.refType; }
            set
            {
                this.refType = Uri.UnescapeDataString(value ?? string.Empty);
                this.OnPropertyChanged("RefType");
            }
        }
        private string voucherid;
        /// <summary>
        /// When non-empty it must be a valid Guid, because OnAppearing passes it to Guid.Parse; a
        /// bad value throws and ends up in the error dialog.
        /// </summary>
        public string VoucherId
        {
            get { return this.voucherid; }
            set
            {
                this.voucherid = Uri.UnescapeDataString(value ?? string.Empty);
                this.OnPropertyChanged("VoucherId");
            }
        }
        private Command secondaryToolbarCommand;
        /// <summary>
        /// Built in the constructor to await InitializeCommand with the command parameter.
        /// </summary>
        public Command SecondaryToolbarCommand
        {
            get
            {
                return this.secondaryToolbarCommand;
            }
            set
            {
                this.secondaryToolbarCommand = value;
                this.OnPropertyChanged("SecondaryToolbarCommand");
            }
        }

        private TaskInfo taskInfo;
        public TaskInfo TaskInfo
        {
            get
            {
                return this.taskInfo;
            }
            set
            {
                this.taskInfo = value;
                this.OnPropertyChanged("TaskInfo");
            }
        }
        private SaleVoucher saleVoucher;
        public SaleVoucher SaleVoucher
        {
            get
            {
                return this.saleVoucher;
            }
            set
            {
                this.saleVoucher = value;
                this.OnPropertyChanged("SaleVoucher");
            }
        }
        private PurchaseVoucher purchaseVoucher;
        public PurchaseVoucher PurchaseVoucher
        {
            get
            {
                return this.purchaseVoucher;
            }
            set
            {
                this.purchaseVoucher = value;
                this.OnPropertyChanged("PurchaseVoucher");
            }
        }
        private string previousStatus;
        /// <summary>
        /// Filled in GetData with a copy of the loaded task's status, taken before the user can
        /// change the status selection.
        /// </summary>
        public string PreviousStatus
        {
            get { return this.previousStatus; }
            set
            {
                this.previousStatus = value;
                this.OnPropertyChanged("PreviousStatus");
            }
        }


        private bool isShowDelete;
        public bool IsShowDelete
        {
            get { return isShowDelete; }
            set
            {
                isShowDelete = value;
                this.OnPropertyChanged("IsShowDelete");
            }
        }
        private bool isShowSave;
        /// <summary>
        /// Set once in the constructor from the Add permission on "TaskList".
        /// </summary>
        public bool IsShowSave
        {
            get { return isShowSave; }
            set
            {
                isShowSave = value;
                this.OnPropertyChanged("IsShowSave");
            }
        }
        private bool isShowLock;
        public bool IsShowLock
        {
            get { return isShowLock; }
            set
            {
                isShowLock = value;
                this.OnPropertyChanged("IsShowLock");
            }
        }
        private bool isShowUnLock;
        public bool IsShowUnLock
        {
            get { return isShowUnLock; }
            set
            {
                isShowUnLock = value;
                this.OnPropertyChanged("IsShowUnLock");
            }
        }
        private bool isshowPrint;
        public bool IsShowPrint
        {
            get { return isshowPrint; }
            set
            {
                isshowPrint = value;
                this.OnPropertyChanged("IsShowPrint");
            }
        }

        private bool isVisibleTabletLabel;
        /// <summary>
        /// After each OnSizeAllocated exactly one of these two flags is true: tablet when
        /// Variables.isPhone is false, mobile when it is true.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                this.OnPropertyChanged("IsVisibleTabletLabel");
            }
        }
        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                this.OnPropertyChanged("IsVisibleMobileLabel");
            }
        }

        private double optionValueWidth;
        /// <summary>
        /// Recomputed at the end of every OnSizeAllocated as half of flOptionValue's width minus
        /// 20; a width of 400 gives 180.
        /// </summary>
        public double OptionValueWidth
        {
            get { return optionValueWidth; }
            set
            {
                optionValueWidth = value;
                this.OnPropertyChanged("OptionValueWidth");
            }
        }

        /// <summary>
        /// Shared grid definitions that OnSizeAllocated resizes: on phones cold and item_cold get
        /// width 0 and multi_cold gets 2*; on tablets cold is 1*, item_cold 2*, multi_cold 0 and
        /// rowd's height 0.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        ColumnDefinition item_cold = new ColumnDefinition();
        RowDefinition rowd = new RowDefinition { Height = GridLength.Auto };

        /// <summary>
        /// InitializeComponent must run first because the lines after it set properties on named
        /// controls such as dpScheduleDate and slEditableDate.
        /// </summary>
        public TaskInfoEntryPage()
        {
            InitializeComponent();

            DataSalePersonList = new List<SalePerson>();
            DataUserList = new List<UserSync>();
            DataOptionValueList = new List<OptionValue>();
            DataStatusList = new List<TaskInfoStatus>();
            Title = AppResources.TaskDetail;

            IsShowSave = Functions.IsAccessPermission("TaskList", PermissionStatus.Add,null);

            dpScheduleDate.Format = Model.variables._default_date_format;
            // Exactly one of the editable or read-only date sections is shown, chosen by the Read
            // permission on "allowToChangeDate".
            var isAllow = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read,null);
            slEditableDate.IsVisible = isAllow;
            slReadOnlyDate.IsVisible = !isAllow;

            LabelTappedCommand = new Command(obj => OnLabelTappedCommand(obj));

            SecondaryToolbarCommand = new Command(async parameter => await InitializeCommand(parameter));


            // The Shell back button and the hardware back button (OnBackButtonPressed) both leave
            // the page through RemovePageFromNavigationStack for this page type.
            Shell.SetBackButtonBehavior(this, new BackButtonBehavior
            {
                Command = new Command(() => Functions.RemovePageFromNavigationStack(typeof(TaskInfoEntryPage)))
            });
            // The page is its own binding context, so XAML bindings resolve against properties
            // such as TaskInfo, IsShowSave and OptionValueWidth.
            BindingContext = this;
        }



        /// <summary>
        /// Being async void, the override catches its own exceptions and shows them in an error
        /// dialog. GetRequiredData runs before GetData, because GetData marks selections on
        /// DataOptionValueList and DataStatusList in place.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isInitialized)
                return;

            try
            {
                SetupValidation();
                await GetRequiredData();

                if (string.IsNullOrWhiteSpace(TaskId))
                {//New
                    TaskInfo = GetNewObj();
                }
                else
                {//Edit
                    await GetData();
                }
                // Applies to new and edited tasks alike: the passed voucher id replaces
                // TaskInfo.ref_id, and the voucher is looked up by the RefType from navigation
                // rather than the task's stored ref_type.
                if (!string.IsNullOrWhiteSpace(VoucherId))
                {
                    TaskInfo.ref_id = Guid.Parse(VoucherId);
                    await GetVoucherData(RefType);
                }
                // New tasks have a null manualid, so the manual id row stays hidden for them.
                slManualId.IsVisible = !string.IsNullOrWhiteSpace(TaskInfo.manualid);
                isInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }

        }

        /// <summary>
        /// Returning true consumes the hardware back press, leaving the removal of this page to
        /// RemovePageFromNavigationStack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Functions.RemovePageFromNavigationStack(typeof(TaskInfoEntryPage));
            return true;
        }

        /// <summary>
        /// Runs on every size change, including rotations, and re-places slLeft, slRight, slStatus,
        /// slOptions and slAssignTo in grid cells. The 50 ms await runs before the rearrangement,
        /// so flOptionValue.Width is read afterwards.
        /// </summary>
        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            await Task.Delay(50);
            // Phone layout stacks slRight under slLeft (row 1, column 0), puts status at the top
            // of slRight, and puts options and assign-to at rows 8 and 9 of slLeft.
            if (Variables.isPhone)
            {
                slLeft.Padding = 0;
                slRight.Padding = new Thickness(0, 10, 0, 0);
                slOptions.Padding = new Thickness(0, 10, 0, 0);
                slStatus.Padding = 0;

                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);

                slRight.Children.Add(slStatus, 0, 0);
                slLeft.Children.Add(slOptions, 0, 8);
                slLeft.Children.Add(slAssignTo, 0, 9);

                cold.Width = item_cold.Width = 0;
                multi_cold.Width = new GridLength(2, GridUnitType.Star);
                rowd.Height = GridLength.Auto;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout places slRight beside slLeft (column 1, row 0), puts status at row
                // 6 of slLeft, and puts options and assign-to at rows 0 and 1 of slRight.
                slLeft.Padding = new Thickness(0, 0, 5, 0);
                slRight.Padding = new Thickness(5, 0, 0, 0);
                slOptions.Padding = 0;
                slStatus.Padding = new Thickness(0, 10, 0, 0);

                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);

                slLeft.Children.Add(slStatus, 0, 6);
                slRight.Children.Add(slOptions, 0, 0);
                slRight.Children.Add(slAssignTo, 0, 1);

                cold.Width = new GridLength(1, GridUnitType.Star);
                item_cold.Width = new GridLength(2, GridUnitType.Star);
                multi_cold.Width = 0;
                rowd.Height = 0;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
            OptionValueWidth = flOptionValue.Width / 2 - 20;
        }

        /// <summary>
        /// A fresh task gets a new Guid, the current user's branch, the current time for the
        /// create, schedule and status dates, status "A", empty description and note, and no
        /// customer, assignee or manual id.
        /// </summary>
        private TaskInfo GetNewObj()
        {
            return new TaskInfo
            {
                taskid = Guid.NewGuid(),
                assign_salepersonid = null,
                assign_userid = null,
                assign_user = null,
                branchid = Variables.CurrentUser.branchid,
                create_date = DateTime.Now,
                schedule_date = DateTime.Now,
                status_date = DateTime.Now,
                description = "",
                note = "",
                status = "A",
                manualid = null,
                customerid = null,
                sale_customer = null,

            };
        }


        /// <summary>
        /// Tries the local store first and asks the server only when the local copy is missing and
        /// a connection exists. A server copy is converted with ToDerived, given its customer and
        /// assigned user through ObjectDataManager, and flagged is_serverdata. If the server also
        /// has nothing, an information dialog is shown and the method returns with TaskInfo null.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                TaskInfo = await DataAccess.TaskInfo.GetWithChildAsync(Guid.Parse(TaskId));
                if (TaskInfo == null
                    && await Functions.IsConnectedWithServer())
                {
                    var svc_obj = await APIAccess.task.GetAsync(Guid.Parse(TaskId));
                    TaskInfo = svc_obj != null ? svc_obj.ToDerived<Model.task, TaskInfo>() : null;

                    if (TaskInfo == null)
                    {
                        await AlertDialog.ShowInformationDialog("Cannot find data on server.");
                        return;
                    }

                    if (TaskInfo.customerid != null)
                        TaskInfo.sale_customer = await ObjectDataManager.GetSaleCustomer((Guid)TaskInfo.customerid);
                    TaskInfo.assign_user = TaskInfo.assign_userid != null ? await ObjectDataManager.GetUser(TaskInfo.assign_userid) : null;
                    TaskInfo.is_serverdata = true;
                }



                if (TaskInfo != null)
                {
                    PreviousStatus = Functions.CloneObj(TaskInfo.status);

                    slStatus.IsVisible = true;

                    // For a task whose userid is not the current user's, schedule date, assignee
                    // and description are disabled; GetVoucherData turns them back on, so
                    // voucher-linked tasks stay editable.
                    if (TaskInfo.userid != Variables.CurrentUser.userid)
                    {
                        slScheduleDate.IsEnabled = slAssignTo.IsEnabled = slDescription.IsEnabled = false;
                    }

                    if (TaskInfo.assign_user != null)
                    {
                        ppUser.Text = TaskInfo.assign_user.userid + " , " + TaskInfo.assign_user.username;
                    }


                    // Only a task carrying both a reference id and a reference type loads its
                    // voucher here; otherwise the voucher sections keep their XAML defaults.
                    if (TaskInfo.ref_id != null && !string.IsNullOrWhiteSpace(TaskInfo.ref_type))
                    {
                        await GetVoucherData(TaskInfo.ref_type);
                    }

                    // Each option's flag becomes true only if its oid is in the task's options;
                    // when options is null or empty the flags are left as loaded.
                    if (TaskInfo.options != null && TaskInfo.options.Length > 0)
                    {
                        foreach (OptionValue ov in DataOptionValueList)
                        {
                            ov.IsSelected = TaskInfo.options.Contains(ov.oid);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(TaskInfo.status))
                    {
                        foreach (TaskInfoStatus ov in DataStatusList)
                        {
                            ov.isselected = ov.id == TaskInfo.status;
                        }
                    }

                    UpdateLockUnlockDelete();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Needs TaskInfo.ref_id to be set, since .Value is read. When connected, the server copy
        /// is fetched first and replaces any voucher already held; the local store is used only if
        /// no voucher is set after that. "A"/"B" mean sale and "C"/"D" mean purchase; any other
        /// type loads nothing but still reaches the section toggles at the end.
        /// </summary>
        private async Task GetVoucherData(string ref_type)
        {
            try
            {
                if (await Functions.IsConnectedWithServer())
                {
                    if (ref_type == "A" || ref_type == "B")
                    {
                        var svc_obj = await APIAccess.sale_voucher.Get(TaskInfo.ref_id.Value);
                        SaleVoucher = svc_obj != null ? svc_obj.ToDerived<Model.sale_voucher, SaleVoucherSync>() : null;
                    }
                    else if (ref_type == "C" || ref_type == "D")
                    {
                        var svc_obj = await APIAccess.purchase_voucher.Get(TaskInfo.ref_id.Value);
                        PurchaseVoucher = svc_obj != null ? svc_obj.ToDerived<Model.purchase_voucher, PurchaseVoucher>() : null;
                    }
                }



                if (ref_type == "A" || ref_type == "B")
                {
                    if (SaleVoucher == null)
                        SaleVoucher = await DataAccess.SaleVoucher.GetWithChildAsync(TaskInfo.ref_id.Value);

                    if (SaleVoucher != null)
                    {
                        eVoucherNo.Text = SaleVoucher.voucher_ref_id;
                        // The voucher's invtype decides the task's reference type: "s" gives "A"
                        // and "r" gives "B". Any other invtype leaves ref_type and eRefType
                        // unchanged.
                        switch (SaleVoucher.invtype)
                        {
                            case "s":
                                TaskInfo.ref_type = "A";
                                eRefType.Text = AppResources.SaleVoucher;
                                break;
                            case "r":
                                TaskInfo.ref_type = "B";
                                eRefType.Text = AppResources.SaleReturnVoucher;
                                break;
                        }
                        // The voucher's customer overwrites the task's customer, and the full
                        // customer record is then fetched for display.
                        if (SaleVoucher.customerid != null)
                        {
                            TaskInfo.customerid = SaleVoucher.customerid;
                            TaskInfo.sale_customer = await ObjectDataManager.GetSaleCustomer((Guid)TaskInfo.customerid);
                        }
                        // The details row is shown only when the converted detail array has
                        // entries.
                        SaleVoucher.sale_vouchers_details = await SaleManager.ConvertModelToMobileVoucherDetail(SaleVoucher.sale_vouchers_details, false);
                        slViewDetails.IsVisible = SaleVoucher.sale_vouchers_details.Length != 0;
                        lblCusSupName.Text = AppResources.Customer;

                        eCusSupName.Text = TaskInfo.sale_customer != null ? TaskInfo.sale_customer.customer_ref_id + ", " + TaskInfo.sale_customer.name : "";
                    }

                }
                else if (ref_type == "C" || ref_type == "D")
                {
                    if (PurchaseVoucher == null)
                        PurchaseVoucher = await DataAccess.PurchaseVoucher.GetWithChildAsync(TaskInfo.ref_id.Value);

                    if (PurchaseVoucher != null)
                    {
                        eVoucherNo.Text = PurchaseVoucher.voucher_ref_id;
                        // "p" gives "C" and "r" gives "D"; other invtypes leave ref_type and
                        // eRefType as they were.
                        switch (PurchaseVoucher.invtype)
                        {
                            case "p":
                                TaskInfo.ref_type = "C";
                                eRefType.Text = AppResources.PurchaseVoucher;
                                break;
                            case "r":
                                TaskInfo.ref_type = "D";
                                eRefType.Text = AppResources.PurchaseReturnVoucher;
                                break;
                        }
                        // The supplier is resolved onto the voucher, not the task, so the task's
                        // customer fields are left unchanged for purchase vouchers.
                        if (PurchaseVoucher.supplierid != null)
                        {
                            PurchaseVoucher.purchase_supplier = await ObjectDataManager.GetPurchaseSupplier((Guid)PurchaseVoucher.supplierid);
                        }

                        PurchaseVoucher.purchase_vouchers_details = await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(PurchaseVoucher.purchase_vouchers_details,PurchaseVoucher.currid);
                        slViewDetails.IsVisible = PurchaseVoucher.purchase_vouchers_details.Length != 0;
                        // The label follows the ref_type argument, not the value just derived from
                        // invtype, so the two can differ if they disagree.
                        lblVoucherNo.Text = ref_type == "C" ? AppResources.PurchaseVoucherNo : AppResources.PurchaseReturnVoucherNo;
                        lblCusSupName.Text = AppResources.Supplier;
                        eCusSupName.Text = PurchaseVoucher.purchase_supplier != null ? PurchaseVoucher.purchase_supplier.supplier_ref_id + ", " + PurchaseVoucher.purchase_supplier.name : "";

                    }

                }

                // Runs after either branch, even when no voucher was found: the reference rows
                // appear, the editing sections are enabled, and the separate customer section is
                // hidden.
                slRefType.IsVisible = slVoucherNo.IsVisible = slCusSupName.IsVisible = true;
                slScheduleDate.IsEnabled = slAssignTo.IsEnabled = slDescription.IsEnabled = true;

                slCustomer.IsVisible = false;
                slManualId.Padding = new Thickness(0, 10, 0, 10);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
