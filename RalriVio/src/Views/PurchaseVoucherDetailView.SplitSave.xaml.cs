/*
 * Saves the voucher detail screen by splitting its lines into up to two vouchers, both built from
 * clones of the current PurchaseVoucher. Lines with available quantity go into one voucher, which
 * gets the screen's assigned data and is opened afterwards. Lines with a remaining order quantity
 * go into a second voucher. The quantity entry handler sets a shared validity flag and derives
 * each line's order quantity, and the save handler checks that flag before doing anything else.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView
    {
        /// <summary>
        /// Shared between the two handlers: set on each quantity entry change and read at the start
        /// of save. It starts true, so save is allowed before any entry is edited.
        /// </summary>
        bool IsValidVoucherQty = true;

        private async void OnSaveClicked()
        {
            // The outer finally hides the loading dialog on every exit, including the early
            // returns and errors caught by the inner catch.
            try
            {
                try
                {
                    if (!IsValidVoucherQty)
                    {
                        await AlertDialog.ShowWarningDialog("Invoice qty must be less than or equal to order qty.");
                        return;
                    }

                    await AlertDialog.ShowLoading(AppResources.Loading);

                    // Both queries are lazy, so each Any and foreach below re-runs the Select and
                    // Where over purchase_vouchers_details. A line can match both filters, for
                    // example available 6 with order 4.
                    IEnumerable<PurchaseVoucherDetail> availablePurchaseVoucherDetail =
                        this.OrderQtyConfirm_Voucher.purchase_vouchers_details

                            .Select(svd => svd.CastObj<PurchaseVoucherDetail>())

                            .Where(d => d.available_qty > 0);

                    IEnumerable<PurchaseVoucherDetail> notAvailablePurchaseVoucherDetail =
                        this.OrderQtyConfirm_Voucher.purchase_vouchers_details

                            .Select(svd => svd.CastObj<PurchaseVoucherDetail>())

                            .Where(d => d.order_qty > 0);

                    PurchaseVoucher purchaseVoucher = new PurchaseVoucher();

                    // Lines with stock go into the first voucher, each billed at its available
                    // quantity.
                    if (availablePurchaseVoucherDetail.Any())
                    {
                        PurchaseVoucherDetail[] details = new PurchaseVoucherDetail[] { };

                        foreach (PurchaseVoucherDetail availablePurchaseVoucherD in availablePurchaseVoucherDetail)
                        {
                            availablePurchaseVoucherD.qty = availablePurchaseVoucherD.available_qty;

                            // Rounded away from zero to the voucher's currency decimals, so 12.345
                            // with 2 places becomes 12.35 rather than 12.34.
                            availablePurchaseVoucherD.lineamount =
                                Math.Round(PurchaseManager.CalculateLineAmount(availablePurchaseVoucherD),
                                           this.Voucher_CurrDecplace, MidpointRounding.AwayFromZero);

                            PurchaseManager.CalculateLandedCost(availablePurchaseVoucherD,
                                                                this.PurchaseVoucher.currid);

                            // The result of Add is assigned back, so the array grows one line at a
                            // time.
                            details = details.Add(availablePurchaseVoucherD);
                        }

                        purchaseVoucher = Functions.CloneObj<PurchaseVoucher>(this.PurchaseVoucher);

                        purchaseVoucher.purchase_vouchers_details =
                            await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(details, purchaseVoucher.currid);

                        PurchaseManager.CalculateVoucher(purchaseVoucher);

                        // When a second voucher will also be saved, this one gets a new id and its
                        // lines are restamped to point to it. The second clone keeps the original
                        // id.
                        if (notAvailablePurchaseVoucherDetail.Any())
                        {
                            purchaseVoucher.voucherid = Guid.NewGuid();

                            foreach (purchase_voucher_detail purchase_Voucher_Detail in purchaseVoucher.purchase_vouchers_details)
                            {
                                purchase_Voucher_Detail.voucherid = purchaseVoucher.voucherid;
                            }
                        }

                        purchaseVoucher = await this.AssignPurchaseVoucherData(purchaseVoucher, false);

                        // On a false result the order-quantity voucher is not saved and the popups
                        // stay open.
                        bool result = await PurchaseManager.SaveVoucher(purchaseVoucher);

                        if (!result)
                        {
                            await AlertDialog.HideLoading();
                            return;
                        }
                    }

                    // Lines with a remaining order quantity go into a second voucher cloned from
                    // the same source and billed at order_qty. The result of its save is not
                    // checked.
                    if (notAvailablePurchaseVoucherDetail.Any())
                    {
                        PurchaseVoucherDetail[] details = new PurchaseVoucherDetail[] { };

                        foreach (PurchaseVoucherDetail notAvailablePurchaseVoucherD in notAvailablePurchaseVoucherDetail)
                        {
                            notAvailablePurchaseVoucherD.qty = notAvailablePurchaseVoucherD.order_qty;

                            notAvailablePurchaseVoucherD.lineamount =
                                Math.Round(PurchaseManager.CalculateLineAmount(notAvailablePurchaseVoucherD),
                                           this.Voucher_CurrDecplace, MidpointRounding.AwayFromZero);

                            PurchaseManager.CalculateLandedCost(notAvailablePurchaseVoucherD,
                                                                this.PurchaseVoucher.currid);

                            details = details.Add(notAvailablePurchaseVoucherD);
                        }

                        PurchaseVoucher orderPurchaseVoucher = Functions.CloneObj<PurchaseVoucher>(this.PurchaseVoucher);

                        orderPurchaseVoucher.purchase_vouchers_details =
                            await PurchaseManager.ConvertModelToMobilePurchaseVoucherDetail(details, orderPurchaseVoucher.currid);

                        PurchaseManager.CalculateVoucher(orderPurchaseVoucher);

                        await PurchaseManager.SaveVoucher(orderPurchaseVoucher);

                        orderPurchaseVoucher = null;
                    }

                    // Popups close before navigating. Navigation happens only when the first
                    // voucher was built, using its id and the route for its invtype and
                    // is_remainingstock.
                    await PopupNavigation.Instance.PopAllAsync();

                    if (availablePurchaseVoucherDetail.Any())
                    {
                        await Shell.Current.GoToAsync(
                            state: $"{PurchaseManager.GetVoucherRouteNameByType(purchaseVoucher.invtype, purchaseVoucher.is_remainingstock)}?" +
                            $"From=list&ServerDataVoucherId={purchaseVoucher.voucherid}");
                    }

                    availablePurchaseVoucherDetail = null;
                    notAvailablePurchaseVoucherDetail = null;
                    purchaseVoucher = null;
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        private void OnVoucherQtyEntryDataChanged(object sd, decimal er)
        {
            if (sd is ValidationNumericEntry neVoucherQty &&
                neVoucherQty.CustomBindingObject is PurchaseVoucherDetail detail)
            {
                // The entry is valid when qty covers the available quantity. For example, qty 10
                // with available 6 is valid and gives order_qty 4, while qty 5 gives order_qty -1
                // and is invalid.
                neVoucherQty.IsValid = detail.qty >= detail.available_qty;
                // The flag follows the latest entry, so a corrected entry makes it valid again.
                IsValidVoucherQty = neVoucherQty.IsValid;
                detail.order_qty = detail.qty - detail.available_qty;

                // The line amount is taken from the view's Amount and rounded the same way as in
                // the save path.
                detail.lineamount = Math.Round(this.Amount, this.Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            }
        }
    }
}
