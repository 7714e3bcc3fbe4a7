/*
 * Event handlers for a settings page that change the language, the branch and the route, and open
 * sub-pages. The branch and route handlers first check server connectivity and pending offline
 * data. On any refusal they put the picker back to its Previous_ value. A branch change updates
 * the user on the server and locally, resyncs data and rebuilds the cached warehouse dictionaries,
 * then raises SignalrManager.BranchChanged. A route change replaces the local customer tables
 * under a data-damage flag, and tap handlers flash their row grey for 80 ms before opening a view
 * or page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using RalriVio.Globals;
using RalriVio.Services;
using RalriVio.Models;
using System.Linq;
using RalriVio.Controls;
using RalriVio.Resources;
using RalriVio.DataAccess;
using APIAccess;
using Microsoft.AspNetCore.SignalR.Client;
using RalriVio.Helpers;
using Plugin.Messaging;
using System.Diagnostics.Contracts;

namespace RalriVio.Views
{
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Runs only after the user confirms; declining leaves the language unchanged and the app
        /// open.
        /// </summary>
        async Task SaveLanguageAndFont()
        {
            bool result = await AlertDialog.ShowConfirmationDialog(AppResources.LanguageChange);
            if (!result)
                return;
            if (!String.IsNullOrWhiteSpace(SelectedLanguage))
            {
                // The picker holds the enum's description text, so it is mapped back to a
                // Variables.Lang value. That value is saved as its integer in string form under
                // the key "SystemLanguage".
                Variables.Language = Functions.GetEnumValueFromDescription<Variables.Lang>(SelectedLanguage);
                await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "SystemLanguage", data = ((int)Variables.Language).ToString() });
            }
            // The app is closed whenever the user confirmed, even when no language was selected
            // and nothing was saved.
            DependencyService.Get<ICloseApplicationService>().CloseApplication();
        }

        /// <summary>
        /// Runs when the branch picker changes. Every early exit restores SelectedBranch from
        /// Previous_SelectedBranch. The caches and Previous_SelectedBranch change only when the
        /// server call below returns a count above zero.
        /// </summary>
        private async void ppBranch_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            try
            {
                await Task.Delay(50);
                var IsConnected = await Functions.IsConnectedWithServerAndShowAlert();
                if (!IsConnected)
                {
                    SelectedBranch = Previous_SelectedBranch.CloneObj<Models.Branch>();
                    return;
                }
                // A branch change is refused while unsynced offline data exists. The user may jump
                // to SyncPage, but the selection is reverted either way.
                bool IsUnsynDataExist = await Functions.IsUnsyncDataExist();
                if (IsUnsynDataExist)
                {
                    bool IsGoToSyncPage = await Application.Current.MainPage.DisplayAlert(AppResources.OfflineData, AppResources.SyncOfflineDataLogout,
                       AppResources.GoToOfflineData, AppResources.Cancel);
                    if (IsGoToSyncPage)
                    {
                        // Closes the Shell flyout before the absolute "//" route switches to
                        // SyncPage.
                        Shell.Current.FlyoutIsPresented = false;
                        await Shell.Current.GoToAsync("//" + nameof(SyncPage));
                    }
                    SelectedBranch = Previous_SelectedBranch.CloneObj<Models.Branch>();
                    return;
                }
                Models.Branch data = null;
                if (args.CurrentSelection != null && args.CurrentSelection.Count >= 1)
                    if (args.CurrentSelection.First() is Models.Branch branch)
                        data = branch;

                // result is true when the change must not go ahead: either there is no Branch in
                // the selection, or the user declined. For example, an empty selection gives data
                // null, so no prompt is shown and the old branch is restored.
                bool result = data == null || !await AlertDialog.ShowConfirmationDialog("Data will be synced. Are you sure that you want to change current branch to " + data.branchname + " ?");
                if (result)
                {
                    SelectedBranch = Previous_SelectedBranch.CloneObj<Models.Branch>();
                    return;
                }
                await AlertDialog.ShowLoading("Synchronizing data...");
                // The change is sent on a clone, so Variables.CurrentUser keeps its old branchid
                // unless the update returns a count above zero.
                var cloneUser = Variables.CurrentUser.CloneObj<UserSync>();
                cloneUser.branchid = data.branchid;
                if (await user_tbl.UpdateCurrentBranchId(cloneUser) > 0)
                {
                    Variables.CurrentUser.branchid = data.branchid;
                    await DataAccess.User.UpdateAsync(Variables.CurrentUser);
                    // The user is persisted locally and the time limit is checked before the
                    // branch data sync, so the lookups below run after that sync.
                    await UserManager.CheckAppUseTimeLimit();
                    await SynchronizeDataAsyncByBranch();
                    // The default warehouse and account names are refreshed only when the user has
                    // such an id, and a record that is not found gives an empty string. Without an
                    // id the old name stays.
                    if (Variables.CurrentUser.default_warehouseid is Guid warehouseid)
                    {
                        var warehouse = await ObjectDataManager.GetWarehouse(warehouseid);
                        DefaultWarehouse = warehouse?.name ?? "";
                    }

                    if (Variables.CurrentUser.default_accid is Guid accid)
                    {
                        var account = await ObjectDataManager.GetAccount(accid);
                        DefaultAccount = account?.acc_name ?? "";
                    }

                    var currentBranch = await ObjectDataManager.GetBranch(Variables.CurrentUser.branchid);
                    Variables.Branch = currentBranch.CloneObj<Models.Branch>();
                    CurrentBusiness = currentBranch?.bname;
                    Functions.UpdateBranchLogo(Variables.Branch.logourl);
                    // Keeps only warehouses whose branchid equals the new branch, keyed by
                    // warehouseid.
                    DataManager.Warehouse_By_Current_Branch_Dict = (await DataManager.GetWarehouses()).FindAll(d => d.branchid == Variables.CurrentUser.branchid)
                                                                                                     .ToDictionary(d => d.warehouseid, d => d);

                    // Branch_Warehouse_Dict is loaded through GetBranches when it is null or
                    // empty, because the lines below read it.
                    if (DataManager.Branch_Warehouse_Dict == null || DataManager.Branch_Warehouse_Dict.Count < 1)
                        await DataManager.GetBranches();
                    // Warehouse_By_Other_Branch_Dict is cleared and refilled with the warehouse
                    // ids that Branch_Warehouse_Dict lists for the current branch, skipping ids
                    // absent from Warehouse_Dict.
                    DataManager.Warehouse_By_Other_Branch_Dict.Clear();
                    if (DataManager.Branch_Warehouse_Dict.ContainsKey(Variables.CurrentUser.branchid))
                        foreach (var warehouseId in DataManager.Branch_Warehouse_Dict[Variables.CurrentUser.branchid])
                            if (DataManager.Warehouse_Dict.ContainsKey(warehouseId))
                                DataManager.Warehouse_By_Other_Branch_Dict.Add(warehouseId, DataManager.Warehouse_Dict[warehouseId]);
                    // Records the accepted branch as the value to revert to later, and leaves it
                    // out of BranchList so the list holds only the other branches.
                    Previous_SelectedBranch = SelectedBranch.CloneObj<Models.Branch>();
                    BranchList = AllBranchList.FindAll(b => b.branchid != SelectedBranch.branchid);

                    // Marks customer, voucher and warranty data for reload, then notifies any
                    // BranchChanged subscribers.
                    ShouldRefresh.IsShouldRefreshCustomer = true;
                    ShouldRefresh.IsShouldRefreshBirthdayCustomer = true;
                    ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment = true;
                    ShouldRefresh.IsShouldRefreshCustomerInActivity = true;
                    ShouldRefresh.IsShouldRefreshDataInCustomerDashboard = true;
                    ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = true;
                    ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                    ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;
                    SignalrManager.BranchChanged?.Invoke();
                }
                // The loading view is also hidden when the update returns zero. The catch hides it
                // on failure and shows the exception message.
                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Runs when the route picker changes. It applies the same connectivity and unsynced-data
        /// checks as the branch picker, reverting to Previous_SelectedRoute.
        /// </summary>
        private async void ppRoute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            await Task.Delay(50);
            // A null selection is ignored without reverting.
            if (SelectedRoute == null)
                return;

            var IsConnected = await Functions.IsConnectedWithServerAndShowAlert();
            if (!IsConnected)
            {
                SelectedRoute = Previous_SelectedRoute.CloneObj<Models.Route>();
                return;
            }
            bool IsUnsynDataExist = await Functions.IsUnsyncDataExist();
            if (IsUnsynDataExist)
            {
                bool IsGoToSyncPage = await Application.Current.MainPage.DisplayAlert(AppResources.OfflineData, AppResources.SyncOfflineDataLogout,
                   AppResources.GoToOfflineData, AppResources.Cancel);
                if (IsGoToSyncPage)
                {
                    Shell.Current.FlyoutIsPresented = false;
                    await Shell.Current.GoToAsync("//" + nameof(SyncPage));
                }
                SelectedRoute = Previous_SelectedRoute.CloneObj<Models.Route>();
                return;
            }
            // Becomes true only after both customer tables are refilled. The finally block reads
            // it to decide whether to clear the damage flag.
            bool isDataRestored = false;
            try
            {
                await AlertDialog.ShowLoading("Synchronizing customer data...");
                // Customers are reloaded only when a default route with a non-empty id already
                // exists. Otherwise nothing is loaded or saved, and the picker keeps the new
                // route.
                if (Variables.DefaultRoute?.routeid != null && Variables.DefaultRoute?.routeid != Guid.Empty)
                {
                    var defaultRouteCustomers = await sale_customer.GetByRoute(SelectedRoute.routeid);
                    var customers = defaultRouteCustomers?.ToDerived<Model.sale_customer, SaleCustomerSync>();
                    if (customers != null)
                    {
                        // Customers not attached to the current branch are dropped, and each one
                        // is marked not dirty before insert.
                        customers = customers.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid));
                        customers.ForEach(c => c.dirty = false);
                        // The store is flagged as damaged before the customer tables are emptied.
                        // If the work stops between the delete and the insert, the flag stays set.
                        // The finally block clears it only once both tables are refilled.
                        await DbAccess.SetDataDamageAsync(true);
                        IsDataDamage = true;
                        await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerSync>();
                        await DataAccess.SaleCustomer.InsertAsync(customers);

                        // Builds one SaleCustomerBranch row per customer per branch. For example,
                        // a customer listed in two branches gives two rows, even though only
                        // customers of the current branch were kept.
                        var customerBranches = customers.SelectMany(d => d.branches.Select(b => new Models.SaleCustomerBranch
                        {
                            branchid = b,
                            customerid = d.customerid,
                        }));
                        await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCustomerBranch>();
                        await DataAccess.SaleCustomerBranch.InsertAsync(customerBranches);
                        isDataRestored = true;
                        DataManager.Sale_Customers.Clear();
                        DataManager.Sale_Customers.AddRange(customers.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid)));
                        await DataManager.AssignSaleCustomerChildObject();

                        // ToDictionary throws on a repeated customerid. The catch then shows the
                        // error, and the route is not saved.
                        DataManager.Sale_Customer_Dict = DataManager.Sale_Customers.ToDictionary(d => d.customerid, d => d);

                        ShouldRefresh.IsShouldRefreshCustomer = true;
                        ShouldRefresh.IsShouldRefreshBirthdayCustomer = true;
                        ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment = true;
                        ShouldRefresh.IsShouldRefreshCustomerInActivity = true;
                        ShouldRefresh.IsShouldRefreshDataInCustomerDashboard = true;
                        ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = true;
                        ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                        ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;

                        (Shell.Current as AppShell)?.GetBirthdayCustomers();
                    }
                    // The selected route object itself becomes both the default and the value to
                    // revert to, and it is saved as JSON under "DefaultRoute". This also happens
                    // when the server returned no customers.
                    Variables.DefaultRoute = Previous_SelectedRoute = SelectedRoute;
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore { dataId = "DefaultRoute", data = JsonHelper.Serialize(SelectedRoute) });
                }


                await AlertDialog.HideLoading();
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Clears the damage flag only when it was set and both tables were refilled. A
                // failure between delete and insert leaves it set, while a failure after the
                // refill still clears it.
                if (IsDataDamage && isDataRestored)
                {
                    await DbAccess.SetDataDamageAsync(false);
                    IsDataDamage = false;
                }
            }
        }
        private async void Tapped_Option(object sender, EventArgs e)
        {
            // Variables.IsTappedPage is shared and is set before the 80 ms flash, so taps during
            // the flash are ignored. This method never clears it.
            if (Variables.IsTappedPage)
                return;
            Variables.IsTappedPage = true;

            slSysOption.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slSysOption.BackgroundColor = Color.White;
            InitializeSystemOptionView();
        }
        private async void Tapped_SysLanguage(object sender, EventArgs e)
        {
            // Uses the same shared guard as Tapped_Option before opening the language view.
            if (Variables.IsTappedPage)
                return;
            Variables.IsTappedPage = true;

            slSysLanguage.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slSysLanguage.BackgroundColor = Color.White;
            InitializeSystemLanguageView();
        }
        private async void Tapped_License(object sender, EventArgs e)
        {
            // Uses the same shared guard before navigating to LicenseInfoPage.
            if (Variables.IsTappedPage)
                return;
            Variables.IsTappedPage = true;
            slLicense.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slLicense.BackgroundColor = Color.White;
            await Shell.Current.GoToAsync(nameof(LicenseInfoPage));
        }
        private async void Tapped_TownshipDelivery(object sender, EventArgs e)
        {
            // Uses a page field instead of the shared flag and clears it once navigation has
            // finished, so the row can be tapped again afterwards.
            if (IsTappedTownshipDelivery)
                return;
            IsTappedTownshipDelivery = true;
            slTownshipDelivery.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slTownshipDelivery.BackgroundColor = Color.White;
            await Shell.Current.GoToAsync(nameof(TownshipDeliveryListPage));
            IsTappedTownshipDelivery = false;
        }

        /// <summary>
        /// There is no tap guard here, so each tap flashes the row and calls InitializeInformView
        /// again.
        /// </summary>
        private async void Tapped_ActiveDevice(object sender, EventArgs e)
        {
            slActiveDevice.BackgroundColor = Color.FromHex("#dbdbdb");
            await Task.Delay(80);
            slActiveDevice.BackgroundColor = Color.White;
            InitializeInformView();
        }
    }
}
