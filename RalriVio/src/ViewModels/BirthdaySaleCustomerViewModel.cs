/*
 * Lists the sale customers whose day and month of birth match today, narrowed by search text and
 * city, with each customer's distance in miles from the user's branch. The constructor starts
 * GetData, which loads the cities and the branch, without awaiting it. The first run of the load
 * command awaits that task before it fetches customers, so the city list and branch position exist
 * before filtering. Setting SearchText or SelectedCity re-runs FilterData at once. AllDataList
 * keeps every loaded customer and DataList keeps the filtered subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Globals;
using RalriVio.Services;

namespace RalriVio.ViewModels
{
    public class BirthdaySaleCustomerViewModel : BaseViewModel
    {
        #region Properties

        string searchText;
        Branch userBranch;
        City selectedCity;
        bool isVisibleTabletLabel;
        bool isVisibleMobileLabel;
        public Route CurRoute;

        /// <summary>
        /// Holds the GetData call started in the constructor; it is awaited once and then cleared,
        /// so later loads do not fetch cities again.
        /// </summary>
        Task getDataTask;

        #endregion

        #region Interface Members
        public ObservableRangeCollection<SaleCustomerSync> AllDataList { get; set; }
        public ObservableRangeCollection<SaleCustomerSync> DataList { get; set; }
        public ObservableRangeCollection<City> DataCityList { get; set; }

        public Command LoadItemsCommand { get; set; }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Raises no PropertyChanged; every assignment refilters at once.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                FilterData();
            }
        }

        public Branch UserBranch
        {
            get => userBranch;
            set => SetProperty(ref userBranch, value);
        }

        /// <summary>
        /// FilterData runs even when SetProperty finds the value unchanged.
        /// </summary>
        public City SelectedCity
        {
            get => selectedCity;
            set
            {
                SetProperty(ref selectedCity, value);
                FilterData();
            }
        }

        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        #endregion

        #region Constructors

        public BirthdaySaleCustomerViewModel()
        {
            Title = AppResources.BirthdayCustomerList;
            AllDataList = new ObservableRangeCollection<SaleCustomerSync>();
            DataList = new ObservableRangeCollection<SaleCustomerSync>();
            DataCityList = new ObservableRangeCollection<City>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            CurRoute = Variables.DefaultRoute;

            getDataTask = GetData();
        }

        #endregion

        #region Methods

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // GetData catches its own errors, so awaiting it here does not throw into this
                // method.
                if (getDataTask != null)
                {
                    await getDataTask;
                    getDataTask = null;
                }

                AllDataList.Clear();
                
                var dataList = await Globals.DataManager.GetSaleCustomers(false);

                AllDataList.ReplaceRange(dataList);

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

        public async Task GetData()
        {
            try
            {
                DataCityList.Clear();
                var cities = await Globals.DataManager.GetCities();
                DataCityList.AddRange(cities);
                // The Guid.Empty entry at index 0 stands for all cities; FilterData falls back to
                // it and then skips the city filter.
                DataCityList.Insert(0, new City { cityid = Guid.Empty, name = Variables.All });

                UserBranch = await Globals.ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);
            }
            catch (Exception e)
            {
                // Errors here appear as a toast and do not stop the customer load.
                DependencyService.Get<IToast>().LongAlert(e.Message);
            }
        }

        public void FilterData()
        {
            // Setting SelectedCity here re-enters FilterData through its setter; that inner pass
            // finds a city set and runs normally before this pass continues.
            if (SelectedCity == null)
                SelectedCity = DataCityList.First();

            // The search is case-insensitive, and null or blank text keeps every customer.
            var search_criteria = searchText?.ToLower();
            // A customer matches when its reference id, name or mobile contains the text; a null
            // mobile counts as no match.
            var customer_list = string.IsNullOrWhiteSpace(search_criteria) ? AllDataList :
                    AllDataList.Where(txt => txt.customer_ref_id.ToLower().Contains(search_criteria) ||
                                                                        txt.name.ToLower().Contains(search_criteria) ||
                                                                        txt.mobile?.ToLower().Contains(search_criteria) == true);
            customer_list = SelectedCity.cityid != Guid.Empty ? customer_list.Where(c => c.cityid == SelectedCity.cityid) : customer_list;
            // Example: a date of birth on day 5 of month 3 matches whenever today is day 5 of
            // month 3, in any year; a null date of birth never matches.
            customer_list = customer_list.Where(c => c.dob?.Day == DateTime.Today.Day && c.dob?.Month == DateTime.Today.Month);

            // The query is deferred, so this loop and ReplaceRange each evaluate it; the values
            // set here stay on the customer objects, so ReplaceRange receives them.
            foreach (var customer in customer_list)
            {
                // Reset first so a customer without coordinates, or a branch without them, shows 0
                // miles.
                customer.miles = 0;

                if (customer.lat.HasValue && customer.lng.HasValue && UserBranch?.lat != null && UserBranch?.lng != null)
                    customer.miles = Location.CalculateDistance(new Location((float)UserBranch.lat, (float)UserBranch.lng), new Location((float)customer.lat, (float)customer.lng), DistanceUnits.Miles);

                // Address A with city B gives "A,B"; a blank address gives just the city name, and
                // a blank city name gives just the address.
                customer.city_address = string.IsNullOrWhiteSpace(customer.address) ? customer.city?.name : customer.address + (string.IsNullOrWhiteSpace(customer.city?.name) ? "" : "," + customer.city?.name);
            }

            DataList.ReplaceRange(customer_list);
        }

        #endregion
    }
}
