/*
 * Validates, saves, locks, prints and deletes a warehouse transfer document for one of four
 * transfer kinds held in Type: "in", "out", "sdo" and "sdr". Save checks the serial and expiry
 * entries and the system date, then copies the picker dates and the warehouse or customer ids into
 * WarehouseTransfer and sets sttype by kind. It then takes the shared Variables.semaphore, gives
 * new local records a reference id, uploads a signature image and posts the record to the API.
 * Print renders the document, prints it and then locks it through LockUnlockData, which saves
 * again. UpdateLockUnlockDelete recomputes the page's button visibility and enabled state from the
 * lock flag, IsFromScan and the user's permissions, and a successful save calls it.
 */
using APIAccess;
using static AzureBlobHelper.BlobStorage;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Messaging;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace RalriVio.Views
{
    public partial class WarehouseTransferDetailPage
    {
        /// <summary>
        /// Renumbers rows by their 1-based position, found by detailno. Rows that share a detailno
        /// get the number of the first match, so detailnos [5, 9, 7] give no 1, 2, 3, while [5, 5]
        /// gives 1, 1.
        /// </summary>
        private void CalculateListNo()
        {
            foreach (var item in WarehouseTransferDetailList)
            {
                item.no = WarehouseTransferDetailList.IndexOf(d => d.detailno == item.detailno) + 1;
            }

            slDetailList.IsVisible = WarehouseTransferDetailList.Count > 0;

            // The stock adjustment area is shown only on "in" documents that have at least one row
            // and only when the user has Add permission on cmdStockAdjustment.
            IsVisibleStockAdjustment	 = WarehouseTransferDetailList.Count > 0 && Type == "in" && Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Add);
        }


        /// <summary>
        /// Reads the item's balance in the source warehouse (from_warehouseid) as of 23:59:59
        /// today. When the API returns null, it shows a dialog and returns null, so callers only
        /// need a null check.
        /// </summary>
        private async Task<Models.ItemBalance> GetItemBalanceByWarehouse(Guid itemid)
        {
            var filterDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            var result = (await APIAccess.item.GetItemBalanceByWarehouse(itemid, WarehouseTransfer.from_warehouseid, filterDate))?.ToDerived<Model.item_balance, Models.ItemBalance>();
            if (result is null)
            {
                await AlertDialog.ShowInformationDialog("No warehouse found!");
                return null;
            }
            
            return result;
        }

        /// <summary>
        /// Skipped (always true) when the ATTOS option is off or for "in" and "sdr". Otherwise it
        /// climbs the parent chain in Item_Dict until the accumulated balance covers qty. Each
        /// level's balance is scaled by the product of the parent_require_qty values gathered so
        /// far and added to the earlier scaled balances. Example: qty 10, the item has 4, and its
        /// parent has require qty 6 and balance 1. The second pass gives 1*6 + 4 = 10, so the
        /// result is true.
        /// </summary>
        private async Task<bool> CheckStockBalance(Guid itemid, decimal qty)
        {
            if (!Options.options.ATTOS || Type == "in" || Type == "sdr")
            {
                return true;
            }

            decimal stock_balance = 0;

            List<decimal> parent_require_qty_list = new List<decimal>();
            List<decimal> stock_list = new List<decimal>();

            while (true)
            {
                var balance = await GetItemBalanceByWarehouse(itemid);
                if (balance is null)
                {
                    // GetItemBalanceByWarehouse has already shown its own dialog, so no
                    // insufficient-stock alert is added here.
                    return false;
                }

                stock_balance = balance.stock_balance;

                if (parent_require_qty_list.Count > 0)
                {
                    // Converts the parent's stock into units of the starting item by multiplying
                    // every require qty collected on the way up.
                    stock_balance *= parent_require_qty_list.Aggregate((rqty, next) => rqty * next);
                }

                if ((stock_balance + stock_list.Sum(d => d)) >= qty)
                {
                    return true;
                }

                // If not enough stock balance
                ItemSync parent_item = null;
                if (Item_Dict.ContainsKey(itemid))
                {
                    parent_item = Item_Dict[itemid];
                }

                // The chain ends at an item missing from Item_Dict or one with no parent; both
                // cases fall through to the insufficient alert.
                if (parent_item is null)
                {
                    break;
                }

                if (!parent_item.parent_itemid.HasValue)
                {
                    break;
                }

                itemid = parent_item.parent_itemid.Value;

                // Stores the already scaled balance of this level so that later levels add it
                // without scaling it again.
                stock_list.Add(stock_balance);
                parent_require_qty_list.Add(parent_item.parent_require_qty);
            }
            await AlertDialog.ShowInformationDialog("Insufficient stock balance!");
            return false;
        }

        private void UpdateSignUI()
        {
            // A blank signature URL marks that side as unsigned.
            IsNullStockIssuer = string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_i_url);
            IsNullStockReceiver = string.IsNullOrWhiteSpace(WarehouseTransfer.scheck_r_url);
        }

        private void UpdateProgressOrDeliveredUI()
        {
            if (WarehouseTransfer is null) return;

            // The progress section stays visible while receiveddate is unset.
            slProgress.IsVisible = WarehouseTransfer.receiveddate is null;

            // Only "sdo" touches the delivered flag; other kinds leave its visibility as it was.
            if (Type == "sdo") slAlreadyDelivered.IsVisible = WarehouseTransfer.scheck_i == 1;   
        }

        /// <summary>
        /// Returns false for a null array or any blank code. Otherwise the code count must equal
        /// qty exactly, so qty 3 needs three codes and a fractional qty such as 2.5 never passes.
        /// </summary>
        public static bool IsValidProductCode(warehouse_transfer_detail_product_code[] product_codes, decimal qty)
        {
            if (!(product_codes is null))
            {
                if (!product_codes.Any(pc => string.IsNullOrWhiteSpace(pc.product_code)))
                {
                    return product_codes.Length == qty;
                }
            }

            return false;
        }

        public static bool IsValidExpiryDate(warehouse_transfer_detail_expire[] expires, decimal qty)
        {
            if (!(expires is null))
            {
                // The expiry quantities must add up to qty. An empty array sums to 0, so it passes
                // only when qty is 0.
                return expires.Sum(d => d.qty) == qty;
            }
           
            return false;
        }

        /// <summary>
        /// Builds one comma-separated message per kind: "" becomes "Please fill product code for
        /// A", and a second call gives "Please fill product code for A, B". Punctuation at the end
        /// is added by the caller.
        /// </summary>
        public static string GenerateErrorStringForPcAndEx(Models.ItemSync item, string error_string, string type)
        {
            return error_string + (string.IsNullOrWhiteSpace(error_string) ? "Please fill " + type + " for " : ", ") + Functions.GenerateItemName(item.item_name, item.unit, item.color, item.size);
        }

        /// <summary>
        /// An empty or null list passes. Rows without an itemid or missing from the item dictionary
        /// are skipped. All failing rows are gathered first, but only one dialog appears: product
        /// code errors win over expiry errors.
        /// </summary>
        private async Task<bool> IsValidProductCodesAndExpire()
        {
            if (WarehouseTransferDetailList is null || WarehouseTransferDetailList.Count < 1) return true;

            var item_dict = await DataManager.GetItemDictionary();
            string error_product_code_string = "";
            string error_expire_string = "";
            foreach (var warehouse in WarehouseTransferDetailList)
            {
                if (warehouse.itemid.HasValue)
                {
                    if (item_dict.ContainsKey(warehouse.itemid.Value))
                    {
                        var item = item_dict[warehouse.itemid.Value];
                        if (!(item is null))
                        {
                            // Serial and expire are checked independently, so one row can add to
                            // both messages.
                            if (item.serial || item.expire)
                            {
                                if (item.serial)
                                {
                                    if (!IsValidProductCode(warehouse.product_codes, warehouse.qty))
                                    {
                                        error_product_code_string = WarehouseTransferDetailPage.GenerateErrorStringForPcAndEx(item, error_product_code_string, "product code");
                                    }
                                }

                                if (item.expire)
                                {
                                    if (!IsValidExpiryDate(warehouse.expires, warehouse.qty))
                                    {
                                        error_expire_string = WarehouseTransferDetailPage.GenerateErrorStringForPcAndEx(item, error_expire_string, "expire date");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(error_product_code_string))
            {
                await AlertDialog.ShowWarningDialog(error_product_code_string + ".");
                return false;
            }

            if (!string.IsNullOrWhiteSpace(error_expire_string))
            {
                await AlertDialog.ShowWarningDialog(error_expire_string + ".");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The type argument names which signature side is being confirmed, and null means a plain
        /// save. The method returns false only on a failed check or an exception. Once the API call
        /// returns, it returns true whether or not the server reported rows saved, and that outcome
        /// is shown as a toast.
        /// </summary>
        public async Task<bool> Save(WarehouseTransferDetailPage.scheck_type? type = null)
        {
            bool semaphoreTaken = false;
            try
            {
                // The checks short-circuit in order, so a failing serial or expiry check stops the
                // system date check and its alert.
                if (WarehouseTransfer is null || !(await IsValidProductCodesAndExpire()) || !await Functions.IsValidSystemDateTimeAndShowAlert()) return false;

                WarehouseTransfer.userid = Variables.CurrentUser?.userid;

                // The record stays dirty until a server save succeeds, which clears it further
                // down.
                if (!WarehouseTransfer.dirty)
                {
                    WarehouseTransfer.dirty = true;
                }

                if (!(WarehouseTransfer.from_warehouse is null)) 
                    WarehouseTransfer.from_warehouseid = WarehouseTransfer.from_warehouse.warehouseid;

                // Joins the date picker's date with the time picker's time into one timestamp;
                // seconds come from the TimeSpan.
                WarehouseTransfer.stocktransferdate = new DateTime(dpTransferDate.Date.Year, dpTransferDate.Date.Month, dpTransferDate.Date.Day, tpTransferDate.Time.Hours, tpTransferDate.Time.Minutes, tpTransferDate.Time.Seconds);

                if (Type == "in" || Type == "out")
                {
                    WarehouseTransfer.sttype = "A";

                    // The receive date is rewritten from the pickers only when one is already set,
                    // so a transfer that has not been received keeps a null receiveddate.
                    if (!(WarehouseTransfer.receiveddate is null))
                    {
                        WarehouseTransfer.receiveddate = new DateTime(dpReceiveDate.Date.Year, dpReceiveDate.Date.Month, dpReceiveDate.Date.Day, tpReceiveDate.Time.Hours, tpReceiveDate.Time.Minutes, tpReceiveDate.Time.Seconds);
                    }

                    // "out" must end with a destination: a picked warehouse or an existing
                    // non-empty id. "in" accepts either being absent.
                    if (!(WarehouseTransfer.to_warehouse is null))
                    {
                        WarehouseTransfer.to_warehouseid = WarehouseTransfer.to_warehouse.warehouseid;
                    }
                    else if (Type == "out" && WarehouseTransfer.to_warehouseid == Guid.Empty)
                    {

                        await Task.Delay(50);
                        await AlertDialog.ShowWarningDialog(AppResources.InvalidStockIn);
                        return false;
                    }
                    
                }
                else if(Type == "sdo")
                {
                    // Sale delivery orders count as received at the transfer time, and the
                    // customer id is stored in to_warehouseid.
                    WarehouseTransfer.sttype = "B";
                    WarehouseTransfer.receiveddate = new DateTime?(WarehouseTransfer.stocktransferdate);
                    if (WarehouseTransfer.sale_customer is null)
                    {
                        await Task.Delay(50);
                        await AlertDialog.ShowWarningDialog(AppResources.InvalidCustomer);
                        return false;
                    }
                    WarehouseTransfer.to_warehouseid = WarehouseTransfer.sale_customer.customerid;                   
                }
                else if (Type == "sdr")
                {
                    // Sale delivery returns reverse the direction: the customer id goes into
                    // from_warehouseid. For this reason CheckStockBalance, which reads
                    // from_warehouseid, skips "sdr".
                    WarehouseTransfer.sttype = "D";
                    WarehouseTransfer.receiveddate = new DateTime?(WarehouseTransfer.stocktransferdate);                    
                    if (WarehouseTransfer.sale_customer is null)
                    {
                        await Task.Delay(50);
                        await AlertDialog.ShowWarningDialog(AppResources.InvalidCustomer);
                        return false;
                    }
                    WarehouseTransfer.from_warehouseid = WarehouseTransfer.sale_customer.customerid;
                }

                // Snapshots the current rows into the record sent to the API.
                WarehouseTransfer.detail = WarehouseTransferDetailList.ToArray();

                // The semaphore is taken only after every early return, so those paths never hold
                // it. semaphoreTaken tells the catch block whether it must release.
                await Variables.semaphore.WaitAsync();
                semaphoreTaken = true;

                // Only records not yet on the server get a reference id, built from a prefix plus
                // the counter id, for example "SD" followed by CounterId for "sdo" and "sdr".
                if (!WarehouseTransfer.is_serverdata)
                {
                    var stockTransferDocNoPrefix = "ST";
                    if (Type == "in" || Type == "out")
                    {
                        stockTransferDocNoPrefix = "ST";
                    }
                    else if (Type == "sdo" || Type == "sdr")
                    {
                        stockTransferDocNoPrefix = "SD";
                    }

                    var counterCode = stockTransferDocNoPrefix + RalriVio.Globals.Variables.CounterId;
                    var commonResourceName = "warehouse_transfer";
                    var commonResourceIdName = "stocktransfer_ref_id";
                    WarehouseTransfer.stocktransfer_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(counterCode, commonResourceName, commonResourceIdName);
                }

                if (Variables.IsCloudStorageUse)
                {
                    // An issuer save looks for scheck_i_<id>.png. Any other type, null included,
                    // looks for scheck_r_<id>.png, but the upload below runs only for issuer or
                    // receiver.
                    var fileName = ((type == WarehouseTransferDetailPage.scheck_type.issuer) ? "scheck_i_" : "scheck_r_") + WarehouseTransfer.stocktransferid.ToString() + ".png";
                    MemoryStream memory_stream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(fileName), fileName);
                    if (memory_stream != null)
                    {
                        // The local image is stored under "w/i" or "w/r" with the name
                        // <stocktransferid>.jpeg, and the returned URL becomes that side's
                        // signature URL.
                        if (type == WarehouseTransferDetailPage.scheck_type.issuer)
                            WarehouseTransfer.scheck_i_url = await Functions.UploadToBlob(memory_stream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.Photo, "w/i", WarehouseTransfer.stocktransferid + ".jpeg");
                        else if (type == WarehouseTransferDetailPage.scheck_type.receiver)
                            WarehouseTransfer.scheck_r_url = await Functions.UploadToBlob(memory_stream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.Photo, "w/r", WarehouseTransfer.stocktransferid + ".jpeg");
                    }
                }

                // Confirming a side sets its flag to 1 and records the current user and local
                // time.
                if (!(type is null))
                {
                    if (type == WarehouseTransferDetailPage.scheck_type.issuer)
                    {
                        WarehouseTransfer.scheck_i = 1;
                        WarehouseTransfer.scheck_i_by = Variables.CurrentUser.userid;
                        WarehouseTransfer.scheck_i_dt = DateTime.Now;
                    }
                    else if (type == WarehouseTransferDetailPage.scheck_type.receiver)
                    {
                        WarehouseTransfer.scheck_r = 1;
                        WarehouseTransfer.scheck_r_by = Variables.CurrentUser.userid;
                        WarehouseTransfer.scheck_r_dt = DateTime.Now;
                    }
                }

                // A positive count from the API means the save succeeded. The record is then
                // marked clean and server-held, so a later save keeps its reference id.
                if (await APIAccess.warehouse_transfer.Save(WarehouseTransfer) > 0)
                {
                    WarehouseTransfer.dirty = false;
                    WarehouseTransfer.is_serverdata = true;
                    UpdateProgressOrDeliveredUI();                    
                    UpdateLockUnlockDelete();
                    // Tells the list page to reload warehouse transfers.
                    ShouldRefresh.IsShouldRefreshWarehouseTransfer = true;
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                }

                Variables.semaphore.Release();
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                if (semaphoreTaken) Variables.semaphore.Release();
                return false;
            }
        }

        /// <summary>
        /// Sets the lock flag in memory and saves. If Save returns false, the flag is not set back.
        /// </summary>
        private async Task LockUnlockData(bool _lock)
        {
            WarehouseTransfer.@lock = _lock;

            var saveSuccess = await Save();

            if (saveSuccess)
            {
                UpdateLockUnlockDelete();
            }         
        }

        /// <summary>
        /// Renders the document with its rows and stock adjustments into an image and prints it
        /// copy_count times. The print counts as successful if any copy succeeded, and with
        /// copy_count 0 the not-printed message is shown. A successful print of an unlocked
        /// document locks it, which saves it again.
        /// </summary>
        private async Task Print()
        {
            if (WarehouseTransfer is null) return;
            if (!await Functions.CheckPrinterOption())
                return;

            try
            {
                var imgPath = await PdfHelper.InitPrintImageForWarehouseTransfer(WarehouseTransfer, WarehouseTransferDetailList.ToArray(), StockAdjustmentList);

                if (string.IsNullOrWhiteSpace(imgPath)) return;

                bool printSuccess = false;
                for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
                {
                    var isSuccess = await Functions.Print(imgPath);
                    printSuccess |= isSuccess;
                }

                if (!printSuccess)
                {
                    Functions.ShowToastForAndroidNotPrint(GetPrintNotSuccessMessage());
                }
                else
                {
                    if(!WarehouseTransfer.@lock)
                        await LockUnlockData(true);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IToast>().LongAlert(GetPrintNotSuccessMessage());
            }
        }

        /// <summary>
        /// Picks the not-printed message for the current kind; an unknown kind gives an empty
        /// string.
        /// </summary>
        private string GetPrintNotSuccessMessage()
        {
            switch (Type)
            {
                case "in":
                    return AppResources.NotPrintWarehouseIn;

                case "out":
                    return AppResources.NotPrintWarehouseOut;

                case "sdo":
                    return AppResources.NotPrintSaleDeliveryOrder;

                case "sdr":
                    return AppResources.NotPrintSaleDeliveryReturn;

                default:
                    return "";
            }
        }

        /// <summary>
        /// Recomputes button visibility and which regions can be edited. Pages opened from a scan
        /// show no delete, lock, unlock, print or save buttons. They show only the receive button,
        /// and only while the issuer side is unconfirmed.
        /// </summary>
        private void UpdateLockUnlockDelete()
        {
            IsShowDelete = WarehouseTransfer != null && !IsFromScan && !WarehouseTransfer.@lock && Functions.IsAccessPermission(PermissionId, PermissionStatus.Delete);

            IsShowLock = WarehouseTransfer != null && !IsFromScan && !WarehouseTransfer.@lock;

            // Unlock appears only when Lock is hidden, which means the record is locked.
            IsShowUnLock = WarehouseTransfer != null && !IsFromScan && !IsShowLock && Functions.IsAccessPermission(PermissionId, PermissionStatus.UnLock);

            IsShowPrint = WarehouseTransfer != null && !IsFromScan;

            IsShowReceive = WarehouseTransfer != null && IsFromScan && WarehouseTransfer.scheck_i == 0 && WarehouseTransfer.scheck_i_dt is null;

            PermissionStatus status = PermissionStatus.Edit;

            if (type == "in")
            {
                Title = (WarehouseTransfer.@lock ? Variables.LockIcon : "")+" " + AppResources.WarehouseInDetail;
                lblNo.Text = AppResources.WarehouseInNo;
                // On "in", edit rights are checked as Add until a receive date exists, and as Edit
                // after that; the other kinds always use Edit.
                status = WarehouseTransfer.receiveddate is null ? PermissionStatus.Add : PermissionStatus.Edit;
            }
            else if (type == "out")
            {
                Title = (WarehouseTransfer.@lock ? Variables.LockIcon : "")+ " " + AppResources.WarehouseOutDetail;
                lblNo.Text = AppResources.WarehouseOutNo;
                status = PermissionStatus.Edit;
            }
            else if (type == "sdo")
            {
                Title = (WarehouseTransfer.@lock ? Variables.LockIcon : "") + " " + AppResources.SaleDeliveryOrderDetail;
                lblNo.Text = AppResources.DeliveryNo;
                status = PermissionStatus.Edit;
            }
            else if (type == "sdr")
            {
                Title = (WarehouseTransfer.@lock ? Variables.LockIcon : "") + " " + AppResources.SaleDeliveryReturnDetail;
                lblNo.Text = AppResources.DeliveryReturnNo;
                status = PermissionStatus.Edit;
            }

            // Save also depends on the permission check against the transfer date.
            IsShowSave = WarehouseTransfer != null && !IsFromScan && !WarehouseTransfer.@lock && Functions.IsAccessPermission(PermissionId, status, WarehouseTransfer.stocktransferdate);

            // A locked record, or an "sdo" opened from a scan, disables every editing region, the
            // signature and attachment areas included when they exist.
            if (WarehouseTransfer.@lock || (Type == "sdo" && IsFromScan))
            {
                UpperLayout.IsEnabled = slAddLayout.IsEnabled = slDetailList.IsEnabled = false;

                if (slSignatureLayout != null) slSignatureLayout.IsEnabled = false;

                if(attachFrame != null) attachFrame.IsEnableLayout = false;
            }
            else
            {
                var isAccessPermission = Functions.IsAccessPermission(PermissionId, status, WarehouseTransfer.stocktransferdate);

                UpperLayout.IsEnabled = slAddLayout.IsEnabled = isAccessPermission;

                if (slSignatureLayout != null) slSignatureLayout.IsEnabled = isAccessPermission;

                if (attachFrame != null) attachFrame.IsEnableLayout = Functions.IsAccessPermission(PermissionId, status, WarehouseTransfer.stocktransferdate);

                if (Type == "out" 
                    || Type == "sdo" 
                    || Type == "sdr")
                {
                    slDetailList.IsEnabled = Functions.IsAccessPermission(PermissionId, status, WarehouseTransfer.stocktransferdate);
                }
                else if (Type == "in")
                {
                    // On "in", the row list stays enabled whatever the permission.
                    slDetailList.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and checks the server connection, then deletes on the server. The
        /// local copy is removed only when the server reports a positive count. Afterwards it
        /// returns to the scan page when the page was opened from a scan, and otherwise removes
        /// this page from the navigation stack.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?")) return;

                if (!await Functions.IsConnectedWithServerAndShowAlert() ) return;

                if (await APIAccess.warehouse_transfer.Delete(WarehouseTransfer) > 0)
                {
                    //server data, local db is also has data
                    await DataAccess.WarehouseTransfer.DeleteAsync(WarehouseTransfer.stocktransferid);
                    // Clears the attachment change flag because the record no longer exists.
                    IsAttachmentDataChange = false;

                    ShouldRefresh.IsShouldRefreshWarehouseTransfer = true;

                    if (IsFromScan)
                        await Shell.Current.GoToAsync("//ScanQrPage");
                    else
                        Functions.RemovePageFromNavigationStack(typeof(WarehouseTransferDetailPage));
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Deletes only adjustments already on the server, after confirmation; local ones are
        /// ignored. StockAdjustmentList is not changed here.
        /// </summary>
        public async Task DeleteStockAdjustment(Models.StockAdjustment stockAdjustment)
        {
            try
            {
                if (stockAdjustment.is_serverdata)
                {
                    if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                    {
                        await APIAccess.stock_adjustment.Delete(stockAdjustment);                        
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        // on row delete button clicked
        void OnDelButtonCommand(object parameter)
        {
            // IsTappedDelete drops repeated taps while a delete is running.
            if (IsTappedDelete) return;

            Models.WarehouseTransferDetail deletedRow = parameter as Models.WarehouseTransferDetail;

            if (deletedRow is null) return;

            IsTappedDelete = true;

            // Rows are matched on both stocktransferid and detailno, and CalculateListNo renumbers
            // the rest after removal.
            var index = WarehouseTransferDetailList.FindIndex(w => w.stocktransferid == deletedRow.stocktransferid && w.detailno == deletedRow.detailno);
            if (index >= 0)
            {
                WarehouseTransferDetailList.RemoveAt(index);

                CalculateListNo();
            }

            IsTappedDelete = false;
        }

        async Task OnDelStockAdjustmentButtonCommand(object parameter)
        {
            // Shares the IsTappedDelete guard with row deletion, and the flag is held across the
            // awaited confirmation and server call. DeleteStockAdjustment catches its own errors,
            // so the flag is always cleared afterwards.
            if (IsTappedDelete) return;

            Models.StockAdjustment deletedRow = parameter as Models.StockAdjustment;

            if (deletedRow is null) return;

            IsTappedDelete = true;

            var index = StockAdjustmentList.FindIndex(w => w.stocktransferid == deletedRow.stocktransferid && w.stock_adjust_id == deletedRow.stock_adjust_id);
            if (index >= 0)
            {
                await DeleteStockAdjustment(StockAdjustmentList[index]);
            }

            IsTappedDelete = false;
        }
    }
}
