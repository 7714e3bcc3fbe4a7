/*
 * Shows the activities of one selected sale customer within a date range, fetched through the API.
 * LoadItemsCommand with a null parameter reloads the customer list and restores the saved filter
 * before fetching. Any other parameter only fetches again with the current selection. GetData
 * clears DataList and stops if no customer is selected. Otherwise it fetches the activities, fills
 * in each one's customer and readable names, and lists them by date.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class SaleCustomerActivityViewModel : BaseViewModel
    {
        #region Properties

 

        private SaleCustomerSync selectedCus;
        public SaleCustomerSync SelectedCus
        {
            get => selectedCus;
            set => SetProperty(ref selectedCus, value);
        }
        /// <summary>
        /// The date range starts as the year up to today, and GetData moves the end to 23:59:59 of
        /// its day.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today.AddYears(-1);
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
        /// <summary>
        /// Header text set by GetData: the selected customer's name, or "None" when no customer is
        /// selected.
        /// </summary>
        private string cusName;
        public string CusName
        {
            get => cusName;
            set
            {
                SetProperty(ref cusName, value);
            }
        }
        private bool showPlus;
        public bool ShowPlus
        {
            get => showPlus;
            set
            {
                showPlus = value;
                OnPropertyChanged("ShowPlus");
            }
        }
        #region UI Properties

        private bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }
        #endregion

        #region Listview
        public ObservableRangeCollection<SaleCustomerActivity> AllDataList { get; set; }
        /// <summary>
        /// Fetched activities, sorted by adate, that are bound to the list.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerActivity> DataList { get; set; }
        public ObservableRangeCollection<SaleCustomerSync> DataCustomerList { get; set; }
        #endregion

        public Command LoadItemsCommand { get; set; }
        #endregion
        public SaleCustomerActivityViewModel()
        {
            Title = Resources.AppResources.CustomerActivity;
            AllDataList = new ObservableRangeCollection<SaleCustomerActivity>();
            DataList = new ObservableRangeCollection<SaleCustomerActivity>();
            DataCustomerList = new ObservableRangeCollection<SaleCustomerSync>();
            LoadItemsCommand = new Command(async (obj) => await ExecuteLoadItemsCommand(obj));
        }
        async Task ExecuteLoadItemsCommand(object param)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // A null parameter means a full load: the customer list and saved filter are
                // reloaded before fetching.
                if (param == null)
                {                    
                    DataCustomerList.Clear();
                    var custList = await Globals.DataManager.GetSaleCustomers(true);
                    DataCustomerList.ReplaceRange(custList);
                    await SetFilterFieldData();
                }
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
        public async Task GetData()
        {
            CusName = SelectedCus != null ? SelectedCus.name : "None";
            try
            {
                DataList.Clear();
                // With no customer the list is left empty and no request is made.
                if (SelectedCus == null)
                    return;
                // Widens the end date to the last second of its day, so 10 June 00:00 becomes 10
                // June 23:59:59 and activities later that day are included.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                // Fetches the customer's activities in the range and converts each API model to
                // SaleCustomerActivity.
                var activities = (await APIAccess.sale_customer_activity.GetByCustomerDate(SelectedCus.customerid, SelectedsDate, SelectedeDate))?.ToDerived<Model.sale_customer_activity, SaleCustomerActivity>(); ;
                foreach (var ca in activities)
                {
                    // Each activity gets its customer object plus action and media names, matched
                    // by atype and usedmedia against the default lists. An unknown id gives an
                    // empty name.
                    ca.customer = await Globals.ObjectDataManager.GetSaleCustomer(ca.customerid);
                    ca.action_name = Model.variables._default_sale_customer_activity.FirstOrDefault(a => a.id == ca.atype)?.name ?? "";
                    ca.media_name = Model.variables._default_sale_customer_activity_mediatype.FirstOrDefault(a => a.id == ca.usedmedia)?.name ?? "";
                }
                DataList.ReplaceRange(activities.OrderBy(d => d.adate));
            }
            catch (Exception ex)
            {
                // Errors are shown here and not passed on, so the catch in ExecuteLoadItemsCommand
                // does not see them.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        async Task SetFilterFieldData()
        {
            var filter = await DataAccess.FilterField.GetWithChildAsync();
            if (filter != null)
            { 
                // A saved customer is used only when its id is set and its object is loaded.
                // Otherwise the first customer in the list is chosen, or none if the list is
                // empty.
                if (filter.customerid != Guid.Empty && filter.customer != null)
                    SelectedCus = filter.customer;
                else if (DataCustomerList.Count > 0)
                    SelectedCus = DataCustomerList[0];
                else
                    SelectedCus = null;

                // Saved dates replace the default one-year range.
                if (filter.sdate != null && filter.edate != null)
                {
                    SelectedsDate = filter.sdate;
                    SelectedeDate = filter.edate;
                }
            }
            else if (DataCustomerList.Count > 0)
                SelectedCus = DataCustomerList[0];
            else
                SelectedCus = null;
        }

    }
}
