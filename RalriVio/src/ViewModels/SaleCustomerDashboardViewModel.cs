/*
 * Drives a dashboard for one chosen sale customer. GetData fills the customer and currency
 * lookups. Each run of the load command then resets the counts and lists, fetches a bad-debt flag
 * and the dashboard summary from the server, and loads warranties and activities for the chosen
 * period labels. AssignDate turns those labels into date ranges and hands them to
 * GetWarrantyCustomerActivityData, which keeps the queried ranges in SelectedwsDate/SelectedweDate
 * for warranties and SelectedsDate/SelectedeDate for activities. SelectedCustomer has to be set
 * before loading; otherwise the dashboard shows "None" and requests no customer data.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class SaleCustomerDashboardViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Warranty> DataWarrantyList { get; set; }
        /// <summary>
        /// Filled by GetData. ExecuteLoadItemsCommand picks the default currency from this list
        /// when SelectedCurrency is null, so GetData is expected to have run before the first load.
        /// </summary>
        public ObservableRangeCollection<Currency> DataCurrencyList { get; set; }
        public ObservableRangeCollection<SaleCustomerActivity> DataCustomerActivityList { get; set; }
        /// <summary>
        /// Filled by GetData from DataManager.GetSaleCustomers(false); ExecuteLoadItemsCommand does
        /// not reload it.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSync> DataCustomerList { get; set; }
        private List<string> warrantyDateList;
        /// <summary>
        /// AssignDate compares these labels as exact strings, so a label changed here without the
        /// matching change in AssignDate makes that choice load nothing.
        /// </summary>
        public List<string> WarrantyDateList
        {
            get { return warrantyDateList; }
            set
            {
                warrantyDateList = value;
                OnPropertyChanged(nameof(WarrantyDateList));
            }
        }
        private List<string> activityDateList;
        public List<string> ActivityDateList
        {
            get { return activityDateList; }
            set
            {
                activityDateList = value;
                OnPropertyChanged(nameof(ActivityDateList));
            }
        }
        private string selectedWarrantyDateString;
        public string SelectedWarrantyDateString
        {
            get { return selectedWarrantyDateString; }
            set
            {
                selectedWarrantyDateString = value;
                OnPropertyChanged(nameof(SelectedWarrantyDateString));
            }
        }

        private string selectedActivityDateString;
        public string SelectedActivityDateString
        {
            get { return selectedActivityDateString; }
            set
            {
                selectedActivityDateString = value;
                OnPropertyChanged(nameof(SelectedActivityDateString));
            }
        }
        private GridItemsLayout _gridItemsLayout;
        public GridItemsLayout gridItemsLayout
        {
            get { return _gridItemsLayout; }
            set
            {
                _gridItemsLayout = value;
                OnPropertyChanged(nameof(gridItemsLayout));
            }
        }

        private CustomerDashboard customerDashboardData;
        public CustomerDashboard CustomerDashboardData
        {
            get { return customerDashboardData; }
            set
            {
                customerDashboardData = value;
                OnPropertyChanged(nameof(CustomerDashboardData));
            }
        }
        private decimal height;
        public decimal Height
        {
            get { return height; }
            set
            {
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }
        private double headerHeight;
        public double HeaderHeight
        {
            get { return headerHeight; }
            set
            {
                headerHeight = value;
                OnPropertyChanged(nameof(HeaderHeight));
            }
        }
        public Command LoadItemsCommand { get; set; }

        private SaleCustomerSync selectedCustomer;
        /// <summary>
        /// Besides raising the change, the setter derives the two visibility flags from the
        /// customer's is_consign and sale_target fields. A null customer hides both.
        /// </summary>
        public SaleCustomerSync SelectedCustomer
        {
            get { return selectedCustomer; }
            set
            {
                SetProperty(ref selectedCustomer, value);
                IsShowConsignment = (selectedCustomer != null && selectedCustomer.is_consign);
                IsShowAward = (selectedCustomer != null && selectedCustomer.sale_target);
            }
        }

        private sale_target_award saleTargetAward;
        public sale_target_award SaleTargetAward
        {
            get { return saleTargetAward; }
            set { SetProperty(ref saleTargetAward, value); }
        }

        /// <summary>
        /// Holds the start and end of the activity range last queried;
        /// GetWarrantyCustomerActivityData sets it, and the end carries 23:59:59.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today;
        public DateTime SelectedsDate
        {
            get { return selectedsDate; }
            set { SetProperty(ref selectedsDate, value); }
        }
        private DateTime selectedeDate = DateTime.Today;
        public DateTime SelectedeDate
        {
            get { return selectedeDate; }
            set { SetProperty(ref selectedeDate, value); }
        }

        /// <summary>
        /// Holds the warranty range last queried, set the same way as the activity pair above.
        /// </summary>
        private DateTime? selectedwsDate = DateTime.Today;
        public DateTime? SelectedwsDate
        {
            get { return selectedwsDate; }
            set { SetProperty(ref selectedwsDate, value); }
        }
        private DateTime? selectedweDate = DateTime.Today;
        public DateTime? SelectedweDate
        {
            get { return selectedweDate; }
            set { SetProperty(ref selectedweDate, value); }
        }

        private DateTime selectedlsDate = DateTime.Today;
        public DateTime SelectedlsDate
        {
            get { return selectedlsDate; }
            set { SetProperty(ref selectedlsDate, value); }
        }
        private DateTime selectedleDate = DateTime.Today;
        public DateTime SelectedleDate
        {
            get { return selectedleDate; }
            set { SetProperty(ref selectedleDate, value); }
        }

        private Currency selectedCurrency;
        public Currency SelectedCurrency
        {
            get { return selectedCurrency; }
            set { SetProperty(ref selectedCurrency, value); }
        }

        private string customerName;
        public string CustomerName
        {
            get { return customerName; }
            set
            {
                customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }

        private string customerType;
        public string CustomerType
        {
            get { return customerType; }
            set
            {
                customerType = value;
                OnPropertyChanged(nameof(CustomerType));
            }
        }

        private decimal warrantyCount;
        public decimal WarrantyCount
        {
            get { return warrantyCount; }
            set
            {
                warrantyCount = value;
                OnPropertyChanged(nameof(WarrantyCount));
            }
        }

        private decimal customerActivityCount;
        public decimal CustomerActivityCount
        {
            get { return customerActivityCount; }
            set
            {
                customerActivityCount = value;
                OnPropertyChanged(nameof(CustomerActivityCount));
            }
        }

        private bool isShowConsignment;
        public bool IsShowConsignment
        {
            get { return isShowConsignment; }
            set
            {
                isShowConsignment = value;
                OnPropertyChanged(nameof(IsShowConsignment));
            }
        }

        private bool isShowAward;
        public bool IsShowAward
        {
            get { return isShowAward; }
            set
            {
                isShowAward = value;
                OnPropertyChanged(nameof(IsShowAward));
            }
        }


        private bool isShowBadDebt;
        public bool IsShowBadDebt
        {
            get { return isShowBadDebt; }
            set
            {
                isShowBadDebt = value;
                OnPropertyChanged(nameof(IsShowBadDebt));
            }
        }

        /// <summary>
        /// Both selected labels start at "This month", so the first load queries the current month
        /// for warranties and for activities.
        /// </summary>
        public SaleCustomerDashboardViewModel()
        {
            Title = AppResources.CustomerDashboard;

            DataWarrantyList = new ObservableRangeCollection<Warranty>();
            DataCustomerActivityList = new ObservableRangeCollection<SaleCustomerActivity>();
            DataCustomerList = new ObservableRangeCollection<SaleCustomerSync>();
            DataCurrencyList = new ObservableRangeCollection<Currency>();

            WarrantyDateList = new List<string> {
                "This month",
                "This year",
                "All"
            };
            ActivityDateList = new List<string> {
                "This month",
                "This year"
            };

            SelectedWarrantyDateString = WarrantyDateList.First();
            SelectedActivityDateString = ActivityDateList.First();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// The IsBusy guard drops a second invocation while one is running. The steps run in this
        /// order: connectivity check, reset, customer check, default currency, bad-debt flag,
        /// dashboard summary, then FilterData. A failed connectivity check returns before anything
        /// is cleared.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var isConnected = await Functions.IsConnectedWithServerAndShowAlert();
                if (!isConnected)
                    return;

                // The reset comes before the customer check, so a load with no customer leaves
                // empty lists and zero counts instead of the previous customer's data.
                AssignDefaultValues();

                if (SelectedCustomer == null)
                {
                    CustomerName = "None";
                    return;
                }

                // A currency is assigned only when none is chosen yet, so an existing choice
                // survives reloads.
                if (SelectedCurrency == null)
                    SelectedCurrency = DataCurrencyList.FirstOrDefault(d => d.currid == Variables.DefaultCurrencyId).CloneObj();

                bool isbaddebt = await APIAccess.sale_voucher.IsExistsBadDebtOfCustomer(SelectedCustomer.customerid);
                IsShowBadDebt = isbaddebt;

                var customerDashboard = await APIAccess.sale_voucher.GetCustomerDashboardAsync(SelectedCustomer.customerid, Variables.CurrentUser.branchid);
                // A null response sets CustomerDashboardData to null instead of keeping the
                // previous customer's summary.
                CustomerDashboardData = customerDashboard != null ? customerDashboard.ToDerived<Model.customer_dashboard, CustomerDashboard>() : null;

                // FilterData is async void and is not awaited. The finally block can therefore
                // reset IsBusy while the warranty and activity queries are still running.
                FilterData();
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is shown as a dialog, and finally still
                // resets IsBusy.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {                
                IsBusy = false;
            }

        }

        /// <summary>
        /// Reloads both lookup lists from DataManager. There is no try/catch here, so a failure
        /// reaches the caller with the cleared list left empty.
        /// </summary>
        public async Task GetData()
        {
            //Get Data
            DataCustomerList.Clear();
            var customerList = await DataManager.GetSaleCustomers(false);
            DataCustomerList.AddRange(customerList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            DataCurrencyList.Clear();
            var currencyList = await DataManager.GetCurrencies();
            DataCurrencyList.AddRange(currencyList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Refreshes the header first: a customer_ref_id of X and a name of Y give "X, Y". It then
        /// loads warranties, and after they finish, activities, each for its own selected label.
        /// </summary>
        public async void FilterData()
        {
            CustomerName = (SelectedCustomer != null) ? SelectedCustomer.customer_ref_id + ", " + SelectedCustomer.name : "None";
            CustomerType = SelectedCustomer?.custype;

            await AssignDate(SelectedWarrantyDateString, true);
            await AssignDate(SelectedActivityDateString, false);
        }

        /// <summary>
        /// The existing collection instances are cleared, so bound views see the change.
        /// </summary>
        void AssignDefaultValues()
        {
            WarrantyCount = 0;
            CustomerActivityCount = 0;
            DataWarrantyList.Clear();
            DataCustomerActivityList.Clear();
        }
        /// <summary>
        /// Maps a period label to a date range and loads it. Labels other than the three known ones
        /// leave both ends null, so nothing is fetched and the list keeps what it held.
        /// </summary>
        public async Task AssignDate(string selected_date, bool isWarranty)
        {
            DateTime? sDate = null;
            DateTime? eDate = null;

            if (selected_date == "This month")
            {
                DateTime today = DateTime.Today;
                sDate = new DateTime(today.Year, today.Month, 1);
                // Adding a month to the 1st and stepping back one day gives the month's last day.
                // For a day in February of a leap year, the 1st plus one month is the 1st of
                // March, and minus one day is the 29th.
                eDate = sDate?.AddMonths(1).AddDays(-1);
            }
            else if (selected_date == "This year")
            {
                // This branch takes the year from DateTime.Now while the month branch uses
                // DateTime.Today; both give the same local year.
                var year = DateTime.Now.Year;
                sDate = new DateTime(year, 1, 1);
                eDate = new DateTime(year, 12, 31);
            }
            else if (selected_date == "All")
            {
                // "All" is expressed as fixed bounds, so the server call still receives a concrete
                // range.
                sDate = new DateTime(1753, 1, 1);
                eDate = new DateTime(9999, 12, 31);
            }

            if (sDate.HasValue && eDate.HasValue)
            {
                await GetWarrantyCustomerActivityData(sDate.Value, eDate.Value, isWarranty);
            }
        }
        /// <summary>
        /// Loads one of the two lists for an inclusive range. isWarranty decides which list, server
        /// call, count and pair of Selected*Date properties are updated.
        /// </summary>
        public async Task GetWarrantyCustomerActivityData(DateTime sdate, DateTime edate, bool isWarranty)
        {
            try
            {
                if (SelectedCustomer == null)
                {
                    CustomerName = "None";
                    return;
                }

                // Moves the end to 23:59:59 on its own day, so records from later in the last day
                // are included. A range ending on the 31st covers everything up to 23:59:59 of the
                // 31st.
                edate = new DateTime(edate.Year, edate.Month, edate.Day, 23, 59, 59);
                if (isWarranty)
                {
                    SelectedwsDate = sdate.CloneObj();
                    SelectedweDate = edate.CloneObj();

                    // The list is cleared before the await, so the view empties while the request
                    // runs. The count is read from the list after ReplaceRange, so it matches what
                    // is shown.
                    DataWarrantyList.Clear();
                    var result = await APIAccess.warranty.GetByCustomerBranchDateAsync(SelectedCustomer.customerid, Globals.Variables.CurrentUser.branchid, sdate, edate);
                    var warrantyList = result?.ToDerived<Model.warranty, Warranty>();
                    DataWarrantyList.ReplaceRange(warrantyList);
                    WarrantyCount = DataWarrantyList.Count;
                }
                else
                {
                    SelectedsDate = sdate.CloneObj();
                    SelectedeDate = edate.CloneObj();

                    DataCustomerActivityList.Clear();
                    var result = await APIAccess.sale_customer_activity.GetByCustomerDate(SelectedCustomer.customerid, sdate, edate);
                    var customerActivateList = result?.ToDerived<Model.sale_customer_activity, SaleCustomerActivity>();
                    DataCustomerActivityList.ReplaceRange(customerActivateList);
                    CustomerActivityCount = DataCustomerActivityList.Count;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown but not rethrown, so FilterData still goes on to the activity
                // load after a failed warranty load.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
