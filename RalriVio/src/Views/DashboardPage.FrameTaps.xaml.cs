/*
 * Three tap handlers open the same detail page for the dashboard's selected date range, differing
 * only in which count they check and which Type value they pass. Each returns early if another tap
 * is in progress, dashboard data is not loaded, its count is below one, or the server connectivity
 * check returns false. The shared IsTapped flag is raised before navigation and cleared only after
 * GoToAsync completes, so taps during navigation are ignored.
 */
using RalriVio.Globals;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class DashboardPage : ContentPage
    {
        private async void fOrderVoucher_Tapped(object sender, EventArgs e)
        {
            // A zero count leaves nothing to show, so the tap is ignored.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.NumberOfVouchers < 1)
                return;
            if (!await Functions.IsConnectedWithServerAndShowAlert(null))
                return;

            IsTapped = true;
            var sDate = viewModel.SelectedsDate;
            var eDate = viewModel.SelectedeDate;
            // Both bounds go into the query string as zero-padded year-month-day text.
            var sdate = sDate.ToString("yyyy-MM-dd");
            var edate = eDate.ToString("yyyy-MM-dd");
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate=" + sdate + "&SelectedeDate=" + edate + "&Type=sd");

            IsTapped = false;
        }

        private async void fSaleReturnVoucher_Tapped(object sender, EventArgs e)
        {
            // Only the ReturnCount check and Type=rd differ from the voucher handler.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.ReturnCount < 1)
                return;
            if (!await Functions.IsConnectedWithServerAndShowAlert(null))
                return;

            IsTapped = true;
            var sDate = viewModel.SelectedsDate;
            var eDate = viewModel.SelectedeDate;
            var sdate = sDate.ToString("yyyy-MM-dd");
            var edate = eDate.ToString("yyyy-MM-dd");
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate=" + sdate + "&SelectedeDate=" + edate + "&Type=rd");

            IsTapped = false;
        }

        private async void fWarranty_Tapped(object sender, EventArgs e)
        {
            // Only the WarrantyCount check and Type=wd differ from the voucher handler.
            if (IsTapped || viewModel.MobileDashboardData == null || viewModel.MobileDashboardData.WarrantyCount < 1)
                return;
            if (!await Functions.IsConnectedWithServerAndShowAlert(null))
                return;

            IsTapped = true;

            var sDate = viewModel.SelectedsDate;
            var eDate = viewModel.SelectedeDate;
            var sdate = sDate.ToString("yyyy-MM-dd");
            var edate = eDate.ToString("yyyy-MM-dd");
            await Shell.Current.GoToAsync($"SaleCustomerDashboardDetailPage?SelectedsDate=" + sdate + "&SelectedeDate=" + edate + "&Type=wd");

            IsTapped = false;
        }
    }
}
