/*
 * Responds to taps on the rows of the customer dashboard detail page's lists. Voucher rows open a
 * read-only voucher detail popup. Ledger rows are routed by their type string to a cash-receive
 * page, the same voucher popup, or a cash-payment popup. Consignment and warranty rows navigate to
 * their detail pages through Shell routes. Every handler ignores taps while its busy flag
 * (IsTappedListRow or IsTappedLedgerListRow) is set, sets the flag before awaiting, and clears it
 * afterwards. The flag is also cleared on the early exits and in the catch blocks, so the page
 * does not stay locked after a failure.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Views;
using static Model.report;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {

        #region "Constructor and Override //Initializations & Bind"
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // When Type is "do", the payable stock option is highlighted and selected before
            // LoadItemsCommand is executed, so the load starts with that option already chosen.
            if (!string.IsNullOrWhiteSpace(Type) && Type == "do")
            {
                ChangeSelectedOptionUI(bvPayableStock, lblPayableStock);
                SelectedStockRemainingType = StockRemainingType.Payable;
            }
            LoadItemsCommand.Execute(null);
        }
        #endregion

        #region "Methods"

        async System.Threading.Tasks.Task ShowVoucherDetailPopup(Guid voucherid)
        {
            try
            {
                // Re-entrancy guard: a second tap that arrives while the first is still awaiting
                // the API calls returns at once instead of opening a second popup.
                if (IsTappedListRow)
                {
                    return;
                }
                IsTappedListRow = true;
                var vou = await APIAccess.sale_voucher.Get(voucherid);
                // A null response maps to a null voucher, and the flag is released on that early
                // exit so later taps still work.
                SaleVoucherSync vouobj = vou == null ? null: vou.ToDerived<Model.sale_voucher, SaleVoucherSync>();
                if (vouobj == null)
                {
                    IsTappedListRow = false;
                    return;
                }

                // The customer and the sale person are each fetched only when their id is set, and
                // the result is attached to the voucher object, so the detail view receives one
                // fully populated voucher.
                if (vouobj.customerid != null)
                {
                    var cust = await APIAccess.sale_customer.GetAsync(vouobj.customerid.Value);
                    vouobj.sale_customer = cust == null ? null:cust.ToDerived<Model.sale_customer, SaleCustomerSync>();
                }
                if (vouobj.salepersonid != null)
                {
                    var cust = await APIAccess.sale_person.GetAsync(vouobj.salepersonid.Value);
                    vouobj.sale_person = cust == null ? null:cust.ToDerived<Model.sale_person, Models.SalePerson>();
                }

                // The voucher is flagged as server data, and its details are converted with the
                // same true argument before the view is built.
                vouobj.is_serverdata = true;
                var detail = await Globals.SaleManager.ConvertModelToMobileVoucherDetail(vouobj.sale_vouchers_details, true);
                vouobj.sale_vouchers_details = detail;
                // The detail view is built non-editable and in popup mode, with the voucher passed
                // both to the constructor and as OrderQtyConfirm_Voucher.
                Frame frame = new Frame()
                {
                    Content = new StackLayout()
                    {
                        Children = {
                            new SaleVoucherDetailView (vouobj
                                                        )
                            {
                                IsEditable = false,
                                IsPopup = true,
                                IsServerData = true,
                                OrderQtyConfirm_Voucher = vouobj
                            }
                        }
                    },
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    CornerRadius = 5,
                };

                // Because CloseWhenBackgroundIsClicked is false, tapping outside the frame does
                // not dismiss the popup.
                Rg.Plugins.Popup.Pages.PopupPage popupPage = new Rg.Plugins.Popup.Pages.PopupPage
                {
                    Content = frame,
                    CloseWhenBackgroundIsClicked = false,
                    Padding = new Thickness(10),
                };
                popupPage.Appearing += async (sd, er) =>
                {
                    await System.Threading.Tasks.Task.Delay(100);
                };
                // The popup is pushed without animation. The selection is cleared afterwards so
                // that tapping the same row again raises SelectionChanged.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, false);
                if (collectionView != null)
                {
                    collectionView.SelectedItem = null;
                }
                IsTappedListRow = false;
            }
            catch (Exception ex)
            {
                // Any failure in the fetches or the conversion is shown as an error dialog, and
                // the flag is released.
                await AlertDialog.ShowErrorDialog(ex.Message);
                IsTappedListRow = false;
            }
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection != null && args.CurrentSelection.Count >= 1)
            {
                var item = args.CurrentSelection.First() as VoucherView;
                // Rows that are not a VoucherView, or whose invtype is "b", open nothing.
                if (item == null || item.invtype == "b")
                {
                    return;
                }
                await ShowVoucherDetailPopup(item.voucherid);
            }
        }

        async void LedgerCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                customer_ledger selectedItem;
                // Clearing SelectedItem raises SelectionChanged again with an empty selection; the
                // else branch returns on that event without touching the flag.
                if (args.CurrentSelection != null && args.CurrentSelection.Count >= 1)
                {
                    var item = args.CurrentSelection.First();
                    selectedItem = item as customer_ledger;
                    if (selectedItem == null)
                    {
                        return;
                    }

                }
                else
                {
                    return;
                }
                if (IsTappedLedgerListRow)
                {
                    return;
                }
                // This flag is separate from IsTappedListRow, which ShowVoucherDetailPopup checks
                // and sets itself, so the nested call for "sale_voucher" rows is not blocked by
                // this handler's own guard.
                IsTappedLedgerListRow = true;
                // A type that matches none of the three strings does nothing beyond clearing the
                // selection and the flag below.
                if (selectedItem.type == "sale_cash_receive")
                {
                    await Shell.Current.GoToAsync($"CreditPaymentEntryPage?CashReceiveId={selectedItem.id}");
                }
                else if (selectedItem.type == "sale_voucher")
                {
                    await ShowVoucherDetailPopup(selectedItem.id);
                }
                else if (selectedItem.type == "sale_voucher_cashreceive")
                {
                    // The server connectivity check runs before any fetch. When it fails, the flag
                    // is released and nothing opens.
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                    {
                        IsTappedLedgerListRow = false;
                        return;
                    }
                    // The cash payment is located by the ledger entry's id together with its
                    // detailno.
                    var voucherCash = await APIAccess.sale_voucher.GetSaleVoucherCashPayment(selectedItem.id, selectedItem.detailno);
                    var sale_voucher_cashreceive = voucherCash == null ? null : voucherCash.ToDerived<Model.sale_voucher_cashreceive, SaleVoucherCashReceive>();
                    if (sale_voucher_cashreceive == null)
                    {
                        IsTappedLedgerListRow = false;
                        return;
                    }
                    if (sale_voucher_cashreceive.accid != null)
                    {
                        // The account is resolved only when accid has a value; otherwise account
                        // keeps whatever value the converted object carries.
                        sale_voucher_cashreceive.account = await ObjectDataManager.GetAccount(sale_voucher_cashreceive.accid.Value);
                    }

                    // voucherno is set from the reference id fetched for the same ledger id.
                    sale_voucher_cashreceive.voucherno = await APIAccess.sale_voucher.GetVoucherRefIDAsync(selectedItem.id);
                    // The fetched record is assigned to the page's SaleVoucherCashReceive property
                    // before OpenCashPaymentPopup is awaited.
                    SaleVoucherCashReceive = sale_voucher_cashreceive;
                    await OpenCashPaymentPopup();
                }
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }
            catch (Exception ex)
            {
                // Errors are reported in a dialog, the selection is cleared, and the flag is
                // released, so the list stays tappable.
                await AlertDialog.ShowErrorDialog(ex.Message);
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }

        }
        async void ConsignmentCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                Model.sale_consign_ledger selectedItem;
                if (args.CurrentSelection != null && args.CurrentSelection.Count >= 1)
                {
                    var item = args.CurrentSelection.First();
                    selectedItem = item as Model.sale_consign_ledger;
                    if (selectedItem == null)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Consignment rows share IsTappedLedgerListRow with the ledger list, so a tap here
                // is ignored while a ledger tap is still in progress.
                if (IsTappedLedgerListRow)
                {
                    return;
                }
                IsTappedLedgerListRow = true;
                // The route query carries the row's itemid plus the page's CustomerId and its
                // selected start and end dates, each interpolated with its default string form.
                await Shell.Current.GoToAsync($"ConsignLedgerDetailPage?ItemId={selectedItem.itemid}" +
                    $"&CustomerId={CustomerId}&SelectedsDate={SelectedsDate}&SelectedeDate={SelectedeDate}");
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                collectionView.SelectedItem = null;
                IsTappedLedgerListRow = false;
            }
        }

        async void WarrantyCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            Warranty selectedItem;
            if (args.CurrentSelection != null && args.CurrentSelection.Count >= 1)
            {
                var item = args.CurrentSelection.First();
                selectedItem = item as Warranty;
                if (selectedItem == null)
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // This uses the same IsTappedListRow flag as the voucher popup, so a warranty tap is
            // ignored while a voucher popup is still loading.
            if (IsTappedListRow)
            {
                return;
            }
            IsTappedListRow = true;
            // The warranty is opened by its server id, and the selection is cleared only after
            // navigation returns.
            await Shell.Current.GoToAsync($"WarrantyEntryPage?ServerWarrantyId={selectedItem.warrantyid}");
            collectionView.SelectedItem = null;
            IsTappedListRow = false;

        }

        #endregion
    }
}
