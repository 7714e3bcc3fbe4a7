/*
 * Handles a tap on a purchase voucher detail row by opening an edit popup for a copy of that line
 * and writing the result back into the detail list. Taps are ignored while one is already in
 * progress, when the view is not editable, or when the tap comes straight after a delete. When
 * editing finishes, the line is replaced or removed by its detailno, totals are recomputed and the
 * popup is closed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Models;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Model;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System.Net.Http;
using RalriVio.Helpers;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView : ContentView
    {
        /// <summary>
        /// Builds a plain label layout in code as the view's content.
        /// </summary>
        private void InitializeComponent()
        {
            var label = new Xamarin.Forms.Label { Text = "Hello Xamarin.Forms!" };
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(label);
            Content = stackLayout;
        }

        private async Task SwipeItemView_Tapped(object obj)
        {
            // IsTappedListRow stops a second tap from opening another popup.
            if (IsTappedListRow || !IsEditable)
                return;

            // A tap that follows a delete is swallowed once, then the flag is reset so the next
            // tap opens the editor.
            if (IsDeletingRow)
            {
                IsDeletingRow = false;
                return;
            }

            PurchaseVoucherDetail detailObj = obj as PurchaseVoucherDetail;
            if (detailObj == null)
                return;

            IsTappedListRow = true;

            //Clone to another object to detech from old object
            PurchaseVoucherDetail newdetailObj = Functions.CloneObj(detailObj);

            var arrBatchCode = PurchaseVoucherDetailList.Where(d => d.itemid == detailObj.itemid && d.detailno != detailObj.detailno)
                                                        .SelectMany(d => d.purchase_vouchers_detail_product_codess.Select(pc => pc.product_code)).ToArray();

            PurchaseVoucherDetailEditView editView = new PurchaseVoucherDetailEditView(newdetailObj, PurchaseVoucher.voucherid, PurchaseVoucher.invtype, PurchaseVoucher.supplierid,
                                                                                       PurchaseVoucher.is_remainingstock, PurchaseVoucher.currid, Voucher_CurrDecplace,
                                                                                       PurchaseVoucher.curr_rate, arrBatchCode, GetWarehouseData());
            // A null result closes the popup and leaves the list unchanged.
            editView.OnFinishedEditing += async (SelectedDetail) => {
                if(SelectedDetail == null)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    return;
                }

                if (itemDetailPopup == null)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    return;
                }

                //Index of line detail
                int itemIndex = PurchaseVoucherDetailList.IndexOf(d => d.detailno == SelectedDetail.detailno);
                // If the detailno is not found, the list is left as it is, but totals are still
                // recomputed.
                if(itemIndex >= 0)
                {
                    // A quantity of zero removes the line instead of updating it.
                    if(SelectedDetail.qty == 0)
                    {
                        PurchaseVoucherDetailList.RemoveAt(itemIndex);
                    }
                    else
                    //Update value item in list
                    PurchaseVoucherDetailList[itemIndex] = SelectedDetail;
                }

                //Update status and total
                DoProcessAfterDetailListChanges();

                await PopupNavigation.Instance.PopAsync(true);
                return;
            };

            // The background tap does not close the popup, so it closes only through the editing
            // callback.
            itemDetailPopup = new PopupPage
            {
                Content = editView,
                HasKeyboardOffset = false,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // Runs the edit view's setup each time the popup appears.
            itemDetailPopup.Appearing += async (sd, er) =>
            {
                await editView.OnViewAppearing();
            };

            await PopupNavigation.Instance.PushAsync(itemDetailPopup, false);

            // Cleared once the push has been awaited, which allows further taps.
            IsTappedListRow = false;
        }
    }
}
