/*
 * Opens a local SQLite database file, creates its tables, empties groups of them, and keeps a
 * "DataDamage" flag that can force a logout. InitializeAsync builds the connection once through a
 * Lazy, stores it in Variables.SQLiteConn and then creates the tables. Every other database method
 * here reads that shared field, so InitializeAsync has to complete before any of them runs. The
 * Reset methods empty the user, master, transaction and data-store tables by type and leave the
 * schema in place. SetDataDamageAsync writes the flag through DataStore; CheckDataDamageAsync
 * reads it back, alerts the user and may log them out.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RalriVio.Models;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.DataAccess
{
    /// <summary>
    /// All members are static, so there is one connection and one table set per process, shared
    /// through Variables.SQLiteConn rather than through instances of this class.
    /// </summary>
    public class DbAccess
    {
		/// <summary>
		/// File name only; DatabasePath joins it to the per-user local application data folder.
		/// </summary>
		public const string DatabaseFilename = "RalriVio.db3";
		/// <summary>
		/// ReadWrite with Create opens the file if it exists and creates it on first run;
		/// SharedCache lets connections in the same process share one page cache.
		/// </summary>
		public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

		/// <summary>
		/// Lazy runs the factory only on the first read of Value, and its default thread-safe mode
		/// makes concurrent first reads build a single connection. The third argument is
		/// sqlite-net's storeDateTimeAsTicks, so DateTime columns are written as tick counts;
		/// changing it would make existing rows read back wrongly.
		/// </summary>
		static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() => new SQLiteAsyncConnection(DatabasePath, Flags,true));

		/// <summary>
		/// Recomputed on every read rather than cached; the Lazy factory reads it once, so later
		/// changes to the folder do not move the open connection.
		/// </summary>
		public static string DatabasePath
		{
			get
			{
				var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				// Path.Combine adds the platform separator, so a base folder "base" yields
				// "base/RalriVio.db3" on Unix-like systems.
				return Path.Combine(basePath, DatabaseFilename);
			}
		}

		/// <summary>
		/// Safe to call more than once: the Lazy returns the same connection, and the table
		/// creation below only adds what is missing.
		/// </summary>
		public static async Task InitializeAsync()
		{
			// Assigning the shared field before creating tables matters because
			// CreateRequiredTablesAsync reads Variables.SQLiteConn, not the Lazy.
			Variables.SQLiteConn = lazyInitializer.Value;
			await CreateRequiredTablesAsync();
		}

		/// <summary>
		/// In sqlite-net, CreateTableAsync creates a table that does not exist and adds columns
		/// that a model has gained, but never drops tables or columns. Each await finishes before
		/// the next starts, so an exception stops the sequence and leaves the tables up to that
		/// point created. A type added here is not cleared by any reset unless it is also listed in
		/// one of the Reset methods below.
		/// </summary>
		public static async Task CreateRequiredTablesAsync()
		{
			// Required Tables For All
			await Variables.SQLiteConn.CreateTableAsync<Models.Branch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.BranchWarehouse>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Account>();
			await Variables.SQLiteConn.CreateTableAsync<Models.AccountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<UserSync>();
			await Variables.SQLiteConn.CreateTableAsync<Models.UserLevel>();
			await Variables.SQLiteConn.CreateTableAsync<Models.UserPermission>();
			await Variables.SQLiteConn.CreateTableAsync<UserForm>();
			await Variables.SQLiteConn.CreateTableAsync<UserTblLocationSync>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ItemGroup>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ItemSubGroup>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PriceType>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ItemPrice>();
			await Variables.SQLiteConn.CreateTableAsync<ItemSync>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ItemMultiBarcode>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerSync>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleCustomerItemDiscount>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleCustomerBranch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DataStore>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PrinterDataStore>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ProgramOption>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Business>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SalePerson>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SmartPay>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Warehouse>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ItemBalance>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Promotion>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PromotionItem>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PromotionBranch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Promotion2>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Promotion2Item>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Promotion2Branch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Promotion2CusType>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Route>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ExpenseGroup>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ExpenseGroupUserLevel>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ExpenseSubGroup>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DiscountOnPayment>();
			await Variables.SQLiteConn.CreateTableAsync<Models.UserInfo>();
			await Variables.SQLiteConn.CreateTableAsync<Models.City>();
			await Variables.SQLiteConn.CreateTableAsync<Models.CityRoute>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Currency>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DemandDiscount>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DemandAmount>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DemandDiscountItem>();
			await Variables.SQLiteConn.CreateTableAsync<Models.DemandAmountItem>();
			await Variables.SQLiteConn.CreateTableAsync<DemandDiscountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<DemandAmountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.OptionValue>();
			await Variables.SQLiteConn.CreateTableAsync<Models.OffDay>();
			await Variables.SQLiteConn.CreateTableAsync<Models.TownshipDelivery>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Tag>();
			await Variables.SQLiteConn.CreateTableAsync<Models.TagData>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherSync>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleVoucherDetail>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleVoucherCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleVoucherDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleVoucherDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseVoucher>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseVoucherDetail>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseVoucherCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseVoucherDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseVoucherDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseAttachment>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseSupplier>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseSupplierBranch>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseCashPaid>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Warranty>();
			await Variables.SQLiteConn.CreateTableAsync<Models.WarrantyDetail>();
			await Variables.SQLiteConn.CreateTableAsync<Models.WarrantyDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<Models.WarrantyDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<Models.WarehouseTransfer>();
			await Variables.SQLiteConn.CreateTableAsync<WarehouseTransferDetail>();
			await Variables.SQLiteConn.CreateTableAsync<Models.AccountTransfer>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleCustomerBalance>();
			await Variables.SQLiteConn.CreateTableAsync<Models.Expense>();
			await Variables.SQLiteConn.CreateTableAsync<Models.StockAdjustment>();
			await Variables.SQLiteConn.CreateTableAsync<Models.StockAdjustmentProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<Models.StockAdjustmentExpire>();
			await Variables.SQLiteConn.CreateTableAsync<Models.SaleCustomerActivity>();
			await Variables.SQLiteConn.CreateTableAsync<Models.FilterField>();
			await Variables.SQLiteConn.CreateTableAsync<Models.ChatResponseResult>();
			await Variables.SQLiteConn.CreateTableAsync<Models.TaskInfo>();
			await Variables.SQLiteConn.CreateTableAsync<Models.TaskOption>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseRequest>();
			await Variables.SQLiteConn.CreateTableAsync<Models.PurchaseRequestDetail>();
		}

		/// <summary>
		/// Empties the signed-in user's tables: user sync data, user info, permissions and location
		/// sync rows. The tables themselves remain, ready to be refilled.
		/// </summary>
		public static async Task ResetUserDataAsync()
		{
			// Deletions run one by one with no surrounding transaction, so an exception partway
			// leaves earlier tables emptied and later ones untouched.
			await Variables.SQLiteConn.DeleteAllAsync<UserSync>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.UserInfo>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.UserPermission>();
			await Variables.SQLiteConn.DeleteAllAsync<UserTblLocationSync>();
		}

		/// <summary>
		/// Empties the reference tables such as branches, accounts, items, prices, customers,
		/// promotions, routes and suppliers. Transaction rows that point at these records are not
		/// removed here, so ResetTransDataAsync is the call that clears those.
		/// </summary>
		public static async Task ResetMasterDataAsync()
		{
			// DeleteAllAsync removes every row of the mapped table in one statement and leaves the
			// table definition as it is.
			await Variables.SQLiteConn.DeleteAllAsync<Models.UserLevel>();
			await Variables.SQLiteConn.DeleteAllAsync<UserForm>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Branch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.BranchWarehouse>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Account>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.AccountBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ItemGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ItemSubGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PriceType>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ItemPrice>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemSync>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ItemMultiBarcode>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerSync>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCustomerBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCustomerItemDiscount>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Business>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SalePerson>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SmartPay>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Warehouse>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ItemBalance>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Promotion>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PromotionItem>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PromotionBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Promotion2>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Promotion2Item>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Promotion2Branch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Promotion2CusType>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Route>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ExpenseGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ExpenseGroupUserLevel>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ExpenseSubGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.DiscountOnPayment>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.City>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.CityRoute>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.Currency>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.ProgramOption>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.DemandDiscount>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.DemandAmount>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.DemandDiscountItem>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.DemandAmountItem>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.OptionValue>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.TownshipDelivery>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseSupplier>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseSupplierBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Tag>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.TagData>();
		}

		/// <summary>
		/// Empties the document tables, including sale and purchase vouchers with their details,
		/// cash receipts and payments, warranties, transfers, expenses, stock adjustments, tasks
		/// and purchase requests. Master data is left in place.
		/// </summary>
		public static async Task ResetTransDataAsync()
		{
			// Header and detail tables are cleared separately, so this list needs every child
			// table beside its parent; a detail type missing here keeps its rows after the headers
			// are gone.
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherSync>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleVoucherDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleVoucherCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleVoucherDetailProductCode>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleVoucherDetailExpire>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseVoucher>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseVoucherDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseVoucherCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseVoucherDetailProductCode>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseVoucherDetailExpire>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseAttachment>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseCashPaid>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Warranty>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.WarrantyDetail>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.WarrantyDetailExpire>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.WarrantyDetailProductCode>();
            await Variables.SQLiteConn.DeleteAllAsync<Models.WarehouseTransfer>();
			await Variables.SQLiteConn.DeleteAllAsync<WarehouseTransferDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.AccountTransfer>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCustomerBalance>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.Expense>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.StockAdjustment>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.SaleCustomerActivity>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.FilterField>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.TaskInfo>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.TaskOption>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseRequest>();
			await Variables.SQLiteConn.DeleteAllAsync<Models.PurchaseRequestDetail>();
		}

		/// <summary>
		/// Kept apart from the other resets, so clearing user, master or transaction data does not
		/// touch the DataStore table.
		/// </summary>
		public static async Task ResetDataStoreAsync()
		{
			await Variables.SQLiteConn.DeleteAllAsync<Models.DataStore>();
		}

		/// <summary>
		/// Writes the flag under the key "DataDamage"; CheckDataDamageAsync reads that same key, so
		/// the two strings must match.
		/// </summary>
		public static async Task SetDataDamageAsync(bool value)
		{
			// bool.ToString gives "True" or "False", which bool.Parse in CheckDataDamageAsync
			// reads back.
			await DataStore.SaveAsync(new Models.DataStore() { dataId = "DataDamage", data = value.ToString() });
		}

		/// <summary>
		/// Returns true only when the stored flag parses as true; a missing, blank or "False" value
		/// returns false without any prompt.
		/// </summary>
		public static async Task<bool> CheckDataDamageAsync()
		{
			// When the key is missing, the value can be null or empty, and the whitespace check
			// below handles both.
			var value = await DataStore.GetDataAsync("DataDamage");
			// bool.Parse ignores case and surrounding spaces but throws FormatException on any
			// other text, so only values written by SetDataDamageAsync are expected here.
			if (string.IsNullOrWhiteSpace(value))
				return false;
			else if (bool.Parse(value))
			{
				// Needs a running Xamarin.Forms application with a MainPage; the alert is awaited
				// so the user dismisses it before any logout starts.
				await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Variables.AppName, Resources.AppResources.DataDamageError, Resources.AppResources.OK);
				// Logout and the switch to the login page happen only when UserManager allows it;
				// otherwise the user stays on the current page.
				if (await UserManager.IsValidToLogout())
				{
					await Functions.Logout();
					// Replacing MainPage drops the current navigation stack, so the user cannot go
					// back to the screens used before the logout.
					Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
				}
				// True is returned whether or not the logout ran, so callers learn that the data
				// is flagged as damaged even when the user stays signed in.
				return true;
			}
			else
				return false;
		}		
	}
}
