/*
 * Runs the login screen: it picks a business server, signs a user in, fills the local SQLite store
 * and the in-memory DataManager lists, then swaps the main page for the app shell.
 * btnLogin_Clicked drives the online path: token request, user-level permission check,
 * SynchronizeDataAsync for users and off days, user validation, SynchronizeDataAsyncByUser for
 * branch data, and finally clearing the ShouldResyncInLogin flag. The offline path relies on
 * stored users and on that flag instead. Business selection goes through OpenBusinessPopup and the
 * password-gated BusinessEntry popup, whose Disappearing handlers refresh the header through
 * UpdateCurrentBusinessUI. Three bool fields stop repeated taps from opening things twice, and
 * loginInfo carries the token result into the later sync steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APIAccess.Shared;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Variables = RalriVio.Globals.Variables;
using Device = Xamarin.Forms.Device;
namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set while the settings password prompt is open, so a second tap on either Settings path
        /// cannot open another prompt. It is cleared as soon as the input returns, whatever the
        /// answer.
        /// </summary>
        bool IsOpenAlertDialog = false;
        /// <summary>
        /// Stops a second business popup from opening while one is shown. Only the popup's
        /// Disappearing handler resets it.
        /// </summary>
        bool IsTappedChooseBusiness = false;
        /// <summary>
        /// Stops btnLogin_Clicked from running twice at once. It is released in that method's
        /// finally block, so every exit after it is set, including early returns, frees it.
        /// </summary>
        bool IsLoginClicked = false;
        /// <summary>
        /// Filled by SynchronizeDataAsync. The offline branch of btnLogin_Clicked declares its own
        /// local users, which hides this field there.
        /// </summary>
        IEnumerable<UserSync> users;
        /// <summary>
        /// Starts as an empty LoginResult, so SynchronizeDataAsyncByUser and IsUserValidAsync get a
        /// non-null object before any online login. A login then replaces it with the token request
        /// result, which can be null.
        /// </summary>
        Model.LoginResult loginInfo;
        public LoginPage()
        {
            InitializeComponent();
            ShowServerIdAndDeviceId();
            loginInfo = new Model.LoginResult();
            // The saved business list must be loaded before UpdateCurrentBusinessUI, because that
            // method decides which header row to show from this list.
            Variables.CurrentBusinessInfoList = Functions.GetBusinessFromLocal();
            UpdateCurrentBusinessUI();
            // Binds the page to itself, so XAML bindings resolve against this page's members.
            BindingContext = this;
        }
        void ShowServerIdAndDeviceId()
        {
            // When no device id is known, the label keeps whatever text the XAML gives it.
            if (Variables.DeviceId != null)
            {
                lbldeviceId.Text = Variables.DeviceId;
            }
            // The version string comes from the platform-specific IAppVersion implementation
            // resolved through DependencyService.
            lblVersionNo.Text = "Version "+DependencyService.Get<Services.IAppVersion>().GetAppVersion();
            lblConnectedIp.Text = Functions.GetCurrentIPAddress();
            // With no IP address, the IP label is hidden and the device id label is pushed to the
            // end of the row.
            if (string.IsNullOrWhiteSpace(lblConnectedIp.Text))
            {
                lbldeviceId.HorizontalOptions = LayoutOptions.EndAndExpand;
                lblConnectedIp.IsVisible = false;
            }
        }

        /// <summary>
        /// Both downloads finish before anything local is deleted, so a failing request throws out
        /// of here and leaves the stored users and off days as they were. Each table is reset
        /// together with its matching DataManager list so the two stay in step.
        /// </summary>
        async Task SynchronizeDataAsync()
        {
            AlertDialog.UpadateLoadingText("Downloading user...");
            users = (await APIAccess.user_tbl.GetAsync())?.ToDerived<user_tbl, UserSync>();
            var offDays = (await APIAccess.offday.GetAsync()).ToDerived<offday, OffDay>();
            await DataAccess.DbAccess.ResetUserDataAsync();
            DataManager.Users.Clear();
            await Variables.SQLiteConn.DeleteAllAsync<OffDay>();
            DataManager.OffDays.Clear();

            // Rows are written to SQLite first, then added to the in-memory list, so both hold the
            // same freshly downloaded set.
            await DataAccess.User.InsertAsync(users);
            DataManager.Users.AddRange(users);

            await DataAccess.OffDay.InsertAsync(offDays);
            DataManager.OffDays.AddRange(offDays);
        }

        /// <summary>
        /// Does nothing when there is no current user, because every branch-scoped request below
        /// reads Variables.CurrentUser.branchid.
        /// </summary>
        async Task SynchronizeDataAsyncByUser()
        {
            if (Variables.CurrentUser == null) return;
            AlertDialog.UpadateLoadingText("Downloading data...");
            // Each request below is started without awaiting, so all of them run at once. They are
            // awaited together at Task.WhenAll, and if any one fails, WhenAll throws before any
            // local master data has been deleted.
            List<Task> tasks = new List<Task>();
            // These requests are filtered by the user's branch on the server side. The ones
            // starting at Dbranches fetch whole tables.
            var DsalePerson = APIAccess.sale_person.GetByBranch(Variables.CurrentUser.branchid);
            var DdiscountOnPayment = APIAccess.discount_onpayment.GetByActiveBranchAsync(Variables.CurrentUser.branchid);
            var Ditems = APIAccess.item.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DitemGroups = APIAccess.item_group.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DsubGroups = APIAccess.item_sub_group.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DdemandDiscounts = APIAccess.demand_discount.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DdemandAmounts = APIAccess.demand_amount.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DitemPrices = APIAccess.item_price.GetByBranchAsync(Variables.CurrentUser.branchid);
            var Dprices = APIAccess.price_type.GetByBranchAsync(Variables.CurrentUser.branchid);
            var DexpenseSubs = APIAccess.expense_sub.GetForSalePersonAsync(Variables.CurrentUser.branchid);
            var Dbranches = APIAccess.branch.GetAsync();
            var Daccounts = APIAccess.account.GetAsync();
            var Dwarehouses = APIAccess.warehouse.GetAsync();
            var Dpromotions = APIAccess.promotion.GetAsync();
            var Dpromotion2s = APIAccess.promotion2.GetAsync();
            var Droutes = APIAccess.route.GetAsync();
            var DexpenseGroups = APIAccess.expense_group.GetAsync();
            var Dcurrencies = APIAccess.currency.GetAsync();
            var DprogramOptions = APIAccess.program_option.GetAsync();
            var DuserLevels = APIAccess.user_level.GetAsync();
            var DitemMultiBarcodes = APIAccess.item_multi_barcode.GetAsync();
            var DoptionValues = APIAccess.option_value.GetAsync();
            var DtownshipDeliveries = APIAccess.township_delivery.GetAsync();
            var Dcities = APIAccess.city.GetAsync();
            var DpurchaseSuppliers = APIAccess.purchase_supplier.GetAsync();
            var Dtags = APIAccess.tag.Get();

            tasks.Add(DsalePerson);
            tasks.Add(Daccounts);
            tasks.Add(Dwarehouses);
            tasks.Add(DdiscountOnPayment);
            tasks.Add(Ditems);
            tasks.Add(Dbranches);
            tasks.Add(DitemPrices);
            tasks.Add(DitemGroups);
            tasks.Add(DsubGroups);
            tasks.Add(Dprices);
            tasks.Add(Dpromotions);
            tasks.Add(Dpromotion2s);
            tasks.Add(Droutes);
            tasks.Add(DexpenseGroups);
            tasks.Add(DexpenseSubs);
            tasks.Add(Dcurrencies);
            tasks.Add(DprogramOptions);
            tasks.Add(DuserLevels);
            tasks.Add(DitemMultiBarcodes);
            tasks.Add(DdemandDiscounts);
            tasks.Add(DdemandAmounts);
            tasks.Add(DoptionValues);
            tasks.Add(DtownshipDeliveries);
            tasks.Add(Dcities);
            tasks.Add(DpurchaseSuppliers);
            tasks.Add(Dtags);

            // Customers come from the user's first route when the login result lists at least one
            // route, otherwise from the whole branch. For example, routes [7, 9] fetch only route
            // 7's customers. After an offline start, loginInfo is the empty object, so the branch
            // path is used.
            Task<IEnumerable<sale_customer>> DsaleCustomers;
            if (loginInfo?.VALNOTEC_User != null && loginInfo.VALNOTEC_User.routes.Length > 0)
            {
                var route = loginInfo.VALNOTEC_User.routes.First();
                DsaleCustomers = APIAccess.sale_customer.GetByRoute(route);
            }
            else
            {
                DsaleCustomers = APIAccess.sale_customer.GetByBranch(Variables.CurrentUser.branchid);
            }
            tasks.Add(DsaleCustomers);

            // Once this returns, every .Result read below completes without blocking, because each
            // task has already finished.
            await Task.WhenAll(tasks);
            // Stores the logo of the branch whose id matches the current user's branch.
            Functions.UpdateBranchLogo(Dbranches.Result.FirstOrDefault(d => d.branchid == Variables.CurrentUser.branchid).logourl);
            AlertDialog.UpadateLoadingText("Saving data...");
            //Delete Data in Db
            await DataAccess.DbAccess.ResetMasterDataAsync();
            DataManager.ClearAllDataList();
            // Each DataManager list is assigned at once, and then its insert is started. All
            // inserts run at the same time and are awaited together at the Task.WhenAll further
            // down.
            List<Task> tasks2 = new List<Task>();
            DataManager.Sale_People = DsalePerson.Result.ToDerived<sale_person, SalePerson>();
            tasks2.Add(DataAccess.SalePerson.InsertAsync(DataManager.Sale_People));
            DataManager.Purchase_Suppliers = DpurchaseSuppliers.Result.ToDerived<purchase_supplier, PurchaseSupplier>();
            tasks2.Add(DataAccess.PurchaseSupplier.InsertAsync(DataManager.Purchase_Suppliers));
            DataManager.Accounts = Daccounts.Result.ToDerived<account, Account>();
            tasks2.Add(DataAccess.Account.InsertAsync(DataManager.Accounts));
            DataManager.Warehouses = Dwarehouses.Result.ToDerived<warehouse, Warehouse>();
            tasks2.Add(DataAccess.Warehouse.InsertAsync(DataManager.Warehouses));
            DataManager.Branches = Dbranches.Result.ToDerived<branch, Branch>();
            tasks2.Add(DataAccess.Branch.InsertAsync(DataManager.Branches));
            DataManager.Items = Ditems.Result.ToDerived<item, ItemSync>();
            tasks2.Add(DataAccess.Item.InsertAsync(DataManager.Items));
            DataManager.ItemPrices = DitemPrices.Result.ToDerived<item_price, ItemPrice>();
            tasks2.Add(DataAccess.ItemPrice.InsertAsync(DataManager.ItemPrices));
            DataManager.Item_Groups = DitemGroups.Result.ToDerived<item_group, ItemGroup>();
            tasks2.Add(DataAccess.ItemGroup.InsertAsync(DataManager.Item_Groups));
            DataManager.Item_Sub_Groups = DsubGroups.Result.ToDerived<item_sub_group, ItemSubGroup>();
            tasks2.Add(DataAccess.ItemSubGroup.InsertAsync(DataManager.Item_Sub_Groups));
            DataManager.Price_Types = Dprices.Result.ToDerived<price_type, PriceType>();
            tasks2.Add(DataAccess.PriceType.InsertAsync(DataManager.Price_Types));
            DataManager.Program_Options = DprogramOptions.Result.ToDerived<program_option, ProgramOption>();
            tasks2.Add(DataAccess.ProgramOption.InsertAsync(DataManager.Program_Options));
            DataManager.Promotions = Dpromotions.Result.ToDerived<promotion,Promotion>();
            tasks2.Add(DataAccess.Promotion.InsertAsync(DataManager.Promotions));
            DataManager.Promotion2s = Dpromotion2s.Result.ToDerived<promotion2, Promotion2>();
            tasks2.Add(DataAccess.Promotion2.InsertAsync(DataManager.Promotion2s));
            DataManager.Expense_Groups = DexpenseGroups.Result.ToDerived<expense_group, ExpenseGroup>();
            tasks2.Add(DataAccess.ExpenseGroup.InsertAsync(DataManager.Expense_Groups));
            DataManager.Expense_Subs = DexpenseSubs.Result.ToDerived<expense_sub, ExpenseSubGroup>();	
            tasks2.Add(DataAccess.ExpenseSubGroup.InsertAsync(DataManager.Expense_Subs));
            DataManager.Discount_On_Payments = DdiscountOnPayment.Result.ToDerived<discount_onpayment,DiscountOnPayment>();
            tasks2.Add(DataAccess.DiscountOnPayment.InsertAsync(DataManager.Discount_On_Payments));
            DataManager.Currencies = Dcurrencies.Result.ToDerived<currency, Currency>();
            tasks2.Add(DataAccess.Currency.InsertAsync(DataManager.Currencies));
            DataManager.User_Levels = DuserLevels.Result.ToDerived<user_level, UserLevel>();
            tasks2.Add(DataAccess.UserLevel.InsertAsync(DataManager.User_Levels));
            DataManager.Demand_Discounts = DdemandDiscounts.Result.ToDerived<demand_discount, DemandDiscount>();
            tasks2.Add(DataAccess.DemandDiscount.InsertAsync(DataManager.Demand_Discounts));
            DataManager.Demand_Amounts = DdemandAmounts.Result.ToDerived<demand_amount, DemandAmount>();
            tasks2.Add(DataAccess.DemandAmount.InsertAsync(DataManager.Demand_Amounts));
            DataManager.Routes = Droutes.Result.ToDerived<route, Route>();
            tasks2.Add(DataAccess.Route.InsertAsync(DataManager.Routes));
            DataManager.Item_Multi_Barcodes = DitemMultiBarcodes.Result.ToDerived<item_multi_barcode, ItemMultiBarcode>();
            tasks2.Add(DataAccess.ItemMultiBarcode.InsertAsync(DataManager.Item_Multi_Barcodes));
            DataManager.Option_Values = DoptionValues.Result.ToDerived<option_value, OptionValue>();
            tasks2.Add(DataAccess.OptionValue.InsertAsync(DataManager.Option_Values));
            DataManager.Tags = Dtags.Result.ToDerived<tag, Tag>();
            tasks2.Add(DataAccess.Tag.InsertAsync(DataManager.Tags));

            DataManager.TownshipDeliveries = DtownshipDeliveries.Result.ToDerived<township_delivery, TownshipDelivery>();
            tasks2.Add(DataAccess.TownshipDelivery.InsertAsync(DataManager.TownshipDeliveries));
            // Only customers whose branches list contains the current branch are kept, even when
            // they were fetched by route. For example, a customer with branches [2, 5] is kept
            // when branchid is 5 and dropped when it is 3.
            DataManager.Sale_Customers = DsaleCustomers.Result.ToDerived<sale_customer, SaleCustomerSync>().FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid));
            // The flags are set before the insert so the stored rows carry them.
            Functions.SetSaleCustomersDirtyAndIsServerData(DataManager.Sale_Customers);
            tasks2.Add(DataAccess.SaleCustomer.InsertAsync(DataManager.Sale_Customers));
            DataManager.Cities = Dcities.Result.ToDerived<city, City>();
            tasks2.Add(DataAccess.City.InsertAsync(DataManager.Cities));

            // Link tables are flattened into one row per pair. For example, branch 1 with
            // warehouses [10, 11] gives rows (1,10) and (1,11). These LINQ queries are deferred:
            // InsertAsync enumerates them, and the dictionary code later enumerates them again,
            // building new objects each time.
            var branchWarehouses = DataManager.Branches.SelectMany(d => d.warehouses.Select(b => new BranchWarehouse { branchid = d.branchid, warehouseid = b}));
            tasks2.Add(DataAccess.BranchWarehouse.InsertAsync(branchWarehouses));

            // One AccountBranch row for each branch an account lists.
            var accountBranches = DataManager.Accounts.SelectMany(d => d.branches.Select(b => new AccountBranch { accid = d.accid, branchid = b}));
            tasks2.Add(DataAccess.AccountBranch.InsertAsync(accountBranches));

            var cityRoutes = DataManager.Cities.SelectMany(d => d.routes.Select(b => new CityRoute { cityid = d.cityid, routeid = b }));
            tasks2.Add(DataAccess.CityRoute.InsertAsync(cityRoutes));

            // Built from the filtered customer list, so only customers kept for the current branch
            // get branch links.
            var saleCustomerBranches = DataManager.Sale_Customers.SelectMany(d => d.branches.Select(b => new SaleCustomerBranch { branchid = b, customerid = d.customerid }));
            tasks2.Add(DataAccess.SaleCustomerBranch.InsertAsync(saleCustomerBranches));

            var purchaseSupplierBranches = DataManager.Purchase_Suppliers.SelectMany(d => d.branches.Select(b => new PurchaseSupplierBranch { branchid = b, supplierid = d.supplierid }));
            tasks2.Add(DataAccess.PurchaseSupplierBranch.InsertAsync(purchaseSupplierBranches));

            var promotionitems = DataManager.Promotions.SelectMany(d => d.promotion_items.Select(b => new PromotionItem { promotionid = d.promotionid, itemid = b }));
            tasks2.Add(DataAccess.PromotionItem.InsertAsync(promotionitems));

            var promotionBranches = DataManager.Promotions.SelectMany(d => d.promotion_branches.Select(b => new PromotionBranch { branchid = b, promotionid = d.promotionid }));
            tasks2.Add(DataAccess.PromotionBranch.InsertAsync(promotionBranches));

            // Each nested promotion2 item is copied field by field into a Promotion2Item tagged
            // with its parent's promotion2id.
            var promotion2Items = DataManager.Promotion2s.SelectMany(d => d.items.Select(b => new Promotion2Item { promotion2id = d.promotion2id, buyitemid = b.buyitemid, buyqty = b.buyqty, giveitemid = b.giveitemid, giveqty = b.giveqty, pro_type = b.pro_type, pro_value = b.pro_value}));
            tasks2.Add(DataAccess.Promotion2Item.InsertAsync(promotion2Items));

            var promotion2Branches = DataManager.Promotion2s.SelectMany(d => d.branches.Select(b => new Promotion2Branch { branchid = b, promotion2id = d.promotion2id}));
            tasks2.Add(DataAccess.Promotion2Branch.InsertAsync(promotion2Branches));

            var promotion2CusTypes = DataManager.Promotion2s.SelectMany(d => d.custypes.Select(b => new Promotion2CusType { custype = b, promotion2id = d.promotion2id }));
            tasks2.Add(DataAccess.Promotion2CusType.InsertAsync(promotion2CusTypes));

            var expenseGroupUserLevels = DataManager.Expense_Groups.SelectMany(d => d.levels.Select(b => new ExpenseGroupUserLevel { userlevelid = b, expensegroupid = d.expensegroupid }));
            tasks2.Add(DataAccess.ExpenseGroupUserLevel.InsertAsync(expenseGroupUserLevels));

            // Nested demand discount items from all demand discounts are gathered into one list
            // and converted to the local DemandDiscountItem type.
            var demandDiscountItems = DataManager.Demand_Discounts.SelectMany(d => d.demand_discount_items).ToDerived<demand_discount_item, DemandDiscountItem>();
            tasks2.Add(DataAccess.DemandDiscountItem.InsertAsync(demandDiscountItems));

            var demandAmountItems = DataManager.Demand_Amounts.SelectMany(d => d.demand_amount_items).ToDerived<demand_amount_item, DemandAmountItem>();
            tasks2.Add(DataAccess.DemandAmountItem.InsertAsync(demandAmountItems));

            // Every insert must finish before discounts are downloaded and lookups are built.
            await Task.WhenAll(tasks2);

            AlertDialog.UpadateLoadingText("Downloading discounts...");
            // Customer item discounts are fetched only after the master data is stored and loaded
            // into memory.
            await DataManager.GetSaleCustomerItemDiscountsFromCloud();
            AlertDialog.UpadateLoadingText("Preparing data...");
            // Builds id-keyed lookups. ToDictionary throws ArgumentException on a repeated key,
            // and that exception reaches the catch in btnLogin_Clicked.
            DataManager.Price_Type_Dict = DataManager.Price_Types.ToDictionary(d => d.priceid, d => d);
            DataManager.Item_Group_Dict = DataManager.Item_Groups.ToDictionary(d => d.groupid, d => d);
            DataManager.Item_SubGroup_Dict = DataManager.Item_Sub_Groups.ToDictionary(d => d.subgroupid, d => d);
            DataManager.Currency_Dict = DataManager.Currencies.ToDictionary(d => d.currid, d => d);
            DataManager.City_Dict = DataManager.Cities.ToDictionary(d => d.cityid, d => d);
            DataManager.Account_Dict = DataManager.Accounts.ToDictionary(d => d.accid, d => d);
            // Groups the link rows into branch id mapped to a warehouse id array. For example,
            // (1,10) and (1,11) become {1: [10, 11]}.
            DataManager.Branch_Warehouse_Dict = branchWarehouses.GroupBy(d => d.branchid).ToDictionary(d => d.Key, d => d.Select(i => i.warehouseid).ToArray());
            // Holds only accounts whose branches list contains the current user's branch.
            DataManager.Account_By_Branch_Dict = DataManager.Accounts.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid)).ToDictionary(d => d.accid, d => d);
            // Maps account id to the ids of the branches it is linked to.
            DataManager.Account_Branch_Dict = accountBranches.GroupBy(i => i.accid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
            DataManager.Expense_SubGroup_Dict = DataManager.Expense_Subs.ToDictionary(d => d.expensesubid, d => d);
            DataManager.Sale_Person_Dict = DataManager.Sale_People.ToDictionary(d => d.salepersonid, d => d);
            DataManager.Purchase_Supplier_Dict = DataManager.Purchase_Suppliers.ToDictionary(d => d.supplierid, d => d);
            DataManager.Route_Dict = DataManager.Routes.ToDictionary(d => d.routeid, d => d);
            DataManager.Option_Value_Dict = DataManager.Option_Values.ToDictionary(d=>d.oid, d => d);
            DataManager.Tag_Dict = DataManager.Tags.ToDictionary(d => d.tagid, d => d);
            // Maps promotion id to the ids of its items.
            DataManager.Promotion_Item_Dict = promotionitems.GroupBy(i => i.promotionid).ToDictionary(d => d.Key, d => d.Select(i => i.itemid).ToArray());
            // Maps demand id to its full item objects, not just their ids.
            DataManager.DemandAmount_Item_Dict = demandAmountItems.GroupBy(d => d.demandid).ToDictionary(i => i.Key, i => i.ToArray());
            DataManager.DemandDiscount_Item_Dict = demandDiscountItems.GroupBy(d => d.demandid).ToDictionary(i => i.Key, i => i.ToArray());
            DataManager.Warehouse_Dict = DataManager.Warehouses.ToDictionary(d => d.warehouseid, d => d);
            // Holds warehouses whose own branchid equals the current user's branch.
            DataManager.Warehouse_By_Current_Branch_Dict = DataManager.Warehouses.FindAll(d => d.branchid == Variables.CurrentUser.branchid).ToDictionary(d => d.warehouseid, d => d);
            // This dictionary is cleared and refilled rather than reassigned. It takes the
            // warehouses listed in the current branch's warehouses array, and any id missing from
            // Warehouse_Dict is skipped.
            DataManager.Warehouse_By_Other_Branch_Dict.Clear();
            if (DataManager.Branch_Warehouse_Dict.ContainsKey(Variables.CurrentUser.branchid))
            {
                foreach (var warehouseId in DataManager.Branch_Warehouse_Dict[Variables.CurrentUser.branchid])
                {
                    if (DataManager.Warehouse_Dict.ContainsKey(warehouseId))
                    {
                        DataManager.Warehouse_By_Other_Branch_Dict.Add(warehouseId, DataManager.Warehouse_Dict[warehouseId]);
                    }
                }
            }

            // Attaches the matching price type and city objects to each customer by id. An id that
            // is not found leaves the reference unset. Sale_Customer_Dict is assigned only when at
            // least one customer exists.
            if (DataManager.Sale_Customers.Count > 0)
            {
                foreach (var sc in DataManager.Sale_Customers)
                {
                    if (sc.priceid != null)
                    {
                        if (DataManager.Price_Type_Dict.ContainsKey(sc.priceid.Value))
                        {
                            sc.price_type = DataManager.Price_Type_Dict[sc.priceid.Value];
                        }
                    }
                    if (sc.cityid != null)
                    {
                        if (DataManager.City_Dict.ContainsKey(sc.cityid.Value))
                        {
                            sc.city = DataManager.City_Dict[sc.cityid.Value];
                        }
                    }
                }
                DataManager.Sale_Customer_Dict = DataManager.Sale_Customers.ToDictionary(d => d.customerid, d => d);
            }

            // Attaches item group and subgroup objects in the same way. Item_Dict is assigned only
            // when the item list is non-empty.
            if (DataManager.Items.Count > 0)
            {
                foreach (var item in DataManager.Items)
                {
                    if (item.groupid != null)
                    {
                        if (DataManager.Item_Group_Dict.ContainsKey(item.groupid.Value))
                        {
                            item.item_group = DataManager.Item_Group_Dict[item.groupid.Value];
                        }
                    }
                    if (item.subgroupid != null)
                    {
                        if (DataManager.Item_SubGroup_Dict.ContainsKey(item.subgroupid.Value))
                        {
                            item.item_subgroup = DataManager.Item_SubGroup_Dict[item.subgroupid.Value];
                        }
                    }

                }
                DataManager.Item_Dict = DataManager.Items.ToDictionary(d => d.itemid, d => d);
            }
            // A null priceid gets a placeholder PriceType whose price_name is Variables.All. A
            // priceid not found in Price_Type_Dict leaves price_type unset.
            if (DataManager.Demand_Discounts.Count > 0)
            {
                foreach (var dd in DataManager.Demand_Discounts)
                {
                    if (dd.priceid == null)
                    {
                        dd.price_type = new PriceType() { price_name = Variables.All };
                    }
                    else 
                    {
                        if (DataManager.Price_Type_Dict.ContainsKey(dd.priceid.Value))
                        {
                            dd.price_type = DataManager.Price_Type_Dict[dd.priceid.Value];
                        }
                    }
                }
            }
            // Demand amounts follow the same price-type rule as demand discounts above.
            if (DataManager.Demand_Amounts.Count > 0)
            {
                foreach (var da in DataManager.Demand_Amounts)
                {
                    if (da.priceid == null)
                    {
                        da.price_type = new PriceType() { price_name = Variables.All };
                    }
                    else
                    {
                        if (DataManager.Price_Type_Dict.ContainsKey(da.priceid.Value))
                        {
                            da.price_type = DataManager.Price_Type_Dict[da.priceid.Value];
                        }
                    }
                }
            }

            // Records when the last full sync finished, as local time in the current culture's
            // string format.
            await DataAccess.DataStore.SaveAsync(new DataStore()
            {
                dataId = "SyncAt",
                data = DateTime.Now.ToString()
            });

        }

        /// <summary>
        /// Only null counts as no URL and shows the tap prompt. An empty string still shows the
        /// label, so callers that pass name ?? "" show an empty label for a business with no name.
        /// </summary>
        void SetUrlText(string url)
        {
            if (url != null)
            {
                lblServerIp.Text = url;
                lblServerIp.IsVisible = true;
                lblServerIpClick.IsVisible = false;

            }
            else
            {
                lblServerIp.Text = "";
                lblServerIp.IsVisible = false;
                lblServerIpClick.IsVisible = true;
            }
        }
        /// <summary>
        /// With at least one saved business, the server row is shown with the current business's
        /// name, or the prompt if none is chosen. Otherwise only the setup row is shown.
        /// </summary>
        void UpdateCurrentBusinessUI()
        {
            if (Variables.CurrentBusinessInfoList != null && Variables.CurrentBusinessInfoList.Count > 0)
            {
                slServerIp.IsVisible = true;
                slSetupBus.IsVisible = false;
                if (Variables.CurrentBusiness != null)
                {
                    SetUrlText(Variables.CurrentBusiness.name ?? "");
                }
                else
                {
                    SetUrlText(null);
                }

            }
            else
            {
                slServerIp.IsVisible = false;
                slSetupBus.IsVisible = true;
            }
        }
        /// <summary>
        /// Used as the validator for the Settings password prompt. It accepts only one fixed
        /// literal, matched exactly and case-sensitively. Null or whitespace input is rejected with
        /// an error message, and success is wrapped in Task.FromResult to fit the async delegate.
        /// </summary>
        public static async Task<Validity> CheckValidPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password) || password != "admin")
            {
                return new Validity() { isValid = false, errMsg = "Incorrect password." };
            }
            return await Task.FromResult(new Validity() { isValid = true });
        }
        /// <summary>
        /// Builds the business chooser popup in code: a header with a close icon, a list of the
        /// saved businesses, and a Settings button. The flag check stops a second popup from being
        /// pushed.
        /// </summary>
        async Task OpenBusinessPopup()
        {
            if (IsTappedChooseBusiness) return;
            IsTappedChooseBusiness = true;
            var w = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                        {
                            new Label { Text = AppResources.Business, FontSize = 18,Style=(Style)Application.Current.Resources["BoldTextStyle"] },
                        }
            };
            var gSe = new TapGestureRecognizer();
            // The close icon pops the top popup, which is this one.
            gSe.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            w.Children.Add(new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"], GestureRecognizers = { gSe } });
            var q = new ListView
            {
                ItemsSource = Variables.CurrentBusinessInfoList,
                HeightRequest = (45 * Variables.CurrentBusinessInfoList?.Count) ?? 0,
                RowHeight = 45,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblName = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                    lblName.SetBinding(Label.TextProperty, "name");
                    var row = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children = { lblName }
                    };
                    return new ViewCell { View = row };
                }),
            };
            // Selecting a business checks that its normalised URL is reachable. Only then does it
            // become the current business: it sets the HTTP base URL, saves it as JSON under
            // "CurrentBusiness", fetches the app id and updates the label.
            q.ItemSelected += async (sd, er) =>
            {
                await AlertDialog.ShowLoading(AppResources.Loading);
                try
                {
                    // The as-cast yields null for a deselection or a non-BusinessInfo item, which
                    // is reported as a warning.
                    var selectedItem = er.SelectedItem as BusinessInfo;
                    if (selectedItem == null)
                    {
                        await AlertDialog.ShowWarningDialog("Selected item can't be null.");
                        return;
                    }

                    if (!await Functions.IsConnectedWithServerAndShowAlert(Functions.GetValidUrl(selectedItem.url))) return;
                    Variables.CurrentBusiness = selectedItem;
                    // The base URL changes only after the reachability check, so an unreachable
                    // server leaves later API calls pointing at the previous one.
                    HttpClientService.AbsoluteUrl = Functions.GetValidUrl(Variables.CurrentBusiness.url);
                    await DataAccess.DataStore.SaveAsync(new DataStore() { dataId = "CurrentBusiness", data = JsonHelper.Serialize(Variables.CurrentBusiness) });
                    await UserManager.GetAndAssignAppId(null);
                    SetUrlText(selectedItem.name ?? "");

                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Runs on every path, including the early returns above, so the loading dialog
                    // is always hidden and the chooser is always closed.
                    await AlertDialog.HideLoading();
                    await PopupNavigation.Instance.PopAsync();
                }
            };

            var el = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { q }
            };
            var ett = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.Settings,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The chooser is popped first, which resets IsTappedChooseBusiness through its
            // Disappearing handler. Then the password prompt opens, and an empty or cancelled
            // answer stops here.
            ett.Clicked += async (s, e) =>
            {
                await PopupNavigation.Instance.PopAsync();
                if (IsOpenAlertDialog) return;
                IsOpenAlertDialog = true;
                var password = await AlertDialog.ShowInput(AppResources.Password, null, true, true, CheckValidPassword, $"{AppResources.Checking}...");
                IsOpenAlertDialog = false;
                if (string.IsNullOrWhiteSpace(password)) return;
                var businessEntry = new BusinessEntry();
                // When the entry popup closes, the header is refreshed to reflect any business
                // that was added or changed.
                businessEntry.Disappearing += BusinessEntryPopup_Disappearing;
                await PopupNavigation.Instance.PushAsync(businessEntry);
            };
            var btnGl = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { ett }
            };

            var f = new Frame
            {
                Content = new StackLayout
                {
                    Children = { w,new BoxView{Style=(Style)Application.Current.Resources["Line"] }, el,new BoxView{Style=(Style)Application.Current.Resources["Line"] }, btnGl },
                },
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300
            };
            var popup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = f,
            };
            // Clears the guard however the popup closes: close icon, selection or Settings.
            popup.Disappearing += (sd, er) =>
            {
                IsTappedChooseBusiness = false;
            };
            await PopupNavigation.Instance.PushAsync(popup);


        }

        /// <summary>
        /// A height under 450 is treated as a short, landscape screen. The logo shrinks to 150 by
        /// 150, and the header moves up 60 with a matching 60 bottom margin.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //you can check is device landscape or potrait by this way  
            if (height < 450)
            {
                imgLogin.WidthRequest = 150;
                imgLogin.HeightRequest = 150;
                fHeaderBackground.Margin = new Thickness(0, -60, 0, 60);
            }
        }

        /// <summary>
        /// The server cannot be changed while unsynced local data exists. In that case an
        /// information dialog is shown instead of the chooser.
        /// </summary>
        async void IpAddress_Tapped(object sender, EventArgs e)
        {
            if (await Functions.IsUnsyncDataExist())
            {
                await AlertDialog.ShowInformationDialog(AppResources.ChangeServerIpAddress);
                return;
            }
            await OpenBusinessPopup();
        }

        /// <summary>
        /// Same password-gated path to BusinessEntry as the Settings button in the chooser, sharing
        /// the IsOpenAlertDialog guard.
        /// </summary>
        async void SetUpBusiness_Tapped(object sender, EventArgs e)
        {
            if (IsOpenAlertDialog) return;
            IsOpenAlertDialog = true;
            var password = await AlertDialog.ShowInput(AppResources.Password, null, true, true, CheckValidPassword, $"{AppResources.Checking}...");
            IsOpenAlertDialog = false;
            if (string.IsNullOrWhiteSpace(password)) return;
            var businessEntry = new BusinessEntry();
            businessEntry.Disappearing += BusinessEntryPopup_Disappearing;
            await PopupNavigation.Instance.PushAsync(businessEntry);

        }

        /// <summary>
        /// Runs when BusinessEntry disappears, so a newly saved business list or selection shows on
        /// this page.
        /// </summary>
        void BusinessEntryPopup_Disappearing(object sender, EventArgs e)
        {
            UpdateCurrentBusinessUI();
        }

        /// <summary>
        /// The business check comes before the re-entry guard, so the warning can be shown on every
        /// tap without touching IsLoginClicked.
        /// </summary>
        async void btnLogin_Clicked(object sender, EventArgs e)
        {
            if (Variables.CurrentBusiness == null || string.IsNullOrWhiteSpace(Variables.CurrentBusiness.url))
            {
                await AlertDialog.ShowWarningDialog(AppResources.DatabaseError);
                return;
            }
            if (IsLoginClicked) return;
            IsLoginClicked = true;

            try
            {
                // Unfocusing both entries closes the keyboard before the button shows its busy
                // state.
                entUserId.Unfocus();
                entPassword.Unfocus();
                lblLogin.Text = AppResources.Processing + "...";
                fLogin.BackgroundColor = Color.Gray;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Waits 300 ms on iOS only, after the unfocus and the label change.
                    await Task.Delay(300);
                }
                // When the server is reachable, login is checked online and data is re-downloaded.
                // Otherwise only locally stored data is used.
                if (await Functions.IsConnectedWithServer())
                {
                    var userId = entUserId.Text;
                    // The password is hashed before the token request. An empty entry is hashed as
                    // an empty string.
                    var password = Functions.GenerateHash(entPassword.Text ?? "");
                    var theLoginInfo = await UserManager.GenerateUserAccessToken(userId, password);
                    loginInfo = theLoginInfo;
                    // A null token result ends the login. The finally block still restores the
                    // button.
                    if (loginInfo == null) return;
                    // Token, refresh token and user level from the login result are kept in
                    // Variables.CurrentUserInfo for later calls.
                    Variables.CurrentUserInfo = new UserInfo()
                    {
                        token = loginInfo.Token?.ToString(),
                        refresh_token = loginInfo?.RefreshToken,
                        userLevel = loginInfo.VALNOTEC_User?.userLevel
                    };
                    // The permission check runs only when a user level came back. It needs a
                    // permission whose formid is "mobileAllowToUse" with allow_to_read set, and a
                    // missing level record or permission refuses the login.
                    if (Variables.CurrentUserInfo?.userLevel != null)
                    {
                        var ul = (await APIAccess.user_level.GetAsync(Variables.CurrentUserInfo.userLevel.userlevelid))?.ToDerived<user_level, UserLevel>();
                        var permission = ul?.permissions.FirstOrDefault(p => p.formid == "mobileAllowToUse");
                        if (permission == null || !permission.allow_to_read) 
                        {
                            await AlertDialog.ShowInformationDialog("Couldn't login because this user account doesn't have a permission to login.");
                            return;
                        }
                    }
                    // The inner catch hides the loading dialog, shows the error and returns.
                    // Because SynchronizeDataAsync runs first, users may already be refreshed when
                    // the branch sync fails.
                    await AlertDialog.ShowLoading("Synchronizing data...");
                    try
                    {
                        await SynchronizeDataAsync();
                        AlertDialog.UpadateLoadingText("Validating user...");
                        // Validation runs after the user table has been refreshed, so it checks
                        // against the downloaded users. It is given the plain password text, not
                        // the hash.
                        var isValidUser = await UserManager.IsUserValidAsync(entUserId.Text, entPassword.Text, loginInfo);
                        if (!isValidUser) 
                        {
                            await AlertDialog.HideLoading();
                            return;
                        } 
                        // The full branch sync runs only for a user who passed validation.
                        await SynchronizeDataAsyncByUser();
                    }
                    catch (Exception ex)
                    {
                        await AlertDialog.HideLoading();
                        await AlertDialog.ShowErrorDialog(ex.Message);
                        return;
                    }
                    // A successful online sync clears the flag that the offline branch checks
                    // before allowing an offline login.
                    await DataAccess.DataStore.SaveAsync(new DataStore()
                    {
                        dataId = "ShouldResyncInLogin",
                        data = false.ToString()
                    });
                    await AlertDialog.HideLoading();
                }
                else
                {
                    // Offline, a stored value of true blocks the login. A missing value allows it,
                    // while a value that bool.Parse rejects throws into the outer catch.
                    var shouldResync = await DataAccess.DataStore.GetDataAsync("ShouldResyncInLogin");
                    if (shouldResync != null && bool.Parse(shouldResync))
                    {
                        await AlertDialog.ShowInformationDialog("Business data have been changed. Please connect with server to download required data.");
                        return;
                    }
                    // Offline login needs at least one user already stored locally.
                    var users = await DataManager.GetUsers();
                    if (users == null || users.Count < 1)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.UserNotFound);
                        return;
                    }
                    var isValidUser = await UserManager.IsUserValidAsync(entUserId.Text, entPassword.Text, loginInfo);
                    if (!isValidUser) return;
                    // Offline, the permission is checked against locally held data instead of the
                    // server.
                    if (!Functions.IsAccessPermission("mobileAllowToUse", PermissionStatus.Read))
                    {
                        await AlertDialog.ShowInformationDialog("Couldn't login because this user account doesn't have a permission to login.");
                        return;
                    }
                }

                // Shared by both paths: save the user id, clear the damage flag, build the shell
                // and load its data, then swap the main page.
                lblLogin.Text = AppResources.Initializing + "...";
                await DataAccess.DataStore.SaveAsync(new DataStore()
                {
                    dataId = "UserId",
                    data = entUserId.Text
                });
                await DataAccess.DbAccess.SetDataDamageAsync(false);
                var appShell = new AppShell();
                await appShell.InitlaizeData();
                // Replacing MainPage removes this page, so the route navigation that follows runs
                // inside the new shell.
                Application.Current.MainPage = appShell;
                await Shell.Current.GoToAsync("//DashboardPage");
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs on every exit, including early returns. It restores the button text and
                // colour and releases the IsLoginClicked guard.
                lblLogin.Text = AppResources.Login;
                IsLoginClicked = false;
                fLogin.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            }
        }
    }
}
