/*
 * This page creates or edits one stock adjustment and drives saving, locking, unlocking and
 * deleting it. It receives a record id through Shell navigation: with no id it builds a fresh
 * record, otherwise it loads the stored one with its child rows, then hands the object to the
 * embedded entry view. Every button runs through a shared busy guard. Save writes the record
 * locally and, when the server is reachable and its clock agrees with the device, also sends it to
 * the server. The Show flags bound to the toolbar are recomputed from the lock state and the
 * user's permissions after loading and after each save.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using StockAdjustmentDataAccess = RalriVio.DataAccess.StockAdjustment;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(StockAdjustmentId), "StockAdjustmentId")]
    public partial class StockAdjustmentEntryPage : ContentPage
    {
        /// <summary>
        /// Set while any button action runs, so Save, Delete, Lock and UnLock all share one guard
        /// and only one of them can run at a time.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// Becomes true only after a successful first load, so returning to this page does not
        /// reload and overwrite unsaved edits.
        /// </summary>
        bool isInitialized = false;
        string stockAdjustmentId;
        StockAdjustment stockAdjustment;
        bool isShowDelete;
        bool isShowSave;
        bool isShowLock;
        bool isShowUnLock;

        public string StockAdjustmentId
        {
            get => stockAdjustmentId;
            set
            {
                // Shell passes query values URL-encoded, so they are decoded here; a null becomes
                // an empty string, which OnAppearing treats as a request for a new record.
                stockAdjustmentId = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(StockAdjustmentId));
            }
        }

        public StockAdjustment StockAdjustment
        {
            get => stockAdjustment;
            set
            {
                stockAdjustment = value;
                OnPropertyChanged(nameof(StockAdjustment));
            }
        }

        public bool IsShowDelete
        {
            get => isShowDelete;
            set
            {
                isShowDelete = value;
                OnPropertyChanged(nameof(IsShowDelete));
            }
        }

        public bool IsShowSave
        {
            get => isShowSave;
            set
            {
                isShowSave = value;
                OnPropertyChanged(nameof(IsShowSave));
            }
        }

        public bool IsShowLock
        {
            get => isShowLock;
            set
            {
                isShowLock = value;
                OnPropertyChanged(nameof(IsShowLock));
            }
        }

        public bool IsShowUnLock
        {
            get => isShowUnLock;
            set
            {
                isShowUnLock = value;
                OnPropertyChanged(nameof(IsShowUnLock));
            }
        }

        public StockAdjustmentEntryPage()
        {
            InitializeComponent();
            Title = AppResources.StockAdjustmentDetail;
            // Before any record is loaded, Save is shown only to users with Add permission;
            // UpdateLockUnlockDelete later replaces this value with the Edit-based rule.
            IsShowSave = Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Add);
            // The page is its own binding context, so the XAML binds directly to the Show
            // properties and to StockAdjustment.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (isInitialized)
            {
                return;
            }
            try
            {
                // A new record never passes through UpdateLockUnlockDelete here, so Delete, Lock
                // and UnLock stay hidden until its first save.
                if (string.IsNullOrWhiteSpace(StockAdjustmentId))
                {
                    StockAdjustment = await GetNewObj();
                }
                else
                {
                    // GetData shows its own errors and does not rethrow, so a failed load still
                    // reaches the lines below and marks the page initialized.
                    await GetData();
                }

                // The entry view holds the same object instance, so edits made in it are what Save
                // writes.
                entryView.StockAdjustment = StockAdjustment;
                isInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Repeated taps while an action is still awaiting are ignored; the flag is cleared in
            // finally even when the action throws.
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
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

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await Delete();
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

        private async void Lock_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await LockUnlockData(true);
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

        private async void UnLock_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await LockUnlockData(false);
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

        private async Task<StockAdjustment> GetNewObj()
        {
            // The reference id taken from the local store is provisional; SaveData replaces it on
            // the first save that reaches the server. The warehouse lookup runs only when the
            // current user has a default warehouse, and child collections start empty rather than
            // null.
            var newStockAdjustment = new StockAdjustment()
            {
                stock_adjust_id = Guid.NewGuid(),
                branchid = Variables.CurrentUser.branchid,
                adjust_type = Model.variables._stock_adjustment_type.First(),
                stock_adjust_date = DateTime.Now,
                stock_adjust_ref_id = await StockAdjustmentDataAccess.GetNewAdjustmentId(),
                note = "",
                warehouseid = Variables.CurrentUser.default_warehouseid.GetValueOrDefault(),
                warehouse = Variables.CurrentUser?.default_warehouseid == null ? null : await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value),
                stock_adjustment_expires = new Model.stock_adjustment_expire[0],
                stock_adjustment_product_codes = new Model.stock_adjustment_product_code[0],
            };

            return newStockAdjustment;
        }

        private async Task GetData()
        {
            try
            {
                // Guid.Parse throws on an id that is not a GUID; that error is caught below and
                // shown in a dialog.
                StockAdjustment = await StockAdjustmentDataAccess.GetWithChildAsync(Guid.Parse(StockAdjustmentId));
                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        public async Task Save()
        {
            // Validation happens in the entry view; if the product codes or expiry rows are
            // rejected, nothing is written and the lock is not taken.
            if (StockAdjustment == null || !await entryView.IsProductCodesValid() || !await entryView.IsExpireValid())
            {
                return;
            }
            // Change current user manage to local
            StockAdjustment.userid = Variables.CurrentUser?.userid;
            // Update annymous, & sub object
            if (StockAdjustment.item != null)
            {
                StockAdjustment.itemid = StockAdjustment.item.itemid;
            }
            // Update sync status
            if (!StockAdjustment.dirty)
            {
                // The record is marked dirty before any server attempt; SaveData clears the flag
                // only when the server accepts the record, so a local-only save stays dirty.
                StockAdjustment.dirty = true;
            }
            // Save
            await Variables.semaphore.WaitAsync();
            // -- check it's new one?
            if (await StockAdjustmentDataAccess.GetAsync(StockAdjustment.stock_adjust_id) != null)
            {
                // -- Save until finish
                try
                {
                    // Each exit path after WaitAsync releases the shared semaphore itself; a false
                    // result means the server and device clocks disagree, so the local store is
                    // not written either.
                    var res = await SaveData();
                    if (!res)
                    {
                        Variables.semaphore.Release();
                        return;
                    }
                    // The record already exists locally, so it is updated in place; the insert
                    // branch below handles a first save.
                    await StockAdjustmentDataAccess.UpdateAsync(StockAdjustment);
                    ShouldRefresh.IsShouldRefreshStockAdjustment = true;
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
                // -- Save until finish
                try
                {
                    var res = await SaveData();
                    if (!res)
                    {
                        Variables.semaphore.Release();
                        return;
                    }
                    // First local save of a new record; from now on GetAsync finds it and later
                    // saves take the update branch.
                    await StockAdjustmentDataAccess.InsertAsync(StockAdjustment);
                    ShouldRefresh.IsShouldRefreshStockAdjustment = true;
                    UpdateLockUnlockDelete();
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

        async Task<bool> SaveData()
        {
            // A null result skips the server step entirely and still returns true, so the record
            // is saved locally while staying dirty.
            var stockAdjustDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
            if (stockAdjustDateTime != null)
            {
                var checkDiffOfServerAndDeviceDateTime = await Functions.CheckDiffOfServerAndDeviceDateTime(stockAdjustDateTime.Value);
                if (!checkDiffOfServerAndDeviceDateTime)
                {
                    return false;
                }

                // Only a record the server has never accepted gets a fresh reference id; for
                // example, with CounterId 3 the prefix becomes "AJ3".
                if (StockAdjustment.is_serverdata == false)
                {
                    // Genreate new ref id for first save
                    var prefix = "AJ" + Variables.CounterId;
                    var tbl = "stock_adjustment";
                    var column = "stock_adjust_ref_id";
                    StockAdjustment.stock_adjust_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(prefix, tbl, column);
                }
                var ajResult = await APIAccess.stock_adjustment.Save(StockAdjustment);
                // A result of zero or less leaves dirty and is_serverdata unchanged, yet true is
                // still returned, so the caller saves the record locally.
                if (ajResult > 0)
                {
                    StockAdjustment.dirty = false;
                    StockAdjustment.is_serverdata = true;
                }
            }
            return true;
        }

        async Task LockUnlockData(bool _lock)
        {
            // The lock flag is set on the shared object before Save so that it is persisted
            // together with the rest of the record.
            StockAdjustment.@lock = IsShowSave = _lock;
            await Save();
            // Save returns early when validation fails, so the flags are recomputed here as well
            // to match the in-memory lock state.
            UpdateLockUnlockDelete();
        }

        void UpdateLockUnlockDelete()
        {
            // Example: a locked record, viewed by a user with Unlock permission, gives Delete,
            // Lock and Save hidden, UnLock shown and the entry view disabled.
            IsShowDelete = StockAdjustment != null && !StockAdjustment.@lock && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Delete);
            IsShowLock = StockAdjustment != null && !StockAdjustment.@lock;
            // Depends on IsShowLock computed on the line above, so these two assignments must stay
            // in this order.
            IsShowUnLock = StockAdjustment != null && !IsShowLock && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Unlock);
            // The Edit permission check receives the adjustment date, so the permission can depend
            // on that date as well as on the user.
            IsShowSave = StockAdjustment != null && !StockAdjustment.@lock && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Edit, StockAdjustment.stock_adjust_date);
            // An unlocked record gets an empty prefix, so its title starts with a single space.
            Title = (StockAdjustment != null && StockAdjustment.@lock ? Variables.LockIcon : "") + " " + AppResources.StockAdjustmentDetail;
            entryView.IsEnabledMainLayout = StockAdjustment != null && !StockAdjustment.@lock && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Edit, StockAdjustment.stock_adjust_date);
        }

        public async Task Delete()
        {
            try
            {
                // Nothing is deleted unless the user confirms the dialog.
                var res = await AlertDialog.ShowConfirmationDialog($"{AppResources.DeleteData}?");
                if (res)
                {
                    // A record the server already holds must be deleted there first; the local
                    // copy is removed only after the server reports success.
                    if (StockAdjustment.is_serverdata)
                    {
                        // - check connect to server
                        var isNetworkAvailable = await Functions.IsConnectedWithServerAndShowAlert();
                        if (!isNetworkAvailable)
                        {
                            return;
                        }
                        var result = await APIAccess.stock_adjustment.Delete(StockAdjustment);
                        // A result of zero or less leaves both copies in place, and the page stays
                        // open without a message.
                        if (result > 0)
                        {
                            await StockAdjustmentDataAccess.DeleteAsync(StockAdjustment.stock_adjust_id);
                            ShouldRefresh.IsShouldRefreshStockAdjustment = true;
                            // - redirect to list
                            await Shell.Current.GoToAsync($"//{nameof(StockAdjustmentListPage)}");
                        }
                    }
                    else // don't send to server yet!
                    {
                        // A record that never reached the server exists only locally, so deleting
                        // it needs no connection.
                        await StockAdjustmentDataAccess.DeleteAsync(StockAdjustment.stock_adjust_id);
                        ShouldRefresh.IsShouldRefreshStockAdjustment = true;
                        // - redirect to list
                        await Shell.Current.GoToAsync($"//{nameof(StockAdjustmentListPage)}");
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
