/*
 * Shows sale-voucher figures for a date range on a dashboard. Loading clears and refills
 * SaleVoucherList from local storage, restores the saved start and end dates, and then runs
 * GetData. GetData counts and totals the loaded local vouchers whose invoice date falls in the
 * range. When the server is reachable, GetData also asks for aggregated dashboard figures for the
 * same range, branch, route and user. GetData is public and works only on the already-loaded
 * SaleVoucherList, so calling it again recomputes the figures without reloading vouchers.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        #region Properties
        public Command LoadItemsCommand { get; set; }
        public ObservableRangeCollection<SaleVoucherSync> SaleVoucherList { get; set; }

        DateTime selectedsDate = DateTime.Today;
        public DateTime SelectedsDate
        {
            set
            {
                selectedsDate = value;
                OnPropertyChanged("SelectedsDate");
            }
            get
            {
                return selectedsDate;
            }
        }

        DateTime selectedeDate = DateTime.Today;
        public DateTime SelectedeDate
        {
            set
            {
                selectedeDate = value;
                OnPropertyChanged("SelectedeDate");
            }
            get
            {
                return selectedeDate;
            }
        }

        MobileDashboard mobileDashboardData;
        public MobileDashboard MobileDashboardData
        {
            set
            {
                mobileDashboardData = value;
                OnPropertyChanged("MobileDashboardData");
            }
            get
            {
                return mobileDashboardData;
            }
        }

        decimal offlineVoucherCount;
        public decimal OfflineVoucherCount
        {
            set
            {
                offlineVoucherCount = value;
                OnPropertyChanged("OfflineVoucherCount");
            }
            get
            {
                return offlineVoucherCount;
            }
        }

        decimal offlineVoucherAmount;
        public decimal OfflineVoucherAmount
        {
            set
            {
                offlineVoucherAmount = value;
                // Raises the change for F_OfflineVoucherAmount rather than OfflineVoucherAmount,
                // so only bindings to the formatted string are told to refresh when this value is
                // set.
                OnPropertyChanged("F_OfflineVoucherAmount");
            }
            get
            {
                return offlineVoucherAmount;
            }
        }

        public string F_OfflineVoucherAmount
        {
            get
            {
                // The number of decimal places comes from the default currency, not from the
                // vouchers' own currencies.
                return Functions.GetNumberFormattedString(OfflineVoucherAmount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
            }
        }

        decimal warrantyCount;
        public decimal WarrantyCount
        {
            set
            {
                warrantyCount = value;
                OnPropertyChanged("WarrantyCount");
            }
            get
            {
                return warrantyCount;
            }
        }
        #endregion

        public DashboardViewModel()
        {
            SaleVoucherList = new ObservableRangeCollection<SaleVoucherSync>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // IsBusy blocks a second run while one is in progress, so repeated command taps don't
            // interleave the Clear and AddRange calls.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                SaleVoucherList.Clear();
                List<SaleVoucherSync> data = await DataAccess.SaleVoucher.GetAsync();

                SaleVoucherList.AddRange(data);
                // Order matters: the saved filter dates must be in place before GetData filters on
                // them.
                await SetFilterFieldData();
                await GetData();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SetFilterFieldData()
        {
            Models.FilterField data = await DataAccess.FilterField.GetAsync();
            if (data != null)
            {
                // When no filter is stored, both dates keep their current values, which start out
                // as today at midnight.
                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }


        public async Task GetData()
        {
            try
            {
                //extending date for including time is between 12:00:00 & 11:59:59
                DateTime eDate = SelectedeDate;
                // Pushes the end date to 23:59:59 of the same day, so vouchers timed any time on
                // the last day are included. For example, 5 Mar 00:00 becomes 5 Mar 23:59:59. The
                // new value is written back to the property, and repeat calls give the same
                // result. The start date is not adjusted.
                SelectedeDate = new DateTime(eDate.Year, eDate.Month, eDate.Day, 23, 59, 59);

                IEnumerable<SaleVoucherSync> data;
                // The filter is lazy and is enumerated twice, once by Count and once by Sum.
                data = SaleVoucherList.Where((SaleVoucherSync date) =>
                                 (date.invdate >= SelectedsDate) &&
                                 (date.invdate <= SelectedeDate));

                // The local figures are set before the connectivity check, so they still update
                // when the device is offline.
                OfflineVoucherCount = data.Count();
                OfflineVoucherAmount = data.Sum(v => v.total);

                // When offline, the method returns here and MobileDashboardData keeps whatever
                // value it had before.
                if (!await Functions.IsConnectedWithServer()) return;

                Query2DateBranchParameter2 parm = new Query2DateBranchParameter2();
                parm.startDate = SelectedsDate;
                parm.endDate = SelectedeDate;
                parm.branchid = Variables.CurrentUser.branchid;
                parm.routeid = Functions.GetRouteIdByVoucherPermission();
                parm.user_rowid = Variables.CurrentUser.rowid;
                // Limits the server figures to the user's own route only when the user lacks the
                // permission to see other sale vouchers.
                parm.by_user_route = !Functions.IsAccessPermission("allowToSeeOtherSaleVouchers");

                var dData = await APIAccess.sale_voucher.GetMobileDashboardAsync(parm);
                // A null response clears the dashboard data instead of keeping stale figures.
                MobileDashboardData = dData != null ? dData.ToDerived<sale_voucher_mobile_dashboard, MobileDashboard>() : null;
            }
            catch (Exception ex)
            {
                // Errors are shown here and not rethrown, so the caller's catch block never sees
                // failures from GetData.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
