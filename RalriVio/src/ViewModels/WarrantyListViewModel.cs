/*
 * Shows warranties filtered by customer, sale person and a date range. ExecuteLoadItemsCommand
 * fills the customer and sale person pick lists, each led by an "all" entry with Guid.Empty, and
 * loads every warranty into AllDataList. It then restores the stored filter selections and runs
 * FilterData to build DataList. FilterData falls back to the first pick list entries, so it needs
 * GetData to have run first.
 */
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace RalriVio.ViewModels {
    public class WarrantyListViewModel : BaseViewModel {
        public ObservableRangeCollection<Warranty> AllDataList { get; set; }
        public ObservableRangeCollection<Warranty> DataList { get; set; }

        public ObservableRangeCollection<SaleCustomerSync> DataCustomerList { get; set; }
        public ObservableRangeCollection<SalePerson> DataSalePersonList { get; set; }
        public Xamarin.Forms.Command LoadItemsCommand { get; set; }

        SaleCustomerSync selectedSaleCustomer;
        public SaleCustomerSync SelectedSaleCustomer {
            get { return selectedSaleCustomer; }
            set { SetProperty(ref selectedSaleCustomer, value); }
        }

        SalePerson selectedSalePerson;
        public SalePerson SelectedSalePerson {
            get { return selectedSalePerson; }
            set { SetProperty(ref selectedSalePerson, value); }
        }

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

        string cusName;
        public string CusName {
            get { return cusName; }
            set { SetProperty(ref cusName, value); }
        }
        string salepersonName;
        public string SalePersonName {
            get { return salepersonName; }
            set { SetProperty(ref salepersonName, value); }
        }

        bool showPlus;
        public bool ShowPlus {
            get => showPlus;
            set {
                showPlus = value;
                OnPropertyChanged(nameof(ShowPlus));
            }
        }

        public WarrantyListViewModel(){
            Title = AppResources.WarrantyList;
            AllDataList = new ObservableRangeCollection<Warranty>();
            DataList = new ObservableRangeCollection<Warranty>();
            DataCustomerList = new ObservableRangeCollection<SaleCustomerSync>();
            DataSalePersonList = new ObservableRangeCollection<SalePerson>();

            LoadItemsCommand = new Xamarin.Forms.Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand() {
            // A load requested while another is running is dropped.
            if (IsBusy)
                return;

            IsBusy = true;

            try {
                await GetData();

                AllDataList.Clear();
                List<Warranty> items = await DataAccess.Warranty.GetWithChildAsync();
                AllDataList.ReplaceRange(items);

                // This runs after GetData so that, when a stored selection is null, FilterData can
                // fall back to the "all" entries.
                await SetFilterFieldData();

                FilterData();
            }
            catch (Exception ex) {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally {
                IsBusy = false;
            }
        }

        async Task GetData() {
            //Customer
            DataCustomerList.Clear();
            List<SaleCustomerSync> saleCustomers = await DataManager.GetSaleCustomers(true);
            DataCustomerList.ReplaceRange(saleCustomers);

            // The Guid.Empty entry at index 0 means no filter; FilterData picks it when nothing is
            // selected.
            DataCustomerList.Insert(0, new SaleCustomerSync {
                customerid = Guid.Empty,
                customer_ref_id = Variables.All
            });


            //Sale Person
            DataSalePersonList.Clear();
            List<SalePerson> salepersonList = await DataManager.GetSalePeople();
            DataSalePersonList.ReplaceRange(salepersonList);

            DataSalePersonList.Insert(0, new SalePerson {
                salepersonid = Guid.Empty,
                saleperson_ref_id = Variables.All
            });
        }

        public void FilterData() {
            // First() throws on an empty list, which only happens if GetData has not run yet.
            if (SelectedSaleCustomer == null) {
                SelectedSaleCustomer = DataCustomerList.First();
            }

            if (SelectedSalePerson == null) {
                SelectedSalePerson = DataSalePersonList.First();
            }
           
            // A Guid.Empty selection keeps every row; otherwise a row must have a non-null id
            // equal to the selected one. The sale person line applies the same rule.
            var data = SelectedSaleCustomer.customerid == Guid.Empty ? AllDataList : AllDataList.Where(cus => cus.customerid != null && cus.customerid == SelectedSaleCustomer.customerid);
            data = selectedSalePerson.salepersonid == Guid.Empty ? data : data.Where(sp => sp.salepersonid != null && sp.salepersonid == selectedSalePerson.salepersonid);

            // Moving the end to 23:59:59 lets a warranty dated 15:30 on the end day pass the
            // inclusive range check below.
            SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);

            data = data.Where(date => date.wdate >= SelectedsDate && date.wdate <= SelectedeDate);
             
            // Sorted oldest first by wdate.
            data = data.OrderBy(l => l.wdate);

            // Enumerating the query here sets warranty_no on the filtered rows only, adding the
            // lock icon for locked ones.
            data.ForEach(l => {
                l.warranty_no = (l.@lock) ? Variables.LockIcon + l.warranty_ref_id : l.warranty_ref_id;
            });

            DataList.ReplaceRange(data);

            // The labels show the selected name, or the "all" text for the placeholder.
            CusName = SelectedSaleCustomer.customerid != Guid.Empty ? SelectedSaleCustomer.name : Variables.All;
            SalePersonName = SelectedSalePerson.salepersonid != Guid.Empty ? SelectedSalePerson.name : Variables.All;
        }

        /// <summary>
        /// Restores the sale person, customer and dates when a filter record exists; null
        /// selections fall back to the "all" entries in FilterData.
        /// </summary>
        async Task SetFilterFieldData() {
            var data = await DataAccess.FilterField.GetWithChildAsync();
            if (data != null) {
                SelectedSalePerson = data.sale_person;
                SelectedSaleCustomer = data.customer;
                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }
    }
}
