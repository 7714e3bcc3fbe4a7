/*
 * Loads stored purchase vouchers together with the supplier and tag lists, then filters the
 * vouchers and groups them by currency for display. LoadItemsCommand runs ExecuteLoadItemsCommand,
 * which works in a fixed order: GetData fills the supplier and tag pickers, AllData is reloaded
 * from local storage, SetFilterFieldData restores the saved filter, and FilterData builds
 * DataList. FilterData is public so it can be run again after the user changes a filter. It reads
 * the selected supplier, tag, date range and voucher type, and always starts from AllData. Besides
 * building the groups, it sets the per-type counts, the frame visibility flags and the header
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;

using Model;

namespace RalriVio.ViewModels
{
    public class PurchaseVoucherListViewModel : BaseViewModel
    {
        #region Properties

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
        /// <summary>
        /// Set by FilterData to true when at least one voucher of type "p" is left after the
        /// supplier, tag and date filters; the return and order frame flags below follow the same
        /// rule for "r" and "o".
        /// </summary>
        private bool isVisiblePurchaseFrame;
        public bool IsVisiblePurchaseFrame
        {
            get => isVisiblePurchaseFrame;
            set
            {
                isVisiblePurchaseFrame = value;
                OnPropertyChanged("IsVisiblePurchaseFrame");
            }
        }
        private bool isVisibleReturnFrame;
        public bool IsVisibleReturnFrame
        {
            get => isVisibleReturnFrame;
            set
            {
                isVisibleReturnFrame = value;
                OnPropertyChanged("IsVisibleReturnFrame");
            }
        }
        private bool isVisibleOrderFrame;
        public bool IsVisibleOrderFrame
        {
            get => isVisibleOrderFrame;
            set
            {
                isVisibleOrderFrame = value;
                OnPropertyChanged("IsVisibleOrderFrame");
            }
        }
        /// <summary>
        /// Per-type totals that FilterData counts before the type filter, so all three describe the
        /// same supplier, tag and date selection.
        /// </summary>
        private decimal totalVoucherCount;
        public decimal TotalVoucherCount
        {
            get => totalVoucherCount;
            set => SetProperty(ref totalVoucherCount, value);
        }
        private decimal totalReturnVoucherCount;
        public decimal TotalReturnVoucherCount
        {
            get => totalReturnVoucherCount;
            set => SetProperty(ref totalReturnVoucherCount, value);
        }
        private decimal totalOrderCount;
        public decimal TotalOrderCount
        {
            get => totalOrderCount;
            set => SetProperty(ref totalOrderCount, value);
        }
        /// <summary>
        /// Start and end of the optional invoice-date range, both starting as today. FilterData
        /// applies them only when IsDateFilter is true, and it moves the end to 23:59:59 of its
        /// day.
        /// </summary>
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
        /// <summary>
        /// Current supplier and tag filters. An entry whose id is Guid.Empty means no filter, and
        /// FilterData replaces null with the first list entry.
        /// </summary>
        private PurchaseSupplier selectedSupplier;
        public PurchaseSupplier SelectedSupplier
        {
            get => selectedSupplier;
            set => SetProperty(ref selectedSupplier, value);
        }
        private Tag selectedTag;
        public Tag SelectedTag
        {
            get => selectedTag;
            set => SetProperty(ref selectedTag, value);
        }
        /// <summary>
        /// Header texts set at the end of FilterData: the chosen tag name and supplier, or
        /// Variables.All.
        /// </summary>
        private string tagName;
        public string TagName
        {
            get => tagName;
            set
            {
                SetProperty(ref tagName, value);
            }
        }
        private string supplierName;
        public string SupplierName
        {
            get => supplierName;
            set
            {
                SetProperty(ref supplierName, value);
            }
        }
        /// <summary>
        /// Voucher type shown in DataList: "p", "r" or "o". FilterData turns null into "p", and any
        /// other value keeps all types.
        /// </summary>
        private string selectedType;
        public string SelectedType
        {
            get => selectedType;
            set => SetProperty(ref selectedType, value);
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
        private bool isDateFilter;
        public bool IsDateFilter
        {
            get => isDateFilter;
            set
            {
                isDateFilter = value;
                OnPropertyChanged("IsDateFilter");
            }
        }  
        /// <summary>
        /// Number of vouchers left after every filter, including the type filter, unlike the
        /// per-type totals.
        /// </summary>
        private decimal count;
        public decimal Count
        {
            get => count;
            set
            {
                count = value;
                OnPropertyChanged("Count");
            }
        }
        #endregion

        #region Listview
        /// <summary>
        /// Currency groups bound to the list. AllData holds every voucher loaded and is the source
        /// FilterData starts from on each call.
        /// </summary>
        public ObservableRangeCollection<PurchaseVoucherGroupByCurrency> DataList { get; set; }
        public ObservableRangeCollection<PurchaseVoucher> AllData { get; set; }
        /// <summary>
        /// Picker sources. GetData puts an "All" entry with a Guid.Empty id at index 0 of each.
        /// </summary>
        public ObservableRangeCollection<PurchaseSupplier> DataSupplierList { get; set; }
        public ObservableRangeCollection<Tag> DataTagList { get; set; }
        #endregion

        public Command LoadItemsCommand { get; set; }
        #endregion
        public PurchaseVoucherListViewModel()
        {
            Title = AppResources.OfflineVoucher;
            DataList = new ObservableRangeCollection<PurchaseVoucherGroupByCurrency>();
            AllData = new ObservableRangeCollection<PurchaseVoucher>();
            DataSupplierList = new ObservableRangeCollection<PurchaseSupplier>();
            DataTagList = new ObservableRangeCollection<Tag>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Skips a load while another is running, so repeated refreshes do not overlap or clear
            // the collections mid-load.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // The lookup lists load first because FilterData falls back to their first entries
                // when no supplier or tag is selected.
                await GetData();
                AllData.Clear();
                var voucherList = await DataAccess.PurchaseVoucher.GetWithChildAsync();
                AllData.ReplaceRange(voucherList);
                // The saved filter is applied before FilterData so the first list shown already
                // uses it.
                await SetFilterFieldData();
                await FilterData();
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user as a dialog, and the finally block still clears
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
            var filter = await DataAccess.FilterField.GetWithChildAsync();
            // Without a saved filter record, the current selections stay as they are.
            if(filter != null)
            {
                SelectedSupplier = filter.supplier;
                SelectedTag = filter.purchase_tag;
                IsDateFilter = filter.isdatefilter;
                if (filter.sdate != null && filter.edate != null)
                {
                    SelectedsDate = filter.sdate;
                    SelectedeDate = filter.edate;
                }
            }
        }

        async Task GetData()
        {
            DataSupplierList.Clear();
            var dataList = await DataManager.GetPurchaseSuppliers();
            DataSupplierList.ReplaceRange(dataList);
            // Sentinel entry with a Guid.Empty id, which FilterData treats as no supplier filter.
            DataSupplierList.Insert(0, new PurchaseSupplier { supplierid = Guid.Empty, supplier_ref_id = Variables.All });


            DataTagList.Clear();
            var tags = await DataManager.GetTags();
            // Only tags whose tag_type is "purchase_voucher" are offered.
            DataTagList.ReplaceRange(tags.FindAll(d => d.tag_type == "purchase_voucher"));
            DataTagList.Insert(0, new Tag { tagid = Guid.Empty, name = Variables.All });
        }

        public async Task FilterData()
        {
            // Null selections fall back to the "All" entries, so GetData must have filled both
            // lists before this runs.
            if (SelectedSupplier == null)
                SelectedSupplier = DataSupplierList.First();
            if (SelectedTag == null)
                SelectedTag = DataTagList.First();
            SelectedType = SelectedType == null ? "p" : SelectedType;
            // The query is lazy: each Count, the foreach and the grouping below run the filters
            // over AllData again.
            IEnumerable<PurchaseVoucher> list = AllData;
            if (SelectedSupplier.supplierid != Guid.Empty)
                list = list.Where(d => d.supplierid == SelectedSupplier.supplierid);
            if (SelectedTag.tagid != Guid.Empty)
                list = list.Where(d => d.tags.Contains(SelectedTag.tagid));
            if (IsDateFilter && SelectedsDate != null && SelectedeDate != null)
            {
                // Moves the end date to 23:59:59 so vouchers dated later that day still match. For
                // example, an end of 5 March 00:00 becomes 5 March 23:59:59. The property itself
                // is changed, so the picker still shows the same day.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                list = list.Where(d => d.invdate >= SelectedsDate && d.invdate <= SelectedeDate);
            }

            // Counted before the type filter, so with 3 purchases and 1 return the return frame
            // stays visible while type "p" is selected.
            TotalVoucherCount = list.Count(d => d.invtype == "p");
            TotalReturnVoucherCount = list.Count(d => d.invtype == "r");
            TotalOrderCount = list.Count(d => d.invtype == "o");
            IsVisiblePurchaseFrame = TotalVoucherCount > 0 ? true : false;
            IsVisibleReturnFrame = TotalReturnVoucherCount > 0 ? true : false;
            IsVisibleOrderFrame = TotalOrderCount > 0 ? true : false;

            // Any SelectedType other than these three keeps all types in the list.
            if (SelectedType == "p")
                list = list.Where(d => d.invtype.ToLower() == "p");
            else if (SelectedType == "r")
                list = list.Where(d => d.invtype.ToLower() == "r");
            else if (SelectedType == "o")
                list = list.Where(d => d.invtype.ToLower() == "o");

            // Sets display fields on each remaining voucher, awaiting the local-storage lookup for
            // is_serverdata one voucher at a time.
            foreach (var pv in list)
            {
                if (pv.purchase_supplier != null)
                    pv.supplier_name = pv.purchase_supplier.supplier_ref_id + ", " + pv.purchase_supplier.name;
                pv.is_serverdata = await DataAccess.PurchaseVoucher.IsExistLocalPurchaseVoucher(pv.voucherid);
                // Puts Variables.LockIcon in front of the number of a locked voucher.
                pv.voucher_no = (pv.@lock ? Variables.LockIcon : "") + pv.voucher_ref_id;
                // Return vouchers ("r") have these amounts multiplied by -1, so a return with
                // total_balance 50 adds -50 to its currency group's balance sum. The change is
                // made on the voucher objects themselves.
                pv.total_lineamount = pv.total_lineamount * (pv.invtype == "r" ? -1 : 1);
                pv.discount_amount = pv.discount_amount * (pv.invtype == "r" ? -1 : 1);
                pv.total_payment = pv.total_payment * (pv.invtype == "r" ? -1 : 1);
                pv.total_balance = pv.total_balance * (pv.invtype == "r" ? -1 : 1);
            }
            Count = list.Count();
            // Groups by currid and orders each group's vouchers by invdate. It sums total,
            // discount, payment and balance per group, and the groups are then ordered by the
            // sorting value from Functions.GetCurrencySorting.
            var groupList = list.GroupBy(bal => bal.currid,
                (key, g) => new { key, values = g.OrderBy(v => v.invdate) })
                .Select(x => new PurchaseVoucherGroupByCurrency(x.key, Functions.GetCurrencySorting(x.key),
                                                x.values.Sum(d => d.total),
                                                x.values.Sum(d => d.discount_amount),
                                                x.values.Sum(d => d.total_payment),
                                                x.values.Sum(d => d.total_balance),
                                                x.values));

            DataList.ReplaceRange(groupList.OrderBy(d => d.sorting));

            // Header text: the supplier reference and name, or Variables.All for the sentinel
            // entry.
            if (SelectedSupplier.supplierid != Guid.Empty)
                SupplierName = SelectedSupplier.supplier_ref_id + ", " + SelectedSupplier.name;
            else
                SupplierName = Variables.All;
            if (SelectedTag.tagid != Guid.Empty)
                TagName = SelectedTag.name;
            else
                TagName = Variables.All;
        }
    }
}
