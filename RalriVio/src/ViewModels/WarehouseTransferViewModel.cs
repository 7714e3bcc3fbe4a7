/*
 * Loads the stock transfers for the current user's default warehouse over a date range and
 * prepares them for a list. The Type setter picks the page title, and ExecuteLoadItemsCommand uses
 * the same Type to choose a transfer type code and to fetch records through the API. It keeps only
 * the rows where the default warehouse is the receiving or sending side, attaches warehouse or
 * customer objects and sets the display fields, then fills AllDataList. FilterData copies
 * AllDataList into DataList, narrowed by SelectedCustomer for "sdo" and "sdr" and sorted newest
 * first. SetFilterFieldData copies the stored customer and dates into the selections the load
 * reads.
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

namespace RalriVio.ViewModels {
    public class WarehouseTransferViewModel : BaseViewModel {
        public ObservableRangeCollection<WarehouseTransfer> AllDataList { get; set; }
        public ObservableRangeCollection<WarehouseTransfer> DataList { get; set; }

        public Command LoadItemsCommand { get; set; }


        /// <summary>
        /// Only "in", "out", "sdo" and "sdr" set a title; any other value leaves Title unchanged
        /// but is still stored and raises a change. The same four values decide the transfer type
        /// code, which warehouse side is filtered, and which side holds a customer id.
        /// </summary>
        string type;
        public string Type {
            get { return type; }
            set {
                type = value;
                if (type == "in") {
                    Title = AppResources.WarehouseInList;
                }
                else if (type == "out") {
                    Title = AppResources.WarehouseOutList;
                }
                else if (type == "sdo") {
                    Title = AppResources.SaleDeliveryOrder;
                }
                else if (type == "sdr") {
                    Title = AppResources.SaleDeliveryReturn;
                }
                OnPropertyChanged(nameof(Type));
            }
        }

        string warehouseName;
        public string WarehouseName {
            get => warehouseName;
            set {
                warehouseName = value;
                OnPropertyChanged(nameof(WarehouseName));
            }
        }

        string cusName;
        public string CustomerName {
            get { return cusName; }
            set { SetProperty(ref cusName, value); }
        }

        /// <summary>
        /// Both dates start at midnight today; the load moves the end date to 23:59:59 of its own
        /// day before querying.
        /// </summary>
        DateTime selectedsDate = DateTime.Today;
        public DateTime SelectedsDate {
            get { return selectedsDate; }
            set { SetProperty(ref selectedsDate, value); }
        }

        DateTime selectedeDate = DateTime.Today;
        public DateTime SelectedeDate {
            get { return selectedeDate; }
            set { SetProperty(ref selectedeDate, value); }
        }

        SaleCustomerSync selectedCus;
        public SaleCustomerSync SelectedCustomer {
            get { return selectedCus; }
            set { SetProperty(ref selectedCus, value); }
        }

        bool showPlus;
        public bool ShowPlus {
            get => showPlus;
            set {
                showPlus = value;
                OnPropertyChanged(nameof(ShowPlus));
            }
        }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel {
            get => isVisibleTabletLabel;
            set {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel {
            get => isVisibleMobileLabel;
            set {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        bool isVisibleFromLabel;
        public bool IsVisibleFromLabel {
            get => isVisibleFromLabel;
            set {
                isVisibleFromLabel = value;
                OnPropertyChanged(nameof(IsVisibleFromLabel));
            }
        }

        bool isVisibleToLabel;
        public bool IsVisibleToLabel {
            get => isVisibleToLabel;
            set {
                isVisibleToLabel = value;
                OnPropertyChanged(nameof(IsVisibleToLabel));
            }
        }

        bool isVisibleCustomerLabel;
        public bool IsVisibleCustomerLabel {
            get => isVisibleCustomerLabel;
            set {
                isVisibleCustomerLabel = value;
                OnPropertyChanged(nameof(IsVisibleCustomerLabel));
            }
        }


        public WarehouseTransferViewModel() {
            AllDataList = new ObservableRangeCollection<WarehouseTransfer>();
            DataList = new ObservableRangeCollection<WarehouseTransfer>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand() {
            // A load requested while another is running is dropped, not queued.
            if (IsBusy)
                return;

            IsBusy = true;

            try {
                // AllDataList is emptied before the fetch, so if the fetch fails or returns
                // nothing the full list stays empty.
                AllDataList.Clear();

                #region set date

                /* for example: 
                 * 2021/7/16 (start) ... 2021/7/16 (end) should be 
                 * 2021/7/16 00:00:00 (start) ... 2021/7/16 23:59:59 (end) to get that 16 day's data.
                */

                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                #endregion

                // With no customer chosen, a placeholder with Guid.Empty stands for all customers;
                // FilterData and GetCustomerName read Guid.Empty as no customer filter.
                SelectedCustomer ??= new SaleCustomerSync { customerid = Guid.Empty, customer_ref_id = Variables.All };

                // For a Type outside the four known values the code stays empty and is sent to the
                // API as is.
                string default_sttype = "";
                if (Type == "in" || Type == "out") {
                    default_sttype = "A"; //Type == "A": Branch transfer
                }
                else if (Type == "sdo") {
                    default_sttype = "B"; //Type == "B": Sale Delivery Order
                }
                else if (Type == "sdr") {
                    default_sttype = "D"; //Type == "D": Sales Delivery Return Order
                }

                // A null default_warehouseid makes the cast throw, which lands in the catch below
                // and shows the message in an error dialog.
                var response = await APIAccess.warehouse_transfer.GetByWarehouseDate((Guid)Variables.CurrentUser.default_warehouseid, default_sttype, SelectedsDate, SelectedeDate);
                // When the response is null nothing below runs: AllDataList stays cleared, while
                // DataList, WarehouseName and CustomerName keep their previous values.
                List<WarehouseTransfer> warehouseTransfers = response?.ToDerived<Model.warehouse_transfer, WarehouseTransfer>();

                if (warehouseTransfers != null) {
                    Warehouse selected_warehouse = null;
                    // selected_warehouse only supplies the name in the label; when it is null the
                    // label ends after the colon.
                    if (Variables.CurrentUser.default_warehouseid.HasValue) {
                        selected_warehouse = await ObjectDataManager.GetWarehouse(Variables.CurrentUser.default_warehouseid.Value);
                    }

                    //filter by default warehouse
                    if (Type == "in" || Type == "sdr") {
                        warehouseTransfers = warehouseTransfers.FindAll(d => d.to_warehouseid == Variables.CurrentUser?.default_warehouseid);
                        WarehouseName = AppResources.WarehouseIn + " : " + selected_warehouse?.name;
                    }
                    else if (Type == "out" || Type == "sdo") {
                        warehouseTransfers = warehouseTransfers.FindAll(d => d.from_warehouseid == Variables.CurrentUser?.default_warehouseid);
                        WarehouseName = AppResources.WarehouseOut + " : " + selected_warehouse?.name;
                    }

                    #region check customer data

                    if (warehouseTransfers.Any()) {
                        Dictionary<Guid, Warehouse> warehouse_dict = await DataManager.GetWarehouseDictionary();
                        List<Guid> customerids = new List<Guid>();
                        Dictionary<Guid, SaleCustomerSync> customers_in_localdb_dict = new Dictionary<Guid, SaleCustomerSync>();

                        // For sale types one warehouse id field holds a customer id:
                        // to_warehouseid for "sdo" and from_warehouseid for "sdr". Only rows with
                        // the matching type code ("B" or "D") give ids.
                        if (Type == "sdo" || Type == "sdr") {
                            if (Type == "sdo") {
                                customerids = warehouseTransfers.Where(d => { if (d.sttype == "B") { return true; } return false; }).Select(v => v.to_warehouseid).ToList();
                            }
                            else if (Type == "sdr") {
                                customerids = warehouseTransfers.Where(d => { if (d.sttype == "D") { return true; } return false; }).Select(v => v.from_warehouseid).ToList();
                            }

                            // This must finish before the local customer dictionary is read, so
                            // customers it loads are found in the loop below.
                            await SaleManager.CheckAndLoadCustomerData(customerids);

                            // Sale Customers from local db -> To use for each loop in
                            customers_in_localdb_dict = await DataManager.GetSaleCustomerDictionary();
                        }

                        // Each row gets objects for both sides: the customer side gets
                        // sale_customer and the other side a Warehouse. For "in" and "out" both
                        // sides are warehouses. An id missing from the dictionary leaves that
                        // field unset.
                        foreach (var wt in warehouseTransfers) {
                            if (Type == "sdr") {
                                wt.sale_customer = SetCustomerData(customers_in_localdb_dict, wt.from_warehouseid);
                            }
                            else if (Type == "in" || Type == "out" || Type == "sdo") {
                                if (warehouse_dict.ContainsKey(wt.from_warehouseid)) {
                                    wt.from_warehouse = warehouse_dict[wt.from_warehouseid];
                                }
                            }

                            if (Type == "sdo") {
                                wt.sale_customer = SetCustomerData(customers_in_localdb_dict, wt.to_warehouseid);
                            }
                            else if (Type == "in" || Type == "out" || Type == "sdr") {
                                if (warehouse_dict.ContainsKey(wt.to_warehouseid)) {
                                    wt.to_warehouse = warehouse_dict[wt.to_warehouseid];
                                }
                            }

                            // Locked rows show the lock icon in front of the reference number.
                            wt.warehousetransfer_no = wt.@lock ? Variables.LockIcon + wt.stocktransfer_ref_id : wt.stocktransfer_ref_id;

                            if (Type == "in" || Type == "out") {
                                // For branch transfers a received date is shown with a "Received"
                                // suffix and the row is black; a row with no received date shows
                                // empty text in red.
                                wt.rdate = wt.receiveddate.HasValue ? string.Format(Variables.DateTimeFormat + " (" + AppResources.Received + ")", wt.receiveddate) : "";
                                wt.color = wt.receiveddate.HasValue ? Color.Black : Color.Red;
                            }
                            else if (Type == "sdo" || Type == "sdr") {
                                wt.rdate = "";
                                // For sale types scheck_r equal to 1 makes the row black; any
                                // other value makes it red.
                                wt.color = wt.scheck_r == 1 ? Color.Black : Color.Red;
                            }
                        }

                        AllDataList.AddRange(warehouseTransfers);
                    }

                    #endregion

                    // These run even when no row survived the filters, so DataList is rebuilt and
                    // emptied in that case.
                    FilterData();
                    CustomerName = GetCustomerName();
                }
            }
            catch (Exception ex) {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds DataList from AllDataList. For example, with Type "sdo" and a customer id X,
        /// only rows whose to_warehouseid is X are kept. A null or Guid.Empty customer keeps every
        /// row, and "in" and "out" never filter by customer. The result is ordered by
        /// stocktransferdate, newest first.
        /// </summary>
        void FilterData() {
            DataList.Clear();
            var data = AllDataList as IEnumerable<WarehouseTransfer>;

            if (SelectedCustomer != null && SelectedCustomer.customerid != Guid.Empty) {
                if (Type == "sdo") {
                    data = data.Where(d => d.to_warehouseid == SelectedCustomer.customerid);
                }
                else if (Type == "sdr") {
                    data = data.Where(d => d.from_warehouseid == SelectedCustomer.customerid);
                }
            }

            DataList.AddRange(data.OrderByDescending(wt => wt.stocktransferdate));
        }

        /// <summary>
        /// Returns "" for branch transfers or when no customer is set, the "all" text for the
        /// Guid.Empty placeholder, and otherwise the customer's reference id and name.
        /// </summary>
        public string GetCustomerName() {
            if (Type == "in" || Type == "out" || SelectedCustomer == null) {
                return "";
            }
            else {
                if (SelectedCustomer.customerid == Guid.Empty) {
                    return AppResources.Customer + " : " + Variables.All;
                }
                else {
                    return AppResources.Customer + " : " + SelectedCustomer.customer_ref_id + ", " + SelectedCustomer.name;
                }
            }
        }

        /// <summary>
        /// Looks in the local customer dictionary first, then in
        /// DataManager.Other_Sale_Customer_Dict. It returns null when the id is in neither.
        /// </summary>
        public SaleCustomer SetCustomerData(Dictionary<Guid, SaleCustomerSync> customers_in_localdb_dict, Guid customerid) {
            SaleCustomer customer = null;
            if (customers_in_localdb_dict.ContainsKey(customerid)) {
                customer = customers_in_localdb_dict[customerid];
            }
            else if (DataManager.Other_Sale_Customer_Dict.ContainsKey(customerid)) {
                customer = DataManager.Other_Sale_Customer_Dict[customerid];
            }

            return customer;
        }

        /// <summary>
        /// Does nothing when no filter record is stored. A stored null customer is replaced by the
        /// all-customers placeholder on the next load.
        /// </summary>
        public async Task SetFilterFieldData() {
            var data = await DataAccess.FilterField.GetWithChildAsync();
            if (data != null) {
                SelectedCustomer = data.customer;
                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }
    }
}
