/*
 * Builds the customer list screen. A load first fetches the cities, with an "All" entry placed
 * first, and the user's branch, then fetches the full customer list into AllDataList. FilterData
 * derives DataList from AllDataList by applying the search text and the selected city. It also
 * fills display fields on each kept customer: distance in miles from the branch, a combined
 * address text, and black-or-white colours. Changing SearchText or SelectedCity reruns the filter
 * at once, without reloading from DataManager.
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
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class SaleCustomerViewModel : BaseViewModel
    {
        /// <summary>
        /// The unfiltered source. FilterData never changes its membership, only the display fields
        /// of its items.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSync> AllDataList { get; set; }
        public ObservableRangeCollection<SaleCustomerSync> DataList { get; set; }
        public ObservableRangeCollection<City> DataCityList { get; set; }
        /// <summary>
        /// Pairs fixed one-letter keys with localized labels.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSort> DataSortTypeList { get; set; }

        public Command LoadItemsCommand { get; set; }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            // The setter raises no property change; it only stores the text and reruns FilterData,
            // which reads the field.
            set
            {
                searchText = value;
                FilterData();
            }
        }

        private Branch userBranch;
        public Branch UserBranch
        {
            get { return userBranch; }
            set { SetProperty(ref userBranch, value); }
        }

        private City selectedCity;
        public City SelectedCity
        {
            get { return selectedCity; }
            // FilterData can assign SelectedCity itself, which re-enters this setter and runs
            // FilterData once more.
            set
            {
                SetProperty(ref selectedCity, value);
                FilterData();
            }
        }
        private bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }
        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        public SaleCustomerViewModel()
        {
            Title = AppResources.CustomerList;

            AllDataList = new ObservableRangeCollection<SaleCustomerSync>();
            DataList = new ObservableRangeCollection<SaleCustomerSync>();
            DataCityList = new ObservableRangeCollection<City>();
            DataSortTypeList = new ObservableRangeCollection<SaleCustomerSort>
            {
                new SaleCustomerSort
                {
                    key = "i",
                    value = AppResources.Id
                },
                new SaleCustomerSort
                {
                    key = "n",
                    value = AppResources.Name
                },
                new SaleCustomerSort
                {
                    key = "s",
                    value = AppResources.SortNo
                },
                new SaleCustomerSort
                {
                    key = "l",
                    value = AppResources.Location
                }
            };

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// GetData runs first so that the city list and UserBranch are in place before FilterData
        /// uses them. GetData handles its own errors, so customers still load if the cities or the
        /// branch fail.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {                
                await GetData();
                AllDataList.Clear();
                var customerList = await DataManager.GetSaleCustomers(true);
                AllDataList.ReplaceRange(customerList);
                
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

        #region Methods
        public async Task GetData()
        {
            try
            {
                //City Data
                DataCityList.Clear();
                var cityList = await DataManager.GetCities();
                DataCityList.AddRange(cityList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                // The "All" entry with Guid.Empty goes first. FilterData treats Guid.Empty as no
                // city filter and falls back to this entry when the selection is missing.
                DataCityList.Insert(0, new City { cityid = Guid.Empty, name = Variables.All });

                // UserBranch supplies the origin for the distance in FilterData; while it is null,
                // every distance stays 0.
                UserBranch = await ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }

        public void FilterData()
        {
            // A null selection, or a selection no longer in DataCityList, falls back to the "All"
            // entry. While DataCityList is empty, the current selection is kept.
            if (DataCityList.Count > 0 && (SelectedCity == null || DataCityList.FirstOrDefault(d => d.cityid == SelectedCity.cityid) == null))
                SelectedCity = DataCityList.First();

            // When the assignment above happens, the re-entered call finds a valid selection and
            // filters first, then this call filters again with the same result.
            var searchValue = searchText?.ToLower();
            // The search is a case-insensitive substring match. It expects customer_ref_id and
            // name to be non-null.
            var result = string.IsNullOrWhiteSpace(searchValue) ? AllDataList : (AllDataList.Where(txt =>
                                        txt.customer_ref_id.ToLower().Contains(searchValue) ||
                                        txt.name.ToLower().Contains(searchValue) ||
                                        txt.mobile?.ToLower().Contains(searchValue) == true));

            // No selection, or the "All" entry, keeps every customer that passed the search.
            result = SelectedCity != null && SelectedCity.cityid != Guid.Empty ? result.Where(c => c.cityid == SelectedCity.cityid) : result;

            // The loop changes the customer objects themselves, which AllDataList holds too, so
            // the derived fields stay on them between filters. An address of "A" with city "B"
            // gives "A,B"; a blank address gives only the city name.
            foreach (var item in result)
            {
                // The distance resets to 0 and stays 0 unless both the customer and the branch
                // have a latitude and a longitude.
                item.miles = 0;
                if (item.lat != null && item.lng != null && UserBranch?.lat != null && UserBranch?.lng != null)
                    item.miles = Location.CalculateDistance(new Location((float)UserBranch.lat, (float)UserBranch.lng), new Location((float)item.lat, (float)item.lng), DistanceUnits.Miles);

                item.city_address = string.IsNullOrWhiteSpace(item.address) ? item.city?.name : item.address + (string.IsNullOrWhiteSpace(item.city?.name) ? "" : "," + item.city?.name);
                // Customers flagged is_black are drawn as white text on black; all others as black
                // text on white.
                item.TextColor = item.is_black ? Color.White : Color.Black;
                item.BackgroundColor = item.is_black ? Color.Black : Color.White;
            }

            // DataList is replaced as a whole, not merged with the previous result.
            DataList.ReplaceRange(result);


        }
        #endregion
    }
}
