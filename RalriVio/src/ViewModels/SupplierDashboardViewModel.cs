/*
 * Shows a dashboard for one supplier chosen from a list. GetData fills the supplier and currency
 * lists from DataManager, and it must run before LoadItemsCommand, because the command picks its
 * default currency from DataCurrencyList. The command checks the server connection and requires a
 * selected supplier. It then requests the dashboard for that supplier and the user's branch,
 * converts it to SupplierDashboard and sets the header name and type. IsBusy stops overlapping
 * runs.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class SupplierDashboardViewModel : BaseViewModel
    {
        #region Properties and Fields
        private SupplierDashboard supplierDashboardData;
        public ObservableRangeCollection<PurchaseSupplier> DataSupplierList { get; set; }
        public ObservableRangeCollection<Currency> DataCurrencyList { get; set; }
        private PurchaseSupplier selectedSupplier;
        private DateTime selectedlsDate = DateTime.Today;
        private DateTime selectedleDate = DateTime.Today;
        private Currency selectedCurrency;
        private string supplierName;
        private string supplierType;
        private double headerHeight;
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Raises a change notice on every set, even when the value is the same.
        /// </summary>
        public SupplierDashboard SupplierDashboardData { get => supplierDashboardData; set { supplierDashboardData = value; OnPropertyChanged(nameof(SupplierDashboardData)); } }
        public PurchaseSupplier SelectedSupplier
        {
            get => selectedSupplier;
            set => SetProperty(ref selectedSupplier, value, nameof(SelectedSupplier));
        }
        public DateTime SelectedlsDate
        {
            get => selectedlsDate;
            set => SetProperty(ref selectedlsDate, value, nameof(SelectedlsDate));
        }
        public DateTime SelectedleDate
        {
            get => selectedleDate;
            set => SetProperty(ref selectedleDate, value, nameof(SelectedleDate));
        }
        public Currency SelectedCurrency
        {
            get => selectedCurrency;
            set => SetProperty(ref selectedCurrency, value, nameof(SelectedCurrency));
        }
        public string SupplierName
        {
            get => supplierName;
            set { supplierName = value; OnPropertyChanged(nameof(SupplierName)); }
        }
        public string SupplierType
        {
            get => supplierType;
            set { supplierType = value; OnPropertyChanged(nameof(SupplierType)); }
        }
        public double HeaderHeight
        {
            get => headerHeight;
            set { headerHeight = value; OnPropertyChanged(nameof(HeaderHeight)); }
        }

        #endregion
        public SupplierDashboardViewModel()
        {
            DataSupplierList = new ObservableRangeCollection<PurchaseSupplier>();
            DataCurrencyList = new ObservableRangeCollection<Currency>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        #region Commands Execution and Functions
        private async Task ExecuteLoadItemsCommand()
        {
            // A call made while a load is running returns at once.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Stops when the connectivity check returns false; the finally block still clears
                // IsBusy.
                if (!await Functions.IsConnectedWithServerAndShowAlert())
                    return;

                // With no supplier the header reads "None", no request is sent, and the previous
                // dashboard data stays.
                if (SelectedSupplier == null)
                {
                    SupplierName = "None";
                    return;
                }

                // Takes a clone of the currency whose currid equals Variables.DefaultCurrencyId,
                // so edits to SelectedCurrency do not change the list entry.
                if (SelectedCurrency == null)
                    SelectedCurrency = DataCurrencyList.FirstOrDefault(d => d.currid == Variables.DefaultCurrencyId).CloneObj();

                var data = await APIAccess.purchase_voucher.GetSupplierDashboard(SelectedSupplier.supplierid, Variables.CurrentUser.branchid);
                // A null response clears the dashboard instead of keeping the previous supplier's
                // data.
                SupplierDashboardData = data != null ? data.ToDerived<Model.supplier_dashboard, SupplierDashboard>() : null;
                // Header reads as reference then name, e.g. "S001, North Depot".
                SupplierName = SelectedSupplier != null ? SelectedSupplier.supplier_ref_id + ", " + SelectedSupplier.name : "None";
                SupplierType = SelectedSupplier?.suptype;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Replaces both lists on each call; it has no busy guard or catch, so a failed load
        /// reaches the caller.
        /// </summary>
        public async Task GetData()
        {
            DataSupplierList.Clear();
            var PurchaseSupplierList = await DataManager.GetPurchaseSuppliers();
            DataSupplierList.AddRange(PurchaseSupplierList, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            DataCurrencyList.Clear();
            var Currencies = await DataManager.GetCurrencies();
            DataCurrencyList.AddRange(Currencies, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        #endregion
    }
}
