/*
 * Reshapes the purchase voucher entry page to match the loaded voucher and the user's permissions.
 * It shows or collapses grid rows, columns and tabs by invoice type, highlights tabs, and fills
 * the item-quantity badge. It also sets grid spans, the landed-cost total, the expense list
 * refresh and the visibility of toolbar items. DoRequirementsAfterObjectChanged raises the shared
 * purchase-expense refresh flag, and UpdatePurchaseExpense later consumes and clears it.
 * UpdateUIAfterSavePayment clears the new/changed state before recomputing toolbar visibility,
 * because most of those flags read viewModel.IsNewVoucher.
 */
using System;
using System.Linq;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [QueryProperty(nameof(SupplierId), nameof(SupplierId))]
    [QueryProperty(nameof(From), nameof(From))]
    [QueryProperty(nameof(VType), nameof(VType))]
    [QueryProperty(nameof(ServerDataVoucherId), nameof(ServerDataVoucherId))]
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        /// <summary>
        /// Runs after the page's voucher object changes. It configures layout per InvType, where
        /// "p" is a voucher, "o" is an order and "r" is a return. Other InvType values skip layout
        /// changes but still run the common steps below.
        /// </summary>
        void DoRequirementsAfterObjectChanged()
        {
            // update slOption by voucher type
            if (InvType == "p")
            {
                lblInvoice.Text = lblInvoiceTablet.Text = AppResources.PurchaseVoucherTab;
                // Star columns share the remaining width and Auto rows size to their content,
                // while a height or width of 0 collapses that section entirely.
                landedcost_cold.Width = attachment_cold.Width = expense_cold.Width = GridLength.Star;
                landedcost_row.Height = attachment_row.Height = expense_row.Height = GridLength.Auto;
                detail_row.Height = detail_cold.Width = 0;
                slTabOrderDetail.IsVisible = slTabOrderDetailTablet.IsVisible = false;
                slTabLandedCost.IsVisible = slTabLandedCostTablet.IsVisible = slTabExpense.IsVisible = slTabExpenseTablet.IsVisible = true;
                viewModel.ShowSecondaryDetail = true;
            }
            else if (InvType == "o")
            {
                lblInvoice.Text = lblInvoiceTablet.Text = AppResources.PurchaseOrderTab;
                landedcost_row.Height = landedcost_cold.Width = expense_row.Height = expense_cold.Width = 0;
                attachment_cold.Width = detail_cold.Width = GridLength.Star;
                attachment_row.Height = detail_row.Height = GridLength.Auto;
                slTabOrderDetail.IsVisible = slTabOrderDetailTablet.IsVisible = true;
                slTabLandedCost.IsVisible = slTabLandedCostTablet.IsVisible = slTabExpense.IsVisible = slTabExpenseTablet.IsVisible = false;
                // Orders show the ETD date, options, payment and signature sections, which returns
                // hide again below.
                slETDate.IsVisible = slOptions.IsVisible = slPayment.IsVisible = slSign.IsVisible = true;
                slRemainingStock.IsVisible = false;
                viewModel.ShowSecondaryDetail = false;
            }
            else if (InvType == "r")
            {
                lblInvoice.Text = lblInvoiceTablet.Text = AppResources.PurchaseReturnTab;
                landedcost_row.Height = landedcost_cold.Width = attachment_row.Height = attachment_cold.Width = expense_row.Height = expense_cold.Width = 0;
                detail_cold.Width = GridLength.Star;
                detail_row.Height = GridLength.Auto;
                slTabOrderDetail.IsVisible = slTabOrderDetailTablet.IsVisible = true;
                slTabLandedCost.IsVisible = slTabLandedCostTablet.IsVisible = slTabExpense.IsVisible = slTabExpenseTablet.IsVisible = false;
                slETDate.IsVisible = slOptions.IsVisible = slPayment.IsVisible = slSign.IsVisible = false;
                slRemainingStock.IsVisible = true;
                viewModel.ShowSecondaryDetail = false;
            }

            // The order detail layout binds to the page itself rather than the view model, so its
            // bindings resolve against page properties.
            slOrderDetail.BindingContext = this;

            // A voucher counts as signed whenever it has a non-blank signature URL.
            IsSigned = !string.IsNullOrWhiteSpace(PurchaseVoucher.url_sign);
            // Raising this flag makes the next UpdatePurchaseExpense call reload the expense list
            // even if it already has rows.
            Globals.ShouldRefresh.IsShouldRefreshPurchaseExpense = true;

            // When the main invoice grid is hidden, the invoice tab is activated through its tap
            // handler, which is called with null sender and arguments.
            if (!gLayout.IsVisible)
                InvoiceTab_Tapped(null, null);
        }

        /// <summary>
        /// Marks one tab as active. Any argument may be null, so callers without a tablet variant
        /// or content view simply pass null for it.
        /// </summary>
        void SelectTab(Image image, Image imageTablet, BoxView boxView, BoxView boxViewTablet, StackLayout layoutTablet, Layout<View> view)
        {
            if (image != null)
            {
                // Existing effects are cleared first so that repeated selection does not stack
                // several tint effects on the same image.
                image.Effects.Clear();
                image.Effects.Add(new TintImageEffect { TintColor = (Color)Application.Current.Resources["TabColor"] });
            }
            if (imageTablet != null)
            {
                imageTablet.Effects.Clear();
                imageTablet.Effects.Add(new TintImageEffect { TintColor = (Color)Application.Current.Resources["TabColor"] });
            }
            if (boxView != null)
                boxView.IsVisible = true;
            if (boxViewTablet != null)
                boxViewTablet.IsVisible = true;
            if (layoutTablet != null)
                layoutTablet.BackgroundColor = Color.White;
            if (view != null)
                view.IsVisible = true;
        }

        /// <summary>
        /// Mirror of SelectTab. It applies the UntabColor tint, hides the underline boxes, restores
        /// TabBackgroundColor on the tablet header and hides the content view.
        /// </summary>
        void UnSelectTab(Image image, Image imageTablet, BoxView boxView, BoxView boxViewTablet, StackLayout layoutTablet, Layout<View> view)
        {
            if (image != null)
            {
                image.Effects.Clear();
                image.Effects.Add(new TintImageEffect { TintColor = (Color)Application.Current.Resources["UntabColor"] });
            };
            if (imageTablet != null)
            {
                imageTablet.Effects.Clear();
                imageTablet.Effects.Add(new TintImageEffect { TintColor = (Color)Application.Current.Resources["UntabColor"] });
            }
            if (boxView != null)
                boxView.IsVisible = false;
            if (boxViewTablet != null)
                boxViewTablet.IsVisible = false;
            if (layoutTablet != null)
                layoutTablet.BackgroundColor = (Color)Application.Current.Resources["TabBackgroundColor"];
            if (view != null)
                view.IsVisible = false;

        }

        /// <summary>
        /// Badge text is the total quantity over all detail lines, and the badge is hidden when
        /// that total is 0 or less.
        /// </summary>
        void SetVoucherQtyBadge()
        {
            if (PurchaseVoucher == null)
                return;

            var qty = PurchaseVoucher.purchase_vouchers_details.Sum(v => v.qty);
            fItemBadge.IsVisible = qty > 0;

            // Large totals are capped to keep the badge narrow, so a total of 1000 shows "999+" in
            // a smaller 9pt font.
            if (qty > 999)
            {
                lblItemBadge.Text = "999+";
                lblItemBadge.FontSize = 9;
            }
            else
            {
                // Fractional quantities are cut toward zero, so a total of 12.7 shows "12".
                var qtytruncate = Math.Truncate(qty).ToString() ?? "";
                lblItemBadge.Text = qtytruncate;
                lblItemBadge.FontSize = 10;
            }
        }

        void SetValidation()
        {
            // The rule ignores its argument and checks the voucher note directly, failing with the
            // 100-character warning once the note is longer than 100.
            var rule = new ValidationRule
            {
                Rule = (t) => PurchaseVoucher.note.Length <= 100,
                ErrMsg = AppResources.WarningMax_100
            };
            veOrderNote.Rules.Add(rule);
        }

        /// <summary>
        /// Derives the item grid span from the view width, using 200 units per item when SiiMa is
        /// on and 400 otherwise.
        /// </summary>
        void CalculateItemColumnCount()
        {
            if (slColView == null)
                return;

            var itemNum = slColView.Width / (Globals.Options.options.SiiMa ? 200 : 400);
            // With a width of 900 and SiiMa off, 900/400 = 2.25 becomes 3.25 and truncates to a
            // span of 3. With a width of 300, 0.75 stays below 1 and is clamped to 1.
            var columnNum = itemNum >= 1 ? Math.Abs(itemNum) + 1 : Math.Abs(itemNum);
            // The span never drops below 1, which also covers a zero or negative width before
            // layout has run.
            gridItemLayout.Span = (int)(columnNum >= 1 ? columnNum : 1);
        }
        void CalculateAttachmentColumnCount()
        {
            if (slAttachment == null)
                return;
            // About one attachment column per 180 units of device width, so a width of 540 gives 3
            // columns. Any result below 1 becomes 1.
            var attachmentColNum = Math.Round(DeviceWidth / 180);
            attachment_gridItemsLayout.Span = (int)(attachmentColNum >= 1 ? attachmentColNum : 1);
        }

        void CalculateTotalLandedCost()
        {
            // Detail entries that do not cast to PurchaseVoucherDetail contribute 0 to the
            // landed-cost total.
            viewModel.TotalLandedCost = PurchaseVoucherDetailList.Sum(d => d.CastObj<PurchaseVoucherDetail>()?.lc_total_amount ?? 0);
        }

        void VibrateDevice()
        {
            try
            {
                // A 100 ms pulse. Any exception, such as on hardware without a vibrator, is
                // swallowed so feedback never interrupts the page.
                Vibration.Vibrate(100);
            }
            catch { }
        }

        void UpdatePurchaseExpense()
        {
            // New vouchers have no voucher id on the server yet, so there are no expenses to load.
            if (viewModel.IsNewVoucher) 
                return;
            // Reloads only when the list is empty or the refresh flag is set. The flag is then
            // cleared so later calls reuse the loaded list.
            if (expenseListView.viewModel.DataList.Count < 1 || Globals.ShouldRefresh.IsShouldRefreshPurchaseExpense)
            {
                if (PurchaseVoucher != null)
                    expenseListView.GetData("pd", PurchaseVoucher.voucherid.ToString());
                Globals.ShouldRefresh.IsShouldRefreshPurchaseExpense = false;
            }
        }

        /// <summary>
        /// Once a payment is saved the voucher is no longer new and has no unsaved changes, so the
        /// toolbar is recomputed from that state.
        /// </summary>
        void UpdateUIAfterSavePayment(RalriVio.Models.PurchaseVoucher purchaseVoucher)
        {
            viewModel.IsNewVoucher = false;
            IsVoucherDataChange = false;
            UpdateLockDeletePrintToolbarItemVisible(purchaseVoucher);
        }

        /// <summary>
        /// Computes toolbar and editing visibility from the voucher's lock state, invoice type,
        /// deliver mode and per-type permission id. Expense entries apply only to vouchers and
        /// returns, and requested items apply only to unlocked orders.
        /// </summary>
        void UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher obj)
        {
            string VoucherType = Globals.PurchaseManager.GetPermissionIdByType(obj.invtype);
            viewModel.ShowNew = Functions.IsAccessPermission(VoucherType, RalriVio.Models.PermissionStatus.Add);
            viewModel.ShowUnlock = !viewModel.IsNewVoucher && obj.@lock && Functions.IsAccessPermission(Globals.PurchaseManager.GetPermissionIdByType(obj.invtype), RalriVio.Models.PermissionStatus.Unlock);
            viewModel.ShowLock = !viewModel.IsNewVoucher && !obj.@lock;
            viewModel.ShowDelete = !viewModel.IsNewVoucher && !obj.@lock && Functions.IsAccessPermission(Globals.PurchaseManager.GetPermissionIdByType(obj.invtype), RalriVio.Models.PermissionStatus.Delete);
            viewModel.ShowExpenseList = !viewModel.IsNewVoucher && (obj.invtype == "p" || obj.invtype == "r") && Functions.IsAccessPermission("cmdExpenseAndOthersIncome", RalriVio.Models.PermissionStatus.Read);
            viewModel.ShowExpenseEntry = !viewModel.IsNewVoucher && (obj.invtype == "p" || obj.invtype == "r") && Functions.IsAccessPermission("cmdExpenseAndOthersIncome", RalriVio.Models.PermissionStatus.Add);
            viewModel.ShowSupplierDashboard = Functions.IsAccessPermission("SupplierToolStripMenuItem", RalriVio.Models.PermissionStatus.Read);
            viewModel.ShowPurchaseVoucherList = Functions.IsAccessPermission("PurchaseListToolStripMenuItem", RalriVio.Models.PermissionStatus.Read);
            viewModel.ShowRequestedItems = (!obj.@lock) && obj.invtype == "o";
            viewModel.ShowPrint = viewModel.ShowPreview = !viewModel.IsNewVoucher && (obj.invtype == "p" || obj.invtype == "r" || obj.invtype == "o");
            viewModel.ShowAttachment = !viewModel.IsNewVoucher && Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud";
            viewModel.ShowPayment = IsShowPayment(obj);
            // Saving checks add permission for new vouchers and edit permission otherwise, and it
            // passes the invoice date to the check. Saving is never offered in deliver mode or on
            // a locked voucher.
            viewModel.ShowSave = !IsDeliverVoucher && (!obj.@lock) && Functions.IsAccessPermission(Globals.PurchaseManager.GetPermissionIdByType(obj.invtype), viewModel.IsNewVoucher ? RalriVio.Models.PermissionStatus.Add : RalriVio.Models.PermissionStatus.Edit, obj.invdate);
            // These two conversions are mutually exclusive by is_remainingstock, so an unlocked
            // saved voucher shows exactly one of them.
            viewModel.ShowChangeToPurchaseInvoice = !viewModel.IsNewVoucher && !IsDeliverVoucher && obj.invtype == "p" && (!obj.@lock) && obj.is_remainingstock;
            viewModel.ShowChangeToProforma = !viewModel.IsNewVoucher && !IsDeliverVoucher && obj.invtype == "p" && (!obj.@lock) && (!obj.is_remainingstock);
            viewModel.ShowDeliver = obj != null && !obj.isdelivered && IsDeliverVoucher;
            // The page's vd object receives the same new-voucher state so that it behaves
            // consistently with the toolbar.
            vd.IsNewVoucher = viewModel.IsNewVoucher;

            // The landed-cost grid and order details stay editable only when the voucher is
            // unlocked and the user has add or edit permission. Unlike the save check, no invoice
            // date is passed here.
            bool validate = (!obj.@lock) && Functions.IsAccessPermission(Globals.PurchaseManager.GetPermissionIdByType(obj.invtype), viewModel.IsNewVoucher ? RalriVio.Models.PermissionStatus.Add : RalriVio.Models.PermissionStatus.Edit);
            gridLandedCost.IsEnabled = slChildOrderDetail.IsEnabled = validate;

            // Users lacking the date permission see read-only labels in place of the ETD and ETA
            // pickers.
            bool isDateEditable = Functions.IsAccessPermission("allowToChangeDate", RalriVio.Models.PermissionStatus.Read);
            dpETDDate.IsVisible = dpETADate.IsVisible = isDateEditable;
            dpETDDateReadyOnly.IsVisible = dpETADateReadyOnly.IsVisible = !(isDateEditable);

            AssignTitle();
        }

        void UpdateTagUI()
        {
            // Rebuilds the tag list from scratch in the order of the voucher's tag ids, looking
            // each id up in AllDataTagList.
            viewModel.DataTagList.Clear();

            if (PurchaseVoucher.tags != null && PurchaseVoucher.tags.Length > 0)
            {

                foreach (var vtag in PurchaseVoucher.tags)
                {
                    var t = viewModel.AllDataTagList.FirstOrDefault(d => d.tagid == vtag);
                    viewModel.DataTagList.Add(t);
                }

            }

        }
    }
}
