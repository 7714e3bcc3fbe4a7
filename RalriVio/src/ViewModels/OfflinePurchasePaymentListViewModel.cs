/*
 * Loads purchase cash-payment records and suppliers, then filters them and groups them by currency
 * for display. LoadItemsCommand runs ExecuteLoadItemsCommand, which fills DataSupplierList with a
 * leading "all" entry and fills AllDataList, restores the saved filter choices, and then calls
 * FilterData. FilterData narrows AllDataList by SelectedSupplier and, when IsDateFilter is set, by
 * the date range. It sets display text on each matching payment and rebuilds DataList as one group
 * per currency. FilterData reads both lists, so it expects a load to have filled them first.
 */
namespace RalriVio.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using System.Text.Json;
    using System.Collections.Specialized;
    using RalriVio.Models;
    using RalriVio.Helpers;
    using RalriVio.Controls;
    using RalriVio.Resources;
    using RalriVio.Globals;

    public class OfflinePurchasePaymentListViewModel : BaseViewModel
    {
        public ObservableRangeCollection<PurchaseCashPaidGroupByCurrency> DataList { get; set; }
        public ObservableRangeCollection<PurchaseCashPaid> AllDataList { get; set; }
        public ObservableRangeCollection<PurchaseSupplier> DataSupplierList { get; set; }

        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Start of the date-filter range, compared inclusively against paid_date; defaults to
        /// today.
        /// </summary>
        DateTime selectedsDate = DateTime.Today;

        public DateTime SelectedsDate
        {
            get
            {
                return selectedsDate;
            }
            set
            {
                SetProperty(ref selectedsDate, value);
            }
        }

        /// <summary>
        /// End of the date-filter range; FilterData moves its time to 23:59:59 before comparing.
        /// </summary>
        DateTime selectedeDate = DateTime.Today;

        public DateTime SelectedeDate
        {
            get
            {
                return selectedeDate;
            }
            set
            {
                SetProperty(ref selectedeDate, value);
            }
        }

        private PurchaseSupplier selectedSupplier;

        public PurchaseSupplier SelectedSupplier
        {
            get
            {
                return selectedSupplier;
            }
            set
            {
                SetProperty(ref selectedSupplier, value);
            }
        }

        private bool isShowPlus;

        public bool IsShowPlus
        {
            get
            {
                return isShowPlus;
            }
            set
            {
                isShowPlus = value;
                OnPropertyChanged("IsShowPlus");
            }
        }

        private bool isDateFilter;

        public bool IsDateFilter
        {
            get
            {
                return isDateFilter;
            }
            set
            {
                SetProperty(ref isDateFilter, value);
            }
        }


        private bool isVisibleTabletLabel;

        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                SetProperty(ref isVisibleTabletLabel, value);
            }
        }

        private bool isVisibleMobileLabel;

        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                SetProperty(ref isVisibleMobileLabel, value);
            }
        }

        private string supplierName;

        public string SupplierName
        {
            get
            {
                return supplierName;
            }
            set
            {
                SetProperty(ref supplierName, value);
            }
        }

        /// <summary>
        /// Number of payments that passed the current filter, set by FilterData.
        /// </summary>
        private decimal count;

        public decimal Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
                OnPropertyChanged("Count");
            }
        }
        public OfflinePurchasePaymentListViewModel()
        {
            DataList = new ObservableRangeCollection<PurchaseCashPaidGroupByCurrency>();
            AllDataList = new ObservableRangeCollection<PurchaseCashPaid>();
            DataSupplierList = new ObservableRangeCollection<PurchaseSupplier>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A second run that starts while a load is in progress returns at once, so the two
            // runs never clear and refill the lists at the same time.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                DataSupplierList.Clear();
                var supplierlist = await Globals.DataManager.GetPurchaseSuppliers();
                DataSupplierList.AddRange(supplierlist, NotifyCollectionChangedAction.Add);
                
                // Inserted after AddRange so it sits at index 0, where FilterData's First()
                // fallback finds it; its Guid.Empty id is what FilterData reads as "no supplier
                // filter".
                DataSupplierList.Insert(0, new PurchaseSupplier { supplierid = Guid.Empty, supplier_ref_id = Variables.All });

                AllDataList.Clear();
                var cashReceiveList = await DataAccess.PurchaseCashPaid.GetWithChildAsync();
                AllDataList.AddRange(cashReceiveList, NotifyCollectionChangedAction.Add);

                // Saved filter values are applied before FilterData so the first filtered view
                // uses them rather than the defaults.
                await SetFilterFieldData();

                FilterData();

            }
            catch (Exception ex)
            {
                // Any failure in loading or filtering ends up here; the finally block still clears
                // IsBusy so later loads can run.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SetFilterFieldData()
        {
            FilterField filterField = await DataAccess.FilterField.GetWithChildAsync();
            // With no saved filter, the current supplier, flag and dates are left unchanged.
            if (filterField != null)
            {
                SelectedSupplier = filterField.supplier;

                IsDateFilter = filterField.isdatefilter;
                SelectedsDate = filterField.sdate;
                SelectedeDate = filterField.edate;
            }
        }

        public void FilterData()
        {                        
            DataList.Clear();

            // With no supplier chosen, falls back to the first list entry, which is the "all"
            // entry after a load; First() throws if DataSupplierList is empty.
            if (SelectedSupplier == null)
            {
                SelectedSupplier = DataSupplierList.First();
            }

            IEnumerable<PurchaseCashPaid> list = AllDataList;

            if (SelectedSupplier.supplierid != Guid.Empty)
            {
                list = list.Where(d => d.supplierid == SelectedSupplier.supplierid);
            }

            if (IsDateFilter)
            {
                // Pushes the end date to the last second of its day so payments later that day
                // still match, e.g. 5 March 00:00 becomes 5 March 23:59:59; the result is written
                // back through the property.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                list = list.Where(date => date.paid_date >= SelectedsDate && date.paid_date <= SelectedeDate);
            }
            // The query is deferred, so it is enumerated here, again by Count() and again by the
            // grouping, and it reads the current filter properties each time; the edits below
            // change the objects held in AllDataList.
            foreach (var loc in list)
            {
                if (loc.supplier != null)
                {
                    loc.supplier_name = loc.supplier.supplier_ref_id + ", " + loc.supplier.name;
                }

                // Payments whose lock flag is true get the lock icon in front of their reference;
                // others show the reference alone.
                loc.cash_paid_no = (loc.@lock == true ? Variables.LockIcon : "") + loc.cash_paid_ref_id;
            }

            Count = list.Count();

            // Makes one group per currid with its payments ordered by paid_date and paid_amount
            // summed, e.g. two payments of 10 and 15 in the same currency give one group totalling
            // 25.
            IEnumerable<PurchaseCashPaidGroupByCurrency> newlist =
                from bal in list
                group bal by bal.currid into g
                select new
                {
                    key = g.Key,
                    values = from v in g
                             orderby v.paid_date
                             select v
                }
                    into x
                select new PurchaseCashPaidGroupByCurrency(x.key, Functions.GetCurrencySorting(x.key),
                    (from d in x.values select d.paid_amount).Sum(), x.values);
            // Groups are ordered by the key from Functions.GetCurrencySorting, and their order in
            // the list comes from that key alone.
            DataList.ReplaceRange(newlist.OrderBy(d => d.sorting));


            // The header shows the "all" label for the Guid.Empty entry and the supplier's name
            // otherwise.
            if (SelectedSupplier.supplierid == Guid.Empty)
            {
                SupplierName = Variables.All;
            }
            else
            {
                SupplierName = SelectedSupplier.name;
            }
        }

        
    }
}
