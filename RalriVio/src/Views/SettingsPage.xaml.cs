/*
 * Downloads one branch's reference data from the server and replaces the local SQLite tables and
 * the DataManager caches with it. All requests start together and must all finish before anything
 * local is deleted. A persisted data-damage flag is then raised, tables and lists are cleared, and
 * the new rows are inserted concurrently. After that the lookup dictionaries are rebuilt, and
 * customers, items and demand records are linked to their related objects. Finally the refresh
 * flags are raised, and the damage flag is cleared only when every step before it succeeded.
 */
using RalriVio.Globals;
using SQLitePCL;
using Xamarin.Forms;
using RalriVio.Models;
using System;
using System.Threading.Tasks;
using ZXing.PDF417.Internal;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using RalriVio.ViewModels;
using RalriVio.Controls;
using System.Net.Sockets;

namespace RalriVio.Views {
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Runs the whole branch sync for the current user. Errors are caught, shown in a dialog
        /// and not rethrown, so callers always see normal completion and must not read that as
        /// success.
        /// </summary>
        async Task SynchronizeDataAsyncByBranch()
        {
            // This stays false unless the last line of the try block is reached, so any exception
            // or a missing user leaves the damage flag as it is.
            bool isSyncCompleted = false;
            try
            {

                // With no current user nothing is downloaded or deleted, and the method only
                // passes through finally.
                if (Variables.CurrentUser != null)
                {
                    // This text stays on the loading dialog until the downloads finish and the
                    // next update replaces it.
                    AlertDialog.UpadateLoadingText("Downloading data...");
                    var tasks = new List<Task>();
                    var discountTasks = new List<Task<IEnumerable<Model.sale_customer_item_discount>>>();

                    // Each request is started here without being awaited, so the ten branch
                    // downloads run in parallel and are awaited together below.
                    var TaskSalePeople = APIAccess.sale_person.GetByBranch(Variables.CurrentUser.branchid);
                    var TaskDiscountOnPayments = APIAccess.discount_onpayment.GetByActiveBranchAsync(Variables.CurrentUser.branchid);
                    var TaskItems = APIAccess.item.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var TaskItemGroups = APIAccess.item_group.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var TaskItemSubGroups = APIAccess.item_sub_group.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var demandDiscounts = APIAccess.demand_discount.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var demandAmounts = APIAccess.demand_amount.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var TaskItemPrices = APIAccess.item_price.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var TaskPriceTypes = APIAccess.price_type.GetByBranchAsync(Variables.CurrentUser.branchid);
                    var TaskExpenseSubGroups = APIAccess.expense_sub.GetForSalePersonAsync(Variables.CurrentUser.branchid);

                    tasks.Add(TaskSalePeople);
                    tasks.Add(TaskDiscountOnPayments);
                    tasks.Add(TaskItems);
                    tasks.Add(TaskItemGroups);
                    tasks.Add(TaskItemSubGroups);
                    tasks.Add(TaskItemPrices);
                    tasks.Add(TaskPriceTypes);
                    tasks.Add(TaskExpenseSubGroups);
                    tasks.Add(demandDiscounts);
                    tasks.Add(demandAmounts);

                    // This stays null when a default route is set. A null value skips every
                    // customer step below, so the local customer table and list are left
                    // untouched.
                    Task<IEnumerable<Model.sale_customer>>? taskSaleCustomers = null;
                    IEnumerable<SaleCustomerBranch>? saleCustomerBranches = null;

                    // Customers are fetched by branch only when there is no route, or the route id
                    // is Guid.Empty.
                    if (Variables.DefaultRoute == null || Variables.DefaultRoute.routeid == Guid.Empty)
                    {
                        taskSaleCustomers = APIAccess.sale_customer.GetByBranch(Variables.CurrentUser.branchid);
                        tasks.Add(taskSaleCustomers);
                    }

                    // Every download must succeed before any local data is removed. If one request
                    // fails, WhenAll throws into catch before the damage flag is set, and the old
                    // tables stay intact.
                    await Task.WhenAll(tasks);

                    // The damage flag is set before the first delete, so from here until the
                    // finally block the local tables may be empty or half filled. The flag is only
                    // cleared in finally if it was set here and the sync completed, so a failure
                    // never clears it.
                    await DataAccess.DbAccess.SetDataDamageAsync(value: true);
                    // The field mirrors the stored flag, so finally knows this call raised it.
                    IsDataDamage = true;

                    // The deletes are awaited one after another. If one fails, the tables before
                    // it are already empty and the damage flag stays set.
                    await Variables.SQLiteConn.DeleteAllAsync<SalePerson>();
                    await Variables.SQLiteConn.DeleteAllAsync<DiscountOnPayment>();
                    await Variables.SQLiteConn.DeleteAllAsync<ItemSync>();
                    await Variables.SQLiteConn.DeleteAllAsync<ItemGroup>();
                    await Variables.SQLiteConn.DeleteAllAsync<ItemSubGroup>();
                    await Variables.SQLiteConn.DeleteAllAsync<DemandDiscount>();
                    await Variables.SQLiteConn.DeleteAllAsync<DemandDiscountItem>();
                    await Variables.SQLiteConn.DeleteAllAsync<DemandAmount>();
                    await Variables.SQLiteConn.DeleteAllAsync<DemandAmountItem>();
                    await Variables.SQLiteConn.DeleteAllAsync<ItemPrice>();
                    await Variables.SQLiteConn.DeleteAllAsync<PriceType>();
                    await Variables.SQLiteConn.DeleteAllAsync<ExpenseSubGroup>();
                    // SaleCustomerItemDiscount is cleared here too, although no download above
                    // covers it. It is only touched again by GetSaleCustomerItemDiscountsFromCloud
                    // after the inserts.
                    await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerItemDiscount>();
                    // The in-memory lists are cleared alongside their tables, so memory and
                    // database both start empty before the new data is assigned.
                    DataManager.Sale_People.Clear();
                    DataManager.Discount_On_Payments.Clear();
                    DataManager.Items.Clear();
                    DataManager.Item_Groups.Clear();
                    DataManager.Item_Sub_Groups.Clear();
                    DataManager.Demand_Discounts.Clear();
                    DataManager.Demand_Amounts.Clear();
                    DataManager.ItemPrices.Clear();
                    DataManager.Price_Types.Clear();
                    DataManager.Expense_Subs.Clear();

                    // The customer table and list are cleared only when new customers were
                    // downloaded to replace them.
                    if (taskSaleCustomers != null)
                    {
                        await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerSync>();
                        DataManager.Sale_Customers.Clear();
                    }

                    // Each insert is started without awaiting, so the table writes run
                    // concurrently and are joined once below.
                    var insertTasks = new List<Task>();

                    // The download tasks have already completed, so awaiting them again just
                    // yields their results. Each result is converted to the local type, becomes
                    // the new DataManager list, and is passed to its insert.
                    DataManager.Sale_People = (await TaskSalePeople).ToDerived<Model.sale_person, SalePerson>();
                    insertTasks.Add(DataAccess.SalePerson.InsertAsync(DataManager.Sale_People));

                    DataManager.Discount_On_Payments = (await TaskDiscountOnPayments).ToDerived<Model.discount_onpayment, DiscountOnPayment>();
                    insertTasks.Add(DataAccess.DiscountOnPayment.InsertAsync(DataManager.Discount_On_Payments));

                    DataManager.Items = (await TaskItems).ToDerived<Model.item, ItemSync>();
                    insertTasks.Add(DataAccess.Item.InsertAsync(DataManager.Items));

                    DataManager.Item_Groups = (await TaskItemGroups).ToDerived<Model.item_group, ItemGroup>();
                    insertTasks.Add(DataAccess.ItemGroup.InsertAsync(DataManager.Item_Groups));

                    DataManager.Item_Sub_Groups = (await TaskItemSubGroups).ToDerived<Model.item_sub_group, ItemSubGroup>();
                    insertTasks.Add(DataAccess.ItemSubGroup.InsertAsync(DataManager.Item_Sub_Groups));

                    DataManager.Demand_Discounts = (await demandDiscounts).ToDerived<Model.demand_discount, DemandDiscount>();
                    insertTasks.Add(DataAccess.DemandDiscount.InsertAsync(DataManager.Demand_Discounts));

                    DataManager.Demand_Amounts = (await demandAmounts).ToDerived<Model.demand_amount, DemandAmount>();
                    insertTasks.Add(DataAccess.DemandAmount.InsertAsync(DataManager.Demand_Amounts));

                    DataManager.ItemPrices = (await TaskItemPrices).ToDerived<Model.item_price, ItemPrice>();
                    insertTasks.Add(DataAccess.ItemPrice.InsertAsync(DataManager.ItemPrices));

                    DataManager.Price_Types = (await TaskPriceTypes).ToDerived<Model.price_type, PriceType>();
                    insertTasks.Add(DataAccess.PriceType.InsertAsync(DataManager.Price_Types));

                    DataManager.Expense_Subs = (await TaskExpenseSubGroups).ToDerived<Model.expense_sub, ExpenseSubGroup>();
                    insertTasks.Add(DataAccess.ExpenseSubGroup.InsertAsync(DataManager.Expense_Subs));

                    if (taskSaleCustomers != null)
                    {
                        // Only customers whose branch list contains the user's branch are kept. A
                        // customer returned by the branch query without that branch id is dropped.
                        DataManager.Sale_Customers = (await taskSaleCustomers).ToDerived<Model.sale_customer, SaleCustomerSync>().FindAll(d => d.branches.Contains(Variables.CurrentUser.branchid));

                        // The filtered list is passed to SetSaleCustomersDirtyAndIsServerData
                        // before its insert starts, so whatever that call changes on the objects
                        // is what gets stored.
                        Globals.Functions.SetSaleCustomersDirtyAndIsServerData(DataManager.Sale_Customers);

                        insertTasks.Add(DataAccess.SaleCustomer.InsertAsync(DataManager.Sale_Customers));

                        // One link row is built per customer and branch. For example, a customer
                        // listed under two branches yields two rows. The query is lazy, so it is
                        // enumerated by this insert and again when the dictionary is built below.
                        saleCustomerBranches = DataManager.Sale_Customers.SelectMany(d => d.branches.Select(b => new SaleCustomerBranch { branchid = b, customerid = d.customerid }));
                        insertTasks.Add(DataAccess.SaleCustomerBranch.InsertAsync(saleCustomerBranches));
                    }

                    // Item rows come from each downloaded header's nested collection. For example,
                    // two demand discounts with 3 and 1 items give 4 rows, which are stored in
                    // their own table.
                    var demandDiscountItems = (await demandDiscounts).SelectMany(d => d.demand_discount_items).ToDerived<Model.demand_discount_item, DemandDiscountItem>();
                    insertTasks.Add(DataAccess.DemandDiscountItem.InsertAsync(demandDiscountItems));

                    var demandAmountItems = (await demandAmounts).SelectMany(d => d.demand_amount_items).ToDerived<Model.demand_amount_item, DemandAmountItem>();
                    insertTasks.Add(DataAccess.DemandAmountItem.InsertAsync(demandAmountItems));

                    // This waits for every insert. The first failure propagates to catch with the
                    // damage flag still set.
                    await Task.WhenAll(insertTasks);

                    AlertDialog.UpadateLoadingText("Downloading discounts...");
                    // The customer item discounts are loaded only after all other tables are
                    // written, under their own loading message.
                    await DataManager.GetSaleCustomerItemDiscountsFromCloud();

                    AlertDialog.UpadateLoadingText("Preparing data...");

                    // The lookup dictionaries are keyed by each record's id. A duplicate id makes
                    // ToDictionary throw, which ends the sync in catch with the damage flag still
                    // set.
                    DataManager.Price_Type_Dict = DataManager.Price_Types.ToDictionary(d => d.priceid, d => d);
                    DataManager.Sale_Person_Dict = DataManager.Sale_People.ToDictionary(d => d.salepersonid, d => d);
                    DataManager.Item_Group_Dict = DataManager.Item_Groups.ToDictionary(d => d.groupid, d => d);
                    DataManager.Item_SubGroup_Dict = DataManager.Item_Sub_Groups.ToDictionary(d => d.subgroupid, d => d);
                    // The demand items are grouped by their parent demandid. For example, items
                    // with demandid A, A, B give A mapped to two items and B mapped to one.
                    DataManager.DemandAmount_Item_Dict = demandAmountItems.GroupBy(d => d.demandid).ToDictionary(i => i.Key, i => i.ToArray());
                    DataManager.DemandDiscount_Item_Dict = demandDiscountItems.GroupBy(d => d.demandid).ToDictionary(i => i.Key, i => i.ToArray());
                    DataManager.Expense_SubGroup_Dict = DataManager.Expense_Subs.ToDictionary(d => d.expensesubid, d => d);

                    // The item price dictionary is refreshed only after ItemPrices has been
                    // replaced above, so it reflects the new data.
                    await DataManager.RefreshItemPriceDictionary();

                    if (taskSaleCustomers != null)
                    {

                        // Customers are linked only when at least one survived the branch filter.
                        // Otherwise just the empty dictionary is built below.
                        if (DataManager.Sale_Customers.Count > 0)
                        {
                            var saleCustomerBranchesDict = new Dictionary<Guid, Guid[]>();
                            if (saleCustomerBranches != null)
                            {
                                // The branch rows are grouped back per customer. For example, rows
                                // (A,b1), (A,b2), (B,b1) give A mapped to [b1,b2] and B mapped to
                                // [b1].
                                saleCustomerBranchesDict = saleCustomerBranches.GroupBy(i => i.customerid).ToDictionary(d => d.Key, d => d.Select(i => i.branchid).ToArray());
                            }

                            foreach (var saleCustomer in DataManager.Sale_Customers)
                            {
                                // A price type is attached only when the customer has a priceid
                                // that exists in the new price type dictionary. An unknown id
                                // leaves price_type unchanged.
                                if (saleCustomer.priceid.HasValue && DataManager.Price_Type_Dict.ContainsKey(saleCustomer.priceid.Value))
                                {
                                    saleCustomer.price_type = DataManager.Price_Type_Dict[saleCustomer.priceid.Value];
                                }

                                // City_Dict is not rebuilt by this method, so cities are resolved
                                // against whatever it already holds.
                                if (saleCustomer.cityid.HasValue && DataManager.City_Dict.ContainsKey(saleCustomer.cityid.Value))
                                {
                                    saleCustomer.city = DataManager.City_Dict[saleCustomer.cityid.Value];
                                }

                                if (saleCustomerBranchesDict.ContainsKey(saleCustomer.customerid))
                                {
                                    saleCustomer.branches = saleCustomerBranchesDict[saleCustomer.customerid];
                                }
                            }
                        }

                        // The customer dictionary is rebuilt only on the path where customers were
                        // downloaded. A duplicate customerid would throw here.
                        DataManager.Sale_Customer_Dict = DataManager.Sale_Customers.ToDictionary(d => d.customerid, d => d);

                       (Shell.Current as AppShell)?.GetBirthdayCustomers();
                    }

                    // Each item gets its group and subgroup when both the id is set and the id is
                    // found in the freshly built dictionaries. When there are no items the block
                    // is skipped and Item_Dict is not reassigned.
                    if (DataManager.Items.Count > 0)
                    {
                        foreach(var item in DataManager.Items)
                        {
                            if(item.groupid.HasValue)
                            {
                                if (DataManager.Item_Group_Dict.ContainsKey(item.groupid.Value))
                                {
                                    item.item_group = DataManager.Item_Group_Dict[item.groupid.Value];
                                }
                            }
                            
                            if(item.subgroupid.HasValue)
                            {
                                if (DataManager.Item_SubGroup_Dict.ContainsKey(item.subgroupid.Value))
                                {
                                    item.item_subgroup = DataManager.Item_SubGroup_Dict[item.subgroupid.Value];
                                }
                            }
                        }

                        DataManager.Item_Dict = DataManager.Items.ToDictionary(d => d.itemid, d => d);
                    }

                    if (DataManager.Demand_Discounts.Count > 0)
                    {
                        foreach (var demandDiscount in DataManager.Demand_Discounts)
                        {
                            // A demand discount with no priceid applies to all price types. It
                            // gets a placeholder PriceType named Variables.All, so there is a name
                            // to show where a price type is expected.
                            if (!demandDiscount.priceid.HasValue)
                            {
                                demandDiscount.price_type = new PriceType { price_name = Variables.All };
                            }

                            if (demandDiscount.priceid.HasValue)
                            {
                                if (DataManager.Price_Type_Dict.ContainsKey(demandDiscount.priceid.Value))
                                {
                                    demandDiscount.price_type = DataManager.Price_Type_Dict[demandDiscount.priceid.Value];
                                }
                            }

                            // Each discount's own items are taken from the grouped dictionary. A
                            // discount with no items keeps whatever collection it came with.
                            if(DataManager.DemandDiscount_Item_Dict.ContainsKey(demandDiscount.demandid))
                            {
                                demandDiscount.demand_discount_items = DataManager.DemandDiscount_Item_Dict[demandDiscount.demandid];
                            }
                        }
                    }

                    // Demand amounts are linked the same way as demand discounts: an All
                    // placeholder when there is no priceid, the matching price type when the id is
                    // known, and their grouped items.
                    if (DataManager.Demand_Amounts.Count > 0)
                    {
                        foreach (var demandAmount in DataManager.Demand_Amounts)
                        {
                            if (!demandAmount.priceid.HasValue)
                            {
                                demandAmount.price_type = new PriceType { price_name = Variables.All };
                            }

                            if (demandAmount.priceid.HasValue)
                            {
                                if (DataManager.Price_Type_Dict.ContainsKey(demandAmount.priceid.Value))
                                {
                                    demandAmount.price_type = DataManager.Price_Type_Dict[demandAmount.priceid.Value];
                                }
                            }

                            if(DataManager.DemandAmount_Item_Dict.ContainsKey(demandAmount.demandid))
                            {
                                demandAmount.demand_amount_items = DataManager.DemandAmount_Item_Dict[demandAmount.demandid];
                            }
                        }
                    }

                    // These flags are set only after all data is stored and linked. Code elsewhere
                    // that checks them will pick up the new data.
                    ShouldRefresh.IsShouldRefreshDataInSaleVoucher = true;
                    ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = true;
                    ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                    ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;
                    ShouldRefresh.IsShouldRefreshDiscountOnPayment = true;
                    ShouldRefresh.IsShouldRefreshDataInItem = true;
                    ShouldRefresh.IsShouldRefreshDataInStockBalance = true;
                    ShouldRefresh.IsShouldRefreshDataInPurchaseRequestList = true;
                    ShouldRefresh.IsShouldRefreshDataInStockLedger = true;
                    ShouldRefresh.IsShouldRefreshDemandDiscount = true;
                    ShouldRefresh.IsShouldRefreshDemandAmount = true;
                    ShouldRefresh.IsShouldRefreshExpense = true;
                    ShouldRefresh.IsShouldRefreshPromotion = true;
                    ShouldRefresh.IsShouldRefreshPromotion2 = true;
                    // This is the last statement of the try block, so true here means every
                    // download, delete, insert and linking step finished without throwing.
                    isSyncCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The exception is swallowed here, and
                // finally still runs afterwards.
                await AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally
            {
                // The damage flag is cleared only when it was set in this call and the inserts
                // and linking all succeeded.
                if (IsDataDamage && isSyncCompleted)
                {
                    // The stored flag is cleared before the field, so if this call throws, the
                    // field stays true along with the stored value.
                    await DataAccess.DbAccess.SetDataDamageAsync(value: false);
                    IsDataDamage = false;
                }
            }
        }
    }
}
