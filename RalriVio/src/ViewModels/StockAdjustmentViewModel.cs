/*
 * Loads the stock adjustments held in local data, then narrows them by adjustment type, an
 * inclusive date range and search text, and groups the result by type for display.
 * LoadItemsCommand runs the full path: it fills AllDataList, looks up the default warehouse name,
 * restores the saved filter values, and then calls FilterData. FilterData is the shared final
 * step. It runs after each load and each time SearchText is set, and reads SelectedAdjType,
 * SelectedsDate and SelectedeDate as they stand at that moment. IsBusy stops a second load from
 * starting while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class StockAdjustmentViewModel : BaseViewModel
    {
        private bool isShowPlus;
        private string searchText;
        private string selectedAdjType;
        private string warehouseName;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        /// <summary>
        /// Set by FilterData to the number of adjustments that pass every filter.
        /// </summary>
        private decimal count;

        /// <summary>
        /// Both ends of the range default to today; FilterData later moves the end date to the last
        /// second of its day.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today;
        private DateTime selectedeDate = DateTime.Today;

        public ObservableRangeCollection<StockAdjustmentGroupBy> DataList { get; set; }
        public ObservableRangeCollection<Models.StockAdjustment> AllDataList { get; set; }
        public List<string> AdjustmentTypeList { get; set; }

        public Command LoadItemsCommand { get; set; }

        public bool IsShowPlus
        {
            get => isShowPlus;
            set
            {
                isShowPlus = value; OnPropertyChanged("IsShowPlus");
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                // Setting the search text refilters straight away, applying the search text along
                // with the type and date filters.
                FilterData();
            }
        }

        public string SelectedAdjType { get => selectedAdjType; set => SetProperty(ref selectedAdjType, value); }
        public string WarehouseName { get => warehouseName; set => SetProperty(ref warehouseName, value); }

        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }
        public DateTime SelectedsDate { get => selectedsDate; set => SetProperty(ref selectedsDate, value); }
        public DateTime SelectedeDate { get => selectedeDate; set => SetProperty(ref selectedeDate, value); }

        public decimal Count
        {
            get => count;
            set
            {
                count = value;
                OnPropertyChanged("Count");
            }
        }
        public StockAdjustmentViewModel()
        {
            Title = AppResources.StockAdjustmentList;

            AllDataList = new ObservableRangeCollection<Models.StockAdjustment>();
            DataList = new ObservableRangeCollection<StockAdjustmentGroupBy>();

            // ToList copies the types into a new list, so inserting the All entry does not touch
            // the source collection; that entry at index 0 is what FilterData falls back to when
            // no type is selected.
            AdjustmentTypeList = Model.variables._stock_adjustment_type.ToList();
            AdjustmentTypeList.Insert(0, Variables.All);

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        //Load All Data
        async Task ExecuteLoadItemsCommand()
        {
            // A second call made during a load returns at once; the finally block clears IsBusy
            // even when a step throws, so later loads are not blocked.
            if (IsBusy) return; IsBusy = true;

            try
            {
                AllDataList.Clear();
                var adjList = await DataAccess.StockAdjustment.GetWithChildAsync();
                AllDataList.ReplaceRange(adjList);

                // The warehouse is looked up only when the user has a default one; a lookup that
                // returns null leaves WarehouseName null.
                if (Variables.CurrentUser.default_warehouseid != null)
                {
                    var warehouse = await ObjectDataManager.GetWarehouse((Guid)Variables.CurrentUser.default_warehouseid);
                    WarehouseName = warehouse?.name;
                }

                // The saved filter values have to be in place before FilterData, so that the first
                // list shown already uses them.
                await SetFilterFieldData();

                FilterData();
            }
            catch (Exception ex)
            {
				// If any step throws, the remaining steps are skipped, including FilterData, and
				// the exception message is shown instead.
				await AlertDialog.ShowErrorDialog(ex.Message);
			}
            finally { IsBusy = false; }
        }

        //Filter Data By Search Text
        public void FilterData()
        {
            // A null type, for example after restoring a saved filter with no type, falls back to
            // the All entry at index 0.
            if (SelectedAdjType == null)
                SelectedAdjType = AdjustmentTypeList.First();

            // A time of 00:00:00 on the end date becomes 23:59:59 on the same day, so adjustments
            // made later that day stay in range; the start date keeps whatever time it has.
            SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);

            var textLower = searchText?.ToLower();

            // All keeps every adjustment; any other value needs an exact type match, so
            // adjustments with a null type drop out.
            var typeFilteredData = SelectedAdjType == Variables.All ? AllDataList : AllDataList.Where(adj => adj.adjust_type != null && adj.adjust_type == SelectedAdjType);

            // Both date bounds are inclusive. The text test matches a case-insensitive substring
            // of the reference id or the item name, and a null field counts as no match.
            var dateFilteredData = typeFilteredData.Where(date => date.stock_adjust_date >= SelectedsDate && date.stock_adjust_date <= SelectedeDate
                && (string.IsNullOrEmpty(textLower) || (date.stock_adjust_ref_id?.ToLower().Contains(textLower) ?? false) || (date.item?.item_name?.ToLower().Contains(textLower) ?? false)));

            // The query is lazy, so this loop, Count and GroupBy each run the filter again; every
            // pass yields the same items because none of the filter inputs change between them.
            foreach (var item in dateFilteredData)
            {
                // An item named Soap with unit pcs gives Soap/pcs, a blank unit gives just Soap,
                // and a missing item gives an empty string.
                item.itemname = item.item?.item_name + (string.IsNullOrWhiteSpace(item.item?.unit) ? "" : "/" + item.item?.unit);
                item.stockadjustment_no = item.@lock ? Variables.LockIcon + item.stock_adjust_ref_id : item.stock_adjust_ref_id;
            }

            Count = dateFilteredData.Count();

            // LINQ GroupBy keeps the order in which each type first appears; within a group, rows
            // are sorted by adjustment date, oldest first.
            var groupedList = dateFilteredData.GroupBy(bal => bal.adjust_type)
                .Select(x => new StockAdjustmentGroupBy(x.Key, x.OrderBy(v => v.stock_adjust_date)));

            DataList.ReplaceRange(groupedList);
        }

        /// <summary>
        /// If no saved filter record exists, the current type and dates are kept.
        /// </summary>
        private async Task SetFilterFieldData()
        {
            var filter = await DataAccess.FilterField.GetAsync();
            if (filter != null)
            {
                SelectedAdjType = filter.stockadjtype;
                SelectedsDate = filter.sdate;
                SelectedeDate = filter.edate;
            }
        }
    }
}
