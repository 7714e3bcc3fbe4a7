/*
 * Loads the receivable balances for the current user's branch as of the end of the selected day,
 * keeps only the sale-customer rows, attaches each row's customer record from local data and then
 * groups the rows by currency. LoadItemsCommand runs ExecuteLoadItemsCommand, and the IsBusy check
 * stops a second load from starting while one is running. AllDataList holds the flat rows and
 * DataList holds the currency groups built from them, so both are cleared and refilled together on
 * each load.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using Xamarin.Forms;
namespace RalriVio.ViewModels
{
    public class AccountReceivableViewModel : BaseViewModel
    {
        public ObservableRangeCollection<ReceivableCustomers> AllDataList { get; set; }
        public ObservableRangeCollection<ReceivableCustomersGroupByCurrency> DataList { get; set; }

        public Command LoadItemsCommand { get; set; }

        DateTime selectedDate = DateTime.Today;
        public DateTime SelectedDate
        {
            get => selectedDate;
            set => SetProperty(ref selectedDate, value);
        }

        public AccountReceivableViewModel()
        {
            AllDataList = new ObservableRangeCollection<ReceivableCustomers>();
            DataList = new ObservableRangeCollection<ReceivableCustomersGroupByCurrency>();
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
                DataList.Clear();

                // Moves the chosen day to 23:59:59 so the report covers that whole day; assigning
                // it also raises PropertyChanged for SelectedDate.
                SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, 23, 59, 59);
                // With no default route, or a route whose id is Guid.Empty, the branch-wide report
                // is used, otherwise the route-filtered overload; a null response leaves data null
                // and the block below is skipped.
                var data = Globals.Variables.DefaultRoute == null || Globals.Variables.DefaultRoute.routeid == Guid.Empty ? (await APIAccess.report.Get_Receivable_Customers(Globals.Variables.CurrentUser.branchid, SelectedDate))?.ToDerived<Model.report.receivable_customers, ReceivableCustomers>()
                            : (await APIAccess.report.Get_Receivable_Customers(Globals.Variables.CurrentUser.branchid, Globals.Variables.DefaultRoute.routeid, SelectedDate))?.ToDerived<Model.report.receivable_customers, ReceivableCustomers>();
                if (data != null)
                {
                    AllDataList.ReplaceRange(data.Where(d => d.person_type == "sale_customer"));
                    // Gets the non-null customer id of every returned row, including rows dropped
                    // by the filter above, and is awaited before the customer list is read.
                    await Globals.SaleManager.CheckAndLoadCustomerData(data.Where(v => v.customerid != null).Select(v => v.customerid).ToList());

                    var cus = await Globals.DataManager.GetSaleCustomers(false);
                    
                    foreach (var data1 in AllDataList)
                    {
                        if (data1.customerid != null)
                        {
                            // isvalidcustomer is true only when the customer is found in the
                            // sale-customer list; a match found only in Other_Sale_Customers still
                            // sets the display name but leaves the flag false.
                            data1.customer = cus.Find(sc => sc.customerid == data1.customerid);
                            data1.isvalidcustomer = data1.customer != null;

                            if (data1.customer == null)
                                data1.customer = Globals.DataManager.Other_Sale_Customers.Find(sc => sc.customerid == data1.customerid);
                            if (data1.customer != null)
                                data1.customeridname = data1.customer.customer_ref_id + "," + data1.customer.name;
                        }
                    }

                    // Example: two rows in one currency with overdue 10 and 5 and balances 100 and
                    // 40 give a group with overdue 15 and total 140, holding the 100 row before
                    // the 40 row.
                    var DataListNew = AllDataList.GroupBy(bal => bal.currid).Select(g => new { key = g.Key, values = g.OrderByDescending(v => v.total_balance) }).Select(x =>
                    {
                        var overdue_amt = x.values.Sum(d => d.overdue_amount);
                        var total_bal_amt = x.values.Sum(d => d.total_balance);
                        return new ReceivableCustomersGroupByCurrency(x.key, Globals.Functions.GetCurrencySorting(x.key), overdue_amt, total_bal_amt, x.values);
                    });

                    // Groups are shown in the order given by each currency's sorting value, not by
                    // currency id.
                    DataList.ReplaceRange(DataListNew.OrderBy(d => d.sorting));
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

    }
}
