/*
 * Loads unconfirmed sale orders for the current user's branch from the server and shows them
 * grouped by currency, filtered by a selected warehouse. ExecuteLoadItemsCommand runs the steps in
 * order: GetData fills the customer and sale-person lookups and the warehouse lists, the server
 * orders replace AllDataList, the local vouchers are read, the saved filter's warehouse is
 * applied, and FilterData builds the views. FilterData only reads state that these earlier steps
 * set (the dictionaries, WarehouseIdList and DataWarehouseList), so it must run after them. IsBusy
 * keeps two loads from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using APIAccess;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;
using SalePerson = RalriVio.Models.SalePerson;
using Warehouse = RalriVio.Models.Warehouse;

namespace RalriVio.ViewModels
{
    public class SaleOrderViewModel : BaseViewModel
    {
        /// <summary>
        /// Maps a customer id to its customer and is replaced on each GetData; FilterData falls
        /// back to DataManager.Other_Sale_Customers for ids that are not in it.
        /// </summary>
        Dictionary<Guid, SaleCustomerSync> CustomerDict = new Dictionary<Guid, SaleCustomerSync>();
        Dictionary<Guid, SalePerson> SalePersonDict = new Dictionary<Guid, SalePerson>();
        /// <summary>
        /// Holds the locally stored vouchers keyed by voucherid; FilterData only checks whether a
        /// key is present, to set is_serverdata.
        /// </summary>
        Dictionary<Guid, SaleVoucherSync> LocalVouchersDict = new Dictionary<Guid, SaleVoucherSync>();
        public ObservableRangeCollection<SaleVoucherSync> AllDataList { get; set; }
        public ObservableRangeCollection<VoucherViewGroupByCurrency> DataList { get; set; }
        public ObservableRangeCollection<Warehouse> AllDataWarehouseList { get; set; }
        public ObservableRangeCollection<Warehouse> DataWarehouseList { get; set; }
        /// <summary>
        /// Holds the ids of the warehouses this user may see; the "All" filter keeps only vouchers
        /// whose warehouseid is in this list.
        /// </summary>
        ObservableRangeCollection<Guid> WarehouseIdList { get; set; }
        public Command LoadItemsCommand { get; set; }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        Warehouse selectedWarehouse;
        public Warehouse SelectedWarehouse
        {
            get { return selectedWarehouse; }
            set { SetProperty(ref selectedWarehouse, value); }
        }

        string warehouseName;
        public string WarehouseName
        {
            get { return warehouseName; }
            set { SetProperty(ref warehouseName, value); }
        }

        decimal count;
        public decimal Count
        {
            get => count;
            set
            {
                count = value;
                OnPropertyChanged(nameof(Count));
            }
        }

        public SaleOrderViewModel()
        {
            Title = AppResources.SaleOrderConfirmation;
            AllDataList = new ObservableRangeCollection<SaleVoucherSync>();
            DataList = new ObservableRangeCollection<VoucherViewGroupByCurrency>();
            AllDataWarehouseList = new ObservableRangeCollection<Warehouse>();
            DataWarehouseList = new ObservableRangeCollection<Warehouse>();
            WarehouseIdList = new ObservableRangeCollection<Guid>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Returns at once while a load is running, so repeated taps are ignored; any exception
        /// becomes an error dialog, and finally always clears IsBusy.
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

                var response = await sale_voucher.GetOrderByBranchScheck(Variables.CurrentUser.branchid, 0);
                var responseNew = response?.ToDerived<SaleVoucherSync>();
                // Keeps orders whose invtype is "o" in either case and whose scheck is 0; the same
                // scheck value is also sent in the request.
                AllDataList.ReplaceRange(responseNew.Where(v => v.invtype.ToLower() == "o" && v.scheck == 0));
                // Passes the customer ids of the loaded orders, skipping orders without a
                // customer, before FilterData resolves customer names.
                await SaleManager.CheckAndLoadCustomerData(AllDataList.Where(v => v.customerid.HasValue).Select(v => v.customerid.Value).ToList());

                await GetLocalVouchers();
                // May replace SelectedWarehouse with the saved filter's warehouse, so it must run
                // before FilterData reads the selection.
                await SetFilterFieldData();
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

        /// <summary>
        /// Builds DataWarehouseList as the permitted warehouses sorted by name, with an "All" entry
        /// whose id is Guid.Empty at index 0; FilterData uses that entry as the default selection.
        /// </summary>
        public async Task GetData()
        {
            CustomerDict = await DataManager.GetSaleCustomerDictionary();
            AllDataWarehouseList.Clear();
            List<Warehouse> warehouses = await DataManager.GetWarehousesByBranchAndPermission();
            AllDataWarehouseList.AddRange(warehouses, NotifyCollectionChangedAction.Add);
            DataWarehouseList.Clear();
            DataWarehouseList.AddRange(AllDataWarehouseList.OrderBy(d => d.name), NotifyCollectionChangedAction.Add);
            DataWarehouseList.Insert(0, new Models.Warehouse() { warehouseid = Guid.Empty, name = Variables.All });
            WarehouseIdList.Clear();
            WarehouseIdList.AddRange(AllDataWarehouseList.Select(d => d.warehouseid), NotifyCollectionChangedAction.Add);
            List<SalePerson> sale_people = await DataManager.GetSalePeople();
            // A duplicate salepersonid makes ToDictionary throw, which the load command catches
            // and shows as an error.
            SalePersonDict = sale_people.ToDictionary(i => i.salepersonid, i => i);
        }
        async Task GetLocalVouchers()
        {
            var vouchers = await DataAccess.SaleVoucher.GetAsync();
            // A duplicate voucherid in local storage makes ToDictionary throw in the same way.
            LocalVouchersDict = vouchers.ToDictionary(i => i.voucherid, i => i);
        }
        /// <summary>
        /// Projects the orders for the selected warehouse into VoucherView rows, resolves customer
        /// and sale-person names, sets Count and replaces DataList with one group per currency.
        /// </summary>
        public void FilterData()
        {
            if (SelectedWarehouse == null)
            {
                SelectedWarehouse = DataWarehouseList.First();
            }
            WarehouseName = SelectedWarehouse.warehouseid != Guid.Empty ? SelectedWarehouse.name : Variables.All;
            // A real warehouse id keeps only its orders, while Guid.Empty ("All") keeps orders
            // from any permitted warehouse; both are sorted by invdate.
            var vouchers = SelectedWarehouse.warehouseid != Guid.Empty ? AllDataList.Where(sp => sp.warehouseid == SelectedWarehouse.warehouseid).OrderBy(l => l.invdate) : AllDataList.Where(d => WarehouseIdList.Contains(d.warehouseid)).OrderBy(l => l.invdate);
            List<VoucherView> vou = new List<VoucherView>();
            foreach (var data in vouchers)
            {
                if (data.customerid != null)
                {
                    SaleCustomerSync customerSync;
                    // TryGetValue sets customerSync to null for an unknown id, which triggers the
                    // fallback lookup below.
                    CustomerDict.TryGetValue(data.customerid.Value, out customerSync);
                    data.sale_customer = customerSync;
                    if (data.sale_customer == null)
                    {
                        data.sale_customer = DataManager.Other_Sale_Customers.Find(sc => sc.customerid == data.customerid);
                    }
                }
                if (data.salepersonid != null)
                {
                    SalePerson sp;
                    SalePersonDict.TryGetValue(data.salepersonid.Value, out sp);
                    data.sale_person = sp;
                }
                SaleVoucherSync local_voucher;
                LocalVouchersDict.TryGetValue(data.voucherid, out local_voucher);
                // Names are shown as "ref id, name", for example "C01, Smith", and are empty when
                // the customer or sale person could not be resolved.
                var view = new VoucherView
                {
                    voucherid = data.voucherid,
                    voucher_ref_id = data.voucher_ref_id,
                    invdate = data.invdate,
                    invtype = data.invtype,
                    currid = data.currid,
                    curr_rate = data.curr_rate,
                    customer_name = data.sale_customer != null ? data.sale_customer.customer_ref_id + ", " + data.sale_customer.name : "",
                    saleperson_name = data.sale_person != null ? data.sale_person.saleperson_ref_id + ", " + data.sale_person.name : "",
                    total_lineamount = data.total_lineamount,
                    discount_amount = data.discount_amount,
                    total_payment = data.total_payment,
                    total_balance = data.total_balance,
                    total = data.total,
                };
                view.dirty = data.dirty;
                // True only when a voucher with the same id exists in local storage.
                view.is_serverdata = local_voucher != null;
                vou.Add(view);
            }
            // Counts the orders in every currency for the selected warehouse, not per group.
            Count = vou.Count;
            // Groups rows by currid and orders each group by invdate; for example, two USD orders
            // with totals 100 and 50 give one USD group whose total is 150, along with summed
            // discount, payment and balance, and a sort key from Functions.GetCurrencySorting.
            var groupd = vou.GroupBy(bal => bal.currid)
                .Select(g => new { key = g.Key, values = g.OrderBy(v => v.invdate) })
                .Select(x => new VoucherViewGroupByCurrency(
                    x.key,
                    Functions.GetCurrencySorting(x.key),
                    x.values.Sum(d => d.total),
                    x.values.Sum(d => d.discount_amount),
                    x.values.Sum(d => d.total_payment),
                    x.values.Sum(d => d.total_balance),
                    x.values));
            DataList.ReplaceRange(groupd);
        }
        /// <summary>
        /// Leaves the current selection unchanged when no saved filter exists.
        /// </summary>
        async Task SetFilterFieldData()
        {
            var data = await DataAccess.FilterField.GetWithChildAsync();
            if (data != null)
            {
                SelectedWarehouse = data.warehouse;
            }
        }
    }
}
