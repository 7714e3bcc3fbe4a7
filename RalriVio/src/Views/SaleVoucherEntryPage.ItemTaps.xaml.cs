/*
 * Turns a tap in the item list into a voucher line: the tapped item is either added as a new
 * detail or added to a matching existing line, and then the promotions and voucher totals are
 * recalculated. The selection handler sets isBusy so that only one tap runs at a time. It calls
 * Item_Tapped, shows any exception as an error dialog, and always clears the selection afterwards.
 * Item_Tapped changes VoucherObj in place and then refreshes the page's badge, toolbar and search
 * box from it.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using APIAccess;
using System.Collections.Concurrent;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        private async Task Item_Tapped(ItemListVir tappeditem)
        {
            // A tap is ignored without any message when the voucher is locked, delivered, has a
            // bad-debt date, or the user lacks Add permission (new voucher) or Edit permission
            // (existing one) for this invoice type and date.
            if (tappeditem == null ||
                VoucherObj.@lock ||
                VoucherObj.isdelivered ||
                VoucherObj.isdelivered2 ||
                VoucherObj.baddebt_date.HasValue ||
                !SaleManager.IsAccessSVPermission(VoucherObj.invtype, VoucherObj.invdate, viewModel.IsNewVoucher ? Models.PermissionStatus.Add : Models.PermissionStatus.Edit))
            {
                return;
            }

            //For Check user price type is null
            if (!tappeditem.priceid.HasValue)
            {
                await AlertDialog.ShowInformationDialog("Selected item has no price type.", null, null);
                return;
            }

            // The discount stays 0 when the voucher has no customer; otherwise it is that
            // customer's discount for this item.
            decimal detail_discount = 0;
            if (VoucherObj.customerid.HasValue)
            {
                // detail discount 
                var customer_item_disscounts = await DataManager.GetPreparedSaleCustomerItemDiscount(VoucherObj.customerid.Value);
                detail_discount = SaleManager.GetDetailDiscount(tappeditem.itemid, customer_item_disscounts);
            }

            var model_detail = new sale_voucher_detail
            {
                voucherid = Guid.Empty,
                itemid = tappeditem.itemid,
                priceid = tappeditem.priceid,
                item_name = tappeditem.item_name,
                item_code = tappeditem.item_code,
                barcode = tappeditem.barcode,
                color = tappeditem.color,
                size = tappeditem.size,
            };

            // A mo of 0 or 1 gives a quantity of 1, and a mo of 6 gives 6.
            model_detail.qty = tappeditem.mo <= 1 ? 1 : tappeditem.mo;
            model_detail.discount = detail_discount;
            model_detail.discount_amount = 0;
            model_detail.tax = 0;
            model_detail.sale_vouchers_detail_product_codess = new SaleVoucherDetailProductCode[0];
            model_detail.sale_vouchers_detail_expires = new SaleVoucherDetailExpire[0];
            // Needs the current user to have a default warehouse, because .Value throws on an
            // empty Nullable; the selection handler would show that throw as an error dialog.
            model_detail.warehouseid = Variables.CurrentUser.default_warehouseid.Value;
            model_detail.qtyx = "";
            model_detail.mmk_costperqty = null;

            if (Options.options.SQEFM)// Qty Entry From Barcode
            {
                // When quantity entry is on, the popup returns the edited detail, or null if it
                // was dismissed; null leaves the voucher unchanged.
                model_detail = await OpenQtyPopup(model_detail.ToDerived<sale_voucher_detail, SaleVoucherDetail>(), tappeditem);
                if (model_detail is null) { return; }
            }


            var detail = VoucherObj.sale_vouchers_details;
            var index = -1;
            // A line matches only when the item and price type are the same and the line is not
            // free of charge.
            var findex = detail.FindIndex(v => v.itemid == tappeditem.itemid && v.priceid == tappeditem.priceid && !v.foc);

            // price change between server & pda update
            if (findex >= 0 && detail[findex].price == tappeditem.price)
            {
                // A matching line is reused only when its price equals the current list price, so
                // a price that changed since the last sync starts a separate line.
                index = findex;
            }

            // With popup quantity entry on, every tap appends a new line, even when a matching
            // line exists.
            if (index >= 0 && !Options.options.SQEFM)
            {
                // Stock is checked only for the one extra unit being added.
                if (!(await CheckStockBalance(tappeditem, 1))) { return; } // Check Stock

                detail[index].qty += 1;
                // The line is recalculated after the increment using the demand amounts, demand
                // discounts and promotion2 rules in force on the invoice date, plus the voucher's
                // currency rate and decimal places.
                detail[index] = await SaleManager.CalculateVoucherDetailDiscountsAndLineAmount((detail[index]).CastObj<SaleVoucherDetail>(),
                    tappeditem,
                    VoucherObj.sale_customer,
                    viewModel.DataPriceTypeList,
                    viewModel.GetDemandAmountsByInvdate(VoucherObj.invdate),
                    viewModel.GetDemandDiscountsByInvdate(VoucherObj.invdate),
                    viewModel.GetPromotion2sByInvdate(VoucherObj.invdate),
                    detail_discount,
                    VoucherObj.curr_rate,
                    Functions.GetDecimalPlace(VoucherObj.currid));
            }
            else
            {
                //service foc
                if (await Functions.IsConnectedWithServer())
                {
                    // Service free-of-charge is worked out on the server, and only when connected,
                    // for invoice types "s" and "t" and items of type 1.
                    if (VoucherObj.invtype == "s" || VoucherObj.invtype == "t")
                    {
                        if (tappeditem.item_type == 1)
                        {
                            model_detail = APIAccess.sale_voucher.Calculate_ServiceFoc(VoucherObj, model_detail);
                        }
                    }
                }

                // The derived detail copies its currency, decimal places and rate from the list
                // item, not from the voucher.
                var vdetail = model_detail.ToDerived<sale_voucher_detail, SaleVoucherDetail>();
                vdetail.item = tappeditem;
                vdetail.currid = tappeditem.i_currid;
                vdetail.dec_place = tappeditem.dec_place;
                vdetail.rate = tappeditem.rate;

                if (!Options.options.SQEFM && Options.options.UPQSV && tappeditem.package > 0)
                {
                    // With a package size of 12 this builds "12 x 1", which CalculateQtyByQtyx
                    // then splits into the stored text and the numeric quantity.
                    vdetail.qtyx = tappeditem.package.ToString() + " x 1";

                    var (f, s) = SaleManager.CalculateQtyByQtyx(vdetail.qtyx);
                    vdetail.qtyx = f;
                    vdetail.qty = s;
                }

                // Stock is checked for the full quantity of the new line.
                if (!(await CheckStockBalance(tappeditem, vdetail.qty))) { return; } // Check Stock


                // Lines marked free of charge skip the price and discount calculation.
                if (!vdetail.foc)
                {
                    vdetail = await SaleManager.CalculateVoucherDetailDiscountsAndLineAmount(vdetail,
                        tappeditem,
                        VoucherObj.sale_customer,
                        viewModel.DataPriceTypeList,
                        viewModel.GetDemandAmountsByInvdate(VoucherObj.invdate),
                        viewModel.GetDemandDiscountsByInvdate(VoucherObj.invdate),
                        viewModel.GetPromotion2sByInvdate(VoucherObj.invdate),
                        detail_discount,
                        VoucherObj.curr_rate,
                        Functions.GetDecimalPlace(VoucherObj.currid));
                }

                // The detail number is set first, because UpdateDetailNoToProCodesAndExpires
                // copies it into the line's product-code and expiry rows.
                vdetail.detailno = SaleManager.GetDetailNo(VoucherObj.sale_vouchers_details);
                UpdateDetailNoToProCodesAndExpires(vdetail);

                // Add returns a new array, and that array replaces the details on the voucher.
                VoucherObj.sale_vouchers_details = VoucherObj.sale_vouchers_details.Add(new sale_voucher_detail[] { vdetail });
            }

            var promotion2items = SaleManager.GetPromotion2ItemByCustomerType(viewModel.GetPromotion2sByInvdate(VoucherObj.invdate), VoucherObj.sale_customer.custype);
            // Promotions and totals are recalculated for the whole voucher after every tap,
            // because they depend on all of its lines.
            await SaleManager.CalculatePromotionAndVoucherTotals(VoucherObj, viewModel.AllDataItem.ToArray(),
                viewModel.GetPromotionsByInvdate(VoucherObj.invdate), promotion2items);

            // These steps run only after the totals are final, so the badge and toolbar reflect
            // the updated voucher.
            vd.Data = VoucherObj;
            SetVoucherQtyBadge();
            UpdateLockDeletePrintToolbarItemVisible(VoucherObj);

            IsVoucherDataChange = true;

            VibrateDevice();

            // Search Text Clear
            if (Options.options.MsBsm)
            {
                if (!string.IsNullOrWhiteSpace(viewModel.SearchText))
                {
                    viewModel.SearchText = "";
                }

                // The short delay lets the cleared search text settle before focus returns to the
                // search bar for the next scan or entry.
                await Task.Delay(10);
                sbSearch.Focus();
            }
        }

        private async void ItemCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // A second selection that arrives while an earlier tap is still awaiting is dropped.
            if (isBusy) { return; }
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1) { return; }

            try
            {
                isBusy = true;

                // The as-cast gives null for any other object type, and Item_Tapped then returns
                // without doing anything.
                var tappeditem = args.CurrentSelection.First() as ItemListVir;

                await Item_Tapped(tappeditem);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally
            {
                // Clearing the selection lets the same item be tapped again; the SelectionChanged
                // event this raises returns early.
                cvItem.SelectedItem = null;
                isBusy = false;
            }
        }
    }
}
