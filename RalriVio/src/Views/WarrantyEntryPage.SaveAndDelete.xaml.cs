/*
 * Holds the warranty page's actions: the signature popup, the print preview, removing detail rows,
 * checking serial and expiry data, saving, locking, deleting, and building the detail header and
 * add-item row. Save checks the details, fills ids from the current user and the selected
 * customer, salesperson and route, then holds the shared semaphore. It then calls SaveData, which
 * sends the header and details to the server when reachable and stores the details locally, and
 * finally inserts or updates the header locally. The flags IsOpenedSignaturePopup, IsTappedPreview
 * and IsTappedDelete stop repeated taps from starting a second run while one is in progress.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarrantyEntryPage : ContentPage
    {
        #region Actions
        /// <summary>
        /// Builds one signature entry per enabled module: MsSps adds the warranty signature stored
        /// as "{warrantyid}.png" and MsCs adds the customer signature stored as
        /// "cus_{warrantyid}.png". With both options off, the popup receives an empty list.
        /// </summary>
        private async Task InitComponentForSignaturePad()
        {
            // A second tap while the popup is being pushed returns here; the flag is cleared once
            // PushAsync completes.
            if (IsOpenedSignaturePopup)
                return;
            IsOpenedSignaturePopup = true;
            //Init signature pad and add each for different module
            List<Signature> signatures = new List<Signature>();
            if (Options.options.MsSps)
            {
                Signature signW = new Signature();
                signW.filename = $"{Warranty.warrantyid}.png";
                signW.title = AppResources.WarrantySign;
                signW.IsOnlyShowSignImage = false;
                signatures.Add(signW);
            }

            if (Options.options.MsCs)
            {
                Signature signCustomer = new Signature();
                signCustomer.filename = $"cus_{Warranty.warrantyid}.png";
                signCustomer.title = AppResources.CustomerSign;
                signCustomer.IsOnlyShowSignImage = false;
                signatures.Add(signCustomer);
            }

            var signPadAndPhotoes = new PopupSignaturePad(signatures);
            // Print is attached to SignAction each time the popup appears. Disappearing sets
            // SignAction to null, which drops every handler so reopening cannot stack several
            // Print calls.
            signPadAndPhotoes.Appearing += (sd, er) =>
            {
                signPadAndPhotoes.SignAction += async () =>
                {
                    await Print();
                };
            };
            signPadAndPhotoes.Disappearing += (sd, er) =>
            {
                signPadAndPhotoes.SignAction = null;
            };
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(signPadAndPhotoes, true);
            IsOpenedSignaturePopup = false;
        }
        /// <summary>
        /// Renders the warranty and a snapshot copy of its detail rows to an image, then shows it
        /// in a preview popup. The loading indicator is hidden on both the normal and the exception
        /// path, and IsTappedPreview is cleared on every exit so the preview can be opened again.
        /// </summary>
        private async Task InitComponentForPreview()
        {
            try
            {
                if (IsTappedPreview)
                    return;
                IsTappedPreview = true;

                await AlertDialog.ShowLoading(AppResources.Loading + "...");
                string imgPath = await PdfHelper.InitPrintImageForWarranty(Warranty, WarrantyDetailList.ToList());
                await AlertDialog.HideLoading();
                // A null path means no image was produced, so the method stops without a popup
                // after releasing the tap guard.
                if (imgPath == null)
                {
                    IsTappedPreview = false;
                    return;
                }
                PopupPrintPreview printPreview = new PopupPrintPreview(imgPath, null);
                printPreview.Appearing += async (sd, er) => {
                    printPreview.PrintedView_PrintAction += (obj) => { };
                    await Task.Delay(100);
                };
                printPreview.Disappearing += (sd, er) =>
                {
                    printPreview.PrintedView_PrintAction -= (obj) => { };
                };
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(printPreview, true);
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
        /// Handles the delete command for one detail row passed as the command parameter. A
        /// parameter that is not a WarrantyDetail is ignored before the guard is set, so the guard
        /// never stays stuck.
        /// </summary>
        private async Task OnDelButtonCommand(object parameter)
        {
            if (IsTappedDelete)
                return;
            var deletedRow = parameter as WarrantyDetail;
            if (deletedRow == null)
                return;
            IsTappedDelete = true;
            // A row is matched on both warrantyid and warrantydetailid, so a row with the same
            // detail id under another warranty is not taken.
            int index = WarrantyDetailList.FindIndex(w => w.warrantyid == deletedRow.warrantyid && w.warrantydetailid == deletedRow.warrantydetailid);
            if (index >= 0)
            {
                // The row leaves the in-memory list only when DeleteWarrantyDetail reports true;
                // on false it stays listed.
                if (await DeleteWarrantyDetail(WarrantyDetailList[index]))
                {
                    WarrantyDetailList.RemoveAt(index);
                }
            }
            // Hides the detail section once the last row is gone.
            slDetailList.IsVisible = WarrantyDetailList.Count > 0;
            IsTappedDelete = false;
        }

        /// <summary>
        /// Returns true for a null or empty list. Otherwise it checks each detail whose itemid
        /// exists in the item dictionary. Serial items need valid product codes for their qty, and
        /// expiry items need valid expiry dates. Items missing from the dictionary are skipped.
        /// Failures are gathered into two messages, and at most one warning is shown.
        /// </summary>
        async Task<bool> IsValidProductCodesAndExpire()
        {
            if (WarrantyDetailList == null || WarrantyDetailList.Count < 1)
                return true;
            var itemDictionary = await DataManager.GetItemDictionary();
            string stringForPc = "", stringForEx = "";
            foreach (var item in WarrantyDetailList)
            {
                // Details without an itemid, or with an id not in the dictionary, pass without any
                // check.
                if (item.itemid.HasValue && itemDictionary.ContainsKey(item.itemid.Value))
                {
                    var locItem = itemDictionary[item.itemid.Value];
                    if (locItem != null && (locItem.serial || locItem.expire))
                    {
                        if (locItem.serial && !IsValidProductCode(item.warranty_detail_product_codes, item.qty))
                        {
                            stringForPc = GenerateErrorStringForPcAndEx(locItem, stringForPc, "product code");
                        }
                        if (locItem.expire && !IsValidExpiryDate(item.warranty_detail_expires, item.qty))
                        {
                            stringForEx = GenerateErrorStringForPcAndEx(locItem, stringForEx, "expire date");
                        }
                    }
                }
            }
            // Product code problems are reported first; the expiry message is shown only when
            // every serial item passed.
            if (!string.IsNullOrWhiteSpace(stringForPc))
            {
                await AlertDialog.ShowWarningDialog(stringForPc + ".");
                return false;
            }
            if (!string.IsNullOrWhiteSpace(stringForEx))
            {
                await AlertDialog.ShowWarningDialog(stringForEx + ".");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Appends one item name to a running error message. An empty message gets the "Please fill
        /// {type} for " prefix, and later items are joined with ", ". Two failing items A and B
        /// give "Please fill product code for A, B", and the caller adds the final period.
        /// </summary>
        public static string GenerateErrorStringForPcAndEx(ItemSync item, string error_string, string type)
        {
            return error_string + (string.IsNullOrWhiteSpace(error_string) ? ("Please fill " + type + " for ") : ", ") + Functions.GenerateItemName(item.item_name, item.unit, item.color, item.size);
        }
        /// <summary>
        /// Returns silently when there is no warranty or validation fails. Otherwise it saves under
        /// the shared semaphore, which is released on every path after it is taken: success,
        /// SaveData returning false, and exceptions.
        /// </summary>
        public async Task Save()
        {
            if (Warranty == null || (!await IsValidProductCodesAndExpire()))
                return;
            Warranty.userid = Variables.CurrentUser?.userid;
            Warranty.branchid = Variables.CurrentUser.branchid;
            Warranty.customerid = Warranty.sale_customer?.customerid;
            Warranty.salepersonid = Warranty.sale_person?.salepersonid;
            Warranty.routeid = Warranty.route?.routeid;
            // The header is marked dirty before saving. It stays dirty in local storage unless the
            // server save in SaveData succeeds.
            if (!Warranty.dirty)
                Warranty.dirty = true;

            await Variables.semaphore.WaitAsync();
            // The local lookup happens before SaveData runs and decides whether the header is
            // updated or inserted afterwards.
            var warranty = await DataAccess.Warranty.GetAsync(Warranty.warrantyid);
            if (warranty != null)
            {
                try
                {
                    // When SaveData returns false, for example because of a clock mismatch,
                    // nothing is written for the header and no refresh is flagged.
                    if (!await SaveData())
                    {
                        Variables.semaphore.Release();
                        return;
                    }
                    await DataAccess.Warranty.UpdateAsync(Warranty);
                    // Tells other screens that the warranty list has changed, then refreshes this
                    // page's buttons and title for the saved lock state.
                    ShouldRefresh.IsShouldRefreshWarranty = true;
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
                    if (!await SaveData())
                    {
                        Variables.semaphore.Release();
                        return;
                    }
                    // The new-record branch mirrors the update branch, except that it inserts the
                    // header instead of updating it.
                    await DataAccess.Warranty.InsertAsync(Warranty);
                    ShouldRefresh.IsShouldRefreshWarranty = true;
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

        /// <summary>
        /// Returns false only when the server and device clocks disagree; every other path returns
        /// true. This includes the offline path and a failed server save, where data is kept
        /// locally and stays dirty.
        /// </summary>
        async Task<bool> SaveData()
        {
            // Combines the date picker's day with the time picker's time. A picked time of
            // 14:05:30 gives that day at 14:05:30.
            Warranty.wdate = new DateTime(dpWarrantyDate.Date.Year, dpWarrantyDate.Date.Month, dpWarrantyDate.Date.Day,
                tpWarrantyDate.Time.Hours, tpWarrantyDate.Time.Minutes, tpWarrantyDate.Time.Seconds);
            // A null server time is treated as no connection, and the else branch below stores
            // details locally only.
            var serverDT = await Functions.CheckNetworkAvailableByServerDateTime();
            if (serverDT != null)
            {
                if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverDT.Value))
                    return false;
                // When cloud storage is on and a local PDF named "{warrantyid}.pdf" exists, it is
                // uploaded and its URL is stored on the header before the header is sent.
                if (Variables.IsCloudStorageUse)
                {
                    string filename = Warranty.warrantyid + ".pdf";
                    string foldername = Functions.GetFolderNameByFileExtension(filename);
                    var fileStream = Functions.GetFileFromLocal(foldername, filename);

                    if (fileStream != null)
                    {
                        Warranty.url_w_pdf = await Functions.UploadToBlob(fileStream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.pdf, "w", filename);

                    }
                }

                // A reference id is generated only for records not yet on the server, so an
                // existing record keeps its id. The prefix is "WD" followed by the counter id.
                if (!Warranty.is_serverdata)
                {
                    string prefix = "WD" + Variables.CounterId;
                    string table_name = "warranty";
                    string counter_column = "warranty_ref_id";
                    Warranty.warranty_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(prefix, table_name, counter_column);
                }
                // A positive count means the server accepted the header. The record is then marked
                // clean and server-backed, so later saves skip the reference id step.
                int iresult_count = await APIAccess.warranty.Save(Warranty);
                if (iresult_count > 0)
                {
                    Warranty.dirty = false;
                    Warranty.is_serverdata = true;
                }
                if (WarrantyDetailList.Count > 0)
                {
                    foreach (var item in WarrantyDetailList)
                    {
                        var warrantyDetail = item;
                        warrantyDetail.userid = Variables.CurrentUser?.userid;
                        warrantyDetail.dirty = true;
                        // Details are sent only when the header save succeeded. Otherwise
                        // detailResult is 0 and the detail stays dirty.
                        int detailResult = iresult_count > 0 ? await APIAccess.warranty_detail.Save(warrantyDetail) : 0;
                        if (detailResult > 0)
                        {
                            warrantyDetail.dirty = false;
                            warrantyDetail.is_serverdata = true;
                        }
                        // Each detail is upserted locally by its warrantydetailid, whatever the
                        // server result was.
                        var warrantyDetailInDb = await DataAccess.WarrantyDetail.GetDetailAsync(warrantyDetail.warrantydetailid);
                        if (warrantyDetailInDb != null)
                        {
                            await DataAccess.WarrantyDetail.UpdateAsync(warrantyDetail);
                        }
                        else
                        {
                            await DataAccess.WarrantyDetail.InsertAsync(warrantyDetail);
                        }
                    }
                }
            }
            else
            {
                // Offline, every detail is stored locally and left dirty.
                if (WarrantyDetailList.Count > 0)
                {
                    foreach (var item in WarrantyDetailList)
                    {
                        var warrantyDetail = item;
                        warrantyDetail.userid = Variables.CurrentUser?.userid;
                        warrantyDetail.dirty = true;
                        var warrantyDetailInDb = await DataAccess.WarrantyDetail.GetDetailAsync(warrantyDetail.warrantydetailid);
                        if (warrantyDetailInDb != null)
                        {
                            await DataAccess.WarrantyDetail.UpdateAsync(warrantyDetail);

                        }
                        else
                        {
                            await DataAccess.WarrantyDetail.InsertAsync(warrantyDetail);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the lock and the save button together, then saves. UpdateLockUnlockDelete runs
        /// again afterwards so the buttons match the new lock state even when Save returned early
        /// without saving.
        /// </summary>
        async Task LockUnlockData(bool _lock)
        {
            Warranty.@lock = IsShowSave = _lock;
            await Save();
            UpdateLockUnlockDelete();
        }
        /// <summary>
        /// Sets the title, with the lock icon when locked, and the button visibility. Delete needs
        /// an unlocked record and Delete permission. Unlock shows only while locked and needs
        /// Unlock permission. Save needs an unlocked record and Edit permission, which is checked
        /// against wdate.
        /// </summary>
        void UpdateLockUnlockDelete()
        {
            Title = (Warranty.@lock ? Variables.LockIcon : "") + " " + AppResources.WarrantyDetail;
            IsShowDelete = (Warranty != null && !Warranty.@lock && Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Delete));
            IsShowLock = Warranty != null && !Warranty.@lock;
            IsShowUnLock = (Warranty != null && (!IsShowLock) && Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Unlock));
            IsShowSave = Warranty != null && !Warranty.@lock && Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Edit, Warranty.wdate);
            IsShowPrint = Warranty != null;
        }
        /// <summary>
        /// Asks for confirmation first. A server-backed warranty needs a connection: offline it
        /// returns and the page stays open. The local copy is removed only when the server reports
        /// a deleted row. A record that exists only locally is deleted straight away. After a
        /// confirmed delete, the refresh flag is set and the page is removed from navigation.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                bool isConfirm = await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?");
                if (isConfirm)
                {
                    if (Warranty.is_serverdata)
                    {
                        bool isConnected = await Functions.IsConnectedWithServerAndShowAlert();
                        if (!isConnected)
                            return;
                        int i_Result = await APIAccess.warranty.Delete(Warranty);
                        if (i_Result > 0)
                        {
                            await DataAccess.Warranty.DeleteAsync(Warranty.warrantyid);
                        }
                    }
                    else
                    {
                        await DataAccess.Warranty.DeleteAsync(Warranty.warrantyid);
                    }
                    ShouldRefresh.IsShouldRefreshWarranty = true;
                    Functions.RemovePageFromNavigationStack(typeof(WarrantyEntryPage));
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Whether the server is involved depends on the header's is_serverdata, not the detail's.
        /// Returns false when there is no connection or on an exception, which is shown to the
        /// user, and true otherwise.
        /// </summary>
        public async Task<bool> DeleteWarrantyDetail(WarrantyDetail warrantyDetail)
        {
            try
            {
                if (Warranty.is_serverdata)
                {
                    bool isConnected = await Functions.IsConnectedWithServerAndShowAlert();
                    if (!isConnected)
                        return false;
                    int i_Result = await APIAccess.warranty_detail.Delete(warrantyDetail);
                    // The local row is removed only when the server reports a deleted row.
                    if (i_Result > 0)
                    {
                        await DataAccess.WarrantyDetail.DeleteAsync(warrantyDetail.warrantydetailid);
                    }
                }
                else
                {
                    await DataAccess.WarrantyDetail.DeleteAsync(warrantyDetail.warrantydetailid);
                }
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Builds a tappable row with a black-tinted plus icon and the item label, and stores it in
        /// addItemLayout. Tapping it runs Plus_Tapped.
        /// </summary>
        public void InitializeAddItemLayout()
        {
            var iPlus = new Image { Source = "plus.png", WidthRequest = 33, HeightRequest = 33 };
            iPlus.Effects.Add(new TintImageEffect { TintColor = Color.Black });
            var lblAddItem = new Label { Text = AppResources.Item, Style = (Style)Application.Current.Resources["fLabel"], Padding = new Thickness(5, 5, 0, 0) };
            addItemLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Padding = new Thickness(0, 10, 0, 0), Children = { iPlus, lblAddItem } };
            var tgrRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tgrRecognizer.Tapped += Plus_Tapped;
            addItemLayout.GestureRecognizers.Add(tgrRecognizer);
        }
        /// <summary>
        /// Builds the detail header as a six-column grid: item name (2*), group and subgroup
        /// (cold), qty (1*), returned (1*) and returned date (cold). Group, subgroup and returned
        /// date are bound to IsVisibleTabletLabel. The grid is wrapped in a styled frame and added
        /// to headerLayout.
        /// </summary>
        private void InitializeDetailHeader()
        {
            var lblItemNameTitle = new Label { Text = AppResources.Item, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var lblItemGroup = new Label { Text = AppResources.Group, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start }; lblItemGroup.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));
            var lblSubGroup = new Label { Text = AppResources.SubGroup, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start }; lblSubGroup.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));
            var lblQtyTitle = new Label { Text = AppResources.Qty, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            var lblreturned = new Label { Text = AppResources.Returned, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Center };
            var lblreturned_date = new Label { Text = AppResources.ReturnedDate, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Center }; lblreturned_date.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));
            Grid headerDetailGrid = new Grid { BackgroundColor = Color.Transparent, Padding = new Thickness(10, 10, 10, 5), RowSpacing = 0 };
            headerDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerDetailGrid.ColumnDefinitions.Add(cold);
            headerDetailGrid.ColumnDefinitions.Add(cold);
            headerDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerDetailGrid.ColumnDefinitions.Add(cold);
            headerDetailGrid.Children.Add(lblItemNameTitle, 0, 0);
            headerDetailGrid.Children.Add(lblItemGroup, 1, 0);
            headerDetailGrid.Children.Add(lblSubGroup, 2, 0);
            headerDetailGrid.Children.Add(lblQtyTitle, 3, 0);
            headerDetailGrid.Children.Add(lblreturned, 4, 0);
            headerDetailGrid.Children.Add(lblreturned_date, 5, 0);
            Frame HeaderFrame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { headerDetailGrid } } };
            headerLayout.Children.Add(HeaderFrame);
        }
    }
}
