/*
 * Shows expense entries grouped by currency, with the subset chosen by Type. For "ex" and "oi",
 * every local expense with its children is loaded. For "pd", the expenses that reference VoucherId
 * are gathered from the server (when reachable) and from local storage, and their subgroups are
 * attached from a lookup. FilterData then narrows AllDataList by journal type, builds each display
 * number, sets Count, and groups by currency with per-group payment subtotals. Type and VoucherId
 * must be set before LoadItemsCommand runs.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class ExpenseViewModel : BaseViewModel
    {
        #region Properties
        public ObservableRangeCollection<Expense> AllDataList { get; set; }
        public ObservableRangeCollection<ExpenseViewGroupByCurrency> DataList { get; set; }
        /// <summary>
        /// Expense subgroups keyed by subgroup id. The dictionary is replaced on every load.
        /// </summary>
        public Dictionary<Guid, ExpenseSubGroup> Expense_Sub_Dict { get; set; }
        public Command LoadItemsCommand { get; set; }

        decimal count;
        public decimal Count
        {
            set
            {
                count = value;
                OnPropertyChanged("Count");
            }
            get
            {
                return count;
            }
        }

        bool isShowPlus;
        public bool IsShowPlus
        {
            set
            {
                isShowPlus = value;
                OnPropertyChanged("IsShowPlus");
            }
            get
            {
                return isShowPlus;
            }
        }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
            get
            {
                return isVisibleTabletLabel;
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
            get
            {
                return isVisibleMobileLabel;
            }
        }

        bool isVisibleFooter;
        public bool IsVisibleFooter
        {
            set
            {
                isVisibleFooter = value;
                OnPropertyChanged("IsVisibleFooter");
            }
            get
            {
                return isVisibleFooter;
            }
        }

        string type;
        public string Type
        {
            set
            {
                type = value;
                OnPropertyChanged("Type");
            }
            get
            {
                return type;
            }
        }

        string voucherid;
        public string VoucherId
        {
            set
            {
                voucherid = value;
                OnPropertyChanged("VoucherId");
            }
            get
            {
                return voucherid;
            }
        }

        string idDateString;
        public string IdDateString
        {
            set
            {
                idDateString = value;
                OnPropertyChanged("IdDateString");
            }
            get
            {
                return idDateString;
            }
        }

        string paymentString;
        public string PaymentString
        {
            set
            {
                paymentString = value;
                OnPropertyChanged("PaymentString");
            }
            get
            {
                return paymentString;
            }
        }
        #endregion

        public ExpenseViewModel()
        {
            AllDataList = new ObservableRangeCollection<Expense>();
            DataList = new ObservableRangeCollection<ExpenseViewGroupByCurrency>();
            Expense_Sub_Dict = new Dictionary<Guid, ExpenseSubGroup>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                AllDataList.Clear();

                // Loaded first because the "pd" branch uses it to attach subgroups to each item.
                Expense_Sub_Dict = await DataManager.GetExpenseSubGroupDictionary();
 
                // For any Type other than "ex", "oi" or "pd", nothing is loaded and FilterData is
                // not called, so DataList keeps its previous contents.
                if (Type == "ex" || Type == "oi")
                {
                    List<Expense> list = await DataAccess.Expense.GetWithChildAsync();
                    if (list != null)
                    {
                        AllDataList.ReplaceRange(list);
                        FilterData();
                    }
                }
                else if (Type == "pd")
                {
                    // When VoucherId is blank, FilterData still runs on the emptied AllDataList,
                    // which clears DataList and sets Count to 0.
                    if (!string.IsNullOrWhiteSpace(VoucherId))
                    {
                        if (await Functions.IsConnectedWithServer())
                        {
                            // Guid.Parse throws on a malformed VoucherId, and the catch block
                            // below shows that message.
                            var cloudData = await APIAccess.expense.GetByRefId(Guid.Parse(VoucherId));
                            var serverData = cloudData != null ? cloudData.ToDerived<Model.expense, Expense>() : null;
                            if (serverData != null)
                                AllDataList.AddRange(serverData);
                        }

                        // Local entries are appended after any server entries, whether or not the
                        // server was reached. The two sources are not merged.
                        var localData = await DataAccess.Expense.GetLocalDataByReferenceAsync(Guid.Parse(VoucherId));
                        if (localData != null)
                            AllDataList.AddRange(localData);

                        foreach (var item in AllDataList)
                        {
                            // Items whose subgroup id is missing from the dictionary keep their
                            // existing expense_subgroup value.
                            if (Expense_Sub_Dict.ContainsKey(item.expensesubid))
                                item.expense_subgroup = Expense_Sub_Dict[item.expensesubid];
                        }
                    }
                    FilterData();
                }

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

            // AllDataList itself is left untouched. Only this filtered view is grouped, so
            // FilterData can be rerun on the same loaded data.
            IEnumerable<Expense> data = AllDataList;

            // Maps Type to journal types: "ex" takes EX-CP, DR-CW and PD-CP; "oi" takes OI-CR;
            // "pd" takes PD-CP. Any other Type applies no filter.
            if (Type == "ex")
            {
                data = data.Where(d => d.journaltype == "EX-CP" ||
                                       d.journaltype == "DR-CW" ||
                                       d.journaltype == "PD-CP");
            }
            else if (Type == "oi")
            {
                data = data.Where(d => d.journaltype == "OI-CR");
            }
            else if (Type == "pd")
            {
                data = data.Where(d => d.journaltype == "PD-CP");
            }

            foreach (Expense item in data)
            {
                // expense_no is rebuilt from expense_ref_id each time, so rerunning the filter
                // does not stack lock icons on locked entries.
                if (item.@lock)
                {
                    item.expense_no = Variables.LockIcon + item.expense_ref_id;
                }
                else
                {
                    item.expense_no = item.expense_ref_id;
                }
            }

            // Count is the number of filtered entries across all currencies, not the number of
            // groups.
            Count = data.Count();
            var grouped = data
                .GroupBy(bal => bal.currid, (key, g) => new { key = key, values = g.OrderBy(v => v.expensedate) })
                .Select(x =>
                {
                    // Each currency gets its own payment subtotal. For example, payments of 10 and
                    // 5.5 in one currency give 15.5 for that group.
                    var subtotal = x.values.Sum(d => d.payment);
                    var sorting = Functions.GetCurrencySorting(x.key);
                    return new ExpenseViewGroupByCurrency(x.key, sorting, subtotal, x.values);
                });

            // Groups are shown in the order given by each currency's sorting value, not in
            // grouping order.
            DataList.ReplaceRange(grouped.OrderBy(d => d.sorting));
            // The footer shows only when at least one currency group exists.
            IsVisibleFooter = DataList.Count > 0;
        }
    }
}
