/*
 * Keeps master data from the local database in static lists and lookup dictionaries that the rest
 * of the program reads directly. A list getter fills its list on first use. Where records have
 * link tables, it then calls an Assign…ChildObject method that copies the related ids or objects
 * onto each record, and it builds dictionaries keyed by record id. The dictionary getters call the
 * list getters and rebuild from the list if the dictionary is still empty. Several loaders pull in
 * others: customers load price types and cities, items load groups and sub-groups, warehouses load
 * branches, and demand records load price types. Filtering by Variables.CurrentUser happens either
 * when a list is stored or only when it is returned, and that choice differs from getter to
 * getter.
 */
using RalriVio.Controls;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.Globals
{
    /// <summary>
    /// Static in-memory cache of master data. Each Get method loads its list from the local
    /// database once, links related records, and builds lookup dictionaries. A list that is null or
    /// empty counts as not loaded, so an empty table is queried again on every call.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Every account row from the local table, with no branch filter applied. GetAccounts fills
        /// it, and the branch-limited view is kept separately in Account_By_Branch_Dict.
        /// </summary>
        public static List<Account> Accounts = new List<Account>();
        /// <summary>
        /// After GetSaleCustomers runs, this holds only the customers visible in the current
        /// branch. A call with IsSort set may replace it with a reordered list.
        /// </summary>
        public static List<SaleCustomerSync> Sale_Customers = new List<SaleCustomerSync>();
        public static List<SaleCustomerSync> Other_Sale_Customers = new List<SaleCustomerSync>();
        public static Dictionary<Guid, SaleCustomerSync> Other_Sale_Customer_Dict = new Dictionary<Guid, SaleCustomerSync>();
        /// <summary>
        /// Keyed by customer id. GetSaleCustomerItemDiscountsFromCloud replaces it in bulk, and
        /// GetSaleCustomerItemDiscounts adds one customer at a time on first lookup.
        /// </summary>
        public static Dictionary<Guid, List<SaleCustomerItemDiscount>> SaleCustomerItemDiscountDict = new Dictionary<Guid, List<SaleCustomerItemDiscount>>();
        /// <summary>
        /// The outer key is the customer id and the inner key is the item id. Entries are built
        /// from SaleCustomerItemDiscountDict by GetPreparedSaleCustomerItemDiscount and are cleared
        /// together with it after a cloud download.
        /// </summary>
        public static Dictionary<Guid, Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>>> SaleCustomerItemDiscountSelector = new Dictionary<Guid, Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>>>();
        public static List<City> Cities = new List<City>();
        public static List<Currency> Currencies = new List<Currency>();
        public static List<ExpenseSubGroup> Expense_Subs = new List<ExpenseSubGroup>();
        public static List<PriceType> Price_Types = new List<PriceType>();
        public static List<Promotion> Promotions = new List<Promotion>();
        public static List<Promotion2> Promotion2s = new List<Promotion2>();
        public static List<PurchaseSupplier> Purchase_Suppliers = new List<PurchaseSupplier>();
        public static List<SalePerson> Sale_People = new List<SalePerson>();
        public static List<ItemSync> Items = new List<ItemSync>();
        public static List<ItemPrice> ItemPrices = new List<ItemPrice>();
        public static List<ItemGroup> Item_Groups = new List<ItemGroup>();
        public static List<ItemSubGroup> Item_Sub_Groups = new List<ItemSubGroup>();
        public static List<ItemMultiBarcode> Item_Multi_Barcodes = new List<ItemMultiBarcode>();
        public static List<Warehouse> Warehouses = new List<Warehouse>();
        public static List<Branch> Branches = new List<Branch>();
        public static List<DemandAmount> Demand_Amounts = new List<DemandAmount>();
        public static List<DemandDiscount> Demand_Discounts = new List<DemandDiscount>();
        public static List<DiscountOnPayment> Discount_On_Payments = new List<DiscountOnPayment>();
        public static List<ExpenseGroup> Expense_Groups = new List<ExpenseGroup>();
        public static List<ProgramOption> Program_Options = new List<ProgramOption>();
        public static List<Route> Routes = new List<Route>();
        public static List<UserSync> Users = new List<UserSync>();
        public static List<UserLevel> User_Levels = new List<UserLevel>();
        public static List<OptionValue> Option_Values = new List<OptionValue>();
        public static List<OffDay> OffDays = new List<OffDay>();
        public static List<TownshipDelivery> TownshipDeliveries = new List<TownshipDelivery>();
        public static List<Tag> Tags = new List<Tag>();
        /// <summary>
        /// Keyed by the integer priceid and built from the full price type list, so it also holds
        /// types that GetPriceTypes leaves out of its result because show_in_pos is false.
        /// </summary>
        public static Dictionary<int, PriceType> Price_Type_Dict = new Dictionary<int, PriceType>();
        public static Dictionary<Guid, ItemGroup> Item_Group_Dict = new Dictionary<Guid, ItemGroup>();
        public static Dictionary<Guid, ItemSubGroup> Item_SubGroup_Dict = new Dictionary<Guid, ItemSubGroup>();
        public static Dictionary<Guid, ItemSync> Item_Dict = new Dictionary<Guid, ItemSync>();
        /// <summary>
        /// Filled only by RefreshItemPriceDictionary. GetPriceByItemPriceType reads it without
        /// loading anything, so prices come back as 0 until a refresh has run.
        /// </summary>
        public static Dictionary<int, Dictionary<Guid, decimal>> Item_Price_Dict = new Dictionary<int, Dictionary<Guid, decimal>>();
        public static Dictionary<Guid, City> City_Dict = new Dictionary<Guid, City>();
        /// <summary>
        /// Keyed by the string currid, unlike most dictionaries here, which use Guid ids.
        /// </summary>
        public static Dictionary<string, Currency> Currency_Dict = new Dictionary<string, Currency>();
        public static Dictionary<Guid, Account> Account_Dict = new Dictionary<Guid, Account>();
        /// <summary>
        /// The subset of accounts whose linked branch ids include the user's branch at load time.
        /// GetAccountsByBranchAndPermission takes its results only from here.
        /// </summary>
        public static Dictionary<Guid, Account> Account_By_Branch_Dict = new Dictionary<Guid, Account>();
        public static Dictionary<Guid, ExpenseSubGroup> Expense_SubGroup_Dict = new Dictionary<Guid, ExpenseSubGroup>();
        /// <summary>
        /// Built from the branch-filtered customer list, so a customer hidden in the current branch
        /// cannot be found through this dictionary.
        /// </summary>
        public static Dictionary<Guid, SaleCustomerSync> Sale_Customer_Dict = new Dictionary<Guid, SaleCustomerSync>();
        public static Dictionary<Guid, SalePerson> Sale_Person_Dict = new Dictionary<Guid, SalePerson>();
        /// <summary>
        /// Holds every loaded supplier, even though GetPurchaseSuppliers returns only the suppliers
        /// linked to the current branch.
        /// </summary>
        public static Dictionary<Guid, PurchaseSupplier> Purchase_Supplier_Dict = new Dictionary<Guid, PurchaseSupplier>();
        public static Dictionary<Guid, Warehouse> Warehouse_Dict = new Dictionary<Guid, Warehouse>();
        /// <summary>
        /// Warehouses whose own branchid equals the user's branch, as computed when GetWarehouses
        /// last loaded the list.
        /// </summary>
        public static Dictionary<Guid, Warehouse> Warehouse_By_Current_Branch_Dict = new Dictionary<Guid, Warehouse>();
        /// <summary>
        /// Warehouses listed for the user's branch in BranchWarehouse rows. An id can appear here
        /// and in Warehouse_By_Current_Branch_Dict at the same time.
        /// </summary>
        public static Dictionary<Guid, Warehouse> Warehouse_By_Other_Branch_Dict = new Dictionary<Guid, Warehouse>();
        public static Dictionary<Guid, Route> Route_Dict = new Dictionary<Guid, Route>();
        public static Dictionary<Guid, OptionValue> Option_Value_Dict = new Dictionary<Guid, OptionValue>();
        public static Dictionary<Guid, Tag> Tag_Dict = new Dictionary<Guid, Tag>();
        /// <summary>
        /// Branch id to the array of warehouse ids from BranchWarehouse rows. It is set by
        /// AssignBranchChildObject, which GetBranches calls.
        /// </summary>
        public static Dictionary<Guid, Guid[]> Branch_Warehouse_Dict = new Dictionary<Guid, Guid[]>();
        /// <summary>
        /// Account id to the array of branch ids from AccountBranch rows, replaced each time
        /// AssignAccountChildObject runs.
        /// </summary>
        public static Dictionary<Guid, Guid[]> Account_Branch_Dict = new Dictionary<Guid, Guid[]>();
        /// <summary>
        /// Promotion id to item ids from PromotionItem rows. It is rebuilt on every
        /// AssignPromotionChildObject call, including when no promotions are loaded.
        /// </summary>
        public static Dictionary<Guid, Guid[]> Promotion_Item_Dict = new Dictionary<Guid, Guid[]>();
        /// <summary>
        /// Demand id to the full DemandAmountItem rows. It is rebuilt on every
        /// AssignDemandAmountChildObject call, whether or not items are attached to the demand
        /// records.
        /// </summary>
        public static Dictionary<Guid, DemandAmountItem[]> DemandAmount_Item_Dict = new Dictionary<Guid, DemandAmountItem[]>();
        public static Dictionary<Guid, DemandDiscountItem[]> DemandDiscount_Item_Dict = new Dictionary<Guid, DemandDiscountItem[]>();
        /// <summary>
        /// User level id to permission rows. It is rebuilt each time GetUserLevels runs, because
        /// that getter always relinks permissions.
        /// </summary>
        public static Dictionary<Guid, UserPermission[]> UserPermission_Dict = new Dictionary<Guid, UserPermission[]>();

        //////////////// Get Data From Local DB  /////////////////
        public static async Task<List<Account>> GetAccounts()
        {
            // Loads accounts only when the cache is empty, attaches branch ids, then builds the
            // full dictionary and the current-branch dictionary, in that order.
            try
            {
                // An empty list fails this test as well as a null one, so a table with no rows is
                // reloaded on every call.
                if (Accounts == null || Accounts.Count < 1)
                {
                    Accounts = await DataAccess.Account.GetAsync();
                    // Branch arrays must be attached before the filter below, because that filter
                    // reads account.branches.
                    await AssignAccountChildObject();
                    // A repeated accid makes ToDictionary throw. The catch then shows the message,
                    // and Accounts stays filled while both dictionaries keep their earlier
                    // contents.
                    Account_Dict = Accounts.ToDictionary(d => d.accid, d => d);
                    // This is computed once, at load time, against the user's branch at that
                    // moment. Accounts with no AccountBranch rows are never in this dictionary.
                    Account_By_Branch_Dict = Accounts.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid)).ToDictionary(d => d.accid, d => d);
                }
            }
            catch (Exception ex)
            {
                // After an error the dialog is shown and the method still returns whatever
                // Accounts holds, which may be loaded but not linked.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // The cached list itself is returned, so a caller that adds to or removes from it
            // changes what every later caller sees.
            return Accounts;
        }
        /// <summary>
        /// Intersects the user's account ids with the accounts linked to the current branch,
        /// keeping the user's order. For example, user accounts [A, B, C], of which only A and C
        /// are linked to the branch, give [A, C].
        /// </summary>
        public static async Task<List<Account>> GetAccountsByBranchAndPermission()
        {
            // Reloads when the account list or the branch dictionary is empty. Once Accounts is
            // non-empty, GetAccounts does not rebuild it.
            if (Accounts == null || Accounts.Count < 1 || Account_By_Branch_Dict == null || Account_By_Branch_Dict.Count < 1)
                await GetAccounts();
            var accounts = new List<Account>();
            // A user with no account list gets an empty result, not every account.
            if (Variables.CurrentUser.accounts != null && Variables.CurrentUser.accounts.Length > 0)
            {
                foreach (var id in Variables.CurrentUser.accounts)
                {
                    // An id the user holds that is not linked to the current branch, or is not
                    // loaded at all, is skipped without any message.
                    if (Account_By_Branch_Dict.ContainsKey(id))
                        accounts.Add(Account_By_Branch_Dict[id]);
                }
            }
            return accounts;
        }
        /// <summary>
        /// The load, link, branch filter and dictionary steps run only while the cache is empty.
        /// IsSort is applied on every call that passes it, including calls that find the cache
        /// already filled.
        /// </summary>
        public static async Task<List<SaleCustomerSync>> GetSaleCustomers(bool IsSort = false)
        {
            try
            {
                if (Sale_Customers == null || Sale_Customers.Count < 1)
                {
                    // The whole table is read here. Narrowing to the current branch happens only
                    // in the filter a few lines below.
                    Sale_Customers = await DataAccess.SaleCustomer.GetAsync();
                    await AssignSaleCustomerChildObject();
                    // Customers with no branch rows are visible in every branch. Customers with
                    // branch rows are kept only if those rows include the current branch. This
                    // filter must run after AssignSaleCustomerChildObject, which fills branches.
                    // The filtered list replaces the cache, so Sale_Customer_Dict holds only
                    // visible customers.
                    Sale_Customers = Sale_Customers.FindAll(d => d.branches.Length > 0 ? d.branches.Contains(Variables.CurrentUser.branchid) : true);
                    // A repeated customerid throws here. The catch shows the error, and the method
                    // still returns the filtered list, while Sale_Customer_Dict keeps its earlier
                    // contents.
                    Sale_Customer_Dict = Sale_Customers.ToDictionary(d => d.customerid, d => d);
                }
                // Sorting replaces the cached list, so later callers that pass no sort flag still
                // get the sorted order.
                if (IsSort && Sale_Customers != null && Sale_Customers.Count > 0)
                    Sale_Customers = Functions.OrderCustomerData(Sale_Customers);
            }
            catch (Exception ex)
            {
                // Customer load errors are shown to the user. GetPreparedSaleCustomerItemDiscount
                // only logs its errors.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // Later calls find the list non-empty and return it as stored, so a change to the
            // user's branch has no effect until the list is emptied.
            return Sale_Customers;
        }
        /// <summary>
        /// Loads suppliers and their branch links once, keeping all of them in the cache and
        /// dictionary, and filters by the current branch on each return.
        /// </summary>
        public static async Task<List<PurchaseSupplier>> GetPurchaseSuppliers()
        {
            try
            {
                if (Purchase_Suppliers == null || Purchase_Suppliers.Count < 1)
                {
                    Purchase_Suppliers = await DataAccess.PurchaseSupplier.GetAsync();
                    await AssignPurchaseSupplierChildObject();
                    Purchase_Supplier_Dict = Purchase_Suppliers.ToDictionary(d => d.supplierid, d => d);
                }
            }
            catch (Exception ex)
            {
                // The filter on the return line still runs after an error, on whatever
                // Purchase_Suppliers holds at that point.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // Unlike customers, the branch filter applies only to the returned list. The cache and
            // Purchase_Supplier_Dict keep every supplier. A supplier with no branch rows is
            // excluded here.
            return Purchase_Suppliers.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid));
        }
        /// <summary>
        /// Downloads every customer item discount from the server, partition by partition. It then
        /// replaces both in-memory discount caches and rewrites the local SaleCustomerItemDiscount
        /// table. No try/catch is present, so errors go to the caller.
        /// </summary>
        public static async Task GetSaleCustomerItemDiscountsFromCloud()
        {
            var salecusitemdis_download_tasks = new List<Task<List<Model.sale_customer_item_discount>>>();
            // A fresh key is created for each download. It is stored globally and passed to the
            // row count and to every partition request, so all requests read the same server-side
            // snapshot.
            var cacheKey = Guid.NewGuid();
            // The key is stored in Variables before any request is made. The release call further
            // down passes no key of its own.
            Variables.SaleCustomerItemDiscountCacheKey = cacheKey;
            // The row count is requested under the same key, and
            // Functions.GetCusItemDiscountPartation turns that count into the number of partition
            // requests built below.
            var totalPartition = Functions.GetCusItemDiscountPartation(await Functions.GetCusItemDiscountRowCount(cacheKey));
            // Zero partitions means one unpartitioned request.
            if (totalPartition == 0)
            {
                salecusitemdis_download_tasks.Add(APIAccess.sale_customer_item_discount.GetOptimizedByCacheKey(cacheKey));
            }
            else
            {
                // Partition numbers run from 1 to totalPartition inclusive. For example, 3
                // partitions give requests 1, 2 and 3.
                for (int i = 1; i <= totalPartition; i++)
                {
                    salecusitemdis_download_tasks.Add(APIAccess.sale_customer_item_discount.GetOptimizedByPartition(cacheKey,totalPartition,i));
                }
            }
            // All requests run concurrently. If any one fails, WhenAll throws; the key release and
            // the local rewrite below are skipped, and nothing here catches the exception.
            var downloadResult = await Task.WhenAll(salecusitemdis_download_tasks);
            // The key is released only after every partition has finished.
            await Functions.ReleaseSaleCustomerItemDiscountCacheKey();

            List<SaleCustomerItemDiscount> all_discounts = new List<SaleCustomerItemDiscount>();
            // Task.WhenAll returns results in the order the tasks were added, so rows are merged
            // partition by partition, from 1 upward.
            foreach(var discounts in downloadResult)
            {
                // Each partition's API rows are converted to local SaleCustomerItemDiscount
                // entities before they are added to the combined list.
                all_discounts.AddRange (discounts.ToDerived<Model.sale_customer_item_discount,SaleCustomerItemDiscount>());
            }

            // Both caches are cleared so that per-customer selectors built from the old data are
            // not served after the download.
            SaleCustomerItemDiscountDict.Clear();
            SaleCustomerItemDiscountSelector.Clear();
            // Keys are customer ids, and each value holds all of that customer's discounts across
            // every item.
            SaleCustomerItemDiscountDict = all_discounts.GroupBy(d => d.customerid).ToDictionary(d => d.Key, d => d.ToList());
            // The damage flag is true only while the table is being deleted and reinserted. If the
            // process stops in between, the flag stays true.
            await DataAccess.DbAccess.SetDataDamageAsync(true);
            // Every existing row is deleted before the insert, so a customer missing from the
            // download loses all local discounts.
            await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerItemDiscount>();
            // All downloaded rows go in through one InsertAsync call. If that call throws, the
            // damage flag is not reset to false.
            await DataAccess.SaleCustomerItemDiscount.InsertAsync(all_discounts);
            await DataAccess.DbAccess.SetDataDamageAsync(false);
        }
        /// <summary>
        /// A read-through cache per customer id. A cached entry is returned as the same list
        /// instance each time.
        /// </summary>
        public static async Task<List<SaleCustomerItemDiscount>> GetSaleCustomerItemDiscounts(Guid id)
        {
            // The first lookup per customer reads the local database and stores the result even
            // when it is empty, so that customer is not queried again.
            if (SaleCustomerItemDiscountDict.ContainsKey(id)) { return SaleCustomerItemDiscountDict[id]; }
            // Reads only this customer's rows from the local table. The result is stored even when
            // it is empty, so a customer with no discounts is not queried again.
            var discounts = await DataAccess.SaleCustomerItemDiscount.GetAsync(id);
            SaleCustomerItemDiscountDict.Add(id, discounts);
            return discounts;
        }
        /// <summary>
        /// Returns one customer's discounts grouped by item id, built once per customer and kept in
        /// SaleCustomerItemDiscountSelector. For example, three discount rows, two for item X and
        /// one for item Y, give X with two rows and Y with one row.
        /// </summary>
        public static async Task<Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>>> GetPreparedSaleCustomerItemDiscount(Guid customerid)
        {
            try
            {
                if (SaleCustomerItemDiscountSelector.ContainsKey(customerid)) { return SaleCustomerItemDiscountSelector[customerid]; }
                // Going through GetSaleCustomerItemDiscounts means a customer first seen here also
                // gets an entry in SaleCustomerItemDiscountDict.
                var saleCustomerItemDiscounts = await GetSaleCustomerItemDiscounts(customerid);
                // Groups one customer's discounts by item id. Select(i => i) is lazy over each
                // group.
                var group = saleCustomerItemDiscounts.GroupBy(g => g.itemid).ToDictionary(d => d.Key, d => d.Select(i => i));
                // The grouped dictionary is cached only after it has been built, so an exception
                // in GetSaleCustomerItemDiscounts or in the grouping leaves no entry for this
                // customer.
                SaleCustomerItemDiscountSelector.Add(customerid, group);
                return group;
            }
            catch (Exception ex)
            {
                // Errors are written to the log with no dialog, unlike the list getters in this
                // class.
                Logger.Log("GetPreparedSaleCustomerItemDiscount error => " + ex.Message, "DataManager");
            }
            // On error an empty dictionary is returned and not cached, so the next call tries
            // again.
            return new Dictionary<Guid, IEnumerable<SaleCustomerItemDiscount>>();
        }

        /// <summary>
        /// Loads cities and their route links. If no city has a route, it first restores links from
        /// the server. It builds City_Dict from the unfiltered list, and filters by the default
        /// route only on return.
        /// </summary>
        public static async Task<List<City>> GetCities()
        {
            try
            {
                if (Cities == null || Cities.Count < 1)
                {
                    Cities = await DataAccess.City.GetAsync();
                    // Links routes from the local CityRoute table. The check just below depends on
                    // this, since it reads each city's routes.
                    await AssignCityChildObject();
                    // If no city has any route, local CityRoute rows are treated as missing. They
                    // are rebuilt from the server when it is reachable; otherwise linking simply
                    // runs again.
                    if (!Cities.Any(d => d.routes.Length > 0))
                    {
                        // When the server cannot be reached, the delete and insert are skipped and
                        // the local CityRoute table is left unchanged.
                        if (await Functions.IsConnectedWithServer())
                        {
                            var cloudCities = await APIAccess.city.GetAsync();
                            if (cloudCities != null)
                            {
                                // Each server city with route ids [R1, R2] yields two rows: (R1,
                                // city) and (R2, city). A city with no routes yields none.
                                var list = cloudCities.SelectMany(d => d.routes.Select(b => new CityRoute { routeid = b, cityid = d.cityid }));
                                // Delete then insert replaces every CityRoute row with the
                                // server's set.
                                await Variables.SQLiteConn.DeleteAllAsync<CityRoute>();
                                await DataAccess.CityRoute.InsertAsync(list);
                            }
                        }
                        // Relinks so that routes read back from the new rows reach the cached
                        // cities.
                        await AssignCityChildObject();
                    }
                    // Built from every loaded city, before the route filter on the return line, so
                    // route filtering never removes entries from City_Dict.
                    City_Dict = Cities.ToDictionary(d => d.cityid, d => d);
                }
            }
            catch (Exception ex)
            {
                // After an error the route filter below still runs on whatever Cities holds.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // A null default route or a Guid.Empty route id means no route filter, and all cities
            // are returned.
            if (Variables.DefaultRoute == null || Variables.DefaultRoute.routeid == Guid.Empty)
                return Cities;
            else 
                return Cities.FindAll(d => d.routes.Contains(Variables.DefaultRoute.routeid));
        }
        /// <summary>
        /// A plain read-through cache with no linking and no dictionary.
        /// </summary>
        public static async Task<List<TownshipDelivery>> GetTownshipDeliveries()
        {
            try
            {
                if (TownshipDeliveries == null || TownshipDeliveries.Count < 1)
                {
                    TownshipDeliveries = await DataAccess.TownshipDelivery.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return TownshipDeliveries;
        }
        /// <summary>
        /// Loads currencies once and keys them by their string currid.
        /// </summary>
        public static async Task<List<Currency>> GetCurrencies()
        {
            try
            {
                if (Currencies == null || Currencies.Count < 1)
                {
                    Currencies = await DataAccess.Currency.GetAsync();
                    // A repeated currid throws here. The catch then shows the error and leaves
                    // Currency_Dict as it was.
                    Currency_Dict = Currencies.ToDictionary(d => d.currid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Currencies;
        }
        /// <summary>
        /// Caches every price type and its dictionary, but each call returns only the types marked
        /// show_in_pos.
        /// </summary>
        public static async Task<List<PriceType>> GetPriceTypes()
        {
            try
            {
                if (Price_Types == null || Price_Types.Count < 1)
                {
                    Price_Types = await DataAccess.PriceType.GetAsync();
                    // Built from the unfiltered list, so lookups by priceid also find types hidden
                    // from the POS list.
                    Price_Type_Dict = Price_Types.ToDictionary(d => d.priceid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // The cache and Price_Type_Dict keep every price type. Only those with show_in_pos are
            // returned.
            return Price_Types.FindAll(d => d.show_in_pos);
        }
        /// <summary>
        /// Loads promotions with their item and branch links, restores branch links from the server
        /// when none exist locally, and returns only current-branch promotions.
        /// </summary>
        public static async Task<List<Promotion>> GetPromotions()
        {
            try
            {
                if (Promotions == null || Promotions.Count < 1)
                {
                    Promotions = await DataAccess.Promotion.GetAsync();
                    // Runs before the branch check below, which reads promotion_branches.
                    await AssignPromotionChildObject();
                    // Same fallback as cities: if no promotion has branch rows, PromotionBranch is
                    // rebuilt from the server.
                    if (!Promotions.Any(d => d.promotion_branches.Length > 0))
                    {
                        if (await Functions.IsConnectedWithServer())
                        {
                            var cloudPromotion = await APIAccess.promotion.GetAsync();
                            if (cloudPromotion != null)
                            {
                                // Each server promotion with branches [B1, B2] yields two
                                // PromotionBranch rows, one for each branch.
                                var list = cloudPromotion.SelectMany(d => d.promotion_branches.Select(b => new PromotionBranch { branchid = b, promotionid = d.promotionid }));
                                await Variables.SQLiteConn.DeleteAllAsync<PromotionBranch>();
                                await DataAccess.PromotionBranch.InsertAsync(list);
                            }
                        }
                        // Reading links again refreshes both promotion_items and
                        // promotion_branches on the cached promotions.
                        await AssignPromotionChildObject();
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // Only promotions linked to the current branch are returned. Promotions with no branch
            // rows never appear.
            return Promotions.FindAll(d => d.promotion_branches.Contains(Variables.CurrentUser.branchid));
        }
        /// <summary>
        /// Unlike GetPromotions, there is no server fallback here. Records with no Promotion2Branch
        /// rows keep whatever branches value they already had.
        /// </summary>
        public static async Task<List<Promotion2>> GetPromotion2s()
        {
            try
            {
                if (Promotion2s == null || Promotion2s.Count < 1)
                {
                    Promotion2s = await DataAccess.Promotion2.GetAsync();
                    await AssignPromotion2ChildObject();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            // Only Promotion2 records whose branches include the current branch are returned.
            return Promotion2s.FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid));
        }
        /// <summary>
        /// Loads sales people once and keys them by salepersonid. Nothing here filters them by
        /// branch or permission.
        /// </summary>
        public static async Task<List<SalePerson>> GetSalePeople()
        {
            try
            {
                if (Sale_People == null || Sale_People.Count < 1)
                {
                    Sale_People = await DataAccess.SalePerson.GetAsync();
                    Sale_Person_Dict = Sale_People.ToDictionary(d => d.salepersonid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Sale_People;
        }
        /// <summary>
        /// Loads items, links their groups and sub-groups, then builds Item_Dict. The list and the
        /// dictionary hold the same item objects.
        /// </summary>
        public static async Task<List<ItemSync>> GetItems()
        {
            try
            {
                if (Items == null || Items.Count < 1)
                {
                    Items = await DataAccess.Item.GetAsync();
                    // This call also fills Item_Groups, Item_Sub_Groups and their dictionaries if
                    // they are empty.
                    await AssignItemChildObject();
                    Item_Dict = Items.ToDictionary(d => d.itemid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Items;
        }
        /// <summary>
        /// Collects the non-blank imgurl values of all loaded items, in list order, without
        /// removing duplicates. On error, the URLs gathered so far are returned.
        /// </summary>
        public static async Task<List<string>> GetItemImageUrls()
        {
            List<string> image_url_list = new List<string>();
            try
            {
                if (Items == null || Items.Count < 1) { await GetItems(); }
                // Whitespace-only URLs are dropped along with null and empty ones.
                var image_urls = Items.FindAll(i => !string.IsNullOrWhiteSpace(i.imgurl)).Select(d => d.imgurl);
                image_url_list.AddRange(image_urls);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return image_url_list;
        }
        /// <summary>
        /// A plain cache of every ItemPrice row. RefreshItemPriceDictionary regroups these rows by
        /// price type.
        /// </summary>
        public static async Task<List<ItemPrice>> GetItemPrices()
        {
            try
            {
                if (ItemPrices == null || ItemPrices.Count < 1)
                {
                    ItemPrices = await DataAccess.ItemPrice.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return ItemPrices;
        }
        /// <summary>
        /// Builds Item_Price_Dict from the cached item prices and POS-visible price types. It loads
        /// either list only if that list is empty.
        /// </summary>
        public static async Task RefreshItemPriceDictionary()
        {
            // The timing is logged only; it does not affect the result.
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Both getters return their cache without reloading when it is filled, so new prices
            // in the database appear here only after ItemPrices is emptied.
            var itemPrices = await GetItemPrices();
            var priceTypes = await GetPriceTypes();
            // Rebuilt from scratch. The outer key is the price type, the inner key is the item id,
            // and the value is the price. For example, priceid 1 maps to {itemA: 1500}.
            Item_Price_Dict.Clear();
            // Only POS-visible price types get an entry, because GetPriceTypes filters on
            // show_in_pos.
            foreach (var priceType in priceTypes)
            {
                // ToDictionary throws if one price type lists the same item twice, and that
                // exception is not caught here.
                var res = itemPrices.FindAll(d => d.priceid == priceType.priceid).ToDictionary(d => d.itemid, d => d.price);
                // Each POS price type gets an entry even when no item has a price for it, so its
                // inner dictionary can be empty.
                Item_Price_Dict.Add(priceType.priceid, res);
            }
            stopwatch.Stop();
            var timeSpan = stopwatch.Elapsed;
            Logger.Log($"InsertItemPriceToDictionary done {timeSpan.Minutes}m, {timeSpan.Seconds}s, {timeSpan.Milliseconds}ms ++++++++++++++++++++++++++++++++++++++++", "DataManager");
        }
        /// <summary>
        /// Synchronous lookup that reads only Item_Price_Dict. For example, with priceid 1 mapping
        /// item A to 1500, (A, 1) gives 1500, (B, 1) gives 0, and (A, 2) gives 0 when type 2 is not
        /// POS-visible.
        /// </summary>
        public static decimal GetPriceByItemPriceType(Guid itemid, int? priceid)
        {
            // A null price id, an unknown price type and an item with no price all return 0, so 0
            // also means "no price".
            if (priceid == null)
                return 0;
            // A price type has an entry only if it appeared in the last refresh.
            if (Item_Price_Dict.ContainsKey(priceid.Value))
            {
                var item_with_price = Item_Price_Dict[priceid.Value];
                if (item_with_price.ContainsKey(itemid))
                {
                    return item_with_price[itemid];
                }
            }
            return 0;
        }
        /// <summary>
        /// Loads item groups once and keys them by groupid. AssignItemChildObject reads the groups
        /// through GetItemGroupDictionary.
        /// </summary>
        public static async Task<List<ItemGroup>> GetItemGroups()
        {
            try
            {
                if (Item_Groups == null || Item_Groups.Count < 1)
                {
                    Item_Groups = await DataAccess.ItemGroup.GetAsync();
                    Item_Group_Dict = Item_Groups.ToDictionary(d => d.groupid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Item_Groups;
        }
        /// <summary>
        /// Loads item sub-groups once and keys them by subgroupid, in the same way as item groups.
        /// </summary>
        public static async Task<List<ItemSubGroup>> GetItemSubGroups()
        {
            try
            {
                if (Item_Sub_Groups == null || Item_Sub_Groups.Count < 1)
                {
                    Item_Sub_Groups = await DataAccess.ItemSubGroup.GetAsync();
                    Item_SubGroup_Dict = Item_Sub_Groups.ToDictionary(d => d.subgroupid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Item_Sub_Groups;
        }
        /// <summary>
        /// A plain cache with no dictionary and no linking.
        /// </summary>
        public static async Task<List<ItemMultiBarcode>> GetItemMultiBarcodes()
        {
            try
            {
                if (Item_Multi_Barcodes == null || Item_Multi_Barcodes.Count < 1)
                {
                    Item_Multi_Barcodes = await DataAccess.ItemMultiBarcode.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Item_Multi_Barcodes;
        }
        /// <summary>
        /// Loads warehouses once. It then builds three dictionaries: all warehouses, warehouses
        /// owned by the current branch, and warehouses linked to the current branch through
        /// BranchWarehouse rows.
        /// </summary>
        public static async Task<List<Warehouse>> GetWarehouses()
        {
            try
            {
                if (Warehouses == null || Warehouses.Count < 1)
                {
                    Warehouses = await DataAccess.Warehouse.GetAsync();
                    // A repeated warehouseid throws here, and both branch dictionaries below are
                    // then left as they were before the call.
                    Warehouse_Dict = Warehouses.ToDictionary(d => d.warehouseid, d => d);
                    // Warehouses owned by the current branch, matched on warehouse.branchid.
                    Warehouse_By_Current_Branch_Dict = Warehouses.FindAll(d => d.branchid == Variables.CurrentUser.branchid).ToDictionary(d => d.warehouseid, d => d);
                    // Branch_Warehouse_Dict is filled by GetBranches through
                    // AssignBranchChildObject.
                    if (Branch_Warehouse_Dict == null || Branch_Warehouse_Dict.Count < 1)
                    {
                        // Branches are loaded only for their BranchWarehouse links. If
                        // Branch_Warehouse_Dict is already filled, its existing links are used
                        // without reloading.
                        await GetBranches();
                    }
                    // Warehouses linked to the current branch through BranchWarehouse rows. Ids
                    // with no loaded warehouse are skipped.
                    Warehouse_By_Other_Branch_Dict.Clear();
                    // A branch with no BranchWarehouse rows leaves Warehouse_By_Other_Branch_Dict
                    // empty after the clear above.
                    if (Branch_Warehouse_Dict.ContainsKey(Variables.CurrentUser.branchid))
                    {
                        foreach (var warehouseid in Branch_Warehouse_Dict[Variables.CurrentUser.branchid])
                        {
                            if (Warehouse_Dict.ContainsKey(warehouseid))
                            {
                                // Adding cannot collide here only if the branch's warehouse id
                                // array has no repeats. The dictionary was cleared just before
                                // this loop.
                                Warehouse_By_Other_Branch_Dict.Add(warehouseid, Warehouse_Dict[warehouseid]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Warehouses;
        }
        /// <summary>
        /// Keeps the user's permitted warehouses that are owned by or linked to the current branch,
        /// in the user's order. For example, user warehouses [W1, W2, W3], with W1 owned by the
        /// branch, W3 linked through BranchWarehouse and W2 neither, give [W1, W3].
        /// </summary>
        public static async Task<List<Warehouse>> GetWarehousesByBranchAndPermission()
        {
            // Reloads when the warehouse list or either dictionary is empty. Once Warehouses is
            // non-empty, GetWarehouses does not rebuild them.
            if (Warehouse_By_Current_Branch_Dict == null || Warehouse_By_Current_Branch_Dict.Count < 1
                || Warehouse_By_Other_Branch_Dict == null || Warehouse_By_Other_Branch_Dict.Count < 1
                || Warehouses == null || Warehouses.Count < 1)
                await GetWarehouses();
            var warehouses = new List<Warehouse>();
            // A user with no warehouse list gets an empty result.
            if (Variables.CurrentUser.warehouses != null && Variables.CurrentUser.warehouses.Length > 0)
            {
                foreach (var id in Variables.CurrentUser.warehouses)
                {
                    // A warehouse owned by the current branch is taken first. Ids found in neither
                    // dictionary are dropped, and order follows the user's list.
                    if (Warehouse_By_Current_Branch_Dict.ContainsKey(id))
                        warehouses.Add(Warehouse_By_Current_Branch_Dict[id]);
                    else if (Warehouse_By_Other_Branch_Dict.ContainsKey(id))
                        warehouses.Add(Warehouse_By_Other_Branch_Dict[id]);
                }
            }
            return warehouses;
        }
        /// <summary>
        /// Loads branches and attaches warehouse ids. GetWarehouses also calls it to fill
        /// Branch_Warehouse_Dict.
        /// </summary>
        public static async Task<List<Branch>> GetBranches()
        {
            try
            {
                if (Branches == null || Branches.Count < 1)
                {
                    Branches = await DataAccess.Branch.GetAsync();
                    // This also replaces Branch_Warehouse_Dict, which GetWarehouses reads when it
                    // builds its linked-warehouse dictionary.
                    await AssignBranchChildObject();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Branches;
        }
        /// <summary>
        /// Loads demand amounts once, links their price types and attaches their item rows.
        /// </summary>
        public static async Task<List<DemandAmount>> GetDemandAmounts()
        {
            try
            {
                if (Demand_Amounts == null || Demand_Amounts.Count < 1)
                {
                    Demand_Amounts = await DataAccess.DemandAmount.GetAsync();
                    // true attaches the item arrays to each demand amount.
                    await AssignDemandAmountChildObject(true);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Demand_Amounts;
        }
        /// <summary>
        /// Loads demand discounts once, links their price types and attaches their item rows, in
        /// the same way as demand amounts.
        /// </summary>
        public static async Task<List<DemandDiscount>> GetDemandDiscounts()
        {
            try
            {
                if (Demand_Discounts == null || Demand_Discounts.Count < 1)
                {
                    Demand_Discounts = await DataAccess.DemandDiscount.GetAsync();
                    // true attaches the item arrays, as in GetDemandAmounts.
                    await AssignDemandDiscountChildObject(true);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Demand_Discounts;
        }
        /// <summary>
        /// A plain cache with no dictionary and no linking.
        /// </summary>
        public static async Task<List<DiscountOnPayment>> GetDiscountOnPayments()
        {
            try
            {
                if (Discount_On_Payments == null || Discount_On_Payments.Count < 1)
                {
                    Discount_On_Payments = await DataAccess.DiscountOnPayment.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Discount_On_Payments;
        }
        /// <summary>
        /// Loads expense groups with their user-level links, restores those links from the server
        /// when none exist locally, and returns the full list.
        /// </summary>
        public static async Task<List<ExpenseGroup>> GetExpenseGroups()
        {
            try
            {
                if (Expense_Groups == null || Expense_Groups.Count < 1)
                {
                    Expense_Groups = await DataAccess.ExpenseGroup.GetAsync();
                    await AssignExpenseGroupChildObject();
                    // Same fallback as cities: if no expense group has user-level rows, they are
                    // rebuilt from the server.
                    if (!Expense_Groups.Any(d => d.levels.Length > 0))
                    {
                        if (await Functions.IsConnectedWithServer())
                        {
                            var cloudExpenseGroups = await APIAccess.expense_group.GetAsync();
                            if (cloudExpenseGroups != null)
                            {
                                // Each server expense group with levels [L1, L2] yields two
                                // ExpenseGroupUserLevel rows.
                                var list = cloudExpenseGroups.SelectMany(d => d.levels.Select(b => new ExpenseGroupUserLevel { userlevelid = b, expensegroupid = d.expensegroupid }));
                                await Variables.SQLiteConn.DeleteAllAsync<ExpenseGroupUserLevel>();
                                await DataAccess.ExpenseGroupUserLevel.InsertAsync(list);
                            }
                        }
                        // Relinks so the rows just written reach the cached groups. When the
                        // server is unreachable, it reads the same rows as before.
                        await AssignExpenseGroupChildObject();
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Expense_Groups;
        }
        /// <summary>
        /// Filters the cached expense groups by one user level. It loads them only when the list is
        /// empty.
        /// </summary>
        public static async Task<List<ExpenseGroup>> GetExpenseGroupsByUserLevel(Guid userlevelid)
        {
            if (Expense_Groups == null || Expense_Groups.Count < 1)
                await GetExpenseGroups();
            // Groups with no level rows never match.
            return Expense_Groups.FindAll(d => d.levels.Contains(userlevelid));
        }
        /// <summary>
        /// Loads expense sub-groups once and keys them by expensesubid. The list is not filtered by
        /// group or level.
        /// </summary>
        public static async Task<List<ExpenseSubGroup>> GetExpenseSubs()
        {
            try
            {
                if (Expense_Subs == null || Expense_Subs.Count < 1)
                {
                    Expense_Subs = await DataAccess.ExpenseSubGroup.GetAsync();
                    Expense_SubGroup_Dict = Expense_Subs.ToDictionary(d => d.expensesubid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Expense_Subs;
        }
        /// <summary>
        /// A plain cache of program options with no dictionary.
        /// </summary>
        public static async Task<List<ProgramOption>> GetProgramOptions()
        {
            try
            {
                if (Program_Options == null || Program_Options.Count < 1)
                {
                    Program_Options = await DataAccess.ProgramOption.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Program_Options;
        }
        /// <summary>
        /// Loads routes once and keys them by routeid. GetRouteByPermission reads the dictionary,
        /// not the list.
        /// </summary>
        public static async Task<List<Route>> GetRoutes()
        {
            try
            {
                if (Routes == null || Routes.Count < 1)
                {
                    Routes = await DataAccess.Route.GetAsync();
                    Route_Dict = Routes.ToDictionary(d => d.routeid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Routes;
        }
        /// <summary>
        /// Returns the user's routes that exist in Route_Dict, in the user's order. For example,
        /// user routes [R1, R9] with only R1 loaded give [R1].
        /// </summary>
        public static async Task<List<Route>> GetRouteByPermission()
        {
            // This test uses Route_Dict rather than Routes, so the routes are reloaded whenever
            // the dictionary is empty.
            if (Route_Dict == null || Route_Dict.Count < 1)
                await GetRoutes();
            var routes = new List<Route>();
            if (Variables.CurrentUser.routes != null && Variables.CurrentUser.routes.Length > 0)
            {
                foreach (var id in Variables.CurrentUser.routes)
                {
                    if (Route_Dict.ContainsKey(id))
                        routes.Add(Route_Dict[id]);
                }
            }
            return routes;
        }
        /// <summary>
        /// A plain cache of user rows with no dictionary and no linking.
        /// </summary>
        public static async Task<List<UserSync>> GetUsers()
        {
            try
            {
                if (Users == null || Users.Count < 1)
                {
                    Users = await DataAccess.User.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Users;
        }
        /// <summary>
        /// Loads user levels once, but relinks their permissions on every call from the
        /// UserPermission table.
        /// </summary>
        public static async Task<List<UserLevel>> GetUserLevels()
        {
            try
            {
                if (User_Levels == null || User_Levels.Count < 1)
                {
                    User_Levels = await DataAccess.UserLevel.GetAsync();
                }
                // Runs on every call, even when User_Levels is cached, so permissions are read
                // again each time.
                await AssignUserLevelChildObject();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return User_Levels;
        }
        /// <summary>
        /// Loads option values once and keys them by oid.
        /// </summary>
        public static async Task<List<OptionValue>> GetOptionVaues()
        {
            try
            {
                if (Option_Values == null || Option_Values.Count < 1)
                {
                    Option_Values = await DataAccess.OptionValue.GetAsync();
                    Option_Value_Dict = Option_Values.ToDictionary(d => d.oid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Option_Values;
        }
        /// <summary>
        /// Loads tags once and keys them by tagid.
        /// </summary>
        public static async Task<List<Tag>> GetTags()
        {
            try
            {
                if (Tags == null || Tags.Count < 1)
                {
                    Tags = await DataAccess.Tag.GetAsync();
                    Tag_Dict = Tags.ToDictionary(d => d.tagid, d => d);
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return Tags;
        }
        /// <summary>
        /// A plain cache of off days with no dictionary.
        /// </summary>
        public static async Task<List<OffDay>> GetOffDays()
        {
            try
            {
                if (OffDays == null || OffDays.Count < 1)
                {
                    OffDays = await DataAccess.OffDay.GetAsync();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            return OffDays;
        }


        /// <summary>
        /// Each dictionary getter below follows this pattern. It calls its list getter only when
        /// the dictionary is empty, then builds the dictionary from the list if the getter left it
        /// empty because the list was already cached.
        /// </summary>
        public static async Task<Dictionary<int, PriceType>> GetPriceTypeDictionary()
        {
            // If the list was already cached, GetPriceTypes skips building the dictionary, so it
            // is rebuilt here from the list.
            if (Price_Type_Dict == null || Price_Type_Dict.Count < 1)
            {
                await GetPriceTypes();
                if (Price_Type_Dict.Count < 1)
                {
                    // If Price_Types is still empty here, this produces an empty dictionary, and
                    // the next call tries again.
                    Price_Type_Dict = Price_Types.ToDictionary(d => d.priceid, d => d);
                }
            }
            return Price_Type_Dict;
        }
        public static async Task<Dictionary<Guid, ItemGroup>> GetItemGroupDictionary()
        {
            if (Item_Group_Dict == null || Item_Group_Dict.Count < 1)
            {
                await GetItemGroups();
                if (Item_Group_Dict.Count < 1)
                {
                    Item_Group_Dict = Item_Groups.ToDictionary(d => d.groupid, d => d);
                }
            }
            return Item_Group_Dict;
        }
        public static async Task<Dictionary<Guid, ItemSubGroup>> GetItemSubGroupDictionary()
        {
            if (Item_SubGroup_Dict == null || Item_SubGroup_Dict.Count < 1)
            {
                await GetItemSubGroups();
                if (Item_SubGroup_Dict.Count < 1)
                {
                    Item_SubGroup_Dict = Item_Sub_Groups.ToDictionary(d => d.subgroupid, d => d);
                }
            }
            return Item_SubGroup_Dict;
        }
        /// <summary>
        /// Calling GetItems also fills the item group and sub-group dictionaries through
        /// AssignItemChildObject.
        /// </summary>
        public static async Task<Dictionary<Guid, ItemSync>> GetItemDictionary()
        {
            if (Item_Dict == null || Item_Dict.Count < 1)
            {
                await GetItems();                
                if (Item_Dict.Count < 1)
                {
                    Item_Dict = Items.ToDictionary(d => d.itemid, d => d);
                }
            }
            return Item_Dict;
        }
        /// <summary>
        /// City_Dict holds every loaded city, because GetCities applies its route filter only to
        /// the list it returns.
        /// </summary>
        public static async Task<Dictionary<Guid, City>> GetCityDictionary()
        {
            if (City_Dict == null || City_Dict.Count < 1)
            {
                await GetCities();
                if (City_Dict.Count < 1)
                {
                    City_Dict = Cities.ToDictionary(d => d.cityid, d => d);
                }
            }
            return City_Dict;
        }
        /// <summary>
        /// The dictionary holds all accounts, not just those linked to the current branch.
        /// </summary>
        public static async Task<Dictionary<Guid, Account>> GetAccountDictionary()
        {
            if (Account_Dict == null || Account_Dict.Count < 1)
            {
                await GetAccounts();
                if (Account_Dict.Count < 1)
                {
                    Account_Dict = Accounts.ToDictionary(d => d.accid, d => d);
                }
            }
            return Account_Dict;
        }
        public static async Task<Dictionary<Guid, ExpenseSubGroup>> GetExpenseSubGroupDictionary()
        {
            if (Expense_SubGroup_Dict == null || Expense_SubGroup_Dict.Count < 1)
            {
                await GetExpenseSubs();
                if (Expense_SubGroup_Dict.Count < 1)
                {
                    Expense_SubGroup_Dict = Expense_Subs.ToDictionary(d => d.expensesubid, d => d);
                }
            }
            return Expense_SubGroup_Dict;
        }
        /// <summary>
        /// Only customers visible in the current branch are in this dictionary, because
        /// GetSaleCustomers stores the filtered list.
        /// </summary>
        public static async Task<Dictionary<Guid, SaleCustomerSync>> GetSaleCustomerDictionary()
        {
            if (Sale_Customer_Dict == null || Sale_Customer_Dict.Count < 1)
            {
                await GetSaleCustomers();
                if (Sale_Customer_Dict.Count < 1)
                {
                    Sale_Customer_Dict = Sale_Customers.ToDictionary(d => d.customerid, d => d);
                }
            }
            return Sale_Customer_Dict;
        }
        /// <summary>
        /// The dictionary holds every supplier, although GetPurchaseSuppliers returns only
        /// suppliers of the current branch.
        /// </summary>
        public static async Task<Dictionary<Guid, PurchaseSupplier>> GetPurchaseSupplierDictionary()
        {
            if (Purchase_Supplier_Dict == null || Purchase_Supplier_Dict.Count < 1)
            {
                await GetPurchaseSuppliers();
                if (Purchase_Supplier_Dict.Count < 1)
                {
                    Purchase_Supplier_Dict = Purchase_Suppliers.ToDictionary(d => d.supplierid, d => d);
                }
            }
            return Purchase_Supplier_Dict;
        }
        public static async Task<Dictionary<Guid, SalePerson>> GetSalePersonDictionary()
        {
            if (Sale_Person_Dict == null || Sale_Person_Dict.Count < 1)
            {
                await GetSalePeople();
                if (Sale_Person_Dict.Count < 1)
                {
                    Sale_Person_Dict = Sale_People.ToDictionary(d => d.salepersonid, d => d);
                }
            }
            return Sale_Person_Dict;
        }
        /// <summary>
        /// If Warehouses was already cached, calling GetWarehouses does not rebuild the two branch
        /// dictionaries. Only Warehouse_Dict is rebuilt here.
        /// </summary>
        public static async Task<Dictionary<Guid, Warehouse>> GetWarehouseDictionary()
        {
            if (Warehouse_Dict == null || Warehouse_Dict.Count < 1)
            {
                await GetWarehouses();
                if (Warehouse_Dict.Count < 1)
                {
                    Warehouse_Dict = Warehouses.ToDictionary(d => d.warehouseid, d => d);
                }
            }
            return Warehouse_Dict;
        }
        public static async Task<Dictionary<Guid, Route>> GetRouteDictionary()
        {
            if (Route_Dict == null || Route_Dict.Count < 1)
            {
                await GetRoutes();
                if (Route_Dict.Count < 1)
                {
                    Route_Dict = Routes.ToDictionary(d => d.routeid, d => d);
                }
            }
            return Route_Dict;
        }
        /// <summary>
        /// Keys are the string currid values, so lookups must match them exactly under the default
        /// string comparer.
        /// </summary>
        public static async Task<Dictionary<string, Currency>> GetCurrencyDictionary()
        {
            if (Currency_Dict == null || Currency_Dict.Count < 1)
            {
                await GetCurrencies();
                if (Currency_Dict.Count < 1)
                {
                    Currency_Dict = Currencies.ToDictionary(d => d.currid, d => d);
                }
            }
            return Currency_Dict;
        }
        public static async Task<Dictionary<Guid, OptionValue>> GetOptionValueDictionary()
        {
            if (Option_Value_Dict == null || Option_Value_Dict.Count < 1)
            {
                await GetOptionVaues();
                if (Option_Value_Dict.Count < 1)
                {
                    Option_Value_Dict = Option_Values.ToDictionary(d => d.oid, d => d);
                }
            }
            return Option_Value_Dict;
        }
        /// <summary>
        /// Reads all BranchWarehouse rows and groups warehouse ids by branch. For example, rows
        /// (B1, W1), (B1, W2) and (B2, W3) give B1 → [W1, W2] and B2 → [W3]. The grouping is
        /// published globally even when no branches are loaded.
        /// </summary>
        public static async Task AssignBranchChildObject()
        {
            // Branches with no BranchWarehouse rows keep their existing warehouses value.
            var bwDict = (await DataAccess.BranchWarehouse.GetAsync()).GroupBy(d => d.branchid).ToDictionary(d => d.Key, d => d.Select(i => i.warehouseid).ToArray());
            Branch_Warehouse_Dict = bwDict;
            if (Branches.Count > 0)
            {
                foreach (var branch in Branches)
                {
                    if (bwDict.ContainsKey(branch.branchid))
                    {
                        branch.warehouses = bwDict[branch.branchid];
                    }
                }
            }
        }
        /// <summary>
        /// Groups AccountBranch rows into account id → branch ids and copies each array onto the
        /// matching loaded account. GetAccounts needs this before its branch filter.
        /// </summary>
        public static async Task AssignAccountChildObject()
        {
            // Accounts with no AccountBranch rows keep their existing branches value.
            var abDict = (await DataAccess.AccountBranch.GetAsync()).GroupBy(i => i.accid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
            Account_Branch_Dict = abDict;
            if (Accounts.Count > 0)
            {
                foreach (var account in Accounts)
                {
                    if (abDict.ContainsKey(account.accid))
                    {
                        account.branches = abDict[account.accid];
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the branch and account linkers, this reads CityRoute only when cities are loaded,
        /// and it keeps no global dictionary.
        /// </summary>
        public static async Task AssignCityChildObject()
        {
            if (Cities.Count > 0)
            {
                var cityRoutes = await DataAccess.CityRoute.GetAsync();
                var cityRouteGroup = cityRoutes.GroupBy(i => i.cityid).ToDictionary(d => d.Key, d => d.Select(i => i.routeid).ToArray());
                foreach (var item in Cities)
                {
                    if (cityRouteGroup.ContainsKey(item.cityid))
                    {
                        item.routes = cityRouteGroup[item.cityid];
                    }
                }
            }
        }
        /// <summary>
        /// Links each customer to its price type, city and branch ids. Customers whose ids have no
        /// match keep their existing values for that field.
        /// </summary>
        public static async Task AssignSaleCustomerChildObject()
        {
            if (Sale_Customers.Count > 0)
            {
                // These dictionaries come from their own caches and load them if needed.
                var pdict = await GetPriceTypeDictionary();
                var cdict = await GetCityDictionary();
                var csbs = await DataAccess.SaleCustomerBranch.GetAsync();
                var gdict = csbs.GroupBy(i => i.customerid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
                // Customers are changed in place, so the same objects later go into the filtered
                // list and Sale_Customer_Dict.
                foreach (var customer in Sale_Customers)
                {
                    if (customer.priceid.HasValue)
                    {
                        if (pdict.ContainsKey(customer.priceid.Value))
                        {
                            customer.price_type = pdict[customer.priceid.Value];
                        }
                    }
                    if (customer.cityid.HasValue)
                    {
                        if (cdict.ContainsKey(customer.cityid.Value))
                        {
                            customer.city = cdict[customer.cityid.Value];
                        }
                    }

                    if (gdict.ContainsKey(customer.customerid))
                    {
                        customer.branches = gdict[customer.customerid];
                    }
                }
            }
        }
        /// <summary>
        /// Copies branch ids from PurchaseSupplierBranch rows onto loaded suppliers. It reads the
        /// table only when suppliers are loaded.
        /// </summary>
        public static async Task AssignPurchaseSupplierChildObject()
        {
            if (Purchase_Suppliers.Count > 0)
            {
                var psbs = await DataAccess.PurchaseSupplierBranch.GetAsync();
                var gdict = psbs.GroupBy(i => i.supplierid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
                foreach (var supplier in Purchase_Suppliers)
                {
                    if (gdict.ContainsKey(supplier.supplierid))
                    {
                        supplier.branches = gdict[supplier.supplierid];
                    }
                }
            }
        }
        /// <summary>
        /// Links each item to its group and sub-group objects. A null or unknown id leaves that
        /// field as it was.
        /// </summary>
        public static async Task AssignItemChildObject()
        {
            if (Items.Count > 0)
            {
                // Groups and sub-groups are loaded through their own caches, so GetItems also
                // fills them.
                var itemGroups = await GetItemGroupDictionary();
                var itemSubGroups = await GetItemSubGroupDictionary();
                foreach (var item in Items)
                {
                    if (item.groupid.HasValue)
                    {
                        if (itemGroups.ContainsKey(item.groupid.Value))
                        {
                            item.item_group = itemGroups[item.groupid.Value];
                        }
                    }
                    if (item.subgroupid.HasValue)
                    {
                        if (itemSubGroups.ContainsKey(item.subgroupid.Value))
                        {
                            item.item_subgroup = itemSubGroups[item.subgroupid.Value];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// PromotionItem rows are always read. PromotionBranch rows are read only when promotions
        /// are loaded. Both groupings are keyed by promotion id.
        /// </summary>
        public static async Task AssignPromotionChildObject()
        {
            // Promotion_Item_Dict is rebuilt even when no promotions are loaded.
            var PromoItems = await DataAccess.PromotionItem.GetAsync();
            var Item_Group = PromoItems.GroupBy(i => i.promotionid).ToDictionary(d => d.Key, d => d.Select(i => i.itemid).ToArray());
            Promotion_Item_Dict = Item_Group;
            if (Promotions.Count > 0)
            {
                var promoBranch = await DataAccess.PromotionBranch.GetAsync();
                var branchGroup = promoBranch.GroupBy(i => i.promotionid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
                foreach (var promo in Promotions)
                {
                    if (Item_Group.ContainsKey(promo.promotionid))
                    {
                        promo.promotion_items = Item_Group[promo.promotionid];
                    }
                    if (branchGroup.ContainsKey(promo.promotionid))
                    {
                        promo.promotion_branches = branchGroup[promo.promotionid];
                    }
                }
            }
        }
        /// <summary>
        /// Attaches three kinds of Promotion2 links. Items are kept as whole Promotion2Item rows,
        /// while branches and customer types are reduced to arrays of ids.
        /// </summary>
        public static async Task AssignPromotion2ChildObject()
        {
            if (Promotion2s.Count > 0)
            {
                var promo2Items = await DataAccess.Promotion2Item.GetAsync();
                var itemGroup = promo2Items.GroupBy(i => i.promotion2id).ToDictionary(d => d.Key, d => d.ToArray());
                var promo2Branch = await DataAccess.Promotion2Branch.GetAsync();
                // Grouped rows become arrays of branch ids per Promotion2.
                var branchGroup = promo2Branch.GroupBy(i => i.promotion2id).ToDictionary(d => d.Key, d => d.ToArray()).ToDictionary(d => d.Key, d => d.Value.Select(i => i.branchid).ToArray());
                var promo2CusTypes = await DataAccess.Promotion2CusType.GetAsync();
                var custypeGroup = promo2CusTypes.GroupBy(i => i.promotion2id).ToDictionary(d => d.Key, d => d.ToArray()).ToDictionary(d => d.Key, d => d.Value.Select(i => i.custype).ToArray());
                foreach (var promo in Promotion2s)
                {
                    if (itemGroup.ContainsKey(promo.promotion2id))
                    {
                        promo.items = itemGroup[promo.promotion2id];
                    }
                    if (branchGroup.ContainsKey(promo.promotion2id))
                    {
                        promo.branches = branchGroup[promo.promotion2id];
                    }
                    if (custypeGroup.ContainsKey(promo.promotion2id))
                    {
                        promo.custypes = custypeGroup[promo.promotion2id];
                    }
                }
            }
        }

        /// <summary>
        /// Always rebuilds DemandAmount_Item_Dict and the price type links. The demand_amount_items
        /// field is set only when isFromLocalGet is true.
        /// </summary>
        public static async Task AssignDemandAmountChildObject(bool isFromLocalGet = false)
        {
            var demand_amount_items = await DataAccess.DemandAmountItem.GetAsync();
            DemandAmount_Item_Dict = demand_amount_items.GroupBy(d => d.demandid).ToDictionary(d => d.Key, i => i.ToArray());
            // Assigning here also stores the dictionary globally if the getter had to rebuild it.
            Price_Type_Dict = await GetPriceTypeDictionary();
            // With no demand amounts loaded, only the two dictionaries above are refreshed.
            if (Demand_Amounts.Count > 0)
            {
                foreach (var demand_amount in Demand_Amounts)
                {
                    if (!demand_amount.priceid.HasValue)
                    {
                        // A null price id gets a placeholder type named Variables.All. An unknown
                        // price id leaves price_type as it was.
                        demand_amount.price_type = new PriceType() { price_name = Variables.All };
                    }
                    // A record with a priceid that has no entry keeps whatever price_type it had
                    // before.
                    if (demand_amount.priceid.HasValue)
                    {
                        if (Price_Type_Dict.ContainsKey(demand_amount.priceid.Value))
                        {
                            demand_amount.price_type = Price_Type_Dict[demand_amount.priceid.Value];
                        }
                    }
                    // Items are attached only when the call comes from the local getter. The
                    // dictionary is built either way.
                    if (isFromLocalGet && DemandAmount_Item_Dict.ContainsKey(demand_amount.demandid))
                        demand_amount.demand_amount_items = DemandAmount_Item_Dict[demand_amount.demandid];
                }
            }
        }
        /// <summary>
        /// Mirrors AssignDemandAmountChildObject for demand discounts and their DemandDiscountItem
        /// rows.
        /// </summary>
        public static async Task AssignDemandDiscountChildObject(bool isFromLocalGet = false)
        {
            var demand_discount_items = await DataAccess.DemandDiscountItem.GetAsync();
            DemandDiscount_Item_Dict = demand_discount_items.GroupBy(d => d.demandid).ToDictionary(d => d.Key, i => i.ToArray());
            Price_Type_Dict = await GetPriceTypeDictionary();
            if (Demand_Discounts.Count > 0)
            {
                foreach (var demand_discount in Demand_Discounts)
                {
                    if (!demand_discount.priceid.HasValue)
                    {
                        demand_discount.price_type = new PriceType() { price_name = Variables.All };
                    }
                    if (demand_discount.priceid.HasValue)
                    {
                        if (Price_Type_Dict.ContainsKey(demand_discount.priceid.Value))
                        {
                            demand_discount.price_type = Price_Type_Dict[demand_discount.priceid.Value];
                        }
                    }
                    // Same rule as for demand amounts: items are attached only for local loads.
                    if (isFromLocalGet && DemandDiscount_Item_Dict.ContainsKey(demand_discount.demandid))
                        demand_discount.demand_discount_items = DemandDiscount_Item_Dict[demand_discount.demandid];
                }
            }
        }
        /// <summary>
        /// Groups UserPermission rows by user level and copies each array onto the matching loaded
        /// level. GetUserLevels runs this on every call.
        /// </summary>
        public static async Task AssignUserLevelChildObject()
        {
            var user_level_permissions = await DataAccess.UserPermission.GetAsync();
            // Levels with no permission rows keep their existing permissions.
            UserPermission_Dict = user_level_permissions.GroupBy(d => d.userlevelid).ToDictionary(d => d.Key, i => i.ToArray());
            if (User_Levels.Count > 0)
            {
                foreach (var user_level in User_Levels)
                {
                    if (UserPermission_Dict.ContainsKey(user_level.userlevelid))
                    {
                        user_level.permissions = UserPermission_Dict[user_level.userlevelid];
                    }
                }
            }
        }
        /// <summary>
        /// Groups ExpenseGroupUserLevel rows into expense group id → user level ids and copies them
        /// onto the loaded groups. GetExpenseGroups and its server fallback rely on it.
        /// </summary>
        public static async Task AssignExpenseGroupChildObject()
        {
            var expenseGroupUserLevels = await DataAccess.ExpenseGroupUserLevel.GetAsync();
            var group = expenseGroupUserLevels.GroupBy(i => i.expensegroupid).ToDictionary(d => d.Key, d => d.Select(i => i.userlevelid).ToArray());
            if (Expense_Groups.Count > 0)
            {
                foreach (var expenseGroup in Expense_Groups)
                {
                    if (group.ContainsKey(expenseGroup.expensegroupid))
                    {
                        expenseGroup.levels = group[expenseGroup.expensegroupid];
                    }
                }
            }
        }
        /// <summary>
        /// Only these lists are emptied. Dictionaries and the lists not named here keep their
        /// contents. The next Get call on an emptied list reloads it and rebuilds its dictionary.
        /// The lists from Branches onward are used without a null check.
        /// </summary>
        public static void ClearAllDataList()
        {
            Accounts?.Clear();
            // Clearing Sale_Customers leaves Sale_Customer_Dict filled, and
            // GetSaleCustomerDictionary returns that dictionary without reloading while it is
            // non-empty.
            Sale_Customers?.Clear();
            Cities?.Clear();
            Currencies?.Clear();
            Expense_Subs?.Clear();
            // Price_Type_Dict survives this clear, so demand and customer linking keep using the
            // old price types until the dictionary itself is emptied.
            Price_Types?.Clear();
            Promotions?.Clear();
            Sale_People?.Clear();
            Items?.Clear();
            ItemPrices?.Clear();
            Item_Groups?.Clear();
            Item_Sub_Groups?.Clear();
            // The three warehouse dictionaries are kept. GetWarehousesByBranchAndPermission still
            // reloads, because it also tests Warehouses.
            Warehouses?.Clear();
            // Branch_Warehouse_Dict is not cleared, so a later GetWarehouses keeps using the old
            // branch links instead of calling GetBranches.
            Branches.Clear();
            Demand_Amounts.Clear();
            Demand_Discounts.Clear();
            Discount_On_Payments.Clear();
            Expense_Groups.Clear();
            Expense_Subs.Clear();
            Program_Options.Clear();
            Routes.Clear();
            User_Levels.Clear();
            Option_Values.Clear();
        }
    }
}
