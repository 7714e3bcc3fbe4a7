/*
 * Turns a confirmed voucher into saved records: btnProceed_Clicked splits the confirmation details
 * into an invoice built from available quantities and a saved order built from order quantities.
 * neVoucherQty_ValueChanged keeps each detail's order quantity and the shared validity flag
 * current as the user edits, and btnProceed_Clicked reads that flag before doing anything. The
 * adjustment handlers apply a typed adjustment to Data, recalculate it and notify listeners before
 * closing the popup.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;

namespace RalriVio.Views
{    
    public partial class SaleVoucherDetailView : ContentView
    {
        ValidationNumericEntry neVoucherQty;
        ValidationNumericEntry eAdjustmentAmt;
        /// <summary>
        /// Starts true so Proceed works before any quantity has been edited.
        /// </summary>
        bool IsValidVoucherQty = true;

        #region Sale Volume Action
        private async void btnProceed_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Blocks the whole split while the latest quantity entry failed validation.
                if (!IsValidVoucherQty)
                {
                    await AlertDialog.ShowWarningDialog($"Invoice qty must be less than or equal to order qty.");
                    return;
                }

                await AlertDialog.ShowLoading(AppResources.Loading);

                // A detail with both quantities above zero falls in both sets and feeds both the
                // invoice and the order.
                var avaiableQtys = OrderQtyConfirm_Voucher.sale_vouchers_details.Select(svd => svd.CastObj<SaleVoucherDetail>()).Where(d => d.available_qty > 0);
                var orderQtys = OrderQtyConfirm_Voucher.sale_vouchers_details.Select(svd => svd.CastObj<SaleVoucherDetail>()).Where(d => d.order_qty > 0);
                SaleVoucherSync newInv = new SaleVoucherSync();

                if (avaiableQtys.Any())
                {
                    SaleVoucherDetail[] avaiableVoucherDetialsForInv = new SaleVoucherDetail[0];

                    foreach (var svd in avaiableQtys)
                    {
                        svd.qty = svd.available_qty;
                        // The last argument converts from the detail's currency rate to the
                        // voucher's rate.
                        var lineAmount = functions.Calculate_Line_Amount(svd.qty, svd.price, svd.discount, svd.pro_type, svd.dis_plus, svd.discount_amount, Functions.GetCurrencyRate(svd.currid) / OrderQtyConfirm_Voucher.curr_rate);
                        // Decimal rounding away from zero, so 12.345 at two places gives 12.35,
                        // not the banker's 12.34.
                        svd.lineamount = Math.Round(lineAmount, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);

                        avaiableVoucherDetialsForInv = avaiableVoucherDetialsForInv.Add(svd);
                    }

                    newInv = Functions.CloneObj<SaleVoucherSync>(Data);
                    newInv.sale_vouchers_details = await SaleManager.ConvertModelToMobileVoucherDetail(avaiableVoucherDetialsForInv);

                    SaleManager.CalculateVoucher(newInv, Voucher_CurrDecplace);

                    // When an order will also be saved, the invoice gets a fresh voucher id and
                    // every detail is relinked to it, so the two records are not both tied to the
                    // id cloned from Data.
                    if (orderQtys.Any())
                    {
                        newInv.voucherid = Guid.NewGuid();

                        foreach (var svd in newInv.sale_vouchers_details)
                            svd.voucherid = newInv.voucherid;
                    }

                    newInv = await AssignTempSaleVoucherData(newInv, false);

                    var isAddedToTemp = await SaleManager.SaveTempVoucher(newInv, true);
                    // A failed temp save stops here, so no order is saved, no popup is closed and
                    // no navigation happens.
                    if (!isAddedToTemp)
                    {
                        await AlertDialog.HideLoading();
                        return;
                    }
                }

                if (orderQtys.Any())
                {
                    SaleVoucherDetail[] orderVoucherDetialsForInv = new SaleVoucherDetail[0];

                    foreach (var svd in orderQtys)
                    {
                        svd.qty = svd.order_qty;
                        var lineAmount = functions.Calculate_Line_Amount(svd.qty, svd.price, svd.discount, svd.pro_type, svd.dis_plus, svd.discount_amount, Functions.GetCurrencyRate(svd.currid) / OrderQtyConfirm_Voucher.curr_rate);
                        svd.lineamount = Math.Round(lineAmount, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);

                        orderVoucherDetialsForInv = orderVoucherDetialsForInv.Add(svd);
                    }

                    // This runs after the loop, so the FOC details are appended once per order.
                    if (OrderQtyConfirm_FOC_Details != null && OrderQtyConfirm_FOC_Details.Length > 0)
                        orderVoucherDetialsForInv = orderVoucherDetialsForInv.Add(OrderQtyConfirm_FOC_Details);

                    var newOrder = Functions.CloneObj<SaleVoucherSync>(Data);
                    newOrder.sale_vouchers_details = await SaleManager.ConvertModelToMobileVoucherDetail(orderVoucherDetialsForInv);

                    // The order is priced with item and promotion data, while the invoice only had
                    // CalculateVoucher.
                    await SaleManager.CalculatePromotionAndVoucherTotals(newOrder, GetItemData(), GetPromotionData(), GetPromotion2DataByCusType());

                    await SaleManager.SaveVoucher(newOrder);
                    newOrder = null;
                }

                await PopupNavigation.Instance.PopAllAsync();

                // Navigation happens only when an invoice was created, opening it by the id
                // assigned above.
                if (avaiableQtys.Any())
                    await Shell.Current.GoToAsync($"{SaleManager.GetVoucherRouteNameByType(newInv.invtype, newInv.is_remainingstock)}?From=list&VoucherId={newInv.voucherid}");

                avaiableQtys = null;
                orderQtys = null;
                newInv = null;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns, so the loading indicator never
                // stays up.
                await AlertDialog.HideLoading();
            }                      
        }

        private void neVoucherQty_ValueChanged(object sender, decimal e)
        {
            SaleVoucherDetail svd = (sender as ValidationNumericEntry).CustomBindingObject as SaleVoucherDetail;

            if (svd != null)
            {
                // Valid when the entered quantity covers the available quantity: qty 10 with 4
                // available is valid and leaves order_qty 6, while qty 3 with 4 available is
                // invalid and gives order_qty -1.
                neVoucherQty.IsValid = (svd.qty >= svd.available_qty);
                // The flag follows the latest entry, so a corrected entry makes it valid again.
                IsValidVoucherQty = neVoucherQty.IsValid;

                svd.order_qty = (svd.qty - svd.available_qty);
                svd.lineamount = Math.Round(Amount, Voucher_CurrDecplace, MidpointRounding.AwayFromZero);
            }
        }
        #endregion

        #region Adjustment Action
        private async void btnAdjConfirm_Clicked(object sender, EventArgs e)
        {
            // Invalid input leaves the popup open and Data unchanged.
            if (eAdjustmentAmt.Validate())
            {
                Data.adjustment = AdjustmentAmt;
                
                // Totals are recalculated before listeners are told, so they receive the adjusted
                // amounts.
                SaleManager.CalculateVoucher(Data, Voucher_CurrDecplace);

                OnDataChanged?.Invoke("VoucherObjChange", Data);

                await PopupNavigation.Instance.PopAsync();
            } 
        }

        private void eAdjustmentAmt_Focused(object sender, EventArgs e)
        {
            // Focus on the wrapper is passed on to its inner text box.
            eAdjustmentAmt.FocusTextBox();
        }
        #endregion
    }
}
