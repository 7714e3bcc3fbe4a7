/*
 * Shows the details of one purchase supplier reached through Shell navigation. The router sets
 * SupplierId from the query string. On first appearance the page loads that supplier into the
 * bindable Supplier property, from the server API when it is reachable and otherwise from the
 * local object store. Tapping the dashboard writes the supplier into the stored filter fields
 * before navigating to the supplier dashboard route.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("SupplierId", nameof(SupplierId))]
    public partial class PurchaseSupplierDetailPage : ContentPage
    {
        private string supplierid;
        public string SupplierId
        {
            get { return supplierid; }
            set
            {
                // Query values arrive URL-encoded, so they are unescaped here; null becomes empty,
                // which OnAppearing treats as nothing to load.
                supplierid = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged();
            }
        }

        private Models.PurchaseSupplier supplier;
        public Models.PurchaseSupplier Supplier
        {
            get { return supplier; }
            set
            {
                supplier = value;
                OnPropertyChanged();
            }
        }

        public PurchaseSupplierDetailPage()
        {
            InitializeComponent();
            // The page is its own binding context, so XAML bindings resolve directly against
            // Supplier and SupplierId.
            this.BindingContext = this;
        }

        // Is Initialized?
        private bool isInitialized = false;
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Loading runs once per page instance, so coming back to the page does not reload it;
            // the flag is set even when no id was given.
            if (isInitialized)
                return;

            if (!string.IsNullOrWhiteSpace(SupplierId))
                await GetSupplier();

            isInitialized = true;
        }

        private async Task GetSupplier()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                if (await Functions.IsConnectedWithServer())
                {
                    // Guid.Parse throws on a malformed id, and the catch below shows that as an
                    // error dialog.
                    var supplier = await APIAccess.purchase_supplier.GetAsync(Guid.Parse(this.SupplierId));
                    Supplier = supplier?.ToDerived<Model.purchase_supplier, Models.PurchaseSupplier>();
                }
                else
                    Supplier = await ObjectDataManager.GetPurchaseSupplier(Guid.Parse(this.SupplierId));

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (Supplier == null)
                        return;
                    // A locked supplier gets the lock icon before its name; otherwise the title
                    // starts with a single space.
                    Title = ((Supplier.@lock ? Variables.LockIcon : "") + " " + Supplier.name);
                });
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        private bool isTappedSupplierDashboard;
        private async void Dashboard_Tapped(object sender, EventArgs e)
        {
            // Ignores repeated taps while one is being handled; the finally block clears the flag
            // even after an early return or an error.
            if (isTappedSupplierDashboard)
                return;

            try
            {
                isTappedSupplierDashboard = true;

                if (!await Functions.IsConnectedWithServerAndShowAlert())
                    return;

                // Get Field Filter before and update it
                var filterField = await DataAccess.FilterField.GetAsync();
                // An existing filter keeps its dates and only changes the supplier; a new filter
                // covers today alone.
                if (filterField != null)
                    filterField.supplierid = Supplier.supplierid;
                else
                    filterField = new Models.FilterField() { supplierid = Supplier.supplierid, sdate = DateTime.Today, edate = DateTime.Today };

                // Stored before the route change, so the local filter already holds this supplier
                // when navigation starts.
                await Functions.SetFilterFieldsToLocalDb(filterField);

                await Shell.Current.GoToAsync($"//SupplierDashboardPage?SupplierId={Supplier.supplierid}");
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isTappedSupplierDashboard = false;
            }
        }
    }
}
