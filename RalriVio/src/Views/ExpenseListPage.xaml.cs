/*
 * Shell page listing expense or other-income records, driven by the VoucherId and Type query
 * parameters. Setting Type loads the list through expenseListView and picks the title. OnAppearing
 * reloads only when the global expense refresh flag is set, then clears it. The plus button opens
 * ExpenseEntryPage with the same parameters, and a flag blocks repeated taps.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty(nameof(VoucherId), nameof(VoucherId))]
    [QueryProperty(nameof(Type), nameof(Type))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseListPage : ContentPage
    {
        /// <summary>
        /// Blocks re-entry into Plus_Clicked while a navigation is still awaiting.
        /// </summary>
        bool IsTappedPlus = false;
        string type;
        public string Type 
        { 
            get => type;
            set 
            {
                type = value != null ? Uri.UnescapeDataString(value) : string.Empty;

                if (!string.IsNullOrWhiteSpace(type))
                {
                    // Uses whatever VoucherId holds at this moment, so the load depends on
                    // VoucherId being applied before Type.
                    expenseListView.GetData(type, VoucherId);
                    // "ex" and "pd" share the expense title; any value other than these and "oi"
                    // leaves Title unchanged.
                    if(type == "ex" || type == "pd" )
                    {
                        Title = AppResources.ExpenseList;
                    }
                    else if(type == "oi")
                    {
                        Title = AppResources.OtherIncomeList;
                    }
                }
                OnPropertyChanged(nameof(Type));
            }
        }

        string voucherid;
        public string VoucherId 
        { 
            get => voucherid;
            set 
            {
                voucherid = Uri.UnescapeDataString(value ?? string.Empty);
                OnPropertyChanged(nameof(VoucherId));
            } 
        }

        bool isShowPlus;
        public bool IsShowPlus
        {
            get => isShowPlus;
            set
            {
                isShowPlus = value;
                OnPropertyChanged(nameof(IsShowPlus));
            }
        }

        public ExpenseListPage()
        {
            InitializeComponent();
            BindingContext = this;

       
            // Checked once at construction, so permission changes while the page lives are not
            // reflected.
            IsShowPlus = Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Add);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clearing the flag after reloading keeps later appearances from fetching again until
            // something sets it.
            if (ShouldRefresh.IsShouldRefreshExpense)
            {
                expenseListView.GetData(Type, VoucherId);
                ShouldRefresh.IsShouldRefreshExpense = false;
            }
        }

        private async void Plus_Clicked(object sender, EventArgs e)
        {
            if (IsTappedPlus)
            {
                return;
            }

            IsTappedPlus = true;
            // With no VoucherId, only Type is forwarded; with no Type, nothing navigates, but the
            // flag is still reset.
            if (!string.IsNullOrWhiteSpace(VoucherId) && !string.IsNullOrWhiteSpace(Type))
            {
                await Shell.Current.GoToAsync($"{nameof(ExpenseEntryPage)}?VoucherId={VoucherId}&Type={Type}");
            }
            else if (!string.IsNullOrWhiteSpace(Type))
            {
                await Shell.Current.GoToAsync($"{nameof(ExpenseEntryPage)}?Type={Type}");
            }

            IsTappedPlus = false;
        }
    }
}
