/*
 * Code-behind for the purchase voucher entry page. It switches between the item and invoice panes,
 * builds new vouchers, and loads existing ones from the server or the local database. It also
 * saves, navigates, locks and prints vouchers and opens the print preview and signature popups.
 * Loading fills the page's attachment, detail-line and option collections from the voucher, and
 * SaveVoucher later rebuilds the voucher's attachments from those same collections.
 * IsVoucherDataChange tracks unsaved edits: ConfirmVoucherSave reads it, and successful saves,
 * lock changes and conflict reloads clear it. A failed save or lock change ends in
 * CheckConflictVoucherOrNot, which may replace the voucher with the server copy.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using page = Rg.Plugins.Popup.Pages;
using RalriVio.Resources;
using PurchaseVoucher = RalriVio.Models.PurchaseVoucher;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        void ShowInvoiceView()
        {
            // Gives the whole grid width to the invoice column by setting the item column to zero
            // stars. Unlike ShowItemsView, this runs on every device type.
            IsTappedDetail = true;
            this.itemcold.Width = new GridLength(0, GridUnitType.Star);
            this.cold.Width = new GridLength(1, GridUnitType.Star);
            this.fVdetail.IsVisible = true;
            this.vd.IsVisible = true;
        }

        void ShowItemsView()
        {
            // The item pane is only hidden or shown on phones, so on other devices this returns
            // with the layout unchanged.
            if (!Variables.isPhone) return;

            IsTappedDetail = false;
            this.itemcold.Width = new GridLength(1, GridUnitType.Star);
            this.cold.Width = new GridLength(0, GridUnitType.Star);
            this.fVdetail.IsVisible = false;
            this.vd.IsVisible = false;

            // The item column has just changed width, so its column count is worked out again.
            CalculateItemColumnCount();
        }

        bool IsShowPayment(PurchaseVoucher purchaseVoucher)
        {
            // The payment option applies only to a voucher with at least one detail line and an
            // invtype of "p" or "r". For example, a "p" voucher with an empty details array gives
            // false.
            return (purchaseVoucher != null && purchaseVoucher.purchase_vouchers_details != null && purchaseVoucher.purchase_vouchers_details.Length > 0 && (purchaseVoucher.invtype == "p" || purchaseVoucher.invtype == "r"));
        }

        #region Data
        PurchaseVoucher GetNewObj()
        {
            // Anything that builds a voucher here marks the page as holding a new, unsaved
            // voucher.
            viewModel.IsNewVoucher = true;

            // Runs the async lookups on a worker task and blocks on Result, so the caller gets a
            // fully built voucher synchronously.
            return Task.Run(async () =>
            {
                // Supplier may be null, which leaves supplierid null. The current user's
                // default_warehouseid must be set, because both Guid casts below throw on null.
                PurchaseVoucher pvoucher = new PurchaseVoucher()
                {
                    supplierid = Supplier?.supplierid,
                    purchase_supplier = Supplier,
                    branchid = Variables.CurrentUser.branchid,
                    currid = Variables.DefaultCurrencyId,
                    discounttype = "p",
                    discount_amount = 0,
                    discount_percent = 0,
                    duedate = DateTime.Now,
                    imgurl = "",
                    invdate = DateTime.Now,
                    invtype = InvType,
                    isdelivered = false,
                    is_remainingstock = false,
                    is_serverdata = false,
                    note = "",
                    paytype = "-",
                    poid = null,
                    printed_count = 0,
                    purchase_attachments = new purchase_attachment[] { },
                    purchase_vouchers_cashreceives = new purchase_voucher_cashreceive[] { },
                    purchase_vouchers_details = new purchase_voucher_detail[] { },
                    tax_amount = 0,
                    tax_per = 0,
                    total_balance = 0,
                    total_lineamount = 0,
                    total_payment = 0,
                    total = 0,
                    transport_fee = 0,
                    url_sign = "",
                    voucher_ref_id = await DataAccess.PurchaseVoucher.GetNewVoucherId(InvType, IsProformaVoucher),
                    voucherid = Guid.NewGuid(),
                    warehouseid = (Guid)Variables.CurrentUser.default_warehouseid,
                    warehouse = await (ObjectDataManager.GetWarehouse((Guid)Variables.CurrentUser.default_warehouseid)),
                    currency = await ObjectDataManager.GetCurrency(Variables.DefaultCurrencyId)
                };

                // The exchange rate falls back to 1 when the currency or its rate is missing.
                pvoucher.curr_rate = pvoucher.currency?.rate ?? 1;

                return pvoucher;
            }).Result;
        }

        purchase_attachment GetNewPurchaseAttachment()
        {
            // Type "A" marks a file attachment, as opposed to the "O" option records that
            // SaveVoucher builds.
            return new purchase_attachment()
            {
                voucherid = this.PurchaseVoucher.voucherid,
                aid = Guid.NewGuid(),
                atype = "A"
            };
        }

        async Task GetVoucherFromServer(Guid voucherid)
        {
            try
            {
                // On phones, when opened from the voucher list, the invoice tab is shown before
                // loading.
                if (Variables.isPhone && IsFromVouList)
                {
                    InvoiceTab_Tapped(null, null);
                }
                PurchaseVoucher tempPurchaseVoucher = new PurchaseVoucher();
                if (await Functions.IsConnectedWithServer(null))
                {
                    // The voucher is fetched from the API by the given voucherid. If the server
                    // has none, the local copy is looked up by ServerDataVoucherId.
                    tempPurchaseVoucher = (await APIAccess.purchase_voucher.Get(voucherid))?.ToDerived<Model.purchase_voucher, RalriVio.Models.PurchaseVoucher>();

                    if (tempPurchaseVoucher == null)
                    {
                        tempPurchaseVoucher = await DataAccess.PurchaseVoucher.GetWithChildAsync(Guid.Parse(ServerDataVoucherId));
                    }

                    // If neither source has the voucher, the method returns and the page keeps its
                    // current voucher.
                    if (tempPurchaseVoucher == null)
                    {
                        return;
                    }

                    if (tempPurchaseVoucher.supplierid != null)
                    {
                        // Supplier, warehouse and currency are fetched from the API one by one and
                        // attached to the voucher. The supplier is also pushed into the view
                        // model.
                        tempPurchaseVoucher.purchase_supplier = viewModel.Supplier = (await APIAccess.purchase_supplier.GetAsync(tempPurchaseVoucher.supplierid.Value))?.ToDerived<Model.purchase_supplier, RalriVio.Models.PurchaseSupplier>();
                    }

                    tempPurchaseVoucher.warehouse = (await APIAccess.warehouse.GetAsync(tempPurchaseVoucher.warehouseid))?.ToDerived<Model.warehouse, RalriVio.Models.Warehouse>();

                    if (tempPurchaseVoucher.currid != null)
                    {
                        tempPurchaseVoucher.currency = (await APIAccess.currency.GetByNaturalIDAsync(tempPurchaseVoucher.currid))?.ToDerived<Model.currency, RalriVio.Models.Currency>();
                    }

                    // Marks the voucher as coming from the server. This is set only on the online
                    // path.
                    tempPurchaseVoucher.is_serverdata = true;
                }
                else
                {
                    // When offline, only the local database is used, looked up by
                    // ServerDataVoucherId.
                    tempPurchaseVoucher = await DataAccess.PurchaseVoucher.GetWithChildAsync(Guid.Parse(ServerDataVoucherId));
                }

                // The detail lines are converted for this currency and the total is recalculated
                // from them. This is done before assigning, so the page shows totals that match
                // the lines.
                tempPurchaseVoucher.purchase_vouchers_details = await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(tempPurchaseVoucher.purchase_vouchers_details, tempPurchaseVoucher.currid);
                tempPurchaseVoucher.total = PurchaseManager.CalculateTotal(tempPurchaseVoucher);

                AssignVoucherObj(tempPurchaseVoucher);

                this.PurchaseAttachments.Clear();
                // The collections below are filled from this.PurchaseVoucher, so they reflect the
                // voucher that AssignVoucherObj has just set. Only "A" attachments go into
                // PurchaseAttachments; "O" attachments become option selections.
                this.PurchaseAttachments.ReplaceRange(this.PurchaseVoucher.purchase_attachments.Where(d => { return d.atype == "A"; }));

                this.PurchaseVoucherDetailList.Clear();
                this.PurchaseVoucherDetailList.ReplaceRange(this.PurchaseVoucher.purchase_vouchers_details);

                GetOptionsFromAttachments(this.PurchaseVoucher.purchase_attachments);
                DoRequirementsAfterObjectChanged();
                this.viewModel.LoadItemsCommand.Execute(true);
                viewModel.IsNewVoucher = false;

                // InvType is taken from the loaded voucher, so later id generation and toolbar
                // state follow that voucher's type.
                InvType = tempPurchaseVoucher.invtype;

                UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher);
            }
            catch (Exception ex)
            {
                // Any open popups are closed before the error dialog is shown.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                }
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        async Task GetVoucherFromLocal()
        {
            try
            {
                if (Variables.isPhone && IsFromVouList)
                {
                    InvoiceTab_Tapped(null, null);
                }
                // VoucherId must be a valid Guid string. Guid.Parse throws otherwise, and that
                // exception ends in the error dialog.
                PurchaseVoucher tempSalVoucher = await DataAccess.PurchaseVoucher.GetWithChildAsync(Guid.Parse(VoucherId));
                if (tempSalVoucher != null)
                {
                    this.viewModel.IsNewVoucher = false;
                }

                // When the id is not found locally, a new voucher is built instead. GetNewObj sets
                // IsNewVoucher back to true.
                this.PurchaseVoucher = tempSalVoucher ?? GetNewObj();
                InvType = this.PurchaseVoucher.invtype;

                this.PurchaseAttachments.Clear();
                this.PurchaseAttachments.ReplaceRange(this.PurchaseVoucher.purchase_attachments.Where(d => { return d.atype == "A"; }));

                this.PurchaseVoucherDetailList.Clear();
                this.PurchaseVoucherDetailList.ReplaceRange(this.PurchaseVoucher.purchase_vouchers_details);

                GetOptionsFromAttachments(this.PurchaseVoucher.purchase_attachments);
                DoRequirementsAfterObjectChanged();
                // Unlike the server path, the supplier comes from the voucher already loaded
                // rather than from a separate fetch.
                this.viewModel.Supplier = this.PurchaseVoucher.purchase_supplier;
                this.viewModel.LoadItemsCommand.Execute(true);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        void GetOptionsFromAttachments(purchase_attachment[] purchase_attachments)
        {
            this.PurchaseOptionValues.Clear();
            // The option list is rebuilt from the view model's full option list before selections
            // are applied.
            this.PurchaseOptionValues.AddRange(viewModel.DataOptionValueList, NotifyCollectionChangedAction.Add);

            IEnumerable<purchase_attachment> optionValuePurchase = purchase_attachments.Where(d => { return d.atype == "O"; });
            // An option is selected when some "O" attachment has an aid equal to its oid. If there
            // are no option attachments, the IsSelected flags are left as they are.
            if (optionValuePurchase != null && optionValuePurchase.Any())
            {
                foreach (var opt in this.PurchaseOptionValues)
                {
                    opt.IsSelected = optionValuePurchase.Any(d => { return d.aid == opt.oid; });
                }
            }
        }

        public async Task<bool> ConfirmVoucherSave()
        {
            // Returns true when the caller may go on. That happens when nothing changed, or when
            // the user declines to save, which also discards the change flag. When the user
            // confirms, the result is whether the save succeeded. For example, a confirmed save
            // that fails validation returns false and keeps the change flag.
            bool result = IsVoucherDataChange;

            if (result)
            {
                result = await AlertDialog.ShowConfirmationDialog(AppResources.VoucherConfirmation);
            }

            if (result)
            {
                return await this.SaveVoucher(this.PurchaseVoucher);
            }
            IsVoucherDataChange = false;
            return true;
        }

        async Task CheckConflictVoucherOrNot()
        {
            // On a conflict the server copy replaces the page's voucher, and the unsaved-change
            // flag is cleared, so local edits are dropped.
            if (Variables.IsConflictVoucher)
            {
                await AlertDialog.ShowLoading("Updating...");
                await GetVoucherFromServer(this.PurchaseVoucher.voucherid);
                Variables.IsConflictPurchaseVoucher = false;
                IsVoucherDataChange = false;
                await AlertDialog.HideLoading();
            }
        }

        async Task CreateNewVoucherBySupplier()
        {
            // If the supplier dialog is cancelled, the current voucher stays as it is.
            this.Supplier = await SupplierChooseDialog.ChooseSupplierData(false, false);
            if (this.Supplier == null)
            {
                return;
            }

            // Delivery mode is switched off so the new voucher is not saved with isdelivered set.
            if (IsDeliverVoucher)
            {
                IsDeliverVoucher = false;
            }
            this.AssignVoucherObj(this.GetNewObj());
            this.PurchaseAttachments.Clear();
            this.PurchaseVoucherDetailList.Clear();

            this.PurchaseOptionValues.Clear();
            this.PurchaseOptionValues.AddRange(viewModel.DataOptionValueList, NotifyCollectionChangedAction.Add);

            this.DoRequirementsAfterObjectChanged();
            await AlertDialog.ShowLoading(AppResources.Loading);
            // After the new voucher is set up, the page moves to the item tab so lines can be
            // added.
            this.ItemTab_Tapped(null, null);

            await AlertDialog.HideLoading();
        }

        async Task<bool> CheckValidation()
        {
            // A note longer than 100 characters blocks saving. For example, a 101-character note
            // shows the warning and returns false.
            if (!String.IsNullOrWhiteSpace(this.PurchaseVoucher.note) && this.PurchaseVoucher.note.Length > 100)
            {
                await AlertDialog.ShowWarningDialog(AppResources.NoteWarningMax_100);
                return false;
            }

            return true;
        }

        async Task GoPrevNext(bool IsPrev)
        {
            // Navigation happens only if any pending changes were either saved or discarded.
            if (await ConfirmVoucherSave())
            {
                PurchaseVoucher pVoucher;
                if (IsPrev)
                {
                    // The neighbouring voucher is found by voucher_ref_id, not by the Guid key.
                    pVoucher = await DataAccess.PurchaseVoucher.GetPrevious(PurchaseVoucher.voucher_ref_id);
                }
                else
                {
                    pVoucher = await DataAccess.PurchaseVoucher.GetNext(PurchaseVoucher.voucher_ref_id);
                }
                // Moving past the first or last voucher starts a new voucher. This first asks the
                // user to pick a supplier.
                if (pVoucher == null)
                {
                    await CreateNewVoucherBySupplier();
                    return;
                }
                if (IsDeliverVoucher)
                {
                    IsDeliverVoucher = false;
                }
                this.viewModel.IsNewVoucher = false;
                this.AssignVoucherObj(pVoucher);
                await AlertDialog.ShowLoading(AppResources.Loading);
                await AlertDialog.HideLoading();
            }
        }

        async Task DoProcessAfterPrint()
        {
            if (PurchaseVoucher == null)
            {
                return;
            }

            // The detail view is refreshed and the lock and print-count state is written to the
            // local database after printing.
            vd.PurchaseVoucher = PurchaseVoucher;

            UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher);

            await DataAccess.PurchaseVoucher.UpdateLockUnLockAndPrintCount(PurchaseVoucher);
        }

        async Task InitComponentForPrintpreview()
        {
            try
            {
                // This flag stops repeated taps from opening several previews. It is reset on
                // every exit path below.
                if (IsTappedPrintPreview)
                {
                    return;
                }
                IsTappedPrintPreview = true;

                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                string imgPath = await PdfHelper.InitPrintImageForPurchaseVoucher(PurchaseVoucher);

                await AlertDialog.HideLoading();

                // A null image path means no preview could be made, so no popup is shown.
                if (imgPath == null)
                {
                    IsTappedPrintPreview = false;
                    return;
                }

                var page = new PopupPrintPreview(imgPath);
                page.Appearing += async (sd, er) =>
                {
                    //add this at least 100ms to make sure the animation won't crash
                    await Task.Delay(100);
                };
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, false);

                IsTappedPrintPreview = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                IsTappedPrintPreview = false;
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        async Task InitComponentForSignaturePad()
        {
            // This flag guards against opening the signature popup twice. It is cleared once
            // PushAsync completes, not when the popup closes.
            if (IsOpenedSignaturePopup)
            {
                return;
            }

            IsOpenedSignaturePopup = true;

            List<Signature> signatures = new List<Signature>()
            {
                new Signature()
                {
                    // The signature image file is named after the voucher's Guid.
                    filename=this.PurchaseVoucher.voucherid.ToString()+".png",
                    title=AppResources.Signature,
                    IsOnlyShowSignImage = true
                }
            };

            var page = new PopupSignaturePad(signatures);
            page.Appearing += (sd, er) =>
            {
                // Signing saves the voucher. IsSigned then reflects whether the saved voucher has
                // a signature URL.
                page.SignAction += async () =>
                {
                    if (await SaveVoucher(this.PurchaseVoucher))
                    {
                        IsSigned = !string.IsNullOrWhiteSpace(this.PurchaseVoucher.url_sign);
                    }
                };
            };
            page.Disappearing += (sd, er) =>
            {
                // The sign handler is dropped when the popup closes, so it cannot save the voucher
                // after the popup is gone.
                page.SignAction = null;
            };
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, false);

            IsOpenedSignaturePopup = false;
        }

        async Task ChangeInvoice(PurchaseVoucher purchaseVoucher)
        {
            // A new voucher_ref_id is made before saving. When online it uses the server helper,
            // with a prefix built from the voucher type, the remaining-stock flag and the counter
            // id. When offline it uses the local id generator.
            if (await Functions.IsConnectedWithServer())
            {
                string prefix = PurchaseManager.GetVoucherPrefixByType(purchaseVoucher.invtype, purchaseVoucher.is_remainingstock) + Variables.CounterId;
                purchaseVoucher.voucher_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(prefix, "purchase_voucher", "voucher_ref_id");
            }
            else
            {
                purchaseVoucher.voucher_ref_id = await DataAccess.PurchaseVoucher.GetNewVoucherId(InvType, purchaseVoucher.is_remainingstock);
            }
            await this.SaveVoucher(purchaseVoucher);
        }

        async Task SaveVoucherFromPayment(PurchaseVoucher purchaseVoucher, string type)
        {
            // The payment step hands back a voucher whose detail lines are converted and assigned
            // to the page before any save or print handling.
            purchaseVoucher.purchase_vouchers_details = await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(purchaseVoucher.purchase_vouchers_details, purchaseVoucher.currid);
            AssignVoucherObj(purchaseVoucher);
            if (type == "save")
            {
                await SaveVoucher(purchaseVoucher);
            }
            else if (type == "print")
            {
                // For "print", a pending conflict reloads the server copy instead of saving or
                // printing.
                if (Variables.IsConflictVoucher)
                {
                    await CheckConflictVoucherOrNot();
                    return;
                }
                // A delivery voucher that is not locked is saved. Otherwise only the UI is
                // refreshed. A type other than "save" or "print" only assigns the voucher and
                // updates colour and title.
                if (IsDeliverVoucher && !purchaseVoucher.@lock)
                {
                    await SaveVoucher(purchaseVoucher);
                }
                else
                {
                    UpdateUIAfterSavePayment(purchaseVoucher);
                }
            }
            ChangeColorAndVoucherType(purchaseVoucher.invtype);
            AssignTitle();
        }

        async Task<bool> SaveVoucher(PurchaseVoucher purchaseVoucher)
        {
            if (!await CheckValidation())
            {
                return false;
            }
            if (IsDeliverVoucher)
            {
                // Saving in delivery mode marks the voucher as delivered.
                purchaseVoucher.isdelivered = true;
            }
            // The attachments array is rebuilt from scratch: first the "A" files in
            // PurchaseAttachments, then one "O" record per selected option.
            purchaseVoucher.purchase_attachments = new purchase_attachment[] { };
            if (PurchaseAttachments.Count > 0)
            {
                purchaseVoucher.purchase_attachments = purchaseVoucher.purchase_attachments.Add(PurchaseAttachments.ToArray());
            }

            if (PurchaseOptionValues.Count > 0)
            {
                foreach (var opt in PurchaseOptionValues)
                {
                    if (opt.IsSelected)
                    {
                        purchase_attachment pAtt = new purchase_attachment()
                        {
                            aid = opt.oid,
                            atype = "O",
                            avalue = opt.ovalue,
                            url_att = "",
                            detailno = PurchaseManager.GetAttachmentDetailNo(purchaseVoucher.purchase_attachments),
                            voucherid = purchaseVoucher.voucherid
                        };
                        purchaseVoucher.purchase_attachments = purchaseVoucher.purchase_attachments.Add(new purchase_attachment[] { pAtt });
                    }
                }
            }

            bool isSaveSuccess = await viewModel.Save(purchaseVoucher);

            // The change flag is cleared only on success. For example, true with a successful save
            // gives false, and true with a failed save stays true.
            IsVoucherDataChange = IsVoucherDataChange && !isSaveSuccess;

            if (isSaveSuccess)
            {
                // The detail view is pointed at the page's PurchaseVoucher, not at the parameter.
                vd.PurchaseVoucher = PurchaseVoucher;
                if (IsDeliverVoucher)
                {
                    viewModel.ShowDeliver = false;
                }

                UpdateLockDeletePrintToolbarItemVisible(purchaseVoucher);
            }
            else
            {
                // A failed save checks for a conflict, which may reload the voucher from the
                // server.
                await CheckConflictVoucherOrNot();
            }
            return isSaveSuccess;
        }


        async Task LockUnlock(bool islock)
        {
            // The current lock value is captured so it can be restored if the lock or unlock call
            // fails.
            bool temp_lock = Functions.CloneObj(this.PurchaseVoucher.@lock);
            if (await viewModel.LockUnlock(PurchaseVoucher, islock))
            {
                vd.PurchaseVoucher = PurchaseVoucher;

                UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher);

                IsVoucherDataChange = false;
            }
            else
            {
                // On failure the old lock value is put back before the conflict check runs.
                this.PurchaseVoucher.@lock = temp_lock;

                await CheckConflictVoucherOrNot();
            }
        }
        #endregion
    }
}
