/*
 * Loads the lookup lists for the task entry page, runs its toolbar commands, and saves, prints,
 * previews, locks or deletes the current TaskInfo. Commands and button handlers share the isBusy
 * flag, so only one of them runs at a time. Print and preview both build an image through
 * PdfHelper from the selected option values and a voucher reference; a print where any copy
 * succeeds then calls Save. Save holds the shared Variables.semaphore and writes either to the
 * server, dropping the local copy on success, or to the local store when no server time comes
 * back. Lock, unlock and save end by refreshing the visibility flags in UpdateLockUnlockDelete,
 * and the header and body build the voucher detail list in code.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class TaskInfoEntryPage : ContentPage
    {
        /// <summary>
        /// Fills the four lists the page binds to. The sale person and user lists are cleared and
        /// appended to, so their list objects stay the same. The option value and status lists are
        /// replaced by new list objects, so anything holding the old reference does not see the new
        /// items.
        /// </summary>
        private async Task GetRequiredData()
        {
            //////////////////// Begin SalePerson ////////////////////
            this.DataSalePersonList.Clear();
            List<Models.SalePerson> salePeople = await DataManager.GetSalePeople();
            this.DataSalePersonList.AddRange(salePeople);
            //////////////////// End SalePerson ////////////////////

            //////////////////// Begin User ////////////////////
            this.DataUserList.Clear();
            List<UserSync> users = await DataManager.GetUsers();
            // Keeps only users whose branchid equals the current user's, so Variables.CurrentUser
            // must be set before this runs.
            this.DataUserList.AddRange(users.FindAll(d => d.branchid == Variables.CurrentUser.branchid));
            //////////////////// End User ////////////////////

            //////////////////// Begin OptionValue ////////////////////
            this.DataOptionValueList.Clear();
            List<Models.OptionValue> optionValues = await DataManager.GetOptionVaues();
            // Only options with otype "T" are kept, and they pass through Functions.CloneObj. The
            // IsSelected flags toggled on this page are read from these objects.
            this.DataOptionValueList = Functions.CloneObj(optionValues.FindAll(d => d.otype == "T"));
            //////////////////// End OptionValue ////////////////////

            //////////////////// Begin Status ////////////////////
            DataStatusList.Clear();
            var statuses = new List<TaskInfoStatus>();
            // Each configured status becomes a TaskInfoStatus that starts unselected.
            foreach (var item in Model.variables._task_status)
            {
                statuses.Add(new TaskInfoStatus
                {
                    id = item.id,
                    name = item.name,
                    isselected = false
                });
            }
            DataStatusList = statuses;
            //////////////////// End Status ////////////////////

        }

        /// <summary>
        /// Runs one toolbar command named by the parameter string. A null string or an unknown name
        /// matches no case and does nothing, and a non-string parameter throws inside the try.
        /// isBusy blocks re-entry while a command runs.
        /// </summary>
        private async Task InitializeCommand(object parameter)
        {
            if (isBusy) return;

            isBusy = true;
            try
            {
                switch ((string)parameter)
                {
                    case "print":
                        await Print();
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
                // Any exception from a command ends here, and the finally block still clears
                // isBusy so later taps work.
                await AlertDialog.ShowErrorDialog(ex.Message);
			}
            finally { isBusy = false; }
        }


        /// <summary>
        /// Returns the ovalue text of each selected option, in list order, skipping options whose
        /// oid is missing from the dictionary. Example: options 1 (selected), 2 (not selected), 3
        /// (selected) and 9 (selected but not in the dictionary) give the values for 1 and 3 only.
        /// An empty list gives an empty array.
        /// </summary>
        private async Task<string[]> GetOptionString()
		{
            var optionValueDic = await DataManager.GetOptionValueDictionary();

            string[] optionString = new string[] { };

            if (DataOptionValueList.Count > 0)
            {
                foreach(var item in DataOptionValueList)
				{
                    if (optionValueDic.ContainsKey(item.oid))
                    {
                        if (item.IsSelected)
                        {
                            // Add is an extension method, and its returned array is assigned back
                            // to optionString.
                            optionString = optionString.Add(new string[] { optionValueDic[item.oid].ovalue });
                        }
                    }
				}
            }

            return optionString;
        }

        /// <summary>
        /// Returns quietly when there is no task or the printer option check fails. Otherwise it
        /// builds the print image and sends it copy_count times, then saves the task only if at
        /// least one copy printed.
        /// </summary>
        private async Task Print()
        {
            if (TaskInfo == null)
            {
                return;
            }

            if (!await Functions.CheckPrinterOption()) return;                

            try
            {
                string[] optionValues = await GetOptionString();
                string voucherRef = "";
                // The voucher reference is used only when the task has both a ref_id and a
                // ref_type. Types "A" and "B" read it from SaleVoucher and any other type reads it
                // from PurchaseVoucher. A missing voucher gives null.
                if (TaskInfo.ref_id != null && !string.IsNullOrWhiteSpace(TaskInfo.ref_type))
				{
                    if (TaskInfo.ref_type == "A" || TaskInfo.ref_type == "B")
                    {
                        voucherRef = SaleVoucher?.voucher_ref_id;
                    }
                    else
                    {
                        voucherRef = PurchaseVoucher?.voucher_ref_id;
                    }
                }
                
                string imgPath = await PdfHelper.InitPrintImageForTaskInfo(TaskInfo, optionValues, voucherRef);
                // A null or blank image path stops printing without any message.
                if (string.IsNullOrWhiteSpace(imgPath)) return;

                string printAddress = Functions.GetPrintAddressByPrintType();
                bool isPrintSuccessfully = false;
                // Success is sticky across copies. Example: copy_count 3 with results false, true,
                // false counts as printed and leads to Save. With copy_count 0 the loop never
                // runs, so the "not printed" toast appears.
                for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
                {
                    bool printSuccess = await Functions.Print(imgPath);
                    isPrintSuccessfully = printSuccess || isPrintSuccessfully;
                }
                // The task is saved only after a successful print, so a failed print leaves the
                // task unsaved.
                if (!isPrintSuccessfully)
                {
                    Functions.ShowToastForAndroidNotPrint(AppResources.NotPrintTask);
                }
                else
                {
                    // Do Code Save                        
                    await this.Save();
                }
            }
            catch (Exception)
            {
                // Exceptions from building or printing show the generic not-printed toast, not the
                // exception message.
                DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTask);
            }
        }


        /// <summary>
        /// Builds the same image as Print and shows it in a PrintPreview popup. IsTappedPreview
        /// blocks repeated taps while the image is built. It is reset on every exit: a null image,
        /// after the popup is pushed, and in the catch.
        /// </summary>
        private async Task InitComponentForPreview()
        {
            try
            {
                if (IsTappedPreview) return;

                IsTappedPreview = true;

                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                string[] optionValues = await GetOptionString();
                string voucherRef = "";
                if (TaskInfo.ref_id != null && !string.IsNullOrWhiteSpace(TaskInfo.ref_type))
                {
                    if (TaskInfo.ref_type == "A" || TaskInfo.ref_type == "B")
                    {
                        voucherRef = SaleVoucher?.voucher_ref_id;
                    }
                    else
                    {
                        voucherRef = PurchaseVoucher?.voucher_ref_id;
                    }
                }

                string imgPath = await PdfHelper.InitPrintImageForTaskInfo(TaskInfo, optionValues, voucherRef);
                // The loading indicator is hidden before the result is checked, so it is closed on
                // both the null and the non-null path.
                await AlertDialog.HideLoading();

                // Only null stops the preview here, so an empty path still goes on to the popup.
                if (imgPath == null)
                {
                    IsTappedPreview = false;
                    return;
                }

                var customPopup = new PopupPrintPreview(imgPath);

                await PopupNavigation.Instance.PushAsync(customPopup);

                IsTappedPreview = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
                IsTappedPreview = false;
            }
        }


        /// <summary>
        /// Both rules ignore the text they are given and measure the TaskInfo fields directly, so
        /// they depend on TaskInfo being set. A description or note of 201 characters fails with
        /// its warning message, and one of 200 passes.
        /// </summary>
        private void SetupValidation()
        {
            veDescription.Rules.Add(new ValidationRule
            {
                Rule = new Func<string, bool>((t) =>
                 {
                     return TaskInfo.description.Length <= 200;
                 }),
                ErrMsg = RalriVio.Resources.AppResources.WarningTaskDesc,
            });

            veNote.Rules.Add(new ValidationRule
            {
                Rule = new Func<string, bool>((t) =>
                {
                    return TaskInfo.note.Length <= 200;
                }),
                ErrMsg = RalriVio.Resources.AppResources.WarningTaskNote,
            });
        }

        /// <summary>
        /// Stamps the task with the current user, assignee, status date, schedule and selected
        /// options, then saves it to the server when one answers and to the local store otherwise.
        /// A task that already came from the server needs a connection first, and the helper shows
        /// the alert when there is none.
        /// </summary>
        public async Task Save()
		{
            if (this.TaskInfo == null) return;

            if (this.TaskInfo.is_serverdata && !await Functions.IsConnectedWithServerAndShowAlert()) return;

            TaskInfo.userid = Variables.CurrentUser?.userid;
            TaskInfo.assign_userid = TaskInfo.assign_user?.userid;

            // The task is marked dirty before any attempt. Only a successful server save clears
            // it, so offline saves stay dirty.
            if (!TaskInfo.dirty)
            {
                TaskInfo.dirty = true;
            }

            // status_date is moved only when an earlier status was recorded and the status has
            // changed. A blank PreviousStatus never updates it.
            if (!string.IsNullOrWhiteSpace(PreviousStatus) && PreviousStatus != TaskInfo.status)
            {
                TaskInfo.status_date = DateTime.Now;
            }

            // Takes the date from the date picker and the hours, minutes and seconds from the time
            // picker. Milliseconds end up zero.
            TaskInfo.schedule_date = new DateTime(dpScheduleDate.Date.Year,
                dpScheduleDate.Date.Month, dpScheduleDate.Date.Day,
                tpScheduleDate.Time.Hours, tpScheduleDate.Time.Minutes, tpScheduleDate.Time.Seconds);

            TaskInfo.options = DataOptionValueList.FindAll(d => d.IsSelected).Select(o => o.oid).ToArray();
            
            // Variables.semaphore is shared with other code. The early returns below sit inside
            // the try, so the finally block always releases it.
            await Variables.semaphore.WaitAsync();  
            try
            {
                // Checks for a local copy first. The server branch uses it to decide whether to
                // delete, and the offline branch uses it to choose insert or update.
                Models.TaskInfo resultTask = await DataAccess.TaskInfo.GetAsync(TaskInfo.taskid);

                DateTime? svrDateTime;
                // If online, save to server
                svrDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
                // A non-null server time means the server is reachable. If the server and device
                // clocks fail the check, the method returns without saving anywhere, not even
                // locally.
                if (svrDateTime != null)
                {
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime((DateTime)svrDateTime)) return;
                    if (!TaskInfo.is_serverdata)
                    {
                        // A task that has not reached the server yet gets a new manualid just
                        // before its first upload.
                        TaskInfo.manualid = APIAccess.Shared.Helper.GenerateNewStringId(Variables.CounterId, "task", "manualid");
                    }

                    var result = await APIAccess.task.Save(TaskInfo);
                    // A positive result counts as a saved task. The local copy is then removed
                    // because the server holds the task. Any other result shows a toast and
                    // returns before the refresh flags and the success toast.
                    if (result > 0)
                    {
                        TaskInfo.dirty = false;
                        TaskInfo.is_serverdata = true;
                        slManualId.IsVisible = !string.IsNullOrWhiteSpace(TaskInfo.manualid);
                        if (resultTask != null) await DataAccess.TaskInfo.DeleteAsync(TaskInfo.taskid);
                    }
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                        return;
                    }
                }
                else
                {
                    // Offline path: inserts a new local row or updates the existing one, and the
                    // task stays dirty.
                    if (resultTask == null)
                    {
                        await DataAccess.TaskInfo.InsertAsync(TaskInfo);
                    }
                    else
                    {
                        await DataAccess.TaskInfo.UpdateAsync(TaskInfo);
                    }
                }

                // Runs after a successful server save and after any offline save. It tells the
                // task lists to reload and raises the task-changed signal.
                ShouldRefresh.IsShouldRefreshTaskInfo = true;
                ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;
                SignalrManager.TaskChanged?.Invoke();

                UpdateLockUnlockDelete();
               
                DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
            }
            catch (Exception ex)
			{
                // Errors show their message, and the success toast and refresh flags are skipped.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally { Variables.semaphore.Release(); }
        }

		/// <summary>
		/// Server-only save. It returns true only when the upload result is positive. It returns
		/// false when no server time comes back, when the clock check fails or when the save fails.
		/// It does not use the semaphore, the local store or the refresh flags.
		/// </summary>
		private async Task<bool> SaveData()
		{
            DateTime? svrDateTime;
            svrDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
            if (svrDateTime != null)
            {
                if (!await Functions.CheckDiffOfServerAndDeviceDateTime((DateTime)svrDateTime)) return false;                

                var result = await APIAccess.task.Save(TaskInfo);
                if (result > 0)
                {
                    TaskInfo.dirty = false;
                    TaskInfo.is_serverdata = true;
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The lock flag is set on the task before saving, so it keeps the new value in memory even
        /// if Save returns early. The visibility flags are then refreshed again.
        /// </summary>
        private async Task LockUnlockData(bool _lock)
        {
            TaskInfo.@lock = _lock;
            await Save();
            UpdateLockUnlockDelete();
        }

        /// <summary>
        /// Derives the toolbar and editing state from the lock flag and permissions. Example: a
        /// locked task, for a user with Unlock permission, hides Delete, Lock and Save, shows
        /// Unlock and Print, and disables slLeft and slStatus. The edit permission is checked
        /// against the task's create_date.
        /// </summary>
        private void UpdateLockUnlockDelete()
        {
            IsShowDelete = TaskInfo != null && !TaskInfo.@lock && Functions.IsAccessPermission("TaskList", Models.PermissionStatus.Delete);

            IsShowLock = TaskInfo != null && !TaskInfo.@lock;
            IsShowUnLock = TaskInfo != null && !IsShowLock && Functions.IsAccessPermission("TaskList", Models.PermissionStatus.Unlock);
            IsShowPrint = TaskInfo != null;
            IsShowSave = slLeft.IsEnabled = slStatus.IsEnabled = TaskInfo != null && !TaskInfo.@lock
                                                                                      && Functions.IsAccessPermission("TaskList", Models.PermissionStatus.Edit, TaskInfo.create_date);
            Title = (TaskInfo.@lock ? Globals.Variables.LockIcon : "") + " " + AppResources.TaskDetail;
        }


        /// <summary>
        /// After confirmation, a server task needs a connection and a positive server delete result
        /// before the local row is removed and the page leaves the navigation stack. A result of
        /// zero or less does nothing visible. A local-only task is deleted locally straight away.
        /// </summary>
        public async Task Delete()
		{
            try
            {
                if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                {
                    if (TaskInfo.is_serverdata)
                    {
                        if (!await Functions.IsConnectedWithServerAndShowAlert()) return;

                        var result = await APIAccess.task.Delete(TaskInfo);
                        if (result > 0)
                        {
                            await DataAccess.TaskInfo.DeleteAsync(TaskInfo.taskid);
                            ShouldRefresh.IsShouldRefreshTaskInfo = true;
                            ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;                                                        
                            Functions.RemovePageFromNavigationStack(typeof(TaskInfoEntryPage));    
                        }
                    }
                    else
                    {
                        await DataAccess.TaskInfo.DeleteAsync(TaskInfo.taskid);
                        ShouldRefresh.IsShouldRefreshTaskInfo = true;
                        ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;
                        Functions.RemovePageFromNavigationStack(typeof(TaskInfoEntryPage));
                    }
                }
            }
            catch (Exception ex)
			{
                await AlertDialog.ShowErrorDialog(ex.Message);
            }            
        }

        /// <summary>
        /// Toggles selection on a tapped option. Null and other parameter types are ignored. The
        /// flag is read later by GetOptionString and Save.
        /// </summary>
        private void OnLabelTappedCommand(object param)
        {
            if (param == null) return;

            if (param is Models.OptionValue item)
            {
                item.IsSelected = !item.IsSelected;
            }
        }

        /// <summary>
        /// Builds the header row in column order: item name/unit, item, barcode, quantity. The
        /// first three column definitions are page fields that are also used by the body template.
        /// </summary>
        private void InitializeHeader()
        {
            Label lbItemNameUnitHeader = new Label 
            { 
                Text = AppResources.ItemNameUnit, 
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], 
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // Visibility is bound by path, so it follows the binding context the label inherits
            // inside headerLayout.
            lbItemNameUnitHeader.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            Label lbMobileHeader = new Label
            { 
                Text = AppResources.Item, 
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], 
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbMobileHeader.SetBinding(IsVisibleProperty, "IsVisibleMobileLabel");

            Label lbItemCodeHeader = new Label
            {
                Text = AppResources.Barcode,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbItemCodeHeader.SetBinding(IsVisibleProperty, "IsVisibleTabletLabel");

            // The quantity header has no visibility binding, so it always shows.
            Label lbItemQtyHeader = new Label
            { 
                Text = AppResources.Quantity, 
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], 
                HorizontalTextAlignment = TextAlignment.End 
            };            

            Grid gridHeader = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto}, // Line 1
                    new RowDefinition { Height = GridLength.Auto}, // Line 2
                },
                ColumnDefinitions =
                {
                    this.item_cold,
                    this.multi_cold,
                    this.cold,new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            gridHeader.Children.Add(lbItemNameUnitHeader, 0, 0);
            gridHeader.Children.Add(lbMobileHeader, 1, 0);
            gridHeader.Children.Add(lbItemCodeHeader, 2, 0);
            gridHeader.Children.Add(lbItemQtyHeader, 3, 0);            

            Frame frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = 
                    { 
                        gridHeader 
                    }
                }
            };

            this.headerLayout.Children.Add(frame);
        }

        /// <summary>
        /// Builds the list of voucher detail rows in code and adds it to bodyLayout, with its
        /// height sized from the number of details.
        /// </summary>
        private void InitializeBody()
        {
            CollectionView collectionView = new CollectionView
			{
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    // The item name sits in row 0 of the first column, above the row 1 label. Row
                    // 1 uses the shared rowd definition.
                    Label lbMobile = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    lbMobile.SetBinding(Label.TextProperty, "itemname");

                    Label lbItemCode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, };
                    lbItemCode.SetBinding(Label.TextProperty, "item_code");
                    // The binding source is the page's collectionView field. The template function
                    // runs when rows are created, after that field is assigned below, and the path
                    // then reads the page's flags through the collection view's binding context.
                    lbItemCode.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: this.collectionView));

                    Label lbItemNameUnit = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, };
                    lbItemNameUnit.SetBinding(Label.TextProperty, "item_code");
                    lbItemNameUnit.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: this.collectionView));
                    
                    Label lbQuantity = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // The quantity is formatted with the app-wide quantity decimal format.
                    lbQuantity.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);

                    Grid gridLayout = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10,
                        RowDefinitions = 
                        {
                            new RowDefinition { Height = GridLength.Auto},
                            this.rowd
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, // for name 2/3
                            this.cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, // for qty 1/3
                        }
                    };

                    gridLayout.Children.Add(lbMobile, 0, 0);
                    gridLayout.Children.Add(lbItemNameUnit, 0, 1);
                    gridLayout.Children.Add(lbItemCode, 1, 0);
                    gridLayout.Children.Add(lbQuantity, 2, 0);                    

                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            gridLayout,
                            new BoxView{ Style = (Style)Application.Current.Resources["SeparatorLine"]},
                        }
                    };
                }),
            };

            this.collectionView = collectionView;
            // Types "A" and "B" list sale voucher details, and "C" and "D" list purchase voucher
            // details. Any other type leaves the list empty with no height set. Each row gets 80
            // units of height, so 3 details request 240.
            if (TaskInfo.ref_type == "A" || TaskInfo.ref_type == "B")
            {
                collectionView.ItemsSource = SaleVoucher?.sale_vouchers_details;
                collectionView.HeightRequest = SaleVoucher.sale_vouchers_details.Length * 80;
            }
            else if (TaskInfo.ref_type == "C" || TaskInfo.ref_type == "D")
            {
                collectionView.ItemsSource = PurchaseVoucher.purchase_vouchers_details;
                collectionView.HeightRequest = PurchaseVoucher.purchase_vouchers_details.Length * 80;
            }
            this.bodyLayout.Children.Add(collectionView);
        }

        /// <summary>
        /// The Save button shares isBusy with the toolbar commands, so a tap during a running
        /// command is ignored.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;

            isBusy = true;
            try
            {
                await Save();
            }
            catch (Exception ex)
            {
				await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally { isBusy = false; }
        }

        /// <summary>
        /// Locks the task through the same path as the "lock" command, guarded by the same isBusy
        /// flag.
        /// </summary>
        private async void Lock_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;

            isBusy = true;
            try
            {
                await LockUnlockData(true);
            }
            catch (Exception ex)
            {
				await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally { isBusy = false; }
        }
        /// <summary>
        /// Unlocks the task the same way. Any error shows its message, and isBusy is cleared in the
        /// finally block.
        /// </summary>
        private async void UnLock_Clicked(object sender, EventArgs e)
        {
            if (isBusy) return;
            isBusy = true;
            try
            {
                await LockUnlockData(false);
            }
            catch (Exception ex)
            {
				await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally { isBusy = false; }
        }
    }
}
