/*
 * Loads city deliveries into AllDataList and copies the ones whose ts_name contains the search
 * text into DataList for display. Each load ends by calling FilterData, and changing SearchText
 * calls it too unless a load is running. The IsBusy flag both stops overlapping loads and holds
 * back filtering during a load. Load errors are shown in an error dialog.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class TownshipDeliveryViewModel : BaseViewModel
    {
        /// <summary>
        /// AllDataList keeps every loaded delivery, and DataList is rebuilt from it by each
        /// FilterData call.
        /// </summary>
        public ObservableRangeCollection<CityDelivery> AllDataList { get; set; }
        public ObservableRangeCollection<CityDelivery> DataList { get; set; }
        public Command LoadItemsCommand { get; set; }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                // Filtering is skipped while a load is running, because the load runs FilterData
                // itself once the data arrives.
                if (IsBusy)
                    return;

                FilterData();
            }
        }

        public TownshipDeliveryViewModel()
        {
            Title = AppResources.AccountTransferList;

            AllDataList = new ObservableRangeCollection<CityDelivery>();
            DataList = new ObservableRangeCollection<CityDelivery>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            // The finally block clears IsBusy even after an error, so later loads and searches
            // still run.
            IsBusy = true;

            try
            {
                // Cleared first so a reload replaces the old data; if the fetch throws, DataList
                // keeps its earlier entries until the next filter.
                AllDataList.Clear();

                var data = await DataAccess.TownshipDelivery.GetCityDeliveryWithChildrenAsync();
                AllDataList.AddRange(data, NotifyCollectionChangedAction.Add);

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

        void FilterData()
        {
            DataList.Clear();

            // Both sides are lowercased so the name search ignores case.
            var filter = SearchText?.ToLower();

            IEnumerable<CityDelivery> query2 = AllDataList;

            // A blank search shows every delivery. A null ts_name would throw here.
            if (!string.IsNullOrWhiteSpace(filter))
                query2 = query2.Where(d => d.ts_name.ToLower().Contains(filter));

            // For example, a search of "Nor" becomes "nor" and matches a ts_name of "North Zone".
            DataList.AddRange(query2, NotifyCollectionChangedAction.Add);
        }
    }
}
