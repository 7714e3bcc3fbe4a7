/*
 * Loads purchase suppliers into AllDataList and shows in DataList only those that match
 * SearchText. Setting SearchText refilters at once. Each load ends with a refilter, so the current
 * search also applies to newly loaded data.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class PurchaseSupplierListViewModel : BaseViewModel
    {
        #region Data Binding (Field, Proptie)

        public ObservableRangeCollection<PurchaseSupplier> AllDataList { get; set; }

        public ObservableRangeCollection<PurchaseSupplier> DataList { get; set; }

        public Command LoadItemsCommand { get; set; }

        private string searchText;

        public string SearchText
        {
            get
            {
                return searchText;
            }
            // The setter raises no change notification and only refilters the visible list.
            set
            {
                searchText = value;
                FilterData();
            }
        }

        private bool isVisibleTabletLabel;

        public bool IsVisibleTabletLabel
        {
            get
            {
                return isVisibleTabletLabel;
            }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }
        private bool isVisibleMobileLabel;

        public bool IsVisibleMobileLabel
        {
            get
            {
                return isVisibleMobileLabel;
            }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }
        #endregion
        #region Method

        public PurchaseSupplierListViewModel()
        {
            Title = AppResources.SupplierList;
            AllDataList = new ObservableRangeCollection<PurchaseSupplier>();
            DataList = new ObservableRangeCollection<PurchaseSupplier>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        private async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // A failed load therefore leaves AllDataList empty, while DataList keeps its
                // previous contents.
                AllDataList.Clear();

                var supplierList = await DataManager.GetPurchaseSuppliers();
                AllDataList.ReplaceRange(supplierList);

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

        public void FilterData()
        {
            // Lowercasing both sides makes the match case-insensitive; a null or blank search
            // shows every supplier.
            var search = searchText?.ToLower();
            var filterList = AllDataList.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(search))
                filterList = filterList.Where(d => (d.supplier_ref_id?.ToLower().Contains(search) ?? false) || (d.name?.ToLower().Contains(search) ?? false) || (d.phone?.ToLower().Contains(search) ?? false));

            // city_address is rebuilt from address each pass, so the city is not appended again.
            // It becomes "address,city" only when both are present, otherwise the bare address.
            foreach (var sup in filterList)
            {
                sup.city_address = sup.address;
                if (!string.IsNullOrWhiteSpace(sup.city_address) && !string.IsNullOrWhiteSpace(sup.city))
                    sup.city_address = sup.city_address + "," + sup.city;
            }

            // The filter query is lazy and is evaluated again here, after the loop above has set
            // the display fields.
            DataList.ReplaceRange(filterList);
        }
        #endregion


    }
}
