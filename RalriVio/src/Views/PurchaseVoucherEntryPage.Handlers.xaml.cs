/*
 * Handles the purchase voucher entry page's events: the tag picker popup, the ETD/ETA date
 * toggles, barcode scanning, saving, the payment popup, and selections in the item, request-item
 * and landed-cost lists. Several handlers block repeat taps with page flags set before async work.
 * isBusy is shared by saving, search and item selection, so any one of them running blocks the
 * other two. Item_Tapped is the main path, reached from item selection and from barcode-mode
 * search. It either raises the quantity of a matching detail line or builds a new one. It then
 * recalculates the shared PurchaseVoucher and refreshes the page state that depends on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Xamarin.Forms;
using APIAccess;
using Model;
using ZXing;
using RalriVio.Models;
using RalriVio.ViewModels;
using RalriVio.Globals;
using RalriVio.Controls;
using RalriVio.Helpers;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using static RalriVio.Globals.PurchaseManager;
using Rg.Plugins.Popup.Pages;
using ZXing.Mobile;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherEntryPage : ContentPage
    {
        private async void AddTagTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // IsTappedAddTag stays set until the popup's Disappearing handler below clears it, so
            // a second tap while the popup is open does nothing.
            if (IsTappedAddTag)
                return;

            IsTappedAddTag = true;
            viewModel.SelectableDataTagList.Clear();
            // Refills the selectable list with every tag not already on the voucher's DataTagList,
            // so tags already attached are never offered twice.
            viewModel.SelectableDataTagList.AddRange(viewModel.AllDataTagList.Where(d => !viewModel.DataTagList.Contains(d)), NotifyCollectionChangedAction.Add);

            // Each row shows the tag's bound "name". The tap command gets the row's own bound item
            // as its parameter and passes it to TagLayoutTappedCommand.
            DataTemplate tagDataTemplate = new DataTemplate(() =>
            {
                Label lbl = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                lbl.SetBinding(Label.TextProperty, new Binding("name"));

                StackLayout sl = new StackLayout { Padding = 5, Spacing = 0, Children = { lbl } };
                TapGestureRecognizer tagTapGestureRecognizer = new TapGestureRecognizer { Command = new Command(async (param) => await TagLayoutTappedCommand(param)) };
                tagTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                sl.GestureRecognizers.Add(tagTapGestureRecognizer);

                return sl;
            });

            StackLayout tagStackLayout = new StackLayout { Padding = 10 };
            BindableLayout.SetItemsSource(tagStackLayout, viewModel.SelectableDataTagList);
            BindableLayout.SetItemTemplate(tagStackLayout, tagDataTemplate);
            Label lblNoData = new Label
            {
                Text = "No data available!",
                Style = (Style)Application.Current.Resources["TextStyle"],
                TextColor = Color.DarkGray,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = viewModel.SelectableDataTagList.Count == 0
            };
            ScrollView sv = new ScrollView { Content = new StackLayout { Padding = 0, Spacing = 0, Children = { tagStackLayout, lblNoData } }, VerticalOptions = LayoutOptions.FillAndExpand };

            MyButton ok = new MyButton { Style = (Style)Application.Current.Resources["CancelButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            // Closes the top popup, which is this tag popup, and so fires the Disappearing handler
            // below.
            ok.Clicked += async (sd, er) => await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            var mainStackLayout = new StackLayout { Children = { sv, ok } };
            var mainFrame = new Frame { Content = mainStackLayout, BackgroundColor = Color.White, Margin = 10, Padding = 0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, WidthRequest = 400 };
            var popupPage = new PopupPage { Content = mainFrame };
            popupPage.Disappearing += (sd, er) =>
            {
                IsTappedAddTag = false;
            };
            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }
        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Recolours every row from its own isselectedrow value, not just the row whose
            // checkbox changed: selected rows turn light green and all others white.
            foreach (var item in viewModel.DataPurchaseRequestItemList)
            {
                if (item.isselectedrow)
                {
                    item.backgroundcolor = Color.FromHex("#bff3a5");
                }
                else
                {
                    item.backgroundcolor = Color.White;
                }
            }
        }
        private void lblETDDate_Tapped(object sender, EventArgs e)
        {
            // Flipping the checkbox raises ETDCheckBox_CheckedChanged, so tapping the label goes
            // through the same enable and clear logic as tapping the box.
            cbETD.IsChecked = !cbETD.IsChecked;
        }
        private void ETDCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                dpETDDate.IsEnabled = true;
                dpETDDate.TextColor = Color.Black;
                // An existing etd is kept when the box is re-checked; only a null etd defaults to
                // now, and the read-only picker gets the same value.
                if (PurchaseVoucher.etd == null)
                    PurchaseVoucher.etd = dpETDDateReadyOnly.Date = DateTime.Now;
            }
            else
            {
                dpETDDate.IsEnabled = false;
                dpETDDate.TextColor = Color.Gray;
                // Unchecking clears etd on the voucher and in the read-only picker, so the voucher
                // carries no ETD rather than the last picked date.
                PurchaseVoucher.etd = dpETDDateReadyOnly.Date = null;
            }
        }
        private void lblETADate_Tapped(object sender, EventArgs e)
        {
            cbETA.IsChecked = !cbETA.IsChecked;
        }
        private void ETACheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                dpETADate.IsEnabled = true;
                dpETADate.TextColor = Color.Black;
                // Same rule as ETD: an existing eta is kept, and only a null eta is set to now.
                if (PurchaseVoucher.eta == null)
                    PurchaseVoucher.eta = dpETADateReadyOnly.Date = DateTime.Now;
            }
            else
            {
                dpETADate.IsEnabled = false;
                dpETADate.TextColor = Color.Gray;
                // Unchecking removes the eta from the voucher and from the read-only picker.
                PurchaseVoucher.eta = dpETADateReadyOnly.Date = null;
            }
        }
        private void veNote_TextChanged(object sender, TextChangedEventArgs e)
        {
            PurchaseVoucher.note = e.NewTextValue;
        }
        private void dpETDDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            PurchaseVoucher.etd = e.NewDate;
        }
        private void dpETADate_DateSelected(object sender, DateChangedEventArgs e)
        {
            PurchaseVoucher.eta = e.NewDate;
        }
        private async void BarcodeScanner_Tapped(object sender, EventArgs args)
        {
            // Camera permission is requested only if it is not already granted. If the request is
            // refused, the scanner popup is never opened.
            if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await Functions.RequestPermission<Permissions.Camera>())
                    return;
            }
            await OpenBarcodeScannerPopup();
        }
        private async void Handle_OnScanResult(Result result)
        {
            if (result == null)
                return;
            // Scan results can arrive off the UI thread, so the handler calls itself again on the
            // main thread and returns. The second call skips this branch.
            if (Xamarin.Forms.Device.IsInvokeRequired)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Handle_OnScanResult(result));
                return;
            }
            // Puts the scanned code into the search text, then closes the scanner popup.
            viewModel.SearchText = result.Text;
            await PopupNavigation.Instance.PopAsync();
        }
        private void pmpGroup_PopupClosed(object sender, EventArgs e)
        {
            viewModel.LoadItemsCommand.Execute(true);
        }
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;

            isBusy = true;
            try
            {
                // Any exception from saving is shown as an error dialog. The finally block clears
                // isBusy even on failure, so later saves, searches and item taps are not blocked.
                await SaveVoucher(PurchaseVoucher);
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
        private async void Payment_Clicked(object sender, EventArgs args)
        {
            if (IsTappedPayment)
                return;
            IsTappedPayment = true;
            try
            {
                // This early return is inside the try, so the finally block still clears
                // IsTappedPayment. A voucher with no detail lines opens no payment popup.
                if (PurchaseVoucher == null || PurchaseVoucher.purchase_vouchers_details == null || PurchaseVoucher.purchase_vouchers_details.Count() == 0)
                    return;

                // The payment page gets a clone of the voucher, so its edits reach the live
                // voucher only through ActionSave and SaveVoucherFromPayment. The initializer sets
                // ActionSave to null so the only subscriber is the one added below.
                PurchasePaymentDetailPage popupPage = new PurchasePaymentDetailPage(Functions.CloneObj<PurchaseVoucher>(PurchaseVoucher), viewModel.DataAccountList, viewModel.IsNewVoucher)
                {
                    ActionSave = null
                };
                popupPage.ActionSave += async (PurchaseVoucher obj, string type) =>
                {
                    await SaveVoucherFromPayment(obj, type);
                };
                await PopupNavigation.Instance.PushAsync(popupPage, false);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // The flag is cleared as soon as PushAsync returns, so it guards only the push and
                // not the whole time the popup is open.
                IsTappedPayment = false;
            }
        }
        private async void sbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isBusy)
                return;

            // Instant lookup runs only when the MsBsm option is on. Otherwise typing only changes
            // the search text.
            if (!Options.options.MsBsm)
                return;

            try
            {
                isBusy = true;

                viewModel.FilterData();
                // Exactly one match is added to the voucher at once. Zero or several matches play
                // the fail sound instead.
                if (viewModel.DataItemList.Count == 1)
                {
                    await Item_Tapped(viewModel.DataItemList[0]);
                    // If clearing the search raises this handler again, it returns at once because
                    // isBusy is still set.
                    viewModel.SearchText = "";
                    sbSearch.Focus();
                }
                else
                {
                    viewModel.AudioPlayer.Play("fail.mp3");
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
        private async Task Item_Tapped(ItemListVir tappeditem, PurchaseRequestItem purchaseRequestItem = null)
        {
            // Nothing is added for a null item, or for a voucher that is locked or delivered. The
            // user also needs Add permission on a new voucher or Edit permission on an existing
            // one, for this voucher's type.
            if (tappeditem == null || PurchaseVoucher.@lock || PurchaseVoucher.isdelivered || !Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), viewModel.IsNewVoucher ? Models.PermissionStatus.Add : Models.PermissionStatus.Edit))
                return;

            // The default quantity is the item's mo when it is above 1, otherwise 1. For example,
            // mo 6 gives qty 6, and mo 0 or 1 gives qty 1.
            var model_detail = new purchase_voucher_detail { voucherid = PurchaseVoucher.voucherid, itemid = tappeditem.itemid, item_name = tappeditem.item_name, item_code = tappeditem.item_code, barcode = tappeditem.barcode, color = tappeditem.color, size = tappeditem.size, qty = tappeditem.mo > 1 ? tappeditem.mo : 1, discount_amount = 0, tax = 0, purchase_vouchers_detail_product_codess = new PurchaseVoucherDetailProductCode[] { }, purchase_vouchers_detail_expires = new PurchaseVoucherDetailExpire[] { }, warehouseid = PurchaseVoucher.warehouseid, qtyx = "" };
            // A line from a purchase request takes the request's prdid and quantity instead of the
            // default.
            if (purchaseRequestItem != null)
            {
                model_detail.prdid = purchaseRequestItem.prdid;
                model_detail.qty = purchaseRequestItem.qty;
            }
            // The price is fetched only when the server can be reached; otherwise it keeps its
            // default value.
            if (await Functions.IsConnectedWithServer(null))
            {
                model_detail.price = await APIAccess.item.GetLastPurchasePriceAsync((Guid)model_detail.itemid, PurchaseVoucher.currid);
            }

            var vdArray = PurchaseVoucher.purchase_vouchers_details;
            // A line counts as a match only if both item and price are the same. The same item at
            // a different price becomes a separate line.
            var index = vdArray.FindIndex(v => v.itemid == model_detail.itemid && v.price == model_detail.price);
            if (index >= 0)
            {
                // A matching line always grows by exactly 1, whatever the mo or request quantity;
                // for example, qty 5 at price 10 becomes 6. The line amount and landed cost are
                // then worked out again.
                vdArray[index].qty += 1;
                vdArray[index].lineamount = PurchaseManager.CalculateLineAmount(vdArray[index].CastObj<PurchaseVoucherDetail>());
                PurchaseManager.CalculateLandedCost(vdArray[index].CastObj<PurchaseVoucherDetail>(), PurchaseVoucher.currid);
            }
            else
            {
                // When SLPLC is on and the server can be reached, landed-cost fields are copied
                // from the item's most recent purchase detail. Each field is copied only if its
                // own option flag is set.
                if (Options.options.SLPLC && await Functions.IsConnectedWithServer(null))
                {
                    var newestSSDetail = await APIAccess.purchase_voucher.GetLastPurchaseVoucherDetailAsync((Guid)model_detail.itemid);
                    if (newestSSDetail != null)
                    {
                        if (Options.options.LCFR1)
                            model_detail.transport_cost1 = newestSSDetail.transport_cost1;
                        if (Options.options.LCLIC)
                            model_detail.license = newestSSDetail.license;
                        if (Options.options.LCBAK)
                            model_detail.bank = newestSSDetail.bank;
                        if (Options.options.LCCDY)
                            model_detail.duty_cost = newestSSDetail.duty_cost;
                        if (Options.options.LCCLE)
                            model_detail.clearing = newestSSDetail.clearing;
                        if (Options.options.LCLAB)
                            model_detail.labour = newestSSDetail.labour;
                        if (Options.options.LCLOA)
                            model_detail.loading = newestSSDetail.loading;
                        if (Options.options.LCFR2)
                            model_detail.transport_cost2 = newestSSDetail.transport_cost2;
                        if (Options.options.LCCOT)
                            model_detail.commercial = newestSSDetail.commercial;
                        if (Options.options.LCINT)
                            model_detail.income = newestSSDetail.income;
                        if (Options.options.LCOTC)
                            model_detail.other_cost = newestSSDetail.other_cost;
                    }
                }
                var vdetail = model_detail.ToDerived<purchase_voucher_detail, PurchaseVoucherDetail>();
                vdetail.item = tappeditem;
                vdetail.currid = PurchaseVoucher.currid;
                vdetail.warehouse = await ObjectDataManager.GetWarehouse(vdetail.warehouseid);
                // Packaged items start as "package x 1", so a package of 12 gives "12 x 1".
                // CalculateQtyByQtyx then returns the normalised text and the quantity. This is
                // skipped for request lines so the requested quantity stays.
                if (vdetail.item.package > 0 && purchaseRequestItem == null)
                {
                    vdetail.qtyx = vdetail.item.package + " x 1";
                    var (new_qtyx, new_qty) = SaleManager.CalculateQtyByQtyx(vdetail.qtyx);
                    vdetail.qtyx = new_qtyx;
                    vdetail.qty = new_qty;
                }
                vdetail.lineamount = PurchaseManager.CalculateLineAmount(vdetail);
                // The detail number is taken from the current details before the new line is
                // appended.
                vdetail.detailno = PurchaseManager.GetDetailNo(PurchaseVoucher.purchase_vouchers_details);

                PurchaseManager.CalculateLandedCost(vdetail, PurchaseVoucher.currid);
                // The new line goes into both the voucher's detail array and
                // PurchaseVoucherDetailList, so the two stay in step.
                PurchaseVoucher.purchase_vouchers_details = PurchaseVoucher.purchase_vouchers_details.Add(vdetail);
                PurchaseVoucherDetailList.Add(vdetail);
            }
            // Runs on both paths, after a merge or an append, so the voucher totals, badge,
            // toolbar and change flag always reflect the latest line.
            PurchaseManager.CalculateVoucher(PurchaseVoucher);
            vd.PurchaseVoucher = PurchaseVoucher;
            SetVoucherQtyBadge();
            UpdateLockDeletePrintToolbarItemVisible(PurchaseVoucher);
            IsVoucherDataChange = true;
            VibrateDevice();

            if (Options.options.MsBsm)
            {
                if (!string.IsNullOrWhiteSpace(viewModel.SearchText))
                    viewModel.SearchText = "";
                // In barcode-scan mode the search is emptied and, after a short delay, focus goes
                // back to the search bar for the next scan.
                await Task.Delay(10);
                sbSearch.Focus();
            }
        }
        private void RequestItemCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            var tappedPurchaseRequestItem = args.CurrentSelection.First() as PurchaseRequestItem;
            if (tappedPurchaseRequestItem == null)
                return;
            if (IsTappedRequestItemListRow)
                return;

            IsTappedRequestItemListRow = true;
            // Rows are matched on both prdid and detailno, and the row's selection mark is flipped
            // on each tap.
            var index = viewModel.DataPurchaseRequestItemList.FindIndex(d => d.prdid == tappedPurchaseRequestItem.prdid && d.detailno == tappedPurchaseRequestItem.detailno);
            if (index >= 0)
            {
                viewModel.DataPurchaseRequestItemList[index].isselectedrow = !viewModel.DataPurchaseRequestItemList[index].isselectedrow;
            }
            // Clearing the selection lets the same row be tapped again. The SelectionChanged event
            // this raises has an empty selection and returns at the first check.
            PurchaseRequest_CollectionView.SelectedItem = null;
            IsTappedRequestItemListRow = false;
        }
        private async void ItemCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (isBusy)
                return;

            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            try
            {
                isBusy = true;

                var tappeditem = args.CurrentSelection.First() as ItemListVir;
                await Item_Tapped(tappeditem);

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // The selection is cleared while isBusy is still true, so the SelectionChanged it
                // raises returns at once. The same item can then be tapped again.
                cvItem.SelectedItem = null;
                isBusy = false;
            }
        }
        private async void LandedCostCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing the selection first raises a nested SelectionChanged with an empty
            // selection, which returns early. This call still works from its own args, which hold
            // the tapped row.
            lc_CollectionView.SelectedItem = null;
            if (IsTappedLandedCost || PurchaseVoucher.@lock || !Functions.IsAccessPermission(PurchaseManager.GetPermissionIdByType(PurchaseVoucher.invtype), viewModel.IsNewVoucher ? Models.PermissionStatus.Add : Models.PermissionStatus.Edit))
                return;
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;

            IsTappedLandedCost = true;
            var tappedDetail = args.CurrentSelection.First() as PurchaseVoucherDetail;
            if (tappedDetail != null)
            {
                // The popup works on a clone of the tapped detail, so the list row is not changed
                // while the landed-cost popup is open.
                SelectedDetail = Functions.CloneObj<PurchaseVoucherDetail>(tappedDetail);
                await OpenLandedCostPopup();
            }
        }
    }
}
