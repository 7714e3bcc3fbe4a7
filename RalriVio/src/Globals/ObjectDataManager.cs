/*
 * Looks up one model record by key, or all price rows of one item, for the rest of the app. Each
 * public static method first asks DataManager for the whole list of that type. If at least one
 * entry comes back, it picks the match from that list in memory. Only when the list is null or
 * empty does it query DataAccess directly by id. No state is kept here and the methods don't call
 * each other, so they can be used in any order. Any exception is shown to the user through
 * AlertDialog and turned into a null result, so a null means either no match or a failure.
 */
using RalriVio.Controls;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.Globals
{
    /// <summary>
    /// Holds only static lookups and has no fields, so an instance of it carries nothing.
    /// </summary>
    public class ObjectDataManager
    {
        /// <summary>
        /// Returns the account whose accid equals id. With a non-empty list the answer comes only
        /// from that list: a list of three accounts, none with this accid, yields null, and
        /// DataAccess is not consulted.
        /// </summary>
        public static async Task<Account> GetAccount(Guid id)
        {
            try
            {
                List<Account> account = await DataManager.GetAccounts();
                // Null and empty are treated alike; either sends the lookup to DataAccess, here
                // through the with-children variant, while the list branch returns the list's own
                // object as it is.
                if (account == null || account.Count < 1)
                {
                    return await DataAccess.Account.GetWithChildrenAsync(id);
                }
                else
                {
                    // List.Find scans in order and returns the first match, or null when nothing
                    // matches; if two accounts shared an accid, the earlier one wins.
                    return account.Find(delegate (Account s) { return s.accid == id; });
                }
            }
            catch (Exception e)
            {
                // Only the message is shown; the exception type and stack are dropped and
                // execution goes on to the null return below. If ShowErrorDialog itself throws,
                // that exception leaves this method.
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            // Reached only after a caught exception, since both branches of the try return.
            return null;
        }

        /// <summary>
        /// Same list-then-fallback shape as GetAccount, keyed on customerid; GetSaleCustomers is
        /// called with false, and the fallback loads children.
        /// </summary>
        public static async Task<SaleCustomerSync> GetSaleCustomer(Guid id)
        {
            try
            {
                List<SaleCustomerSync> sc = await DataManager.GetSaleCustomers(false);
                if (sc == null || sc.Count < 1)
                {
                    return await DataAccess.SaleCustomer.GetWithChildrenAsync(id);
                }
                else
                {
                    return sc.Find(delegate (SaleCustomerSync s) { return s.customerid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on supplierid; unlike the account and customer lookups, the fallback here is plain
        /// GetAsync.
        /// </summary>
        public static async Task<PurchaseSupplier> GetPurchaseSupplier(Guid id)
        {
            try
            {
                List<PurchaseSupplier> sc = await DataManager.GetPurchaseSuppliers();
                if (sc == null || sc.Count < 1)
                {
                    return await DataAccess.PurchaseSupplier.GetAsync(id);
                }
                else
                {
                    return sc.Find(delegate (PurchaseSupplier s) { return s.supplierid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on cityid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<City> GetCity(Guid id)
        {
            try
            {
                List<City> city = await DataManager.GetCities();
                if (city == null || city.Count < 1)
                {
                    return await DataAccess.City.GetAsync(id);
                }
                else
                {
                    return city.Find(delegate (City s) { return s.cityid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// String-keyed lookup on ts_pcode; a null id returns null at once, without calling
        /// DataManager or DataAccess and without showing a dialog.
        /// </summary>
        public static async Task<TownshipDelivery> GetTownshipDelivery(string id)
        {
            if (id == null) return null;

            try
            {
                List<TownshipDelivery> td = await DataManager.GetTownshipDeliveries();
                if (td == null || td.Count < 1)
                {
                    return await DataAccess.TownshipDelivery.GetAsync(id);
                }
                else
                {
                    // String == is an ordinal, case-sensitive comparison, so an id of "abc" does
                    // not match a ts_pcode of "ABC".
                    return td.Find(delegate (TownshipDelivery s) { return s.ts_pcode == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Same early null exit as GetTownshipDelivery, matching on currid with the same
        /// case-sensitive comparison.
        /// </summary>
        public static async Task<Currency> GetCurrency(string id)
        {
            if (id == null) return null;

            try
            {
                List<Currency> currency = await DataManager.GetCurrencies();
                if (currency == null || currency.Count < 1)
                {
                    return await DataAccess.Currency.GetAsync(id);
                }
                else
                {
                    return currency.Find(delegate (Currency s) { return s.currid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Int-keyed lookup; zero or negative ids are passed on as they are, since no range check
        /// is made.
        /// </summary>
        public static async Task<PriceType> GetPriceType(int id)
        {
            try
            {
                List<PriceType> pt = await DataManager.GetPriceTypes();
                if (pt == null || pt.Count < 1)
                {
                    return await DataAccess.PriceType.GetAsync(id);
                }
                else
                {
                    // The list branch also demands that show_in_pos be true, while the fallback is
                    // given only the id. With a non-empty list, a price type whose priceid matches
                    // but whose show_in_pos is false gives null.
                    return pt.Find(delegate (PriceType s) { return s.priceid == id && s.show_in_pos == true; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        
        /// <summary>
        /// Keyed on promotionid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<Promotion> GetPromotion(Guid id)
        {
            try
            {
                List<Promotion> pm = await DataManager.GetPromotions();
                if (pm == null || pm.Count < 1)
                {
                    return await DataAccess.Promotion.GetAsync(id);
                }
                else
                {
                    return pm.Find(delegate (Promotion s) { return s.promotionid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Keyed on promotion2id, reading its own list from GetPromotion2s instead of the
        /// GetPromotion list.
        /// </summary>
        public static async Task<Promotion2> GetPromotion2(Guid id)
        {
            try
            {
                List<Promotion2> pm2 = await DataManager.GetPromotion2s();
                if (pm2 == null || pm2.Count < 1)
                {
                    return await DataAccess.Promotion2.GetAsync(id);
                }
                else
                {
                    return pm2.Find(delegate (Promotion2 s) { return s.promotion2id == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on salepersonid, with the list coming from GetSalePeople.
        /// </summary>
        public static async Task<SalePerson> GetSalePerson(Guid id)
        {
            try
            {
                List<SalePerson> sp = await DataManager.GetSalePeople();
                if (sp == null || sp.Count < 1)
                {
                    return await DataAccess.SalePerson.GetAsync(id);
                }
                else
                {
                    return sp.Find(delegate (SalePerson s) { return s.salepersonid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on itemid; the fallback loads children, as for accounts and sale customers.
        /// </summary>
        public static async Task<ItemSync> GetItem(Guid id)
        {
            try
            {
                List<ItemSync> item = await DataManager.GetItems();
                if (item == null || item.Count < 1)
                {
                    return await DataAccess.Item.GetWithChildrenAsync(id);
                }
                else
                {
                    return item.Find(delegate (ItemSync s) { return s.itemid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns every price row for one item instead of a single record.
        /// </summary>
        public static async Task<List<ItemPrice>> GetItemPriceByItem(Guid id)
        {
            try
            {
                List<ItemPrice> ip = await DataManager.GetItemPrices();
                if (ip == null || ip.Count < 1)
                {
                    return await DataAccess.ItemPrice.GetByItemAsync(id);
                }
                else
                {
                    // FindAll builds a new list; with no matching rows it is empty, not null. For
                    // rows with itemids A, B, A and an id of A, the result holds the two A rows in
                    // their original order.
                    return ip.FindAll(delegate (ItemPrice s) { return s.itemid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on groupid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<ItemGroup> GetItemGroup(Guid id)
        {
            try
            {
                List<ItemGroup> ig = await DataManager.GetItemGroups();
                if (ig == null || ig.Count < 1)
                {
                    return await DataAccess.ItemGroup.GetAsync(id);
                }
                else
                {
                    return ig.Find(delegate (ItemGroup s) { return s.groupid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on subgroupid, independent of GetItemGroup.
        /// </summary>
        public static async Task<ItemSubGroup> GetItemSubGroup(Guid id)
        {
            try
            {
                List<ItemSubGroup> isg = await DataManager.GetItemSubGroups();
                if (isg == null || isg.Count < 1)
                {
                    return await DataAccess.ItemSubGroup.GetAsync(id);
                }
                else
                {
                    return isg.Find(delegate (ItemSubGroup s) { return s.subgroupid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on rowid rather than on an item id, so this returns one barcode row, not the
        /// barcodes of an item.
        /// </summary>
        public static async Task<ItemMultiBarcode> GetItemMultiBarcode(Guid id)
        {
            try
            {
                List<ItemMultiBarcode> imb = await DataManager.GetItemMultiBarcodes();
                if (imb == null || imb.Count < 1)
                {
                    return await DataAccess.ItemMultiBarcode.GetAsync(id);
                }
                else
                {
                    return imb.Find(delegate (ItemMultiBarcode s) { return s.rowid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Keyed on warehouseid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<Warehouse> GetWarehouse(Guid id)
        {
            try
            {
                List<Warehouse> wh = await DataManager.GetWarehouses();
                if (wh == null || wh.Count < 1)
                {
                    return await DataAccess.Warehouse.GetAsync(id);
                }
                else
                {
                    return wh.Find(delegate (Warehouse s) { return s.warehouseid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Keyed on branchid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<Branch> GetBranch(Guid id)
        {
            try
            {
                List<Branch> br = await DataManager.GetBranches();
                if (br == null || br.Count < 1)
                {
                    return await DataAccess.Branch.GetAsync(id);
                }
                else
                {
                    return br.Find(delegate (Branch s) { return s.branchid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on demandid; the fallback uses GetWithChildAsync.
        /// </summary>
        public static async Task<DemandAmount> GetDemandAmount(Guid id)
        {
            try
            {
                List<DemandAmount> da = await DataManager.GetDemandAmounts();
                if (da == null || da.Count < 1)
                {
                    return await DataAccess.DemandAmount.GetWithChildAsync(id);
                }
                else
                {
                    return da.Find(delegate (DemandAmount s) { return s.demandid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns a single DemandDiscount, the first whose demandid equals id, with a
        /// GetWithChildAsync fallback.
        /// </summary>
        public static async Task<DemandDiscount> GetDemandDiscounts(Guid id)
        {
            try
            {
                List<DemandDiscount> dd = await DataManager.GetDemandDiscounts();
                if (dd == null || dd.Count < 1)
                {
                    return await DataAccess.DemandDiscount.GetWithChildAsync(id);
                }
                else
                {
                    return dd.Find(delegate (DemandDiscount s) { return s.demandid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Keyed on expensesubid, with the list coming from GetExpenseSubs.
        /// </summary>
        public static async Task<ExpenseSubGroup> GetExpenseSub(Guid id)
        {
            try
            {
                List<ExpenseSubGroup> es = await DataManager.GetExpenseSubs();
                if (es == null || es.Count < 1)
                {
                    return await DataAccess.ExpenseSubGroup.GetAsync(id);
                }
                else
                {
                    return es.Find(delegate (ExpenseSubGroup s) { return s.expensesubid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
        /// <summary>
        /// Route is written as Models.Route, which resolves to RalriVio.Models.Route from this
        /// namespace; keyed on routeid.
        /// </summary>
        public static async Task<Models.Route> GetRoute(Guid id)
        {
            try
            {
                List<Models.Route> route = await DataManager.GetRoutes();
                if (route == null || route.Count < 1)
                {
                    return await DataAccess.Route.GetAsync(id);
                }
                else
                {
                    return route.Find(delegate (Models.Route s) { return s.routeid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Finds a user either by id and password together or by id alone; both parameters are
        /// optional.
        /// </summary>
        public static async Task<UserSync> GetUser(string id = null, string pwd = null)
        {
            // With neither argument there is nothing to match, so it returns before touching
            // DataManager.
            if (id == null && pwd == null) return null;
            try
            {
                // The list is fetched before the branches, so a call with only pwd still loads it,
                // then falls through both branches and returns null.
                List<UserSync> user = await DataManager.GetUsers();
                if (id != null && pwd != null)
                {
                    if (user == null || user.Count < 1)
                    {
                        return await DataAccess.User.GetAsync(id, pwd);
                    }
                    else
                    {
                        // Both userid and pwd1 must equal the arguments exactly, case included. A
                        // right id with a wrong password gives null, and the id-only branch is not
                        // tried.
                        return user.Find(delegate (UserSync s) { return s.userid == id && s.pwd1 == pwd; });
                    }
                }
                else if (id != null)
                {
                    // With an id and no pwd, the match is on userid alone, and the fallback is the
                    // one-argument DataAccess overload.
                    if (user == null || user.Count < 1)
                    {
                        return await DataAccess.User.GetAsync(id);
                    }
                    else
                    {
                        return user.Find(delegate (UserSync s) { return s.userid == id; });
                    }
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on userlevelid; the fallback uses GetWithChildAsync.
        /// </summary>
        public static async Task<UserLevel> GetUserLevel(Guid id)
        {
            try
            {
                List<UserLevel> ul = await DataManager.GetUserLevels();
                if (ul == null || ul.Count < 1)
                {
                    return await DataAccess.UserLevel.GetWithChildAsync(id);
                }
                else
                {
                    return ul.Find(delegate (UserLevel s) { return s.userlevelid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on oid, reading the list from GetOptionVaues.
        /// </summary>
        public static async Task<OptionValue> GetOptionVaue(Guid id)
        {
            try
            {
                List<OptionValue> ov = await DataManager.GetOptionVaues();
                if (ov == null || ov.Count < 1)
                {
                    return await DataAccess.OptionValue.GetAsync(id);
                }
                else
                {
                    return ov.Find(delegate (OptionValue s) { return s.oid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Keyed on tagid, with the plain GetAsync fallback.
        /// </summary>
        public static async Task<Tag> GetTag(Guid id)
        {
            try
            {
                List<Tag> ov = await DataManager.GetTags();
                if (ov == null || ov.Count < 1)
                {
                    return await DataAccess.Tag.GetAsync(id);
                }
                else
                {
                    return ov.Find(delegate (Tag s) { return s.tagid == id; });
                }
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
            return null;
        }
    }
}
