/*
 * Event handlers for a customer sales dashboard. The user picks a customer, and taps on the
 * dashboard tiles then open a Shell detail page, passing the customer id and a short Type code in
 * the query string. Every handler that calls GoToAsync checks the shared IsNavigating flag, sets
 * it before navigating and clears it afterwards, so taps made during navigation are dropped. Tiles
 * tied to a count return silently when that count is below one, and only then show the no-customer
 * dialog. Choosing a customer updates the view model and the stored filter before items reload.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardPage : ContentPage
    {
        private async void SearchBtn_Clicked(object sender, EventArgs e)
        {
            // IsTappedbtnSearch blocks repeat taps only until the chooser dialog appears, because
            // the DialogAppearing handler clears it, not the code after the await.
            if (IsTappedbtnSearch) return;

            IsTappedbtnSearch = true;

            Action onDialogAppearing = () =>
            {
                IsTappedbtnSearch = false;
            };

            // The handler is subscribed before the dialog is requested so the appearing event is
            // not missed. It is removed at the end so handlers do not pile up across clicks.
            CustomerChooseDialog.DialogAppearing += onDialogAppearing;

            var _selectedCustomer = await CustomerChooseDialog.ChooseCustomerData(true);

            if (_selectedCustomer != null)
            {
                // The view model keeps the result of CloneObj rather than the object the dialog
                // returned.
                viewModel.SelectedCustomer = Functions.CloneObj(_selectedCustomer);
                // The customer id and object are written onto the saved filter so the stored
                // filter follows the new selection. If no filter exists, the null is passed on to
                // SetFilterFieldsToLocalDb unchanged.
                var _filter = await DataAccess.FilterField.GetAsync();
                if (_filter != null)
                {
                    _filter.customerid = viewModel.SelectedCustomer.customerid;
                    _filter.customer = viewModel.SelectedCustomer;
                }
                await Functions.SetFilterFieldsToLocalDb(_filter);

                // Items reload only after the filter has been saved, and only when a customer was
                // actually chosen.
                viewModel.LoadItemsCommand.Execute(null);
            }

            CustomerChooseDialog.DialogAppearing -= onDialogAppearing;
        }

        private async void DeliveryOrder_Tapped(object sender, EventArgs e)
        {
            // Unlike the count-based tiles, this one checks for a customer before the navigation
            // flag and has no count gate. Its Type code is do.
            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            if (IsNavigating)
                return;

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer?.customerid}&Type=do");

            IsNavigating = false;
        }

        private async void Navigate_Tapped(object sender, EventArgs e)
        {
            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            // Opens a map at the selected customer's lat and lng values.
            await Functions.NavigateToGoogleMap(viewModel.SelectedCustomer.lat, viewModel.SelectedCustomer.lng);
        }

        private async void PersonalLedger_Tapped(object sender, EventArgs e)
        {
            // The true argument selects the personal ledger. Consignment passes false to the same
            // popup method.
            await OpenFilterPopupForLedgers(true);
        }

        private async void Consignment_Tapped(object sender, EventArgs e)
        {
            await OpenFilterPopupForLedgers(false);
        }

        private async void CreditSaleVoucher_Tapped(object sender, EventArgs e)
        {
            // With no customer chosen there are no counts yet, and the customer check below says
            // so; a zero count makes the tap do nothing.
            if (IsNavigating || viewModel.CustomerDashboardData?.credit_sale_count < 1) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=s");

            IsNavigating = false;
        }

        private async void CreditSaleReturnVoucher_Tapped(object sender, EventArgs e)
        {
            // The count is nullable here, so with no dashboard data the comparison evaluates to
            // false and the handler continues to the customer check. This tile opens Type r.
            if (IsNavigating || viewModel.CustomerDashboardData?.credit_sale_return_count < 1) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=r");

            IsNavigating = false;
        }

        private async void OverdueSaleVoucher_Tapped(object sender, EventArgs e)
        {
            // Overdue sales open Type os, gated on sale_overdue_count.
            if (IsNavigating || viewModel.CustomerDashboardData?.sale_overdue_count < 1) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=os");

            IsNavigating = false;
        }

        private async void CreditSaleOrderVoucher_Tapped(object sender, EventArgs e)
        {
            // Sale orders open Type o, gated on sale_order_count.
            if (IsNavigating || viewModel.CustomerDashboardData?.sale_order_count < 1) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=o");

            IsNavigating = false;
        }

        private async void CreditNote_Tapped(object sender, EventArgs e)
        {
            // Credit notes open Type n, gated on credit_note_count.
            if (IsNavigating || viewModel.CustomerDashboardData?.credit_note_count < 1) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=n");

            IsNavigating = false;
        }

        private async void Warranty_Tapped(object sender, EventArgs e)
        {

            // WarrantyCount is read from the view model itself, not from CustomerDashboardData, so
            // no null check applies.
            if (IsNavigating || viewModel.WarrantyCount < 1)
                return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            // A date range is sent only when both warranty dates are set. If either is missing,
            // the detail page gets just the customer and Type w.
            if (viewModel.SelectedwsDate.HasValue && viewModel.SelectedweDate.HasValue)
            {
                // Dates are formatted as four-digit year, two-digit month and two-digit day,
                // joined by hyphens, to fit the query string.
                var wsDate = viewModel.SelectedwsDate.Value.ToString("yyyy-MM-dd");
                var weDate = viewModel.SelectedweDate.Value.ToString("yyyy-MM-dd");

                await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&SelectedsDate={wsDate}&SelectedeDate={weDate}&Type=w");
            }
            else
            {
                await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=w");
            }

            IsNavigating = false;
        }

        private async void Opening_Tapped(object sender, EventArgs e)
        {
            if (IsNavigating) return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }


            IsNavigating = true;

            // Uses the same Type s as the credit sale tile, so both open the same kind of detail
            // view. This tile has no count check.
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=s");

            IsNavigating = false;
        }

        private async void Activity_Tapped(object sender, EventArgs e)
        {
            // Activity is gated on CustomerActivityCount, which is also held on the view model.
            if (IsNavigating || viewModel.CustomerActivityCount < 1)
                return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            // SelectedsDate and SelectedeDate are read without HasValue, so the activity range is
            // always included in the route with Type a.
            var sDate = viewModel.SelectedsDate.ToString("yyyy-MM-dd");
            var eDate = viewModel.SelectedeDate.ToString("yyyy-MM-dd");

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&SelectedsDate={sDate}&SelectedeDate={eDate}&Type=a");

            IsNavigating = false;
        }

        private async void WarrantyDate_Changed(object sender, SelectedItemChangedEventArgs args)
        {
            var selectedItem = args.SelectedItem as string;

            // A selection that is not a string, or that was cleared, is ignored.
            if (selectedItem == null) return;

            // Date changes before a customer is chosen are dropped without any message.
            if (viewModel.SelectedCustomer == null)
            {
                return;
            }

            // The true flag tells AssignDate this is the warranty range. ActDate_Changed passes
            // false for the activity range.
            await viewModel.AssignDate(selectedItem, true);
        }

        private async void ActDate_Changed(object sender, SelectedItemChangedEventArgs args)
        {
            var selectedItem = args.SelectedItem as string;

            if (selectedItem == null) return;

            if (viewModel.SelectedCustomer == null)
            {
                return;
            }

            await viewModel.AssignDate(selectedItem, false);
        }

        private async void Plus_Clicked(object sender, EventArgs e)
        {
            await OpenAddNewDataPopup();
        }

        private async void Award_Clicked(object sender, EventArgs e)
        {
            // IsTappedAward stops overlapping award requests. It is cleared in the finally block,
            // so the no-connection return, the no-target return and an exception all release it.
            if (IsTappedAward)
                return;

            IsTappedAward = true;

            try
            {
                // When the server is unreachable, the helper shows its own alert, so the handler
                // just returns.
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                {
                    return;
                }

                // The award lookup uses the customer id, the current user's branch, and the
                // customer's sale_target and targetlimitid. The result is kept on the view model
                // for the popup to use.
                viewModel.SaleTargetAward = await APIAccess.sale_target.GetAwards(viewModel.SelectedCustomer.customerid, Variables.CurrentUser.branchid, viewModel.SelectedCustomer.sale_target, viewModel.SelectedCustomer.targetlimitid);

                // When no award data comes back, a plain alert is shown and the popup is not
                // opened.
                if (viewModel.SaleTargetAward == null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", $"No sale target found.", AppResources.OK);
                    return;
                }

                await OpenSaleTargetPopup();
            }

            catch (Exception ex)
            {
                // Any failure in the connection check, the API call or the popup is shown as an
                // error dialog with the exception message.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedAward = false;
            }
        }

        private async void BadDebt_Clicked(object sender, EventArgs e)
        {
            // The bad debt tile does nothing unless the view model enables it. When enabled, it
            // opens Type bds.
            if (IsNavigating || !viewModel.IsShowBadDebt)
                return;

            if (viewModel.SelectedCustomer == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NoCustomerSelected);
                return;
            }

            IsNavigating = true;

            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?CustomerId={viewModel.SelectedCustomer.customerid}&Type=bds");

            IsNavigating = false;
        }
    }
}
