/*
 * Builds and shows a popup of tiles for starting a new record for the customer selected on the
 * dashboard: sale invoice, proforma invoice, sale order, sale return, cash receipt, digital
 * payment claim, other transaction, customer activity, warranty, delivery order and delivery
 * return. Each tile is a frame from CreateNewFrame with its own tap handler. The handler runs its
 * checks, highlights the tile, closes the popup and navigates by Shell route with the customer id
 * in the query string. A tile enters the two-column grid only when the user holds the matching add
 * permission. The page flags IsTappedPlus and IsNavigating, shared with the rest of the class,
 * stop a second popup or a second navigation from starting while one is under way.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardPage : ContentPage
    {
        #region Popup

        /// <summary>
        /// Builds the whole popup on every call, so the permissions and the selected customer are
        /// read afresh each time it opens; the method finishes once the popup has been pushed.
        /// </summary>
        async Task OpenAddNewDataPopup()
        {
            // Ignores repeated taps on the plus button while a popup is still being built and
            // pushed; the flag is cleared only after PushAsync returns at the end.
            if (IsTappedPlus)
                return;
            IsTappedPlus = true;
            // Divider shown between the header row and the scrolling tile area.
            BoxView line = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            Image img_close = new Image() { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer imgclosetap = new TapGestureRecognizer();
            // Closing by the image only pops the popup; it touches no flags because none are set
            // until a tile is tapped.
            imgclosetap.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            img_close.GestureRecognizers.Add(imgclosetap);

            

            // Header row holding the title on the left and the close image after it.
            StackLayout stack = new StackLayout() { Padding = 10, Orientation = StackOrientation.Horizontal };
            stack.Children.Add(new Label() { Text = "New Data", FontSize = 18, Style = (Style) Application.Current.Resources["BoldTextStyle"] });
            stack.Children.Add(img_close);

            // Sale invoice tile; unlike most other tiles, it checks for a selected customer before
            // closing the popup.
            Frame saleVoucherFrame = CreateNewFrame("sale_voucher.png", AppResources.SaleVoucher);
            TapGestureRecognizer svtap = new TapGestureRecognizer();
            svtap.Tapped += async (sd, er) =>
            {
                // The add permission for voucher type "s" is checked again at tap time, and a
                // toast is shown instead of going on when it is missing.
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create sale invoice.");
                    return;
                }
                // Awaited before IsNavigating is read or set, so this sync check runs on every
                // tap, including taps made while a navigation is already under way.
                await Functions.CheckPleaseSync();
                if (IsNavigating)
                    return;
                IsNavigating = true;

                // Marks the tapped tile as selected; with no customer it stays marked because the
                // popup remains open behind the dialog.
                saleVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"]; ;
                // Here the popup is still open, so the no-customer dialog appears over it, and
                // IsNavigating is cleared so another tile can be tapped.
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                // Closes the popup without animation, while the other tiles pass true.
                await PopupNavigation.Instance.PopAsync(false);

                // The customer was checked non-null above, so the query always carries a customer
                // id; VType=s selects the sale voucher type on the target page.
                await Shell.Current.GoToAsync($"SaleVoucherEntryPage?VType=s&CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            saleVoucherFrame.GestureRecognizers.Add(svtap);

            // Proforma tile, gated by the same "s" permission as the sale invoice and sent to its
            // own route with From=proforma.
            Frame proformaSaleVoucherFrame = CreateNewFrame("sale_voucher.png", AppResources.ProformaSaleInvoice);
            TapGestureRecognizer psvtap = new TapGestureRecognizer();
            psvtap.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create proforma sale invoice.");
                    return;
                }
                await Functions.CheckPleaseSync();
                if (IsNavigating)
                    return;
                IsNavigating = true;

                proformaSaleVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"]; ;
                // The popup is closed before the customer check, so if no customer is selected the
                // dialog appears after the popup is gone.
                await PopupNavigation.Instance.PopAsync(true);

                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"ProformaSaleVoucherEntryPage?VType=s&CustomerId={viewModel.SelectedCustomer?.customerid}&From=proforma");
                IsNavigating = false;
            };
            proformaSaleVoucherFrame.GestureRecognizers.Add(psvtap);

            // Sale order tile, gated by the "o" permission.
            Frame orderVoucherFrame = CreateNewFrame("order_voucher.png", AppResources.SalerOrder);
            TapGestureRecognizer ovtap = new TapGestureRecognizer();
            ovtap.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("o"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create sale order(SO).");
                    return;
                }
                await Functions.CheckPleaseSync();
                if (IsNavigating)
                    return;
                IsNavigating = true;

                orderVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                
                await PopupNavigation.Instance.PopAsync(true);

                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                // The route name comes from SaleManager for type "o" rather than a fixed page
                // name, and VType=o is passed with the customer id.
                await Shell.Current.GoToAsync($"{SaleManager.GetVoucherRouteNameByType("o", false)}?VType=o&CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            orderVoucherFrame.GestureRecognizers.Add(ovtap);

            // Sale return tile, gated by the "r" permission and opening the return voucher page
            // with VType=r.
            Frame saleReturnVoucherFrame = CreateNewFrame("return_voucher.png", AppResources.SaleReturnVoucher);
            TapGestureRecognizer srtap = new TapGestureRecognizer();
            srtap.Tapped += async (sd, er) =>
            {
                if (!Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("r"), PermissionStatus.Add))
                {
                    DependencyService.Get<IToast>().LongAlert("You don't have permission to create sale return(SR).");
                    return;
                }
                await Functions.CheckPleaseSync();
                if (IsNavigating)
                    return;
                IsNavigating = true;

                saleReturnVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);

                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"SaleReturnVoucherPage?VType=r&CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            saleReturnVoucherFrame.GestureRecognizers.Add(srtap);

            // Cash receipt tile; its handler checks neither permission nor sync, and the tile is
            // listed only under the CashReceiveToolStripMenuItem1 permission below.
            Frame creditVoucherFrame = CreateNewFrame("cash_receipt.png", AppResources.CashReceipt);
            TapGestureRecognizer crtap = new TapGestureRecognizer();
            crtap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;

                creditVoucherFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"CreditPaymentEntryPage?CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            creditVoucherFrame.GestureRecognizers.Add(crtap);

            Frame digitalPaymentFrame = CreateNewFrame("digital_payment.png", AppResources.ClaimWithDigitalPayment);
            TapGestureRecognizer dpaytap = new TapGestureRecognizer();
            dpaytap.Tapped += async (sd, er) =>
            {
                // Short-circuits: when a navigation is already running, the server check is
                // skipped; when the check returns false the handler stops before IsNavigating is
                // set, so nothing needs resetting.
                if (IsNavigating || !await Functions.IsConnectedWithServerAndShowAlert())
                    return;
                IsNavigating = true;

                digitalPaymentFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"DigitalPaymentPage?CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            digitalPaymentFrame.GestureRecognizers.Add(dpaytap);

            // Other transaction tile, which opens the same page as cash receipt but with Type=t.
            Frame otherTransactionFrame = CreateNewFrame("transaction.png", AppResources.OtherTransaction);
            TapGestureRecognizer otaptap = new TapGestureRecognizer();
            otaptap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;

                otherTransactionFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                // The server check comes after the customer check here, and a failed check clears
                // IsNavigating because the flag is already set at this point.
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                {
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"CreditPaymentEntryPage?CustomerId={viewModel.SelectedCustomer?.customerid}&Type=t");
                IsNavigating = false;
            };
            otherTransactionFrame.GestureRecognizers.Add(otaptap);

            // Customer activity tile, opening the activity entry page for the selected customer.
            Frame activityFrame = CreateNewFrame("cusdashboard_cusactivity.png", AppResources.CustomerActivity);
            TapGestureRecognizer atap = new TapGestureRecognizer();
            atap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;

                activityFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"SaleCustomerActivityEntryPage?CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            activityFrame.GestureRecognizers.Add(atap);

            // Warranty tile, opening the warranty entry page for the selected customer.
            Frame warrantyFrame = CreateNewFrame("warranty_list.png", AppResources.Warranty);
            TapGestureRecognizer wfTap = new TapGestureRecognizer();
            wfTap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                {
                    return;
                }
                IsNavigating = true;

                warrantyFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"WarrantyEntryPage?CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            warrantyFrame.GestureRecognizers.Add(wfTap);

            // Delivery order tile; it shares WarehouseTransferDetailPage with the delivery return
            // tile, and Type=sdo tells them apart.
            Frame sdoFrame = CreateNewFrame("delivery_order.png", AppResources.SaleDeliveryOrder);
            TapGestureRecognizer sdoTap = new TapGestureRecognizer();
            sdoTap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;

                sdoFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"WarehouseTransferDetailPage?Type=sdo&CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            sdoFrame.GestureRecognizers.Add(sdoTap);

            // Delivery return tile, the same page with Type=sdr.
            Frame sdrFrame = CreateNewFrame("delivery_return.png", AppResources.SaleDeliveryReturn);
            TapGestureRecognizer sdrTap = new TapGestureRecognizer();
            sdrTap.Tapped += async (sd, er) =>
            {
                if (IsNavigating)
                    return;
                IsNavigating = true;

                sdrFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                await PopupNavigation.Instance.PopAsync(true);
                if (viewModel.SelectedCustomer == null)
                {
                    await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                    IsNavigating = false;
                    return;
                }
                await Shell.Current.GoToAsync($"WarehouseTransferDetailPage?Type=sdr&CustomerId={viewModel.SelectedCustomer?.customerid}");
                IsNavigating = false;
            };
            sdrFrame.GestureRecognizers.Add(sdrTap);

            // The order in which frames are added here sets the layout: they fill the grid left to
            // right, then top to bottom.
            List<Frame> frames = new List<Frame>();

            // One permission controls both the sale invoice and the proforma tile.
            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("s"), PermissionStatus.Add))
            {
                frames.Add(saleVoucherFrame);
                frames.Add(proformaSaleVoucherFrame);
            }
            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("o"), PermissionStatus.Add))
            {
                frames.Add(orderVoucherFrame);
            }
            if (Functions.IsAccessPermission(SaleManager.GetVoucherPermissionIdByType("r"), PermissionStatus.Add))
            {
                frames.Add(saleReturnVoucherFrame);
            }

            // The cash receipt permission controls all three payment tiles; the digital payment
            // tile is added only when Options.options.RCURR equals "MMK".
            if (Functions.IsAccessPermission("CashReceiveToolStripMenuItem1", PermissionStatus.Add))
            {
                frames.Add(creditVoucherFrame);
                if (Options.options.RCURR == "MMK")
                    frames.Add(digitalPaymentFrame);
                frames.Add(otherTransactionFrame);
            }

            if (Functions.IsAccessPermission("lblTitleOfSaleCustomerActivity", PermissionStatus.Add))
            {
                frames.Add(activityFrame);
            }
            // The delivery return tile also requires a selected customer whose is_consign is true;
            // with no customer, only the delivery order tile is added.
            if (Functions.IsAccessPermission("cmdSaleDeliveryOrderList", PermissionStatus.Add))
            {
                frames.Add(sdoFrame);
                if (viewModel.SelectedCustomer != null && viewModel.SelectedCustomer.is_consign)
                    frames.Add(sdrFrame);
            }
            if (Functions.IsAccessPermission("lblTitleOfWarranty", PermissionStatus.Add))
            {
                frames.Add(warrantyFrame);
            }
            // At most eleven tiles can be listed (2+1+1+3+1+2+1), and with two per row they need
            // six rows, which matches the six Auto rows below.
            Grid grid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            // Two star columns split the 300-wide popup evenly between the two tiles in a row.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // With no permitted tiles the grid stays empty and the popup shows only its header and
            // divider.
            if (frames.Count > 0)
            {
                // index is the column and parent the row; for five frames the positions are (0,0),
                // (1,0), (0,1), (1,1), (0,2), wrapping to a new row after column 1.
                int index = 0, parent = 0;
                foreach (Frame frame in frames)
                {
                    grid.Children.Add(frame, index, parent);
                    index++;
                    if (index == 2)
                    {
                        index = 0;
                        parent = parent + 1;
                    }
                }
            }



            // The grid scrolls, so all six rows stay reachable on short screens.
            ScrollView scroll = new ScrollView
            {
                Content = new StackLayout { Children = { grid }, Padding = 10 },
                Margin = new Thickness(0, 5, 0, 0)
            };
            // Card of fixed width 300, centred on screen, stacking the header, the divider and the
            // scrolling tiles.
            Frame popupback = new Frame
            {
                Content = new StackLayout { Children = { stack, line, scroll } },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };
            // Background taps do not close the popup, so it is dismissed only by the close image
            // or by a tile's PopAsync.
            PopupPage popup = new PopupPage()
            {
                Content = popupback,
                BindingContext = this,
                CloseWhenBackgroundIsClicked=false
            };
            // Pushed without animation; once it is shown, IsTappedPlus is cleared so the plus
            // button works again.
            await PopupNavigation.Instance.PushAsync(popup, false);
            IsTappedPlus = false;
        }
        #endregion
    }
}
