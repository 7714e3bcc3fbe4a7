/*
 * Loads a sale voucher into the entry page from the server or the local store, and handles saving,
 * prev/next navigation, printing, signatures, image attachments, locking and the stock balance
 * panel. Every load path passes a SaleVoucherSync through AssignVoucherObj and then
 * DoRequirementsAfterObjectChanged, and clears viewModel.Item_Expire_Balance_Dict so cached expiry
 * balances do not carry over between vouchers. Saves from elsewhere in this code go through
 * SaveVoucher, which validates, stamps delivery fields, calls viewModel.Save and, on failure,
 * calls CheckConflictVoucherOrNot. That method reloads from the server only while the global
 * Variables.IsConflictVoucher flag is set. The methods share VoucherObj, the IsVoucherDataChange
 * dirty flag, viewModel.IsNewVoucher and per-popup tap guard flags.
 */
using APIAccess;
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Fetches the voucher by id from the API when the server is reachable. If the API gives
        /// nothing, it falls back to the local record keyed by ServerDataVoucherId; offline, it
        /// goes straight to that local record. Customer and sale person are fetched separately and
        /// attached, so the page shows server-side copies of both.
        /// </summary>
        async Task GetVoucherFromServer(Guid voucherid)
        {
            try
            {
                // On a phone, when opened from the voucher list, the invoice tab is shown first;
                // the handler is called with a null sender and args.
                if (Variables.isPhone && IsFromVouList) { InvoiceTab_Tapped(null, null); }

                SaleVoucherSync tempSaleVoucher = new SaleVoucherSync();

                if (await Functions.IsConnectedWithServer())
                {
                    // The null-conditional means a voucher the API does not return yields null
                    // here rather than an exception, which triggers the local fallback below.
                    tempSaleVoucher = (await APIAccess.sale_voucher.Get(voucherid))?.ToDerived<Model.sale_voucher, SaleVoucherSync>();

                    if (tempSaleVoucher == null) { tempSaleVoucher = await DataAccess.SaleVoucher.GetWithChildAsync(Guid.Parse(ServerDataVoucherId)); }
                    // When neither source has the voucher, the method returns and the page keeps
                    // whatever VoucherObj it already held.
                    if (tempSaleVoucher == null) { return; }

                    // The assignment chain makes the voucher's sale_customer and
                    // viewModel.SaleCustomer the same object.
                    if (tempSaleVoucher.customerid != null) { tempSaleVoucher.sale_customer = viewModel.SaleCustomer = (await APIAccess.sale_customer.GetAsync(tempSaleVoucher.customerid.Value))?.ToDerived<Model.sale_customer, SaleCustomerSync>(); }
                    if (tempSaleVoucher.salepersonid != null) { tempSaleVoucher.sale_person = (await APIAccess.sale_person.GetAsync(tempSaleVoucher.salepersonid.Value))?.ToDerived<Model.sale_person, Models.SalePerson>(); }

                    // Marks the loaded voucher as server-sourced; the offline branch leaves this
                    // flag as stored locally.
                    tempSaleVoucher.is_serverdata = true;
                }
                else
                {
                    tempSaleVoucher = await DataAccess.SaleVoucher.GetWithChildAsync(Guid.Parse(ServerDataVoucherId));
                }

                // Details are converted to the mobile form before assignment, so everything after
                // AssignVoucherObj sees converted rows.
                tempSaleVoucher.sale_vouchers_details = await SaleManager.ConvertModelToMobileVoucherDetail(tempSaleVoucher.sale_vouchers_details);
                AssignVoucherObj(tempSaleVoucher);
                DoRequirementsAfterObjectChanged();

                // The expiry balance cache is cleared before the view model command reruns, so it
                // is rebuilt for this voucher only.
                viewModel.Item_Expire_Balance_Dict.Clear();
                ExcuteViewModelCommand();
                viewModel.IsNewVoucher = false;
                InvType = tempSaleVoucher.invtype;

                // The toolbar items are refreshed last, after InvType and IsNewVoucher are updated
                // for the loaded voucher.
                UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
            }
            catch (Exception ex)
            {
                // Popups left open by the caller are closed first so the error dialog is not
                // hidden behind them.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync();
                }

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Reads the voucher stored under VoucherId. If it is missing, a fresh object from
        /// GetNewObj is assigned instead. Unlike the server path, InvType is set before
        /// DoRequirementsAfterObjectChanged, and the customer comes from the voucher itself.
        /// </summary>
        async Task GetVoucherFromLocal()
        {
            try
            {
                if (Variables.isPhone && IsFromVouList) { InvoiceTab_Tapped(null, null); }

                var tempSaleVoucher = await DataAccess.SaleVoucher.GetWithChildAsync(Guid.Parse(VoucherId));

                // Only a found voucher clears IsNewVoucher; a missing one leaves the flag at its
                // current value rather than forcing it to true.
                if (tempSaleVoucher != null)
                { viewModel.IsNewVoucher = false; }

                viewModel.Item_Expire_Balance_Dict.Clear();
                AssignVoucherObj(tempSaleVoucher ?? GetNewObj());
                InvType = VoucherObj.invtype;
                DoRequirementsAfterObjectChanged();

                viewModel.SaleCustomer = VoucherObj.sale_customer;
                ExcuteViewModelCommand();

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when nothing changed or the user declines, and otherwise returns the
        /// SaveVoucher result. For example, with unsaved edits, if the user confirms and the save
        /// fails, false comes back and GoPrevNext stays on the current voucher.
        /// </summary>
        public async Task<bool> ConfirmVoucherSave()
        {
            bool confirmation = IsVoucherDataChange;
            if (confirmation)
            {
                confirmation = await AlertDialog.ShowConfirmationDialog(AppResources.VoucherConfirmation);
            }
            if (confirmation)
            {
                return await SaveVoucher(VoucherObj);
            }
            else
            {
                // Declining discards the pending change state, so the same edits are not prompted
                // for again.
                IsVoucherDataChange = false;
                return true;
            }
        }

        /// <summary>
        /// Acts only when the global conflict flag is set. It replaces the page's voucher with the
        /// server copy of the same voucherid, then clears both the global flag and the local dirty
        /// flag.
        /// </summary>
        async Task CheckConflictVoucherOrNot()
        {
            if (Variables.IsConflictVoucher)
            {
                // The loading indicator wraps the reload; GetVoucherFromServer closes open popups
                // itself if it fails.
                await AlertDialog.ShowLoading("Updating...");

                await GetVoucherFromServer(VoucherObj.voucherid);

                Variables.IsConflictVoucher = false;
                IsVoucherDataChange = false;

                await AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// Starts a new voucher for a customer the user picks; a cancelled dialog (null Customer)
        /// leaves the page unchanged. The command reruns with true only when the new customer's
        /// priceid differs from the current one.
        /// </summary>
        async Task CreateNewVoucherByCustomer()
        {
            // When CheckPleaseSync reports true, the view model command reruns before the customer
            // dialog opens.
            if (await Functions.CheckPleaseSync())
            {
                ExcuteViewModelCommand();
            }

            Customer = await CustomerChooseDialog.ChooseCustomerData();
            if (Customer != null)
            {
                if (IsDeliverVoucher) { IsDeliverVoucher = false; }

                // An InvType of "t" is replaced by "s" before GetNewObj builds the new voucher.
                if (InvType == "t") { InvType = "s"; }

                // With the same priceid, this branch is skipped and viewModel.SaleCustomer keeps
                // the previous customer object.
                if (viewModel.SaleCustomer.priceid != Customer.priceid)
                {
                    viewModel.SaleCustomer = Customer;

                    ExcuteViewModelCommand(true);
                }

                viewModel.Item_Expire_Balance_Dict.Clear();

                var vobject = GetNewObj();
                // The voucher's priceid is copied from its own sale_customer, as set up by
                // GetNewObj.
                vobject.priceid = vobject.sale_customer.priceid;
                // The transport fee uses the new voucher's invtype.
                vobject.transport_fee = await SaleManager.GetTownshipDeliveryByCity(Customer.cityid, vobject.invtype);

                // Assigned only after transport_fee is filled, so DoRequirementsAfterObjectChanged
                // sees the fee.
                AssignVoucherObj(vobject);
                DoRequirementsAfterObjectChanged();

                await AlertDialog.ShowLoading(AppResources.Loading);

                // The customer balance is assigned and the item tab opened while the loading
                // indicator is up.
                AssignCustomerBalance();
                ItemTab_Tapped(null, null);

                await AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// The only rule checked is note length: a 101-character note shows the warning and returns
        /// false, while a null, empty or whitespace note passes.
        /// </summary>
        async Task<bool> CheckValidation()
        {
            if (!string.IsNullOrWhiteSpace(VoucherObj.note) && VoucherObj.note.Length > 100)
            {
                await AlertDialog.ShowWarningDialog(AppResources.NoteWarningMax_100);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when the server is reachable, the item type is 0 or 3, and
        /// SaleManager's check returns false. Offline, or for any other item type, the quantity is
        /// always accepted.
        /// </summary>
        async Task<bool> CheckStockBalance(Models.Item item, decimal qty)
        {
            if (await Functions.IsConnectedWithServer())
            {
                if (item.item_type == 0 || item.item_type == 3)
                {
                    bool isStockBalanceOver = await SaleManager.CheckStockBalance(item.itemid, viewModel.CurrentWarehouse.branchid, qty, VoucherObj, viewModel.ItemDict);

                    if (isStockBalanceOver == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Offers to save first; if ConfirmVoucherSave returns false, for example after a failed
        /// save, the page does not move. Neighbours are found by voucher_ref_id, and running past
        /// either end starts a new voucher through the customer dialog.
        /// </summary>
        async Task GoPrevNext(bool IsPrev)
        {
            if (await ConfirmVoucherSave())
            {
                SaleVoucherSync tempVoucher;

                if (IsPrev)
                {
                    tempVoucher = await DataAccess.SaleVoucher.GetPrevious(VoucherObj.voucher_ref_id);
                }
                else
                {
                    tempVoucher = await DataAccess.SaleVoucher.GetNext(VoucherObj.voucher_ref_id);
                }

                if (tempVoucher == null)
                {
                    await CreateNewVoucherByCustomer();
                }
                else
                {
                    // A voucher reached by navigation is never treated as a delivery voucher.
                    if (IsDeliverVoucher) { IsDeliverVoucher = false; }

                    viewModel.IsNewVoucher = false;
                    viewModel.Item_Expire_Balance_Dict.Clear();
                    // The same assign-then-refresh order as the local load path, with the customer
                    // taken from the loaded voucher.
                    AssignVoucherObj(tempVoucher);
                    InvType = VoucherObj.invtype;
                    DoRequirementsAfterObjectChanged();
                    viewModel.SaleCustomer = VoucherObj.sale_customer;
                    UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                    // The loading indicator is shown and hidden immediately; no work runs between
                    // the two calls.
                    await AlertDialog.ShowLoading(AppResources.Loading);
                    await AlertDialog.HideLoading();
                }
            }
        }

        /// <summary>
        /// Publishes VoucherObj to vd.Data, refreshes the page and toolbar, and then persists the
        /// lock and print count to the local store. A null VoucherObj does nothing.
        /// </summary>
        async Task DoProcessAfterPrint()
        {
            if (VoucherObj == null) { return; }

            vd.Data = VoucherObj;

            DoRequirementsAfterObjectChanged();
            UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
            await DataAccess.SaleVoucher.UpdateLockUnLockAndPrintCount(VoucherObj);
        }

        /// <summary>
        /// Opens the printed PDF view, and IsTappedPrintedView blocks repeated taps. With no
        /// url_v_pdf, the user is asked to sign and print; with one, a preview popup for that URL
        /// is shown. The finally block clears the guard once PushAsync or the sign-and-print path
        /// returns, including after an error.
        /// </summary>
        private async Task InitComponentForPrintedView()
        {
            try
            {
                if (IsTappedPrintedView) { return; }

                IsTappedPrintedView = true;

                if (!await Functions.IsInternetAvailableAndShowAlert()) { return; }

                if (string.IsNullOrWhiteSpace(VoucherObj.url_v_pdf))
                {
                    bool boolResponse = await DisplayAlert(Variables.AppName, AppResources.PrintedViewWarning, AppResources.Yes, AppResources.Cancel);

                    if (boolResponse)
                    {
                        // Customer signature is requested only when the MsCs option is on and this
                        // is not a delivery voucher. A failed sign-and-print runs the conflict
                        // check and skips the post-print update.
                        if (!await SaleManager.SignAndPrint(VoucherObj, Options.options.MsSps, Options.options.MsCs && !IsDeliverVoucher)) { await CheckConflictVoucherOrNot(); return; }

                        IsVoucherDataChange = false;

                        await DoProcessAfterPrint();
                    }
                }
                else
                {
                    PopupPrintPreview popupPage = new PopupPrintPreview(null, VoucherObj.url_v_pdf);
                    popupPage.Appearing += async (sd, er) =>
                    {
                        // The action is cleared before the handler is added, so each appearance
                        // leaves exactly one print handler; otherwise every reappearance would add
                        // another one and print the voucher again.
                        popupPage.PrintedView_PrintAction = null;
                        popupPage.PrintedView_PrintAction += async (string printImagePath) =>
                        {
                            if (await SaleManager.IsValidToPrint(VoucherObj) == false)
                            {
                                return;
                            }

                            // The copy flag is set globally before printing, and nothing in this
                            // method resets it afterwards.
                            Variables.IsShowCopyInPrint = true;
                            await SaleManager.Print(VoucherObj, printImagePath);
                            await DoProcessAfterPrint();

                            return;
                        };
                        await Task.Delay(100);
                    };

                    await PopupNavigation.Instance.PushAsync(popupPage, false);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedPrintedView = false;
            }
        }

        /// <summary>
        /// Renders a preview image that includes the previous balance. A null image path ends
        /// quietly after the loading indicator is hidden. The guard flag is reset by hand on every
        /// exit path, since there is no finally block.
        /// </summary>
        private async Task InitComponentForPrintpreview()
        {
            try
            {
                if (IsTappedPrintPreview) { return; }

                IsTappedPrintPreview = true;

                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                decimal previousBalance = await SaleManager.GetVoucherPreviousBalance(VoucherObj);
                string imgPath = await PdfHelper.InitPrintImage(VoucherObj, previousBalance);

                await AlertDialog.HideLoading();

                // The loading indicator was already hidden above, so this early exit only needs to
                // release the guard.
                if (imgPath == null) { IsTappedPrintPreview = false; return; }

                PopupPrintPreview popupPage = new PopupPrintPreview(imgPath, null);
                popupPage.Appearing += async (sd, er) =>
                {
                    await Task.Delay(100);
                };

                await PopupNavigation.Instance.PushAsync(popupPage, false);

                IsTappedPrintPreview = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();

                IsTappedPrintPreview = false;

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Shows the stock checker signature pad for a single signature saved as
        /// "sc_&lt;voucherid&gt;.png", the same name SaveVoucher reads when uploading a delivery
        /// voucher's signature. Signing saves the voucher.
        /// </summary>
        private async Task InitComponentForStockCheckerSignaturePad()
        {
            if (IsOpenedSignaturePopup) { return; }

            IsOpenedSignaturePopup = true;

            List<Models.Signature> taskList = new List<Models.Signature>()
            {
                new Models.Signature
                {
                    filename = "sc_" + VoucherObj.voucherid.ToString() + ".png",
                    title = AppResources.StockCheckerSign,
                    IsOnlyShowSignImage = false
                }
            };

            PopupSignaturePad popupPage = new PopupSignaturePad(taskList);
            // The sign handler is added on each appearance and cleared on disappearance, so one
            // save runs per sign.
            popupPage.Appearing += (sd, er) =>
            {
                popupPage.SignAction += async () =>
                {
                    await SaveVoucher(VoucherObj);
                };
            };

            popupPage.Disappearing += (sd, er) =>
            {
                popupPage.SignAction = null;
            };

            await PopupNavigation.Instance.PushAsync(popupPage, false);

            IsOpenedSignaturePopup = false;
        }

        /// <summary>
        /// Assigns a new voucher_ref_id and saves. Online, the id is generated through the API
        /// helper from a type-based prefix plus CounterId. Offline, the local generator uses the
        /// page's InvType rather than saleVoucher.invtype.
        /// </summary>
        async Task ChangeInvoice(SaleVoucherSync saleVoucher)
        {
            if (await Functions.IsConnectedWithServer())
            {
                string prefix = SaleManager.GetVoucherPrefixByType(saleVoucher.invtype, saleVoucher.is_remainingstock) + Variables.CounterId;
                saleVoucher.voucher_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(prefix, "sale_voucher", "voucher_ref_id");
            }
            else
            {
                saleVoucher.voucher_ref_id = await DataAccess.SaleVoucher.GetNewVoucherId(InvType, saleVoucher.is_remainingstock);
            }

            await SaveVoucher(saleVoucher);
        }

        /// <summary>
        /// Refreshes the linked task list for an existing voucher when the list is empty or the
        /// global refresh flag is set. The date range comes from the saved filter, or is today to
        /// today when no filter exists.
        /// </summary>
        async Task UpdateTask()
        {
            if (!viewModel.IsNewVoucher)
            {
                // When taskListView.viewModel is null, only the refresh flag can trigger the
                // reload.
                if ((taskListView.viewModel != null && taskListView.viewModel.DataList.Count < 1) || ShouldRefresh.IsShouldRefreshSaleTaskInfo)
                {
                    if (VoucherObj != null)
                    {
                        var sdate = DateTime.Today;
                        var edate = DateTime.Today;
                        Models.FilterField filter = await DataAccess.FilterField.GetAsync();

                        if (filter != null)
                        {
                            sdate = filter.sdate;
                            edate = filter.edate;
                        }

                        taskListView.GetData(this.GetTaskRefTypeByInvType(), VoucherObj.voucherid.ToString(), sdate, edate, VoucherObj.customerid.ToString());
                    }
                    // The refresh flag is cleared even when VoucherObj is null and no data was
                    // requested.
                    ShouldRefresh.IsShouldRefreshSaleTaskInfo = false;
                }
            }
        }

        /// <summary>
        /// Online with cloud storage, any previous blob is deleted, the new image is uploaded under
        /// a random jpeg name, and the local copy is removed. Offline, the image is saved locally
        /// as attach_&lt;voucherid&gt;.jpeg and the voucher is saved after url_attach is set to
        /// that local path.
        /// </summary>
        async Task SaveAttachmentFile(Stream stream)
        {
            try
            {
                // A null stream returns before the loading indicator appears, so nothing is left
                // to hide.
                if (stream == null) { return; }

                await AlertDialog.ShowLoading("Attaching image...");

                if (Functions.IsInternetAvailable())
                {
                    if (Variables.IsCloudStorageUse && stream != null)
                    {
                        if (!string.IsNullOrWhiteSpace(VoucherObj.url_attach) || Path.GetExtension(VoucherObj.url_attach) == ".png")
                        {
                            await BlobStorage.DeleteFileAsync(VoucherObj.url_attach);
                        }

                        VoucherObj.url_attach = await Functions.UploadToBlob(stream, Variables.AppId, BlobStorage.MediaType.Image, "i", Guid.NewGuid().ToString() + ".jpeg");
                        url_attach = VoucherObj.url_attach;

                        if (!string.IsNullOrWhiteSpace(VoucherObj.url_attach))
                        {
                            // The local jpeg copy is removed only when the upload returned a URL.
                            Functions.DeleteAttachmentFromLocal(VoucherObj.voucherid.ToString(), "attach_" + VoucherObj.voucherid.ToString() + ".jpeg");
                        }
                    }

                    // The server record is updated on every online path, with or without cloud
                    // storage. A positive count means rows were changed, and only then is dirtyat
                    // pulled back from the server.
                    if (await APIAccess.sale_voucher.UpdateUrlAttach(VoucherObj) > 0)
                    {
                        var tempdate = APIAccess.sale_voucher.GetDirtyAt(VoucherObj.voucherid);
                        if (tempdate != null) { VoucherObj.dirtyat = tempdate.Value; }

                        // The local row is rewritten only for a dirty voucher, keeping its attach
                        // URL and dirtyat in step with the server.
                        if (VoucherObj.dirty) { await DataAccess.SaleVoucher.UpdateAttachUrlDirtyAtAsync(VoucherObj); }

                        DependencyService.Get<IToast>().LongAlert("Attach image saved.");
                    }
                }
                else
                {
                    if (stream != null)
                    {
                        Functions.SaveAttachmentToLocal(VoucherObj.voucherid.ToString(), "attach_" + VoucherObj.voucherid.ToString() + ".jpeg", stream);
                    }

                    VoucherObj.url_attach = Functions.GetAttachmentPathFromLocal(VoucherObj.voucherid.ToString(), "attach_" + VoucherObj.voucherid.ToString() + ".jpeg");
                    url_attach = VoucherObj.url_attach;

                    // Offline, the full voucher is saved through SaveVoucher, so validation and
                    // conflict handling apply here too.
                    await SaveVoucher(VoucherObj);

                    DependencyService.Get<IToast>().LongAlert("Attach image saved.");
                }

                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Removes the attachment. The blob is deleted only when a URL exists and the internet is
        /// up, and the local jpeg is always removed. The cleared URL is written to the server when
        /// it is reachable, and otherwise saved locally through SaveVoucher.
        /// </summary>
        async Task DeleteAttachmentFile()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(VoucherObj.url_attach) && Functions.IsInternetAvailable())
                {
                    await BlobStorage.DeleteFileAsync(VoucherObj.url_attach);
                }

                Functions.DeleteAttachmentFromLocal(VoucherObj.voucherid.ToString(), "attach_" + VoucherObj.voucherid.ToString() + ".jpeg");

                VoucherObj.url_attach = "";
                url_attach = VoucherObj.url_attach;

                if (await Functions.IsConnectedWithServer())
                {
                    if (await APIAccess.sale_voucher.UpdateUrlAttach(VoucherObj) > 0)
                    {
                        var tempdate = APIAccess.sale_voucher.GetDirtyAt(VoucherObj.voucherid);
                        if (tempdate != null) { VoucherObj.dirtyat = tempdate.Value; }

                        DependencyService.Get<IToast>().LongAlert("Deleted image.");
                    }
                }
                else
                {
                    await SaveVoucher(VoucherObj);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Applies a voucher returned from the payment flow and then acts on type: "save" saves it,
        /// "print" and "offset" run the conflict check first, and any other value only reassigns
        /// it. A detected conflict returns early, so the colour and title refresh at the end is
        /// skipped.
        /// </summary>
        async Task SaveVoucherFromPayment(SaleVoucherSync saleVoucher, string type)
        {
            saleVoucher.sale_vouchers_details = await SaleManager.ConvertModelToMobileVoucherDetail(saleVoucher.sale_vouchers_details);
            AssignVoucherObj(saleVoucher);
            DoRequirementsAfterObjectChanged();

            if (type == "save")
            {
                await SaveVoucher(saleVoucher);
            }
            else if (type == "print")
            {
                if (Variables.IsConflictVoucher) { await CheckConflictVoucherOrNot(); return; }

                // On the print path, an unlocked delivery voucher is saved; every other case only
                // updates the UI.
                if (IsDeliverVoucher && !saleVoucher.@lock)
                {
                    await SaveVoucher(saleVoucher);
                }
                else
                {
                    UpdateUIAfterSavePayment(saleVoucher);
                }
            }
            else if (type == "offset")
            {
                if (Variables.IsConflictVoucher) { await CheckConflictVoucherOrNot(); return; }
                UpdateUIAfterSavePayment(saleVoucher);
            }

            ChangeColorAndVoucherType(saleVoucher.invtype);
            AssignTitle();
        }

        /// <summary>
        /// All save paths in this code pass through here. Validation runs first, and a delivery
        /// voucher gets its delivered flag, which one depending on From, plus scheck set to 1. The
        /// stock checker signature is uploaded when cloud storage is on. The signature lookup and
        /// url_cs_sign both use VoucherObj rather than the saleVoucher argument.
        /// </summary>
        private async Task<bool> SaveVoucher(SaleVoucherSync saleVoucher)
        {
            if (!await CheckValidation()) { return false; }

            if (IsDeliverVoucher)
            {
                if (From == "delivertogate")
                {
                    saleVoucher.isdelivered2 = true;
                }
                else if (From == "deliver")
                {
                    saleVoucher.isdelivered = true;
                }
                saleVoucher.scheck = 1;

                if (Variables.IsCloudStorageUse)
                {
                    var scFileName = "sc_" + VoucherObj.voucherid.ToString() + ".png";
                    var scSignStream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(scFileName), scFileName);

                    // A missing local signature file just skips the upload; the save still goes
                    // ahead.
                    if (scSignStream != null)
                    {
                        VoucherObj.url_cs_sign = await Functions.UploadToBlob(scSignStream, Variables.AppId, BlobStorage.MediaType.Image, "i", VoucherObj.voucherid.ToString() + "_cs.png");
                    }
                }
            }

            bool isSaveSuccess = await viewModel.Save(saleVoucher);

            // The dirty flag stays true only when it was already true and the save failed: true
            // with success gives false, and false with failure stays false.
            IsVoucherDataChange = IsVoucherDataChange && !isSaveSuccess;
            if (isSaveSuccess)
            {
                vd.Data = VoucherObj;

                if (IsDeliverVoucher) { viewModel.ShowDeliver = false; }

                await viewModel.GetTempSaleVoucherData();

                UpdateLockDeletePrintToolbarItemVisible(saleVoucher);
            }
            else
            {
                // A failed save reloads from the server only when the global conflict flag was set
                // by the save attempt.
                await CheckConflictVoucherOrNot();
            }

            return isSaveSuccess;
        }

        /// <summary>
        /// Sets the new lock value first and sends it. If the call fails, the previous value is
        /// restored and the conflict check runs; on success, the change flag is cleared.
        /// </summary>
        async Task LockUnlock(bool islock)
        {
            var temp_lock = Functions.CloneObj<bool>(VoucherObj.@lock);

            VoucherObj.@lock = islock;

            if (await SaleManager.LockUnlockVoucher(VoucherObj, IsVoucherDataChange))
            {
                vd.Data = VoucherObj;
                UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                IsVoucherDataChange = false;
            }
            else
            {
                VoucherObj.@lock = temp_lock;
                await CheckConflictVoucherOrNot();
            }
        }

        /// <summary>
        /// Builds a one-row panel showing the stock balance of SelectedDetail's item. Payable
        /// balances are read for the user's branch and default warehouse and reduced to one figure
        /// using the current warehouse's branch. Errors show a dialog and return null, so callers
        /// must handle null.
        /// </summary>
        async Task<StackLayout> InitializeStockBalance()
        {
            try
            {
                var now = DateTime.Now;
                // The cutoff is the end of today: at 10:15 on any day it becomes 23:59:59 of that
                // same day.
                DateTime dt = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                var balance_list_payable = (await APIAccess.item.GetItemWarehouseBalancePayableByBranch(SelectedDetail.itemid.Value, Variables.CurrentUser.branchid, Variables.CurrentUser.default_warehouseid, dt)).ToList();

                decimal balance = 0;

                balance = SaleManager.CalculateStockBalanceByOption(viewModel.CurrentWarehouse.branchid, balance_list_payable);

                var lblsb = new Label
                {
                    Text = AppResources.StockBalance + " : ",
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    TextColor = balance > 0 ? Color.Black : Color.Red
                };

                var valuesb = new Label
                {
                    Text = Functions.GetNumberFormattedString(balance, Options.options.SDECP),
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    TextColor = balance > 0 ? Color.Black : Color.Red
                };

                Grid Content = new Grid();

                Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Star widths of 0.7 and 1 give the label about 41% of the row and the value about
                // 59%.
                Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
                Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Content.Children.Add(lblsb, 0, 0);
                Content.Children.Add(valuesb, 1, 0);

                return new StackLayout
                {
                    Children =
                    {
                        Content
                    },
                    Spacing = 0,
                    Padding = new Thickness(0, 15, 0, 0)
                };
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
                return null;
            }
        }
    }
}
