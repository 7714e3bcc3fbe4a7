/*
 * Loads offline cash receipts and customers, restores the saved filter settings, and shows the
 * matching receipts grouped by currency with a total per currency. ExecuteLoadItemsCommand loads
 * the data and restores the filter, and then runs FilterData. FilterData can then run again on the
 * loaded data after the user changes the filter.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class OfflineCreditPaymentListViewModel : BaseViewModel
    {
        #region

        /// <summary>
        /// Filtered receipts grouped by currency, with each group's total; this is the bound
        /// result.
        /// </summary>
        public ObservableRangeCollection<SaleCashReceiveGroupByCurrency> DataList { get; set; }
        public ObservableRangeCollection<SaleCashReceive> AllDataList { get; set; }
        public ObservableRangeCollection<SaleCustomerSync> DataCustomerList { get; set; }

        public Command LoadItemsCommand { get; set; }

        private DateTime selectedsDate = DateTime.Today;
        public DateTime SelectedsDate
        {
            get => selectedsDate;
            set => SetProperty(ref selectedsDate, value);
        }

        private DateTime selectedeDate = DateTime.Today;
        public DateTime SelectedeDate
        {
            get => selectedeDate;
            set => SetProperty(ref selectedeDate, value);
        }
        private SaleCustomerSync selectedCustomer;
        public SaleCustomerSync SelectedCustomer
        {
            get => selectedCustomer;
            set => SetProperty(ref selectedCustomer, value);
        }

        private bool isShowPlus;
        public bool IsShowPlus
        {
            get => isShowPlus;
            set
            {
                isShowPlus = value;
                OnPropertyChanged(nameof(IsShowPlus));
            }
        }
        private bool isDateFilter;
        public bool IsDateFilter
        {
            get => isDateFilter;
            set => SetProperty(ref isDateFilter, value);
        }
        private bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set => SetProperty(ref isVisibleTabletLabel, value);
        }
        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set => SetProperty(ref isVisibleMobileLabel, value);
        }

        private string cusName;
        public string CusName
        {
            get => cusName;
            set => SetProperty(ref cusName, value);
        }

        private decimal count;
        public decimal Count
        {
            get => count;
            set
            {
                count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        #endregion

        public OfflineCreditPaymentListViewModel()
        {
            DataList = new ObservableRangeCollection<SaleCashReceiveGroupByCurrency>();
            AllDataList = new ObservableRangeCollection<SaleCashReceive>();
            DataCustomerList = new ObservableRangeCollection<SaleCustomerSync>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Busy-guarded load. The customer list gets an "All" entry at index 0. Then the receipts
        /// load, the saved filter is restored, and the list is filtered. Errors are shown in a
        /// dialog.
        /// </summary>
        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                DataCustomerList.Clear();
                var cusdata = await DataManager.GetSaleCustomers(false);
                DataCustomerList.AddRange(cusdata, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                DataCustomerList.Insert(0, new SaleCustomerSync()
                {
                    customerid = System.Guid.Empty,
                    customer_ref_id = Variables.All
                });

                AllDataList.Clear();
                var data = await DataAccess.SaleCashReceive.GetWithChildAsync();
                AllDataList.AddRange(data, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                // The saved filter must be restored before FilterData, or the first filter would
                // use the defaults.
                await SetFilterFieldData();
                FilterData();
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

        /// <summary>
        /// Copies the stored customer, date-filter flag and date range into the properties; nothing
        /// changes when no record is stored.
        /// </summary>
        private async Task SetFilterFieldData()
        {

            var data = await DataAccess.FilterField.GetWithChildAsync();
            if (data != null)
            {
                SelectedCustomer = data.customer;
                IsDateFilter = data.isdatefilter;
                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }

        /// <summary>
        /// Requires DataCustomerList to be loaded first, since a null customer falls back to
        /// First(). The query is lazy and is enumerated three times: by the foreach, by Count() and
        /// by GroupBy.
        /// </summary>
        public void FilterData()
        {
            DataList.Clear();

            if (SelectedCustomer == null)
            {
                SelectedCustomer = DataCustomerList.First();
            }

            var tempdata = AllDataList as IEnumerable<SaleCashReceive>;

            // Filtering compares customerid, so a restored customer object works even if it is not
            // an instance from DataCustomerList.
            if (SelectedCustomer.customerid != System.Guid.Empty)
            {
                tempdata = tempdata.Where(d => d.customerid == SelectedCustomer.customerid);
            }
            if (IsDateFilter)
            {
                // Example: an end date of the 5th at 00:00 becomes the 5th at 23:59:59, so
                // receipts later that day are included. The start date stays inclusive as given,
                // and the widened end date is written back to the property.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                tempdata = tempdata.Where(date => date.receive_date >= SelectedsDate && date.receive_date <= SelectedeDate);
            }

            // Display fields are set on the shared receipt objects, so AllDataList gets them too;
            // the lock icon is prefixed to locked receipts.
            foreach (var v in tempdata)
            {
                if (v.sale_customer != null)
                {
                    v.customer_name = v.sale_customer.customer_ref_id + ", " + v.sale_customer.name;
                }
                v.cash_receive_no = (v.@lock ? Variables.LockIcon : "") + v.cash_receive_ref_id;
            }

            Count = tempdata.Count();


            // Groups by currency with receipts in date order. Example: receipts of 10 and 15 in
            // one currency give a group balance of 25. Groups are then ordered by
            // Functions.GetCurrencySorting.
            var result = tempdata.GroupBy(bal => bal.currid, (key, g) => new
            {
                key,
                values = g.OrderBy(v => v.receive_date)
            }).Select(x =>
            {
                decimal balance = x.values.Sum(d => d.receive_amount);
                return new SaleCashReceiveGroupByCurrency(x.key, Functions.GetCurrencySorting(x.key), balance, x.values);
            });

            DataList.ReplaceRange(result.OrderBy(d => d.sorting));
            // The header shows "All" for the sentinel customer, otherwise the selected customer's
            // name.
            CusName = SelectedCustomer.customerid == System.Guid.Empty ? Variables.All : SelectedCustomer.name;
        }

    }
}
