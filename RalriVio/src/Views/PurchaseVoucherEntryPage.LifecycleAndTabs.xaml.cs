/*
 * Runs the purchase voucher entry page's layout switching between phone and tablet, its lifecycle
 * and back navigation, its toolbar command dispatcher, tag editing, tab switching and attachment
 * adding. The size handlers choose column widths and the active tab from Variables.isPhone. The
 * phone gets the item tab with next/prev hidden, and the tablet gets the invoice tab with both
 * panes side by side. Both back paths (the Shell back button and the hardware back key) leave only
 * after ConfirmVoucherSave returns true. Then they either go to the scan route for delivery
 * vouchers or remove this page from the stack. Re-entrant taps are blocked by flags: isBusy for
 * toolbar commands, and IsTappedTag, IsTappedHelp, IsTappedExpensePlus and IsTappedAttach for
 * popups and navigation.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Reapplies the layout whenever the main grid resizes. On a phone it hides next/prev and
        /// switches to the item tab unless the detail tab was tapped. On a tablet IsTappedDetail is
        /// cleared first, so the check below always passes and the invoice tab is reselected. The
        /// item column count is recomputed last because it depends on the widths set here.
        /// </summary>
        private void gLayout_SizeChanged(object sender, EventArgs e)
        {
            if (Variables.isPhone)
            {
                if (viewModel.ShowNext)
                {
                    viewModel.ShowNext = false;
                }

                if (viewModel.ShowPrev)
                {
                    viewModel.ShowPrev = false;
                }

                if (IsTappedDetail == false)
                {
                    ItemTab_Tapped(null, null);
                }

                bvcold.Width = new GridLength(0, GridUnitType.Absolute);
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                custom_cold.Width = 0;
                // fVtype shows only when a voucher is loaded and its invtype is "r" or "o"; a null
                // voucher hides it.
                fVtype.IsVisible = PurchaseVoucher != null && (PurchaseVoucher.invtype == "r" || PurchaseVoucher.invtype == "o");
            }
            else
            {
                if (viewModel.ShowNext == false)
                {
                    viewModel.ShowNext = true;
                }

                if (viewModel.ShowPrev == false)
                {
                    viewModel.ShowPrev = true;
                }

                if (IsTappedDetail)
                {
                    IsTappedDetail = false;
                }

                if (IsTappedDetail == false)
                {
                    InvoiceTab_Tapped(null, null);
                }

                // On a tablet the detail pane and the item list sit side by side, so both are made
                // visible and get star widths (1 and 1.5).
                fVdetail.IsVisible = true;
                vd.IsVisible = true;
                cold.Width = new GridLength(1, GridUnitType.Star);
                custom_cold.Width = new GridLength(1, GridUnitType.Star);
                itemcold.Width = new GridLength(1.5, GridUnitType.Star);
                multi_cold.Width = 0;
                bvcold.Width = 1.5;
                fVtype.IsVisible = false;
            }
            CalculateItemColumnCount();
        }

        /// <summary>
        /// Recomputes how many attachment columns fit whenever the attachment area changes size.
        /// </summary>
        private void slAttachment_SizeChanged(object sender, EventArgs e)
        {
            CalculateAttachmentColumnCount();
        }

        /// <summary>
        /// Stores the allocated width in DeviceWidth and swaps between the mobile tab grid and the
        /// tablet tab stack. It also sets the matching label flags on the view model, so bindings
        /// show the right caption set. The title is reassigned after the layout is settled.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceWidth = width;

            if (Variables.isPhone)
            {
                gTabMobile.IsVisible = true;
                slTabTablet.IsVisible = false;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
                // Chained assignment sets both columns to zero width through GridLength's implicit
                // conversion from double, which gives an absolute length.
                itemunit_cold.Width = pi_cold.Width = 0;
                barcode_cold.Width = group_cold.Width = remark_cold.Width = 0;
                // On a phone the separate unit, pi, barcode, group and remark columns collapse.
                // The combined pi_multi (1.5*) and expdate_remark (1*) columns take their place.
                pi_multi_cold.Width = new GridLength(1.5, GridUnitType.Star);
                expdate_remark_cold.Width = new GridLength(1, GridUnitType.Star);

                rowd.Height = GridLength.Auto;
            }
            else
            {
                gTabMobile.IsVisible = false;
                slTabTablet.IsVisible = true;
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
                // On a tablet this is the reverse: the separate columns get star widths, the
                // combined ones collapse, and rowd drops to zero height.
                barcode_cold.Width = group_cold.Width = remark_cold.Width = new GridLength(1, GridUnitType.Star);
                pi_multi_cold.Width = expdate_remark_cold.Width = 0;
                itemunit_cold.Width = new GridLength(1.5, GridUnitType.Star);
                pi_cold.Width = new GridLength(1, GridUnitType.Star);
                rowd.Height = 0;
            }

            AssignTitle();
        }

        /// <summary>
        /// Rebuilds the Shell back-button behaviour, refreshes badges and validation, and reloads
        /// items when needed. It then focuses the search bar for barcode scanning. Any exception is
        /// shown in an error dialog, since this is async void.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var pagestack = Shell.Current.Navigation.NavigationStack.ToList();
                // Cleared first so that a behaviour installed on an earlier appearance does not
                // remain once this page is the only one on the stack.
                Shell.SetBackButtonBehavior(this, null);
                if (pagestack.Count > 1)
                {
                    Shell.SetBackButtonBehavior(this, new BackButtonBehavior()
                    {
                        Command = new Command(async () =>
                        {
                            if (await ConfirmVoucherSave())
                            {
                                if (IsDeliverVoucher)
                                {
                                    await Shell.Current.GoToAsync("//ScanQrPage");
                                }
                                else
                                {
                                    Functions.RemovePageFromNavigationStack(typeof(PurchaseVoucherEntryPage));
                                }
                            }
                        })
                    });
                }

                SetVoucherQtyBadge();
                SetValidation();
                // Items load when the list is empty or when the shared ShouldRefresh flag is set.
                // The flag is cleared right after the command is executed so the next appearance
                // does not reload again.
                if (viewModel.DataItemList.Count < 1 || ShouldRefresh.IsShouldRefreshDataInPurchaseVoucher)
                {
                    viewModel.LoadItemsCommand.Execute(null);
                    ShouldRefresh.IsShouldRefreshDataInPurchaseVoucher = false;
                }

                UpdatePurchaseExpense();

                // With the MsBsm option on, the search bar becomes barcode input. It gets focus
                // after a short delay: 200 ms on Android, 300 ms on iOS, none elsewhere.
                if (Options.options.MsBsm)
                {
                    sbSearch.Placeholder = AppResources.ScanBarcode;
                    if (Device.RuntimePlatform == "Android")
                    {
                        await Task.Delay(200);
                    }

                    if (Device.RuntimePlatform == "iOS")
                    {
                        await Task.Delay(300);
                    }

                    sbSearch.Focus();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Reacts only to "VoucherObjChange". It marks the voucher as changed, reassigns it and
        /// replaces the detail list with the new voucher's details. obj must be a
        /// Models.PurchaseVoucher, because the cast result's details are read directly.
        /// </summary>
        private void OnDetailDataChanged(string type, object obj)
        {
            if (type == "VoucherObjChange")
            {
                IsVoucherDataChange = true;
                var temp = obj as Models.PurchaseVoucher;
                AssignVoucherObj(temp);
                PurchaseVoucherDetailList.ReplaceRange(temp.purchase_vouchers_details);
            }
        }

        /// <summary>
        /// Returns true so the hardware back key is always consumed. The actual leave runs later on
        /// the main thread and only after the save confirmation succeeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (await ConfirmVoucherSave())
                    {
                        if (IsDeliverVoucher)
                        {
                            await Shell.Current.GoToAsync("//ScanQrPage");
                        }
                        else
                        {
                            Functions.RemovePageFromNavigationStack(typeof(PurchaseVoucherEntryPage));
                        }
                    }
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });
            return true;
        }

        /// <summary>
        /// Clears a non-blank search filter when the page is left, so the list is unfiltered on
        /// return.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!string.IsNullOrWhiteSpace(viewModel.SearchText))
            {
                viewModel.SearchText = "";
            }
        }

        /// <summary>
        /// Dispatches a toolbar command by its string parameter; an unknown parameter does nothing.
        /// isBusy rejects a second command while one is still awaiting. The finally block resets
        /// the flag on every exit, including the early returns after a declined confirmation and
        /// exceptions.
        /// </summary>
        private async Task InitializeCommand(object parameter)
        {
            if (isBusy)
            {
                return;
            }

            isBusy = true;
            try
            {
                switch (parameter)
                {
                    case "previous": await GoPrevNext(true); break;
                    case "next": await GoPrevNext(false); break;
                    // A new voucher for the supplier is created only after the current one has
                    // been confirmed or saved.
                    case "newvoucher":
                        if (!await ConfirmVoucherSave())
                        {
                            return;
                        }

                        await CreateNewVoucherBySupplier();
                        break;
                    case "requesteditems": await OpenPurchaseRequestItemsPopup(); break;
                    // Both conversions ask for confirmation with the voucher_ref_id placed between
                    // resource strings. They differ only in is_remainingstock: false for a
                    // purchase invoice, true for a proforma. ChangeInvoice then receives the
                    // flagged voucher.
                    case "changetopurchaseinvoice":
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + PurchaseVoucher.voucher_ref_id + " " + AppResources.ConfirmConvertToPurchaseVoucher))
                        {
                            return;
                        }

                        PurchaseVoucher.is_remainingstock = false;
                        await ChangeInvoice(PurchaseVoucher);
                        break;
                    case "changetoproforma":
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + PurchaseVoucher.voucher_ref_id + " " + AppResources.ConfirmConvertToProformaPurchase))
                        {
                            return;
                        }

                        PurchaseVoucher.is_remainingstock = true;
                        await ChangeInvoice(PurchaseVoucher);
                        break;
                    // Leaving for the supplier dashboard needs a server connection first and then
                    // the save confirmation. Failing either one keeps the user here.
                    case "supplierdashboard":
                        bool ok = await Functions.IsConnectedWithServerAndShowAlert(null);
                        if (ok)
                        {
                            ok = await ConfirmVoucherSave();
                        }
                        if (!ok)
                        {
                            return;
                        }

                        Functions.RemovePageFromNavigationStack(null);
                        break;
                    case "voucherlist":
                        if (!await ConfirmVoucherSave())
                        {
                            return;
                        }

                        await Shell.Current.GoToAsync("//PurchaseVoucherListPage");
                        break;
                    case "details": await OpenDetailPopup(); break;
                    // If printing fails, the voucher is checked for a conflict and nothing else
                    // happens. On success the change flag is cleared before post-print processing
                    // runs.
                    case "print":
                        if (!await PurchaseManager.Print(PurchaseVoucher, null))
                        {
                            await CheckConflictVoucherOrNot();
                            return;
                        }

                        IsVoucherDataChange = false;
                        await DoProcessAfterPrint();
                        break;
                    case "preview": await InitComponentForPrintpreview(); break;
                    case "lock": await LockUnlock(true); break;
                    case "unlock": await LockUnlock(false); break;
                    // Deletion requires a confirmation and a successful view-model delete. Then
                    // the page leaves: delivery vouchers go to the scan route. Otherwise the page
                    // is popped when something lies beneath it; if not, it goes to the voucher
                    // list route, since there is nothing to pop back to.
                    case "delete":
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                        {
                            return;
                        }

                        if (!await viewModel.Delete(PurchaseVoucher))
                        {
                            return;
                        }

                        IsVoucherDataChange = false;

                        if (IsDeliverVoucher)
                        {
                            await Shell.Current.GoToAsync("//ScanQrPage");
                        }
                        else
                        {
                            if (Shell.Current.Navigation.NavigationStack.Count > 1)
                            {
                                Functions.RemovePageFromNavigationStack(typeof(PurchaseVoucherEntryPage));
                            }
                            else
                            {
                                await Shell.Current.GoToAsync("//PurchaseVoucherListPage");
                            }
                        }

                        break;
                    // IsTappedHelp stops a second help popup from opening while the first is
                    // awaited.
                    case "help":
                        if (IsTappedHelp)
                        {
                            return;
                        }

                        IsTappedHelp = true;
                        await SaleManager.OpenHelpPopup("p");
                        IsTappedHelp = false;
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
        /// Removes the first tag whose tagid matches the tapped tag; null or non-Tag parameters are
        /// ignored. The voucher's tags array is rebuilt from the remaining list, and the change is
        /// flagged, only for invtype "o" or "r".
        /// </summary>
        private void OnRemoveTagTappedCommand(object param)
        {
            if (param == null)
            {
                return;
            }

            var data = param as Models.Tag;
            if (data != null)
            {
                int index = viewModel.DataTagList.FindIndex(d => d.tagid == data.tagid);
                if (index >= 0)
                {
                    viewModel.DataTagList.RemoveAt(index);
                    if (PurchaseVoucher.invtype == "o" || PurchaseVoucher.invtype == "r")
                    {
                        IsVoucherDataChange = true;
                        PurchaseVoucher.tags = viewModel.DataTagList.Select(t => t.tagid).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the tapped tag to the list without checking whether it is already present. For
        /// invtype "o" or "r" it also syncs the voucher's tags array. It then closes the top popup.
        /// IsTappedTag blocks a second tap while the popup is closing.
        /// </summary>
        private async Task TagLayoutTappedCommand(object param)
        {
            var data = param as Models.Tag;
            if (data == null)
            {
                await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                return;
            }

            if (IsTappedTag)
            {
                return;
            }

            IsTappedTag = true;
            viewModel.DataTagList.Add(data);
            if (PurchaseVoucher.invtype == "o" || PurchaseVoucher.invtype == "r")
            {
                IsVoucherDataChange = true;
                PurchaseVoucher.tags = viewModel.DataTagList.Select(t => t.tagid).ToArray();
            }
            await PopupNavigation.Instance.PopAsync();
            IsTappedTag = false;
        }

        /// <summary>
        /// The invoice and item tabs share gLayout as their content. So switching between them
        /// passes null as the item tab's content, which keeps the grid visible. The item tab also
        /// has no tablet controls, hence the other nulls.
        /// </summary>
        private void InvoiceTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, null);
            UnSelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);
            UnSelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);

            // A phone shows one pane at a time, so the invoice view replaces the items. A tablet
            // keeps both panes visible with their star widths restored.
            if (Variables.isPhone)
            {
                ShowInvoiceView();
                return;
            }
            else
            {
                fVdetail.IsVisible = true;
                vd.IsVisible = true;
                cold.Width = new GridLength(1, GridUnitType.Star);
                itemcold.Width = new GridLength(1.5, GridUnitType.Star);
            }
        }

        private void ItemTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgItem, null, bvItem, null, null, gLayout);
            // Null content here for the same reason as above: gLayout must stay visible because it
            // also holds the item list.
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, null);
            UnSelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);
            UnSelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);
            ShowItemsView();
        }

        /// <summary>
        /// Selecting the landed cost tab recalculates the total each time, so it reflects the
        /// current items and expenses.
        /// </summary>
        private void LandedCostTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);

            CalculateTotalLandedCost();
        }

        /// <summary>
        /// Expenses need a saved voucher, so new vouchers get an information dialog instead.
        /// Otherwise the expense list is refreshed before the tab is shown.
        /// </summary>
        private async void ExpenseTab_Tapped(object sender, EventArgs e)
        {
            if (viewModel.IsNewVoucher)
            {
                await AlertDialog.ShowInformationDialog("It is need to save before expense adding.");
                return;
            }

            UpdatePurchaseExpense();
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            SelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);
            UnSelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);
        }

        /// <summary>
        /// Syncs the ETD/ETA checkboxes and read-only date pickers from the voucher's nullable
        /// dates; a null date leaves its box unchecked. Option values are read from the attachments
        /// only while PurchaseOptionValues is still empty.
        /// </summary>
        private void OrderDetailTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);
            cbETD.IsChecked = PurchaseVoucher.etd.HasValue;
            cbETA.IsChecked = PurchaseVoucher.eta.HasValue;
            dpETDDateReadyOnly.Date = PurchaseVoucher.etd;
            dpETADateReadyOnly.Date = PurchaseVoucher.eta;
            UpdateTagUI();
            if (PurchaseOptionValues.Count < 1) // not called before
            {
                GetOptionsFromAttachments(PurchaseVoucher.purchase_attachments);
            }
        }

        /// <summary>
        /// Attachments need a saved voucher, like expenses. After the tab switch the column count
        /// is recomputed for the now-visible area.
        /// </summary>
        private async void AttachmentTab_Tapped(object sender, EventArgs e)
        {
            if (viewModel.IsNewVoucher)
            {
                await AlertDialog.ShowInformationDialog("It is need to save before attachment adding.");
                return;
            }

            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgOrderDetail, imgOrderDetailTablet, bvOrderDetail, bvOrderDetailTablet, slTabOrderDetailTablet, slOrderDetail);
            UnSelectTab(imgExpense, imgExpenseTablet, bvExpense, bvExpenseTablet, slTabExpenseTablet, slExpense);
            SelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgLandedCost, imgLandedCostTablet, bvLandedCost, bvLandedCostTablet, slTabLandedCostTablet, slLandedCost);

            CalculateAttachmentColumnCount();
        }

        /// <summary>
        /// Signing needs a saved voucher. If url_sign is already set, the tap does nothing, so an
        /// existing signature is not replaced here.
        /// </summary>
        private async void Sign_Tapped(object sender, EventArgs e)
        {
            if (viewModel.IsNewVoucher)
            {
                await Application.Current.MainPage.DisplayAlert("", "It is need to save purchase order before sign.", AppResources.ErrorDialogOk);
                return;
            }

            if (!string.IsNullOrWhiteSpace(PurchaseVoucher.url_sign))
            {
                return;
            }

            await InitComponentForSignaturePad();
        }

        private async void fOption_Tapped(object sender, EventArgs e)
        {
            await OpenOptionPopup();
        }

        /// <summary>
        /// Opens the expense entry route with this voucher's id and type "pd". The flag ignores
        /// repeated taps until navigation completes.
        /// </summary>
        private async void AddExpense_Tapped(object sender, EventArgs e)
        {
            if (IsTappedExpensePlus)
            {
                return;
            }
            IsTappedExpensePlus = true;
            await Shell.Current.GoToAsync($"ExpenseEntryPage?VoucherId={PurchaseVoucher.voucherid}&Type={"pd"}");
            IsTappedExpensePlus = false;
        }

        /// <summary>
        /// Lets the user pick an image, PDF or Excel file and attaches it to the voucher. A
        /// cancelled pick or a null stream ends quietly, and the finally block still clears
        /// IsTappedAttach. The new attachment takes the file name and the next detail number
        /// computed from the current attachment list.
        /// </summary>
        private async void AddAttachment_Tapped(object sender, EventArgs e)
        {
            if (IsTappedAttach)
            {
                return;
            }

            IsTappedAttach = true;
            try
            {
                var result = await FileChooseDialog.ChooseFile(new List<string> { "img", "pdf", "excel" });
                if (result != null)
                {
                    if (result.stream == null)
                    {
                        return;
                    }
                    var pa = GetNewPurchaseAttachment();
                    pa.avalue = result.filename;
                    pa.detailno = PurchaseManager.GetAttachmentDetailNo(PurchaseAttachments.ToArray());

                    var mediaTypeAndFileName = PurchaseManager.GetAttachmentMediaTypeAndFileName(pa);
                    var mediaType = mediaTypeAndFileName.Item1;
                    var fileName = mediaTypeAndFileName.Item2;

                    // Online path, used only with internet and a voucher flagged as server data.
                    // With cloud storage the stream goes to a blob, and the local copy is deleted
                    // once a URL comes back. The attachment is then saved directly. On a positive
                    // response the voucher's dirtyat is refreshed and, if the voucher is dirty,
                    // written back. The attachment joins the list whatever the response.
                    if (Functions.IsInternetAvailable() && purchaseVoucher.is_serverdata == true)
                    {
                        if (Variables.IsCloudStorageUse)
                        {
                            if (result.stream != null)
                            {
                                pa.url_att = await Functions.UploadToBlob(result.stream, Variables.AppId, mediaType, "p", fileName);
                                if (!string.IsNullOrWhiteSpace(pa.url_att))
                                {
                                    Functions.DeleteAttachmentFromLocal(pa.aid.ToString(), fileName);
                                }
                            }
                        }

                        var response = await purchase_voucher.SavePurchaseAttachment(pa);
                        if (response > 0)
                        {
                            var dirtyat = purchase_voucher.GetDirtyAt(PurchaseVoucher.voucherid);
                            if (dirtyat != null)
                                PurchaseVoucher.dirtyat = dirtyat.Value;
                            if (PurchaseVoucher.dirty)
                                await DataAccess.PurchaseVoucher.UpdateAttachUrlDirtyAtAsync(PurchaseVoucher);
                            DependencyService.Get<IToast>().LongAlert("Attachment saved.");
                        }

                        PurchaseAttachments.Add(pa);
                    }
                    else
                    {
                        if (result.stream != null)
                        {
                            Functions.SaveAttachmentToLocal(pa.aid.ToString(), fileName, result.stream);
                        }
                        pa.url_att = Functions.GetAttachmentPathFromLocal(pa.aid.ToString(), fileName);
                        PurchaseAttachments.Add(pa);
                        await SaveVoucher(PurchaseVoucher);
                        DependencyService.Get<IToast>().LongAlert("Attachment saved.");
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedAttach = false;
            }
        }
    }
}
