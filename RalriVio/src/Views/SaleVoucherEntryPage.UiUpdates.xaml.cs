/*
 * Keeps the sale voucher entry page in step with whichever voucher object is current.
 * AssignVoucherObj stores the voucher and rebuilds the title; DoRequirementsAfterObjectChanged
 * then sets tab labels, signature images, attachment and detail bindings from it.
 * UpdateLockDeletePrintToolbarItemVisible works out which view model actions and editable areas
 * are available from lock state, bad debt date, voucher type, delivery mode and permissions.
 * SelectTab and UnSelectTab restyle tab pieces, ShowInvoiceView and ShowItemsView swap grid column
 * widths between the item and detail panes, and GetNewObj builds a default voucher by blocking on
 * async lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Models;
using RalriVio.ViewModels;
using RalriVio.Globals;
using RalriVio.DataAccess;
using Plugin.Messaging;
using RalriVio.Resources;
using RalriVio.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Shapes;
using RalriVio.Services;
using static RalriVio.ViewModels.SaleVoucherListViewModel;
using AzureBlobHelper;
using System.Runtime.ExceptionServices;
using Plugin.Media;
using PermissionStatus = RalriVio.Models.PermissionStatus;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Builds a display-only AttachFrame whose image source is bound to the page's url_attach
        /// property. Attaching a file routes the stream to SaveAttachmentFile, with a null stream
        /// ignored, and removing it calls DeleteAttachmentFile; the frame is then added to
        /// slAttachment.
        /// </summary>
        private void InitializeAttachmentLayout()
        {
            var attach = new AttachFrame() { IsJustShowImage = true };
            attach.SetBinding(AttachFrame.JustShowImageSourceProperty, new Binding(nameof(url_attach), source: this));
            attach.Attached += async (stream) =>
            {
                if (stream == null) return;
                await SaveAttachmentFile(stream);
            };
            attach.UnAttached += async (stream) =>
            {
                await DeleteAttachmentFile();
            };
            slAttachment.Children.Add(attach);
        }

        /// <summary>
        /// Moves every Secondary toolbar item into one SecondaryToolbarMenu. An item that is a
        /// HideableToolbarItem is made visible and reused; any other item is replaced in the menu
        /// list by a new default HideableToolbarItem.
        /// </summary>
        private void InitializePrimaryToolbarItemForIOS()
        {
            var toolbarItems = ToolbarItems.Where(i => i.Order == ToolbarItemOrder.Secondary).ToList();
            var hideableToolbarItems = toolbarItems.Select(t =>
            {
                if (!(t is HideableToolbarItem hideableItem)) return new HideableToolbarItem();
                hideableItem.IsVisible = true;
                return hideableItem;
            }).ToList();

            // toolbarItems is a separate list made by ToList, so removing entries from
            // ToolbarItems here does not alter the collection being enumerated.
            toolbarItems.ForEach(t => ToolbarItems.Remove(t));

            moreToolbarItem = new SecondaryToolbarMenu()
            {
                SecondaryItems = hideableToolbarItems
            };

            ToolbarItems.Add(moreToolbarItem);
        }

        /// <summary>
        /// Maps the voucher type code to the header colour bar and the VoucherType label. "r" and
        /// "o" show the bar and frame in the colour from SaleManager.GetColorByType, while "s" and
        /// "t" hide them. Any other code leaves the colours, visibility and label unchanged.
        /// </summary>
        private void ChangeColorAndVoucherType(string type)
        {
            if (type == "r")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = true;
                bvVtypeColor.Color = fVtype.BackgroundColor = SaleManager.GetColorByType(type);
                VoucherType = AppResources.SRVoucherID;
            }
            else if (type == "o")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = true;
                bvVtypeColor.Color = fVtype.BackgroundColor = SaleManager.GetColorByType(type);
                VoucherType = AppResources.SaleOrderVoucherId;
            }
            else if (type == "s")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = false;
                // A sale voucher flagged is_remainingstock takes the proforma label; with
                // VoucherObj still null the plain sale label is used.
                if (VoucherObj != null && VoucherObj.is_remainingstock)
                {
                    VoucherType = AppResources.ProformaSaleInvoiceNo;
                }
                else
                {
                    VoucherType = AppResources.SaleVoucherID;
                }
            }
            else if (type == "t")
            {
                bvVtypeColor.IsVisible = fVtype.IsVisible = false;
                VoucherType = AppResources.TempVoucherNo;
            }
        }

        /// <summary>
        /// AssignTitle reads VoucherObj, so the voucher must be stored before the title is rebuilt.
        /// </summary>
        private void AssignVoucherObj(SaleVoucherSync obj)
        {
            VoucherObj = obj;

            AssignTitle();
        }

        /// <summary>
        /// Builds the title from the lock icon, or an empty string when unlocked, plus the
        /// reference id. On a tablet it also adds VoucherType, so an unlocked voucher with label
        /// "Sale Voucher" and ref "SV-0001" gives "Sale Voucher : SV-0001". VoucherType is read as
        /// it stands, so ChangeColorAndVoucherType must run first for the label to match the
        /// voucher.
        /// </summary>
        private void AssignTitle()
        {
            if (VoucherObj == null) return;
            Title = VoucherObj.@lock ? Variables.LockIcon : "";
            if (Variables.isPhone)
            {
                Title += VoucherObj.voucher_ref_id;
            }
            else
            {
                Title = $"{Title}{VoucherType} : {VoucherObj.voucher_ref_id}";
            }
        }

        /// <summary>
        /// Reads VoucherObj without a null check, so a voucher must already be assigned. The task
        /// tab is shown only for types "s" and "r" when there is no bad debt date and the TaskList
        /// permission is held. Type "o" hides it, and other types leave the tab labels and task
        /// layout as they were.
        /// </summary>
        private void DoRequirementsAfterObjectChanged()
        {
            if (InvType == "s" || InvType == "r")
            {
                lblInvoice.Text = lblInvoiceTablet.Text = AppResources.SaleVoucherTab;
                if (VoucherObj.baddebt_date == null && Functions.IsAccessPermission("TaskList"))
                {
                    tasktab_cold.Width = GridLength.Star;
                    tasktab_row.Height = GridLength.Auto;
                }
                else
                {
                    tasktab_cold.Width = 0;
                    tasktab_row.Height = 0;
                }

                slTabTask.IsVisible = slTabTaskTablet.IsVisible = true;
            }
            else if (InvType == "o")
            {
                lblInvoice.Text = lblInvoiceTablet.Text = AppResources.SaleOrderTab;
                tasktab_cold.Width = 0;
                tasktab_row.Height = 0;
                slTabTask.IsVisible = slTabTaskTablet.IsVisible = false;
            }

            // The three signatures are local PNG files keyed by voucher id, with no prefix, "cus_"
            // and "sc_". Each signature is shown only when the returned path is not blank.
            var signature = $"{VoucherObj.voucherid.ToString()}.png";
            SalePerson_SignStream = Functions.GetFilePathFromLocal(signature);
            IsVisibleSalePersonSign = !string.IsNullOrWhiteSpace(SalePerson_SignStream);

            var cus_signature = $"cus_{VoucherObj.voucherid.ToString()}.png";
            Customer_SignStream = Functions.GetFilePathFromLocal(cus_signature);
            IsVisibleCustomerSign = !string.IsNullOrWhiteSpace(Customer_SignStream);

            var sc_signature = $"sc_{VoucherObj.voucherid.ToString()}.png";
            StockChecker_SignStream = Functions.GetFilePathFromLocal(sc_signature);
            IsVisibleStockCheckerSign = !string.IsNullOrWhiteSpace(StockChecker_SignStream);

            IsVisibleOrderInformation =  !string.IsNullOrWhiteSpace(VoucherObj.oinfo);
            IsVisibleDueDate = VoucherObj.duedate != null;

            ShouldRefresh.IsShouldRefreshSaleTaskInfo = true;

            TempNote = VoucherObj.note;

            url_attach = VoucherObj.url_attach;
            // Points both layouts' bindings at the page, so url_attach and the page's other
            // properties resolve against this instance.
            slAttachment.BindingContext = this;
            slDetail.BindingContext = this;

            // When the main layout is hidden, the invoice tab handler is called with null sender
            // and arguments, as if that tab had been tapped.
            if (!gLayout.IsVisible)
            {
                InvoiceTab_Tapped(null, null);
            }
        }

        /// <summary>
        /// Each argument may be null and is then skipped, so callers pass only the pieces a given
        /// tab has. Clearing Effects first leaves a single tint effect using the "TabColor"
        /// resource.
        /// </summary>
        private void SelectTab(Image image, Image imageTablet, BoxView boxView, BoxView boxViewTablet, StackLayout layoutTablet, Layout<View> view)
        {
            if (image != null)
            {
                image.Effects.Clear();
                image.Effects.Add(new TintImageEffect { TintColor = (Xamarin.Forms.Color)Application.Current.Resources["TabColor"] });
            }
            if (imageTablet != null)
            {
                imageTablet.Effects.Clear();
                imageTablet.Effects.Add(new TintImageEffect { TintColor = (Xamarin.Forms.Color)Application.Current.Resources["TabColor"] });
            }
            if (boxView != null)
            {
                boxView.IsVisible = true;
            }
            if (boxViewTablet != null)
            {
                boxViewTablet.IsVisible = true;
            }
            if (layoutTablet != null)
            {
                layoutTablet.BackgroundColor = Xamarin.Forms.Color.White;
            }
            if (view != null)
            {
                view.IsVisible = true;
            }
        }

        /// <summary>
        /// Mirror of SelectTab. It tints with "UntabColor", hides the indicators and content, and
        /// gives the tablet layout the "TabBackgroundColor" resource in place of white.
        /// </summary>
        private void UnSelectTab(Image image, Image imageTablet, BoxView boxView, BoxView boxViewTablet, StackLayout layoutTablet, Layout<View> view)
        {
            if (image != null)
            {
                image.Effects.Clear();
                image.Effects.Add(new TintImageEffect { TintColor = (Xamarin.Forms.Color)Application.Current.Resources["UntabColor"] });
            }
            if (imageTablet != null)
            {
                imageTablet.Effects.Clear();
                imageTablet.Effects.Add(new TintImageEffect { TintColor = (Xamarin.Forms.Color)Application.Current.Resources["UntabColor"] });
            }
            if (boxView != null)
            {
                boxView.IsVisible = false;
            }
            if (boxViewTablet != null)
            {
                boxViewTablet.IsVisible = false;
            }
            if (layoutTablet != null)
            {
                layoutTablet.BackgroundColor = (Xamarin.Forms.Color)Application.Current.Resources["TabBackgroundColor"];
            }
            if (view != null)
            {
                view.IsVisible = false;
            }
        }

        /// <summary>
        /// The badge shows the total quantity across all detail lines and is hidden when that total
        /// is zero or less.
        /// </summary>
        private void SetVoucherQtyBadge()
        {
            if (VoucherObj == null) return;
            var sum = VoucherObj.sale_vouchers_details.Sum(v => v.qty);
            fItemBadge.IsVisible = sum > 0;
            // Above 999 the text is capped at "999+" with a smaller font. Otherwise the fraction
            // is dropped, so a total of 12.7 shows "12".
            if (sum > 999)
            {
                lblItemBadge.Text = "999+";
                lblItemBadge.FontSize = 9;
            }
            else
            {
                var str = Math.Truncate(sum).ToString();
                lblItemBadge.Text = $"{str}";
                lblItemBadge.FontSize = 10;
            }
        }

        /// <summary>
        /// Divides the pane width by 200 when Options.options.SiiMa is set, else by 450. A ratio of
        /// at least 1 gets one extra column, and the cast truncates. For example, 900 / 450 = 2
        /// gives 3 columns, 500 / 200 = 2.5 gives 3, and 300 / 450 ≈ 0.67 falls back to 1.
        /// </summary>
        private void CalculateItemColumnCount()
        {
            if (slColView == null) return;
            var colWidth = slColView.Width / (Options.options.SiiMa ? 200 : 450);
            var count = colWidth >= 1 ? Math.Abs(colWidth) + 1 : Math.Abs(colWidth);
            gridItemLayout.Span = count >= 1 ? (int)count : 1;
        }

        /// <summary>
        /// Vibrates for 100 ms. Any exception is discarded, so a vibration failure never reaches
        /// the caller.
        /// </summary>
        private void VibrateDevice()
        {
            try
            {
                Vibration.Vibrate(100);
            }
            catch { }
        }

        /// <summary>
        /// IsNewVoucher is cleared before the toolbar update because that method reads it to decide
        /// lock, delete, print and save visibility.
        /// </summary>
        private void UpdateUIAfterSavePayment(SaleVoucherSync saleVoucher)
        {
            viewModel.IsNewVoucher = false;
            IsVoucherDataChange = false;
            UpdateLockDeletePrintToolbarItemVisible(saleVoucher);
        }

        /// <summary>
        /// Toolbar flags are computed from obj, while the enabled state of the detail and
        /// attachment areas is taken from VoucherObj. Lock, delete, print and preview need a
        /// voucher that is already saved. Any bad debt date disables saving, printing, deleting,
        /// the task button, detail editing and attachment changes.
        /// </summary>
        private void UpdateLockDeletePrintToolbarItemVisible(SaleVoucherSync obj)
        {
            var permissionVouchertype = SaleManager.GetVoucherPermissionIdByType(obj.invtype);
            viewModel.ShowNew = Functions.IsAccessPermission(permissionVouchertype, PermissionStatus.New);
            viewModel.ShowUnlock = !viewModel.IsNewVoucher && obj.@lock && SaleManager.IsAccessSVPermission(obj.invtype, obj.invdate, PermissionStatus.Unlock);
            // Temporary vouchers ("t") never offer Lock. Unlock additionally needs the Unlock
            // permission for the voucher's type and date.
            viewModel.ShowLock = !viewModel.IsNewVoucher && !obj.@lock && obj.invtype != "t";
            viewModel.ShowDelete = !viewModel.IsNewVoucher && !obj.@lock && obj.baddebt_date == null && SaleManager.IsAccessSVPermission(obj.invtype, obj.invdate, PermissionStatus.Delete);
            viewModel.ShowCustomerDashboard = Functions.IsAccessPermission("CustomerToolStripMenuItem");
            viewModel.ShowSaleVoucherList = Functions.IsAccessPermission("SaleVoucherListToolStripMenuItem");
            viewModel.ShowPreview = viewModel.ShowPrint = !viewModel.IsNewVoucher && (obj.invtype == "s" || obj.invtype == "r" || obj.invtype == "o") && obj.baddebt_date == null;
            viewModel.ShowAttachImage = !viewModel.IsNewVoucher && Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud";
            viewModel.ShowPayment = IsShowPayment(obj);
            viewModel.ShowSave = !IsDeliverVoucher && !obj.@lock && obj.baddebt_date == null && SaleManager.IsAccessSVPermission(obj.invtype, obj.invdate, viewModel.IsNewVoucher ? PermissionStatus.New : PermissionStatus.Modify);
            // Temporary save is offered only for a new voucher or an existing temp one, on a sale
            // or temp page, with no proforma flag and no delivery mode. The voucher must also be
            // unlocked, have no bad debt, carry the New or Modify permission and have no cash
            // receipts recorded.
            viewModel.ShowTempSave = (viewModel.IsNewVoucher || obj.invtype == "t") && (InvType == "s" || InvType == "t") && !obj.is_remainingstock &&
                                     !IsDeliverVoucher && !obj.@lock && obj.baddebt_date == null &&
                                     SaleManager.IsAccessSVPermission(obj.invtype, obj.invdate, viewModel.IsNewVoucher ? PermissionStatus.New : PermissionStatus.Modify) &&
                                     obj.sale_vouchers_cashreceives.Length == 0;
            // These two are complementary: a saved, unlocked sale voucher offers conversion to a
            // sale invoice when it is proforma (is_remainingstock) and to proforma otherwise.
            viewModel.ShowChangeToSaleInvoice = !viewModel.IsNewVoucher && !IsDeliverVoucher && obj.invtype == "s" && !obj.@lock && obj.is_remainingstock && obj.baddebt_date == null;
            viewModel.ShowChangeToProforma = !viewModel.IsNewVoucher && !IsDeliverVoucher && obj.invtype == "s" && !obj.@lock && !obj.is_remainingstock && obj.baddebt_date == null;
            viewModel.ShowTempVoucherList = viewModel.DataTempSaleVoucherList.Count > 0;
            // Deliver actions depend on the page's From value: "deliver" uses isdelivered, and
            // "delivertogate" uses isdelivered2.
            viewModel.ShowDeliver = obj != null && !obj.isdelivered && IsDeliverVoucher && obj.baddebt_date == null && From == "deliver";
            viewModel.ShowDeliverToGate = obj != null && !obj.isdelivered2 && IsDeliverVoucher && obj.baddebt_date == null && From == "delivertogate";

            fTaskAdd.IsVisible = (obj.invtype == "s" || obj.invtype == "r") && obj.baddebt_date == null &&
                (Functions.IsAccessPermission("TaskList", PermissionStatus.New) || Functions.IsAccessPermission("TaskList", PermissionStatus.Modify));

            slDetail.IsEnabled = !VoucherObj.@lock && VoucherObj.baddebt_date == null && SaleManager.IsAccessSVPermission(VoucherObj.invtype, VoucherObj.invdate, viewModel.IsNewVoucher ? PermissionStatus.New : PermissionStatus.Modify);
            slAttachment.IsEnabled = VoucherObj.baddebt_date == null;

            // Passes the new-voucher state to the detail view and rebuilds the title so the lock
            // icon follows the current lock state.
            vd.IsNewVoucher = viewModel.IsNewVoucher;
            AssignTitle();
        }

        /// <summary>
        /// Copies the detail line's detailno onto each product code and expiry child, so the
        /// children carry the same line number as their parent. Null or empty arrays are skipped.
        /// </summary>
        private void UpdateDetailNoToProCodesAndExpires(Models.SaleVoucherDetail voucherDetail)
        {
            if (voucherDetail.sale_vouchers_detail_product_codess != null && voucherDetail.sale_vouchers_detail_product_codess.Length != 0)
            {
                foreach (var _codes in voucherDetail.sale_vouchers_detail_product_codess)
                {
                    _codes.detailno = voucherDetail.detailno;
                }
            }
            if (voucherDetail.sale_vouchers_detail_expires != null && voucherDetail.sale_vouchers_detail_expires.Length != 0)
            {
                foreach (var _expires in voucherDetail.sale_vouchers_detail_expires)
                {
                    _expires.detailno = voucherDetail.detailno;
                }
            }
        }

        /// <summary>
        /// Rebuilds the visible tag list from the voucher's tag ids by looking each id up in
        /// AllDataTagList. A null or empty tags array leaves the list empty.
        /// </summary>
        private void UpdateTagUI()
        {
            viewModel.DataTagList.Clear();
            if (VoucherObj.tags != null && VoucherObj.tags.Length != 0)
            {
                foreach (var vtag in VoucherObj.tags)
                {
                    var dataTag = viewModel.AllDataTagList.FirstOrDefault(d => d.tagid == vtag);
                    viewModel.DataTagList.Add(dataTag);
                }
            }
        }

        private void ShowInvoiceView()
        {
            IsTappedDetail = true;
            // The invoice view gives the detail column all the star width and collapses the item
            // column to zero.
            itemcold.Width = new GridLength(0, GridUnitType.Star);
            cold.Width = new GridLength(1, GridUnitType.Star);

            fVdetail.IsVisible = true;
            vd.IsVisible = true;
        }

        private void ShowItemsView()
        {
            // Only phones switch panes; on a tablet the call does nothing and the current layout
            // stays.
            if (!Variables.isPhone) return;

            IsTappedDetail = false;
            itemcold.Width = new GridLength(1, GridUnitType.Star);
            cold.Width = new GridLength(0, GridUnitType.Star);

            fVdetail.IsVisible = false;
            vd.IsVisible = false;

            // The item pane's width has just changed, so the grid span is recalculated for it.
            CalculateItemColumnCount();
        }

        /// <summary>
        /// Formats the sale person as "ref id , name", or returns an empty string for null.
        /// </summary>
        private string GenerateSaPerData(Models.SalePerson saleperson) => saleperson == null ? "" : $"{saleperson.saleperson_ref_id} , {saleperson.name}";
        
        /// <summary>
        /// Returns "B" only for type "r". Type "s", any other type and a null voucher all give "A".
        /// </summary>
        private string GetTaskRefTypeByInvType()
        {
            if (VoucherObj == null) return "A";
            string type = "A";
            if (VoucherObj.invtype == "s")
                type = "A";
            else if (VoucherObj.invtype == "r") type = "B";

            return type;
        }

        /// <summary>
        /// Payment is offered only for vouchers not marked is_ichange, with at least one detail
        /// line and of type "s", "r" or "t". Orders ("o") are excluded.
        /// </summary>
        private bool IsShowPayment(SaleVoucherSync saleVoucher)
        {
            return saleVoucher != null && !saleVoucher.is_ichange && saleVoucher.sale_vouchers_details != null && saleVoucher.sale_vouchers_details.Length > 0 &&
                                 (saleVoucher.invtype == "s" || saleVoucher.invtype == "r" || saleVoucher.invtype == "t");
        }

        private SaleVoucherSync GetNewObj()
        {
            // The flag is set before the new object exists, so callers that read IsNewVoucher
            // afterwards see a new voucher.
            viewModel.IsNewVoucher = true;
            // Runs the async construction on the thread pool and blocks on Result, so the caller
            // waits for the lookups and any failure surfaces wrapped in an AggregateException.
            return Task.Run(async () =>
             {
                 // Starts with zero totals and empty detail and receipt arrays, percent discount,
                 // the current time, a new Guid and the next reference id for the type. The
                 // currency rate falls back to 1 when the lookup yields null, an empty route id is
                 // stored as null, and default_warehouseid.Value requires the user to have a
                 // default warehouse.
                 var saleVoucher = new SaleVoucherSync
                 {
                     sale_vouchers_cashreceives = new Models.SaleVoucherCashReceive[] { },
                     sale_customer = Customer,
                     customerid = Customer?.customerid,
                     discounttype = "p",
                     discount_amount = 0,
                     discount_percent = 0,
                     duedate = null,
                     invdate = DateTime.Now,
                     invtype = InvType,
                     note = "",
                     priceid = null,
                     printed_count = 0,
                     salepersonid = Variables.CurrentUser?.default_salepersonid,
                     @lock = false,
                     sale_vouchers_details = new Models.SaleVoucherDetail[] { },
                     userid = null,
                     voucher_ref_id = await DataAccess.SaleVoucher.GetNewVoucherId(InvType, IsProformaVoucher),
                     voucherid = Guid.NewGuid(),
                     branchid = Variables.CurrentUser.branchid,
                     currid = Variables.DefaultCurrencyId,
                     curr_rate = (await ObjectDataManager.GetCurrency(Variables.DefaultCurrencyId))?.rate ?? 1,
                     dirty = false,
                     dirtyat = DateTime.Now,
                     routeid = Variables.DefaultRoute?.routeid == Guid.Empty ? null : Variables.DefaultRoute?.routeid,
                     tax_amount = 0,
                     tax_per = Options.options.TaxPs,
                     total_balance = 0,
                     total_lineamount = 0,
                     total_payment = 0,
                     transport_fee = 0,
                     warehouseid = Variables.CurrentUser.default_warehouseid.Value,
                     is_remainingstock = IsProformaVoucher,
                     tax_inclusive = Options.options.SPTIN,
                 };

                 // The sale person object is loaded only when the user has a default sale person
                 // id.
                 if (saleVoucher.salepersonid != null)
                 {
                     saleVoucher.sale_person = await ObjectDataManager.GetSalePerson(saleVoucher.salepersonid.Value);
                 }

                 return saleVoucher;
             }).Result;
        }
    }
}
