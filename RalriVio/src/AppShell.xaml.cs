using Model;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Views;
using RalriVio.Resources;
using RalriVio.Helpers;
using RalriVio.Controls;

namespace RalriVio
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public void InitializeUIByPermissions()
        {
            scItemList.IsVisible = Functions.IsAccessPermission("cmdItems", PermissionStatus.READ);
            scStockBalance.IsVisible = Functions.IsAccessPermission("cmdItems", PermissionStatus.READ);
            scStockLedger.IsVisible = Functions.IsAccessPermission("cmdMainLedger", PermissionStatus.READ);
            scStockAdjustment.IsVisible = Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.READ);
            scSaleOrderConfirmation.IsVisible = Functions.IsAccessPermission("allowToUseOrderConfirmation", PermissionStatus.READ);
            scWarrantyList.IsVisible = Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.READ);
            scWarehouseInList.IsVisible = Functions.IsAccessPermission("StockTransferIn", PermissionStatus.READ);
            scWarehouseOutList.IsVisible = Functions.IsAccessPermission("StockTransferOut", PermissionStatus.READ);
            scSaleDeliveryOrder.IsVisible = scSaleDeliveryReturn.IsVisible = Functions.IsAccessPermission("cmdSaleDeliveryOrderList", PermissionStatus.READ);
            scCustomerlist.IsVisible = Functions.IsAccessPermission("CustomerToolStripMenuItem", PermissionStatus.READ);
            scCustomerActivity.IsVisible = Functions.IsAccessPermission("lblTitleOfSaleCustomerActivity", PermissionStatus.READ);
            scAccountReceivable.IsVisible = Functions.IsAccessPermission("RP_ReceivableCustomers", PermissionStatus.READ);
            // Sale and proforma vouchers share one create permission, so they are always shown or
            // hidden together.
            scCreateSaleVoucher.IsVisible = scCreateProformaSaleVoucher.IsVisible = Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.CREATE);
            scCreateSaleReturnVoucher.IsVisible = Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("r"), PermissionStatus.CREATE);
            scCreateOrderVoucher.IsVisible = Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("o"), PermissionStatus.CREATE);
            scVoucherList.IsVisible = Functions.IsAccessPermission("SaleVoucherListToolStripMenuItem", PermissionStatus.READ);
            scOfflineCreditPaymentList.IsVisible = Functions.IsAccessPermission("CashReceiveToolStripMenuItem1", PermissionStatus.READ);
            scCustomerDashboard.IsVisible = Functions.IsAccessPermission("CustomerToolStripMenuItem", PermissionStatus.READ);
            // Scanning is offered only in cloud mode, and then if any one of the three scan
            // permissions is granted.
            scQrScan.IsVisible = Options.options.ValnotecHM == "Cloud" && (Functions.IsAccessPermission("mobileScanQrToDeliver", PermissionStatus.READ) || Functions.IsAccessPermission("mobileScanQrToIssueStock", PermissionStatus.READ) || Functions.IsAccessPermission("mobileScanQrForDeliveryOrder", PermissionStatus.READ));
            scPurchaseRequestList.IsVisible = Functions.IsAccessPermission("PurchaseRequisition", PermissionStatus.READ);
            scSupplierlist.IsVisible = Functions.IsAccessPermission("SupplierToolStripMenuItem", PermissionStatus.READ);
            // Purchase voucher entries check READ, while the sale voucher entries above check
            // CREATE.
            scCreatePurchaseVoucher.IsVisible = Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("p"), PermissionStatus.READ);
            scCreatePurchaseOrderVoucher.IsVisible = Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("o"), PermissionStatus.READ);
            scCreatePurchaseReturnVoucher.IsVisible = Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType("r"), PermissionStatus.READ);
            scPurchaseVoucherList.IsVisible = Functions.IsAccessPermission("PurchaseListToolStripMenuItem", PermissionStatus.READ);
            scOfflinePurchasePaymentList.IsVisible = Functions.IsAccessPermission("CashPaymentToolStripMenuItem", PermissionStatus.READ);
            scAccountTransferList.IsVisible = Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.READ);
            scCashbook.IsVisible = Functions.IsAccessPermission("RP_CashBook", PermissionStatus.READ);
            scExpenseList.IsVisible = scOtherIncomeList.IsVisible = Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.READ);
            scPromotionList.IsVisible = Functions.IsAccessPermission("lblTitleOfPromotionPlan", PermissionStatus.READ);
            scPromotion2List.IsVisible = Functions.IsAccessPermission("lblTitleOfPromotionPlan2", PermissionStatus.READ);
            scDemandDiscountList.IsVisible = Functions.IsAccessPermission("lblTitleOfDemandDiscount", PermissionStatus.READ);
            scDemandAmountList.IsVisible = Functions.IsAccessPermission("lblTitleOfDemandDiscountAmount", PermissionStatus.READ);
            scDiscountOnPaymentList.IsVisible = Functions.IsAccessPermission("lblTitleOfDiscountOnPayment", PermissionStatus.READ);
            scSaleTargetList.IsVisible = Functions.IsAccessPermission("lblCustomerAward", PermissionStatus.READ);
            scTaskList.IsVisible = Functions.IsAccessPermission("TaskList", PermissionStatus.READ);
            // Chat needs cloud mode, cloud storage and the chat permission all at once.
            scChatting.IsVisible = Options.options.ValnotecHM == "Cloud" && Variables.IsCloudStorageUse && Functions.IsAccessPermission("allowToChat", PermissionStatus.READ);
            scNewfeeds.IsVisible = Options.options.ValnotecHM == "Cloud";

            // A section is removed only when every entry listed for it is hidden; an entry added
            // to a section must also be added to its check, or the section can vanish while that
            // entry is still permitted.
            if (!scItemList.IsVisible && !scStockBalance.IsVisible && !scStockLedger.IsVisible && !scStockAdjustment.IsVisible &&
                !scSaleOrderConfirmation.IsVisible && !scWarrantyList.IsVisible && !scWarehouseInList.IsVisible &&
                !scWarehouseOutList.IsVisible && !scSaleDeliveryOrder.IsVisible && !scSaleDeliveryReturn.IsVisible)
            {
                RemoveMenuItem(AppResources.InventoryMenu);
            }

            if (!scCreateSaleVoucher.IsVisible && !scCreateSaleReturnVoucher.IsVisible && !scCreateOrderVoucher.IsVisible && !scVoucherList.IsVisible && !scOfflineCreditPaymentList.IsVisible &&
                !scCustomerDashboard.IsVisible && !scCustomerlist.IsVisible && !scCustomerActivity.IsVisible && !scAccountReceivable.IsVisible)
            {
                RemoveMenuItem(AppResources.SaleMenu);
            }

            if (!scPromotionList.IsVisible && !scPromotion2List.IsVisible && !scDemandDiscountList.IsVisible && !scDemandAmountList.IsVisible && !scDiscountOnPaymentList.IsVisible && !scSaleTargetList.IsVisible)
            {
                RemoveMenuItem(AppResources.PromotionMenu);
            }

            // Only transfers and expenses are checked here; other income shares the expense
            // permission, and the cashbook entry does not keep this section.
            if (!scAccountTransferList.IsVisible && !scExpenseList.IsVisible)
            {
                RemoveMenuItem(AppResources.AccountMenu);
            }

            if (!scPurchaseRequestList.IsVisible && !scCreatePurchaseVoucher.IsVisible && !scPurchaseVoucherList.IsVisible && !scCreatePurchaseOrderVoucher.IsVisible && !scCreatePurchaseReturnVoucher.IsVisible)
            {
                RemoveMenuItem(AppResources.PurchaseMenu);
            }
        }

        /// <summary>
        /// Removes the first top-level item whose title matches exactly; if the title is absent or
        /// no current shell exists, nothing happens, so calling it twice is harmless.
        /// </summary>
        void RemoveMenuItem(string title)
        {
            if (CurrentShell != null)
            {
                ShellItem shellItem = CurrentShell.Items.FirstOrDefault(item => item.Title == title);
                if (shellItem != null)
                {
                    CurrentShell.Items.Remove(shellItem);
                }
            }
        }
        public async Task GetBirthdayCustomers()
        {
            try
            {
                List<SaleCustomerSync> items = await DataManager.GetSaleCustomers(false);

                if (items != null)
                {
                    // Only day and month are compared, so the year of birth is ignored; customers
                    // with no date of birth never match. A customer born on 29 February matches
                    // only in leap years.
                    BirthdayCusCount = items.FindAll(c => c.dob?.Day == DateTime.Today.Day && c.dob?.Month == DateTime.Today.Month).Count;
                    // The count and flag are left unchanged when the list is null, so an earlier
                    // value stays on screen.
                    IsShowBirthdayCusCount = BirthdayCusCount > 0;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of being thrown, so callers continue after
                // a failed count.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private async Task GetUserUnseenCount()
        {
            try
            {
                if (Options.options.ValnotecHM != "Cloud")
                {
                    return;
                }

                // Without a chat login or a connection the previous count is kept rather than
                // reset to zero.
                if (Variables.CurrentChatResponseResult == null || !Functions.LookupConnection())
                {
                    return;
                }

                var result = await MessagingWebAPI.GetDataAsync<ChatUnseenCount>("ChatGroupMember/unseengroupcount", Variables.CurrentChatResponseResult.userid);
                // A missing response counts as zero unseen messages, which hides the badge.
                UnseenCount = result?.unSeenCount ?? 0;
                IsShowUnseenCount = UnseenCount > 0;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        public async Task GetTaskCount()
        {
            try
            {
                int taskCount = 0;
                // When the server cannot be reached only locally stored tasks are counted;
                // otherwise server and local counts are added, e.g. 3 on the server plus 2 local
                // gives a badge of 5.
                if (await Functions.IsConnectedWithServer())
                {
                    taskCount = await APIAccess.task.GetIncompleteCountByUserAsync(Variables.CurrentUser.userid);
                }
                var taskInfoCount = await RalriVio.DataAccess.TaskInfo.GetIncompleteCountByUserAsync(Variables.CurrentUser.userid);
                // A null local result counts as zero.
                int count = taskCount + (taskInfoCount?.count ?? 0);
                scTaskList.IsShowBadge = count > 0;
                scTaskList.BadgeCount = count;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        #region Size Check

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Widths below 768 are treated as a phone and 768 or more as a tablet; the flag is
            // refreshed on every size change, including rotation.
            if (width < 768)
            {
                Variables.isPhone = true;
            }
            else
            {
                Variables.isPhone = false;
            }
        }

        #endregion

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            // The flag is cleared before chat is opened so that the navigation it causes does not
            // open chat again.
            if (Variables.IsNotificationReceived)
            {
                Variables.IsNotificationReceived = false;
                ChatUnseen_Tapped(null, null);
            }
            
            base.OnNavigated(args);
        }
    }
}
