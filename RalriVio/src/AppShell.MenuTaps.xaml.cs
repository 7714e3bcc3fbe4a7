/*
 * Handles taps on the Shell flyout menu items and routes each one to its page. The main handler
 * reads the route string from the tapped grid's first tap recognizer. It then checks whether a
 * broadcast logout is running and lets an open voucher entry page confirm its save. After that it
 * applies the checks for that route, such as picking a customer or supplier, internet or server
 * reachability, permissions or unsynced data, before calling Shell navigation. Flags for sale,
 * purchase and logout taps stop a second tap from starting the same flow while the first is still
 * awaiting dialogs. Two smaller handlers open the birthday customer list and the chat page.
 */
using System;
using Xamarin.Forms;
using RalriVio.Globals;
using RalriVio.Views;

namespace RalriVio
{
    public partial class AppShell : Shell
    {
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The sender must be a Grid; the route is the CommandParameter of its first
            // TapGestureRecognizer, so a grid with no recognizers does nothing.
            var grid = (Grid)sender;
            if (grid.GestureRecognizers.Count > 0)
            {
                var tapGestureRecognizer = (TapGestureRecognizer)grid.GestureRecognizers[0];
                var route = (string)tapGestureRecognizer.CommandParameter;
                // While a broadcast logout is running, every route except the login page is
                // refused with a warning.
                if (Variables.IsLogoutFromBroadcastWorking && !route.Contains("LoginPage"))
                {
                    await Application.Current.MainPage.DisplayAlert(Variables.AppName,
                        RalriVio.Resources.AppResources.WarningWhileLogout,
                        RalriVio.Resources.AppResources.OK);
                    return;
                }
                // On an open sale or purchase voucher entry page, a false result from
                // ConfirmVoucherSave cancels the navigation entirely.
                if (Shell.Current.CurrentPage is SaleVoucherEntryPage saleVPage)
                {
                    if (!await saleVPage.ConfirmVoucherSave())
                        return;
                }
                else if (Shell.Current.CurrentPage is PurchaseVoucherEntryPage purchaseVPage)
                {
                    if (!await purchaseVPage.ConfirmVoucherSave())
                        return;
                }

                // Routes are matched with Contains, so "ProformaSaleVoucherEntryPage" also matches
                // "SaleVoucherEntryPage"; the proforma check below must therefore come first.
                if (route.Contains("SaleVoucherEntryPage") || route.Contains("SaleReturnVoucherPage") || route.Contains("SaleOrderVoucherPage") || route.Contains("ProformaSaleVoucherEntryPage"))
                {
                    // The flag is set before the first await, so a second tap during the customer
                    // dialog returns at once instead of opening another dialog.
                    if (IsTappedSale)
                        return;
                    IsTappedSale = true;
                    await Functions.CheckPleaseSync();
                    var customer = await Controls.CustomerChooseDialog.ChooseCustomerData(true, false);
                    if (customer != null)
                    {
                        // The chosen customer is written into the stored filter before navigating;
                        // when no filter exists yet, a new one is created with today as both start
                        // and end date.
                        var filterField = await RalriVio.DataAccess.FilterField.GetAsync();
                        if (filterField != null)
                            filterField.customerid = customer.customerid;
                        else
                            filterField = new Models.FilterField { customerid = customer.customerid, sdate = DateTime.Today, edate = DateTime.Today };
                        await Functions.SetFilterFieldsToLocalDb(filterField);
                        string type = "";
                        string from = "";
                        if (route.Contains("ProformaSaleVoucherEntryPage"))
                        {
                            type = "s";
                            from = "&From=proforma";
                        }
                        else if (route.Contains("SaleVoucherEntryPage"))
                        {
                            type = "s";
                        }
                        else if (route.Contains("SaleReturnVoucherPage"))
                        {
                            type = "r";
                        }
                        else if (route.Contains("SaleOrderVoucherPage"))
                        {
                            type = "o";
                        }
                        // For example, route "SaleReturnVoucherPage" with customer id 12 gives
                        // "//SaleReturnVoucherPage?VType=r&CustomerId=12", and the proforma route
                        // also gets "&From=proforma".
                        await Shell.Current.GoToAsync($"//{route}?VType={type}&CustomerId={customer?.customerid}" + from);
                    }
                    // The flag is cleared whether or not a customer was chosen, so cancelling the
                    // dialog re-enables the menu item.
                    IsTappedSale = false;
                }
                else if (route.Contains("PurchaseVoucherEntryPage") || route.Contains("PurchaseOrderVoucherPage") || route.Contains("PurchaseReturnVoucherPage"))
                {
                    if (IsTappedPurchase)
                        return;
                    IsTappedPurchase = true;
                    await Functions.CheckPleaseSync();
                    var supplier = await Controls.SupplierChooseDialog.ChooseSupplierData(true, false);
                    if (supplier != null)
                    {
                        // This mirrors the sale branch but stores the supplier id in the filter
                        // field.
                        var filterField = await RalriVio.DataAccess.FilterField.GetAsync();
                        if (filterField != null)
                            filterField.supplierid = supplier.supplierid;
                        else
                            filterField = new Models.FilterField { supplierid = supplier.supplierid, sdate = DateTime.Today, edate = DateTime.Today };
                        await Functions.SetFilterFieldsToLocalDb(filterField);
                        string type = "";
                        string from = "";
                        string option = "p";
                        if (route.Contains("PurchaseVoucherEntryPage"))
                        {
                            type = "p";
                        }
                        else if (route.Contains("PurchaseOrderVoucherPage"))
                        {
                            type = "o";
                        }
                        else if (route.Contains("PurchaseReturnVoucherPage"))
                        {
                            type = "r";
                        }
                        // For example, route "PurchaseOrderVoucherPage" with supplier id 7 gives
                        // "//PurchaseOrderVoucherPage?VoucherOption=p&VType=o&SupplierId=7".
                        await Shell.Current.GoToAsync($"//{route}?VoucherOption={option}&VType={type}&SupplierId={supplier?.supplierid}" + from);
                    }
                    IsTappedPurchase = false;
                }
                else if (route.Contains("LoginPage"))
                {
                    if (IsTappedLogout)
                        return;
                    IsTappedLogout = true;
                    // Logout and navigation to the login route happen only when UserManager allows
                    // it; otherwise the flyout is just closed.
                    if (await UserManager.IsValidToLogout())
                    {
                        await Functions.Logout();
                        await Shell.Current.GoToAsync($"//{route}");
                    }
                    else
                    {
                        FlyoutIsPresented = false;
                    }
                    IsTappedLogout = false;
                }
                else if (route.Contains("ChattingPage"))
                {
                    // Chat needs internet plus microphone and camera permission. Each permission
                    // is requested only if its status check fails, and refusing either one aborts
                    // without navigating.
                    if (!await Functions.IsInternetAvailableAndShowAlert())
                        return;
                    if (!await Functions.CheckPermissionStatus<Xamarin.Essentials.Permissions.Microphone>())
                    {
                        if (!await Functions.RequestPermission<Xamarin.Essentials.Permissions.Microphone>())
                            return;
                    }
                    if (!await Functions.CheckPermissionStatus<Xamarin.Essentials.Permissions.Camera>())
                    {
                        if (!await Functions.RequestPermission<Xamarin.Essentials.Permissions.Camera>())
                            return;
                    }
                    await Shell.Current.GoToAsync($"//{route}");
                }
                else if (route.Contains("SaleCustomerDashboardPage") || route.Contains("SaleCustomerActivityListPage") || route.Contains("SaleOrderListPage") || route.Contains("AccountReceivableListPage") || route.Contains("ScanQrPage") || route.Contains("NewsFeedPage")
                    || route.Contains("SaleTargetListPage"))
                {
                    // These list and dashboard pages open only when the server is reachable; the
                    // helper shows its own alert on failure.
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;

                    await Shell.Current.GoToAsync($"//{route}");
                }
                else if (route.Contains("WarehouseInListPage"))
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;
                    // The warehouse, delivery, expense and income pages are opened with a fixed
                    // Type query value that selects which list the page shows.
                    await Shell.Current.GoToAsync($"//{route}?Type=in");
                }
                else if (route.Contains("WarehouseOutListPage"))
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;
                    await Shell.Current.GoToAsync($"//{route}?Type=out");
                }
                else if (route.Contains("SaleDeliveryOrderPage"))
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;
                    await Shell.Current.GoToAsync($"//{route}?Type=sdo");
                }
                else if (route.Contains("SaleDeliveryReturnPage"))
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;
                    await Shell.Current.GoToAsync($"//{route}?Type=sdr");
                }
                else if (route.Contains("ExpenseListPage"))
                {
                    await Shell.Current.GoToAsync($"//{route}?Type=ex");
                }
                else if (route.Contains("OtherIncomeListPage"))
                {
                    await Shell.Current.GoToAsync($"//{route}?Type=oi");
                }
                else if (route.Contains("CashBookPage") || route.Contains("StockLedgerListPage"))
                {
                    // Unsynced cashbook data blocks the cash book and stock ledger. The user may
                    // jump to SyncPage, but the handler returns in both cases and never opens the
                    // requested page.
                    if (await Functions.IsUnsyncDataExistForCashbook())
                    {
                        if (await Application.Current.MainPage.DisplayAlert("Offline Data",
                            RalriVio.Resources.AppResources.SyncOfflineData,
                            RalriVio.Resources.AppResources.GoToOfflineData,
                            RalriVio.Resources.AppResources.Cancel))

                        {
                            await Shell.Current.GoToAsync($"//SyncPage");
                            FlyoutIsPresented = false;
                        }
                        return;
                    }
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return;

                    await Shell.Current.GoToAsync($"//{route}");
                }
                else if (route.Contains("StockBalancePage"))
                {
                    // Thanks to short-circuiting, the server check and its alert run only when the
                    // local item balance table has no data; with local data the page opens
                    // offline.
                    if (!await DataAccess.ItemBalance.IsDataExistsInItemBalanceTabel() && !await Functions.IsConnectedWithServerAndShowAlert())
                        return;
                    await Shell.Current.GoToAsync($"//{route}");
                }
                else if (route.Contains("SaleCustomerListPage") || route.Contains("PurchaseSupplierListPage"))
                {
                    await Shell.Current.GoToAsync($"//{route}");
                    Functions.RemovePageFromNavigationStack(null);
                }
                else if (route.Contains("ItemsPage"))
                {
                    await Shell.Current.GoToAsync($"//{route}");
                }
                else
                {
                    await Shell.Current.GoToAsync($"//{route}");
                }
                // Reached only after a branch finishes without returning early, so aborted flows
                // leave the flyout as it was, apart from branches that close it themselves.
                Shell.Current.FlyoutIsPresented = false;
            }
        }
        private async void BirthdayCustomer_Tapped(object sender, EventArgs e)
        {
            // The flyout is closed before navigating. The route has no "//" prefix, so Shell
            // resolves it relative to the current location instead of as an absolute flyout route.
            Shell.Current.FlyoutIsPresented = false;
            await Shell.Current.GoToAsync($"BirthdaySaleCustomerListPage");
        }
        private async void ChatUnseen_Tapped(object sender, EventArgs e)
        {
            // Taps can arrive before the Shell exists; in that case only the notification flag is
            // set, and nothing is navigated.
            if (Shell.Current == null)
            {
                Variables.IsNotificationReceived = true;
                return;
            }
            Shell.Current.FlyoutIsPresented = false;
            // Navigation is skipped when the chat page is already current, so repeated taps do not
            // navigate to it again.
            if (!(Shell.Current.CurrentPage is ChattingPage))
                await Shell.Current.GoToAsync($"//ChattingPage");
        }
    }
}
