/*
 * Routes taps and clicks on a sale voucher's detail view to popup openers, an adjustment
 * permission check and navigation to the voucher editor. Most handlers first return without doing
 * anything when the voucher's lock flag is set or the view is not editable. The exchange handler
 * also requires a server connection check. The edit handler closes the current popup and then
 * navigates through Shell to the editor route matching the voucher's type.
 */
using System;
using Xamarin.Forms;
using RalriVio.Globals;
using Rg.Plugins.Popup.Services;
using Model;
using static RalriVio.Globals.Functions;
using RalriVio.Resources;
using RalriVio.Controls;
using Plugin.Media.Abstractions;
using Plugin.Media;
using ZXing.Net.Mobile.Forms;
using ZXing;
using AppResources = RalriVio.Resources.AppResources;
using Point = Xamarin.Forms.Point;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        private async void OnExchangeTapped(object sender, EventArgs e)
        {
            // Short-circuit order matters: a locked voucher returns before the connection check,
            // so no alert is shown, but the connection alert can still appear when the view is not
            // editable, because that check comes last.
            if (Data.@lock || !await IsConnectedWithServerAndShowAlert(null) || !IsEditable)
                return;
            await OpenExchangePopup();
        }

        private async void OnFreightChargeTapped(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenFreightChargePopup();
        }

        private async void OnServiceChargeTapped(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenServiceChargePopup();
        }

        private async void OnDiscountTapped(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenDiscountPopup();
        }

        private async void OnTaxTapped(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenTaxPopup();
        }

        private async void OnFreightChargeClicked(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenFreightChargePopup();
        }

        private async void OnServiceChargeClicked(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenServiceChargePopup();
        }

        private async void OnAdjustmentClicked(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;

            // If userLevel is null, the lifted comparison is false, so a user without a level gets
            // the no-permission dialog.
            if (Variables.CurrentUser.userLevel?.sale_adjustment > 0)
                await pickAdjustment();
            else
                await AlertDialog.ShowInformationDialog(AppResources.AdjustmentNoPermission, null, null);
        }

        /// <summary>
        /// Wraps the awaited delete so it can be bound as a command callback.
        /// </summary>
        private async void OnDeleteCommand(object param)
        {
            await OnDelButtonCommand(param);
        }

        private async void OnEditTapped(object sender, EventArgs e)
        {
            // The flag drops repeat taps while the popup close and navigation are still awaited,
            // so the editor is not pushed twice.
            if (IsTappedEdit)
                return;

            IsTappedEdit = true;
            await PopupNavigation.Instance.PopAsync(true);

            // Server-loaded vouchers pass their id as ServerDataVoucherId, and local ones pass it
            // as VoucherId. The route is chosen from invtype and is_remainingstock.
            if (IsServerData)
                await Shell.Current.GoToAsync(string.Format("{0}?From=list&ServerDataVoucherId={1}", SaleManager.GetVoucherRouteNameByType(Data.invtype, Data.is_remainingstock), Data.voucherid));
            else
                await Shell.Current.GoToAsync(string.Format("{0}?VoucherId={1}&From=list", SaleManager.GetVoucherRouteNameByType(Data.invtype, Data.is_remainingstock), Data.voucherid));

            IsTappedEdit = false;
        }

        private async void OnSwipeItemCommand(object param)
        {
            await SwipeItemView_Tapped(param);
        }

        private async void LoadPrintedView()
        {
            await InitComponentForPrintedView();
        }

        private async void OnDiscountClicked(object sender, EventArgs e)
        {
            if (Data.@lock || !IsEditable)
                return;
            await OpenDiscountPopup();
        }
    }
}
