/*
 * Loads the locally stored sale vouchers and shows them filtered by customer, salesperson, tag, an
 * optional date range and voucher type, then grouped by currency. LoadItemsCommand runs
 * ExecuteLoadItemsCommand, which fills the three picker lists with an "All" entry at index 0,
 * reloads AllData, restores the saved filter selections and then calls FilterData. A selection
 * whose id is Guid.Empty means "no filter" for that field. FilterData counts vouchers per type
 * before it applies the type filter, then builds VoucherView rows and per-currency totals for
 * DataList.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;

using System.Linq;
using System;
using RalriVio.DataAccess;

using RalriVio.Controls;
using SalePerson = RalriVio.Models.SalePerson;
using Tag = RalriVio.Models.Tag;

namespace RalriVio.ViewModels
{
    public class SaleVoucherListViewModel : BaseViewModel
    {
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        private bool isVisibleTempFrame;
        /// <summary>
        /// The four frame flags are set by FilterData: each is true only when its type has at least
        /// one voucher left after the customer, salesperson, tag and date filters.
        /// </summary>
        private bool isVisibleSaleFrame;
        private bool isVisibleReturnFrame;
        private bool isVisibleOrderFrame;
        /// <summary>
        /// The per-type totals are counted before the type filter, so each type keeps its count
        /// whichever type is currently selected.
        /// </summary>
        private decimal totalTempVoucherCount;
        private decimal totalVoucherCount;
        private decimal totalReturnVoucherCount;
        private decimal totalOrderCount;

        /// <summary>
        /// The start of the date range, used only when IsDateFilter is true.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today;
        /// <summary>
        /// The end of the date range; FilterData moves its time to 23:59:59 so that the whole end
        /// day is included.
        /// </summary>
        private DateTime selectedeDate = DateTime.Today;
        private SaleCustomerSync selectedCus;
        private string cusName;

        private SalePerson selectedSalePerson;
        private string salepersonName;

        private Tag selectedTag;
        private string tagName;

        /// <summary>
        /// Holds a type code ("t", "s", "r" or "o") matched against invtype; FilterData turns null
        /// into "t".
        /// </summary>
        private string selectedType;

        private bool showPlus;
        
        private bool isDateFilter;
        /// <summary>
        /// The number of voucher rows left after every filter, type included.
        /// </summary>
        private decimal count;

        /// <summary>
        /// The filtered rows grouped by currency, rebuilt on each FilterData call.
        /// </summary>
        public ObservableRangeCollection<VoucherViewGroupByCurrency> DataList { get; set; }
        /// <summary>
        /// The unfiltered voucher set; FilterData always starts from it, so changing a filter needs
        /// no reload.
        /// </summary>
        public ObservableRangeCollection<SaleVoucherSync> AllData { get; set; }
        /// <summary>
        /// After GetData, each picker list has an "All" entry with Guid.Empty at index 0.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSync> DataCustomerList { get; set; }
        public ObservableRangeCollection<SalePerson> DataSalePersonList { get; set; }
        public ObservableRangeCollection<Tag> DataTagList { get; set; }
        public Command LoadItemsCommand { get; set; }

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

        public bool IsVisibleTempFrame
        {
            get => isVisibleTempFrame;
            set
            {
                isVisibleTempFrame = value;
                OnPropertyChanged(nameof(IsVisibleTempFrame));
            }
        }

        public bool IsVisibleSaleFrame
        {
            get => isVisibleSaleFrame;
            set
            {
                isVisibleSaleFrame = value;
                OnPropertyChanged(nameof(IsVisibleSaleFrame));
            }
        }

        public bool IsVisibleReturnFrame
        {
            get => isVisibleReturnFrame;
            set
            {
                isVisibleReturnFrame = value;
                OnPropertyChanged(nameof(IsVisibleReturnFrame));
            }
        }

        public bool IsVisibleOrderFrame
        {
            get => isVisibleOrderFrame;
            set
            {
                isVisibleOrderFrame = value;
                OnPropertyChanged(nameof(IsVisibleOrderFrame));
            }
        }

        public decimal TotalTempVoucherCount
        {
            get => totalTempVoucherCount;
            set => SetProperty(ref totalTempVoucherCount, value);
        }

        public decimal TotalVoucherCount
        {
            get => totalVoucherCount;
            set => SetProperty(ref totalVoucherCount, value);
        }

        public decimal TotalReturnVoucherCount
        {
            get => totalReturnVoucherCount;
            set => SetProperty(ref totalReturnVoucherCount, value);
        }

        public decimal TotalOrderCount
        {
            get => totalOrderCount;
            set => SetProperty(ref totalOrderCount, value);
        }

        public DateTime SelectedsDate
        {
            get => selectedsDate;
            set => SetProperty(ref selectedsDate, value);
        }

        public DateTime SelectedeDate
        {
            get => selectedeDate;
            set => SetProperty(ref selectedeDate, value);
        }

        public SaleCustomerSync SelectedCus
        {
            get => selectedCus;
            set => SetProperty(ref selectedCus, value);
        }

        public string CusName
        {
            get => cusName;
            set => SetProperty(ref cusName, value);
        }

        public SalePerson SelectedSalePerson
        {
            get => selectedSalePerson;
            set => SetProperty(ref selectedSalePerson, value);
        }

        public string SalePersonName
        {
            get => salepersonName;
            set => SetProperty(ref salepersonName, value);
        }

        public Tag SelectedTag
        {
            get => selectedTag;
            set => SetProperty(ref selectedTag, value);
        }

        public string TagName
        {
            get => tagName;
            set => SetProperty(ref tagName, value);
        }

        public string SelectedType
        {
            get => selectedType;
            set => SetProperty(ref selectedType, value);
        }

        public bool ShowPlus
        {
            get => showPlus;
            set
            {
                showPlus = value;
                OnPropertyChanged(nameof(ShowPlus));
            }
        }

        public bool IsDateFilter
        {
            get => isDateFilter;
            set
            {
                isDateFilter = value;
                OnPropertyChanged(nameof(IsDateFilter));
            }
        }

        public decimal Count
        {
            get => count;
            set
            {
                count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        public SaleVoucherListViewModel()
        {
            Title = AppResources.OfflineVoucher;

            DataList = new ObservableRangeCollection<VoucherViewGroupByCurrency>();
            AllData = new ObservableRangeCollection<SaleVoucherSync>();
            DataCustomerList = new ObservableRangeCollection<SaleCustomerSync>();
            DataSalePersonList = new ObservableRangeCollection<SalePerson>();
            DataTagList = new ObservableRangeCollection<Tag>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Stops a second load from starting while one is still running; IsBusy is reset in the
            // finally block.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // GetData must run before FilterData, because FilterData falls back to the first
                // entry of these lists for any null selection.
                await GetData();

                AllData.Clear();
                List<SaleVoucherSync> saleVoucherList = await DataAccess.SaleVoucher.GetWithChildAsync();
                AllData.ReplaceRange(saleVoucherList);

                // Saved selections are applied before filtering, so the first list already
                // reflects them.
                await SetFilterFieldData();
                await FilterData();
            }
            catch (Exception ex)
            {
                // Any failure in the loading steps is shown as an error dialog and is not
                // rethrown.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SetFilterFieldData()
        {
            // When nothing has been saved, the current selections are left as they are.
            Models.FilterField data = await DataAccess.FilterField.GetWithChildAsync();
            if (data != null)
            {
                SelectedSalePerson = data.sale_person;
                SelectedCus = data.customer;
                SelectedTag = data.sale_tag;
                IsDateFilter = data.isdatefilter;
                DateTime sdate = data.sdate;
                DateTime edate = data.edate;
                SelectedsDate = sdate;
                SelectedeDate = edate;
            }
        }

        void InitializeRequiredData()
        {
            // Needs all three selections to be non-null, which FilterData makes sure of before
            // calling this. A customer with ref "C001" and name "Ann" is shown as "C001, Ann"; the
            // Guid.Empty entry is shown as Variables.All.
            CusName = SelectedCus.customerid != Guid.Empty ? SelectedCus.customer_ref_id + ", " + SelectedCus.name : Variables.All;
            SalePersonName = SelectedSalePerson.salepersonid != Guid.Empty ? SelectedSalePerson.name : Variables.All;
            TagName = SelectedTag.tagid != Guid.Empty ? SelectedTag.name : Variables.All;
        }

        async Task GetData()
        {
            DataCustomerList.Clear();
            List<SaleCustomerSync> customerList = await DataManager.GetSaleCustomers(true);
            DataCustomerList.ReplaceRange(customerList);
            // The "All" entry is inserted after ReplaceRange, so it ends up first and
            // DataCustomerList.First() returns it.
            DataCustomerList.Insert(0, new SaleCustomerSync() { customerid = Guid.Empty, customer_ref_id = Variables.All });

            DataSalePersonList.Clear();
            List<SalePerson> personList = await DataManager.GetSalePeople();
            DataSalePersonList.ReplaceRange(personList);
            DataSalePersonList.Insert(0, new SalePerson() { salepersonid = Guid.Empty, saleperson_ref_id = Variables.All });

            DataTagList.Clear();
            List<Tag> tagList = await DataManager.GetTags();
            // Only tags whose tag_type is "sale_voucher" are offered.
            DataTagList.ReplaceRange(tagList.FindAll(tag => tag.tag_type == "sale_voucher"));
            DataTagList.Insert(0, new Tag { tagid = Guid.Empty, name = Variables.All });
        }

        public async Task FilterData()
        {
            // Null selections fall back to the "All" entries. This relies on GetData having filled
            // the lists; on an empty list, First() throws.
            if (SelectedCus == null)
                SelectedCus = DataCustomerList.First();

            if (SelectedSalePerson == null)
                SelectedSalePerson = DataSalePersonList.First();

            if (SelectedTag == null)
                SelectedTag = DataTagList.First();

            SelectedType = SelectedType ?? "t";

            // The filters build a deferred LINQ chain over AllData that is evaluated again by each
            // Count call and by the foreach loop below.
            IEnumerable<SaleVoucherSync> result = AllData;

            if (SelectedCus.customerid != Guid.Empty)
                result = result.Where(q => q.customerid == SelectedCus.customerid);

            if (SelectedSalePerson.salepersonid != Guid.Empty)
                result = result.Where(q => q.salepersonid == SelectedSalePerson.salepersonid);

            // A voucher matches when its tags collection contains the selected tag's id.
            if (SelectedTag.tagid != Guid.Empty)
                result = result.Where(q => q.tags.Contains(SelectedTag.tagid));

            if (IsDateFilter)
            {
                // The end date is set to the last second of its day. For example, an end date of
                // the 5th at 00:00 becomes the 5th at 23:59:59, so vouchers dated later that day
                // still match.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                result = result.Where(date => date.invdate >= SelectedsDate && date.invdate <= SelectedeDate);
            }

            // These counts use exact, case-sensitive matches on invtype.
            TotalTempVoucherCount = result.Count(d => d.invtype == "t");
            TotalVoucherCount = result.Count(d => d.invtype == "s");
            TotalReturnVoucherCount = result.Count(d => d.invtype == "r");
            TotalOrderCount = result.Count(d => d.invtype == "o");

            IsVisibleTempFrame = TotalTempVoucherCount > 0;
            IsVisibleSaleFrame = TotalVoucherCount > 0;
            IsVisibleReturnFrame = TotalReturnVoucherCount > 0;
            IsVisibleOrderFrame = TotalOrderCount > 0;

            // Any SelectedType other than the four codes leaves vouchers of every type in the
            // result.
            if (SelectedType == "s")
            {
                result = result.Where(type => type.invtype.ToLower() == "s");
            }
            else if (SelectedType == "r")
            {
                result = result.Where(type => type.invtype.ToLower() == "r");
            }
            else if (SelectedType == "o")
            {
                result = result.Where(type => type.invtype.ToLower() == "o");
            }
            else if (SelectedType == "t")
            {
                result = result.Where(type => type.invtype.ToLower() == "t");
            }

            List<VoucherView> voucherViews = new List<VoucherView>();

            // Each voucher awaits its own IsExistLocalSaleVoucher call in turn, so building the
            // rows costs one data-access call per voucher.
            foreach (SaleVoucherSync item in result)
            {
                // For returns ("r"), the line amount, discount, payment and balance are negated,
                // so they subtract in the group sums; total is copied unchanged. Locked vouchers
                // get Variables.LockIcon in front of voucher_no.
                VoucherView voucherView = new VoucherView
                {
                    voucherid = item.voucherid,
                    voucher_ref_id = item.voucher_ref_id,
                    voucher_no = item.@lock ? Variables.LockIcon + item.voucher_ref_id : item.voucher_ref_id,
                    invdate = item.invdate,
                    invtype = item.invtype,
                    currid = item.currid,
                    curr_rate = item.curr_rate,
                    customer_name = item.sale_customer != null ? item.sale_customer.customer_ref_id + ", " + item.sale_customer.name : "",
                    saleperson_name = item.sale_person != null ? item.sale_person.saleperson_ref_id + ", " + item.sale_person.name : "",
                    total_lineamount = item.total_lineamount * (item.invtype == "r" ? -1 : 1),
                    discount_amount = item.discount_amount * (item.invtype == "r" ? -1 : 1),
                    total_payment = item.total_payment * (item.invtype == "r" ? -1 : 1),
                    total_balance = item.total_balance * (item.invtype == "r" ? -1 : 1),
                    total = item.total,
                    dirty = item.dirty,
                    is_serverdata = await DataAccess.SaleVoucher.IsExistLocalSaleVoucher(item.voucherid)
                };
                voucherViews.Add(voucherView);
            }

            Count = voucherViews.Count;

            // Rows are grouped by currid and ordered by invdate within each group. Each group gets
            // the sums of total, discount_amount, total_payment and total_balance, plus a sort key
            // from Functions.GetCurrencySorting.
            var group = voucherViews.GroupBy(bal => bal.currid, (key, g) => new
            {
                key,
                values = g.OrderBy(v => v.invdate)

            }).Select(x => new VoucherViewGroupByCurrency(
                  x.key,
                  Functions.GetCurrencySorting(x.key),
                  x.values.Sum(d => d.total),
                  x.values.Sum(d => d.discount_amount),
                  x.values.Sum(d => d.total_payment),
                  x.values.Sum(d => d.total_balance),
                  x.values
            ));

            // The groups are shown in the order of that currency sort key.
            DataList.ReplaceRange(group.OrderBy(d => d.sorting));

            // Runs last, so the displayed names match any "All" defaults chosen above.
            InitializeRequiredData();
        }
    }
}
