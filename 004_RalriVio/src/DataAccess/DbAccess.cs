using System;
using System.IO;
using System.Threading.Tasks;
using RalriVio.Models;
using RalriVio.Globals;
using SQLite;

namespace RalriVio.DataAccess
{
    /// <summary>
    /// Owns the app's single SQLite connection and the table layout, and offers bulk wipes grouped
    /// by data kind (user, master, transaction, stored settings) plus a persisted data-damage flag.
    /// </summary>
    public class DbAccess
    {
		public const string DatabaseFilename = "RalriVio.db3";
		/// <summary>
		/// Create lets the first run make the file; SharedCache lets connections in the process
		/// share one page cache.
		/// </summary>
		public const SQLiteOpenFlags Flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

		/// <summary>
		/// Lazy so the connection is opened only on first use and the same instance is reused. The
		/// third argument asks SQLite-net to store DateTime values as ticks, so existing date
		/// columns depend on it staying the same.
		/// </summary>
		static readonly Lazy<SQLiteAsyncConnection> lazyInitializer = new Lazy<SQLiteAsyncConnection>(() => new SQLiteAsyncConnection(DatabasePath, Flags,true));

		public static string DatabasePath
		{
			get
			{
				var basePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				return Path.Combine(basePath, DatabaseFilename);
			}
		}

		/// <summary>
		/// Must run before any other member here, because every query goes through
		/// Variables.SQLiteConn, which is null until this assigns it.
		/// </summary>
		public static async Task InitializeAsync()
		{
			Variables.SQLiteConn = lazyInitializer.Value;
			await CreateRequiredTablesAsync();
		}

		/// <summary>
		/// CreateTableAsync creates a missing table and adds new columns to an existing one, so
		/// running this on every start is how model changes reach installed databases. It never
		/// drops or renames columns. A model left out of this list has no table, and queries on it
		/// fail.
		/// </summary>
		public static async Task CreateRequiredTablesAsync()
		{
			// Required Tables For All
			await Variables.SQLiteConn.CreateTableAsync<Branch>();
			await Variables.SQLiteConn.CreateTableAsync<BranchWarehouse>();
			await Variables.SQLiteConn.CreateTableAsync<Account>();
			await Variables.SQLiteConn.CreateTableAsync<AccountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<UserSync>();
			await Variables.SQLiteConn.CreateTableAsync<UserLevel>();
			await Variables.SQLiteConn.CreateTableAsync<UserPermission>();
			await Variables.SQLiteConn.CreateTableAsync<UserForm>();
			await Variables.SQLiteConn.CreateTableAsync<UserTblLocationSync>();
			await Variables.SQLiteConn.CreateTableAsync<ItemGroup>();
			await Variables.SQLiteConn.CreateTableAsync<ItemSubGroup>();
			await Variables.SQLiteConn.CreateTableAsync<PriceType>();
			await Variables.SQLiteConn.CreateTableAsync<ItemPrice>();
			await Variables.SQLiteConn.CreateTableAsync<ItemSync>();
			await Variables.SQLiteConn.CreateTableAsync<ItemMultiBarcode>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerSync>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerItemDiscount>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerBranch>();
			// Qualified because the DataStore helper used below shares this name.
			await Variables.SQLiteConn.CreateTableAsync<Models.DataStore>();
			await Variables.SQLiteConn.CreateTableAsync<PrinterDataStore>();
			await Variables.SQLiteConn.CreateTableAsync<ProgramOption>();
			await Variables.SQLiteConn.CreateTableAsync<Business>();
			await Variables.SQLiteConn.CreateTableAsync<SalePerson>();
			await Variables.SQLiteConn.CreateTableAsync<SmartPay>();
			await Variables.SQLiteConn.CreateTableAsync<Warehouse>();
			await Variables.SQLiteConn.CreateTableAsync<ItemBalance>();
			await Variables.SQLiteConn.CreateTableAsync<Promotion>();
			await Variables.SQLiteConn.CreateTableAsync<PromotionItem>();
			await Variables.SQLiteConn.CreateTableAsync<PromotionBranch>();
			await Variables.SQLiteConn.CreateTableAsync<Promotion2>();
			await Variables.SQLiteConn.CreateTableAsync<Promotion2Item>();
			await Variables.SQLiteConn.CreateTableAsync<Promotion2Branch>();
			await Variables.SQLiteConn.CreateTableAsync<Promotion2CusType>();
			await Variables.SQLiteConn.CreateTableAsync<Route>();
			await Variables.SQLiteConn.CreateTableAsync<ExpenseGroup>();
			await Variables.SQLiteConn.CreateTableAsync<ExpenseGroupUserLevel>();
			await Variables.SQLiteConn.CreateTableAsync<ExpenseSubGroup>();
			await Variables.SQLiteConn.CreateTableAsync<DiscountOnPayment>();
			await Variables.SQLiteConn.CreateTableAsync<UserInfo>();
			await Variables.SQLiteConn.CreateTableAsync<City>();
			await Variables.SQLiteConn.CreateTableAsync<CityRoute>();
			await Variables.SQLiteConn.CreateTableAsync<Currency>();
			await Variables.SQLiteConn.CreateTableAsync<DemandDiscount>();
			await Variables.SQLiteConn.CreateTableAsync<DemandAmount>();
			await Variables.SQLiteConn.CreateTableAsync<DemandDiscountItem>();
			await Variables.SQLiteConn.CreateTableAsync<DemandAmountItem>();
			await Variables.SQLiteConn.CreateTableAsync<DemandDiscountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<DemandAmountBranch>();
			await Variables.SQLiteConn.CreateTableAsync<OptionValue>();
			await Variables.SQLiteConn.CreateTableAsync<OffDay>();
			await Variables.SQLiteConn.CreateTableAsync<TownshipDelivery>();
			await Variables.SQLiteConn.CreateTableAsync<Tag>();
			await Variables.SQLiteConn.CreateTableAsync<TagData>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherSync>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherDetail>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<SaleVoucherDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseVoucher>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseVoucherDetail>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseVoucherCashReceive>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseVoucherDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseVoucherDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseAttachment>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseSupplier>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseSupplierBranch>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseCashPaid>();
			await Variables.SQLiteConn.CreateTableAsync<Warranty>();
			await Variables.SQLiteConn.CreateTableAsync<WarrantyDetail>();
			await Variables.SQLiteConn.CreateTableAsync<WarrantyDetailExpire>();
			await Variables.SQLiteConn.CreateTableAsync<WarrantyDetailProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<WarehouseTransfer>();
			await Variables.SQLiteConn.CreateTableAsync<WarehouseTransferDetail>();
			await Variables.SQLiteConn.CreateTableAsync<AccountTransfer>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerBalance>();
			await Variables.SQLiteConn.CreateTableAsync<Expense>();
			await Variables.SQLiteConn.CreateTableAsync<StockAdjustment>();
			await Variables.SQLiteConn.CreateTableAsync<StockAdjustmentProductCode>();
			await Variables.SQLiteConn.CreateTableAsync<StockAdjustmentExpire>();
			await Variables.SQLiteConn.CreateTableAsync<SaleCustomerActivity>();
			await Variables.SQLiteConn.CreateTableAsync<FilterField>();
			await Variables.SQLiteConn.CreateTableAsync<ChatResponseResult>();
			await Variables.SQLiteConn.CreateTableAsync<TaskInfo>();
			await Variables.SQLiteConn.CreateTableAsync<TaskOption>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseRequest>();
			await Variables.SQLiteConn.CreateTableAsync<PurchaseRequestDetail>();
		}

		/// <summary>
		/// Clears only the signed-in user's rows; master and transaction data stay, so a new login
		/// can reuse them.
		/// </summary>
		public static async Task ResetUserDataAsync()
		{
			await Variables.SQLiteConn.DeleteAllAsync<UserSync>();
			await Variables.SQLiteConn.DeleteAllAsync<UserInfo>();
			await Variables.SQLiteConn.DeleteAllAsync<UserPermission>();
			await Variables.SQLiteConn.DeleteAllAsync<UserTblLocationSync>();
		}

		/// <summary>
		/// Master data is the reference set fetched from the server. Each table that
		/// CreateRequiredTablesAsync adds in this group needs a matching line here, or stale rows
		/// survive a reset. The deletes are separate statements with no transaction around them, so
		/// a failure part way leaves some tables cleared and others not.
		/// </summary>
		public static async Task ResetMasterDataAsync()
		{
			await Variables.SQLiteConn.DeleteAllAsync<UserLevel>();
			await Variables.SQLiteConn.DeleteAllAsync<UserForm>();
			await Variables.SQLiteConn.DeleteAllAsync<Branch>();
			await Variables.SQLiteConn.DeleteAllAsync<BranchWarehouse>();
			await Variables.SQLiteConn.DeleteAllAsync<Account>();
			await Variables.SQLiteConn.DeleteAllAsync<AccountBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemSubGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<PriceType>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemPrice>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemSync>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemMultiBarcode>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerSync>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerItemDiscount>();
			await Variables.SQLiteConn.DeleteAllAsync<Business>();
			await Variables.SQLiteConn.DeleteAllAsync<SalePerson>();
			await Variables.SQLiteConn.DeleteAllAsync<SmartPay>();
			await Variables.SQLiteConn.DeleteAllAsync<Warehouse>();
			await Variables.SQLiteConn.DeleteAllAsync<ItemBalance>();
			await Variables.SQLiteConn.DeleteAllAsync<Promotion>();
			await Variables.SQLiteConn.DeleteAllAsync<PromotionItem>();
			await Variables.SQLiteConn.DeleteAllAsync<PromotionBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Promotion2>();
			await Variables.SQLiteConn.DeleteAllAsync<Promotion2Item>();
			await Variables.SQLiteConn.DeleteAllAsync<Promotion2Branch>();
			await Variables.SQLiteConn.DeleteAllAsync<Promotion2CusType>();
			await Variables.SQLiteConn.DeleteAllAsync<Route>();
			await Variables.SQLiteConn.DeleteAllAsync<ExpenseGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<ExpenseGroupUserLevel>();
			await Variables.SQLiteConn.DeleteAllAsync<ExpenseSubGroup>();
			await Variables.SQLiteConn.DeleteAllAsync<DiscountOnPayment>();
			await Variables.SQLiteConn.DeleteAllAsync<City>();
            await Variables.SQLiteConn.DeleteAllAsync<CityRoute>();
            await Variables.SQLiteConn.DeleteAllAsync<Currency>();
			await Variables.SQLiteConn.DeleteAllAsync<ProgramOption>();
            await Variables.SQLiteConn.DeleteAllAsync<DemandDiscount>();
			await Variables.SQLiteConn.DeleteAllAsync<DemandAmount>();
			await Variables.SQLiteConn.DeleteAllAsync<DemandDiscountItem>();
			await Variables.SQLiteConn.DeleteAllAsync<DemandAmountItem>();
			await Variables.SQLiteConn.DeleteAllAsync<OptionValue>();
			await Variables.SQLiteConn.DeleteAllAsync<TownshipDelivery>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseSupplier>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseSupplierBranch>();
			await Variables.SQLiteConn.DeleteAllAsync<Tag>();
			await Variables.SQLiteConn.DeleteAllAsync<TagData>();
		}

		/// <summary>
		/// Clears vouchers, transfers, adjustments and other transactions. Child tables are deleted
		/// here along with their headers, so no orphan detail rows are left behind. Like the master
		/// reset, this is not atomic.
		/// </summary>
		public static async Task ResetTransDataAsync()
		{
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherSync>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherDetailProductCode>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleVoucherDetailExpire>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseVoucher>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseVoucherDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseVoucherCashReceive>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseVoucherDetailProductCode>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseVoucherDetailExpire>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseAttachment>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseCashPaid>();
			await Variables.SQLiteConn.DeleteAllAsync<Warranty>();
            await Variables.SQLiteConn.DeleteAllAsync<WarrantyDetail>();
            await Variables.SQLiteConn.DeleteAllAsync<WarrantyDetailExpire>();
            await Variables.SQLiteConn.DeleteAllAsync<WarrantyDetailProductCode>();
            await Variables.SQLiteConn.DeleteAllAsync<WarehouseTransfer>();
			await Variables.SQLiteConn.DeleteAllAsync<WarehouseTransferDetail>();
			await Variables.SQLiteConn.DeleteAllAsync<AccountTransfer>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerBalance>();
			await Variables.SQLiteConn.DeleteAllAsync<Expense>();
			await Variables.SQLiteConn.DeleteAllAsync<StockAdjustment>();
			await Variables.SQLiteConn.DeleteAllAsync<SaleCustomerActivity>();
			await Variables.SQLiteConn.DeleteAllAsync<FilterField>();
			await Variables.SQLiteConn.DeleteAllAsync<TaskInfo>();
			await Variables.SQLiteConn.DeleteAllAsync<TaskOption>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseRequest>();
			await Variables.SQLiteConn.DeleteAllAsync<PurchaseRequestDetail>();
		}

		/// <summary>
		/// Also removes the DataDamage flag and any other key/value settings held in the DataStore
		/// table.
		/// </summary>
		public static async Task ResetDataStoreAsync()
		{
			await Variables.SQLiteConn.DeleteAllAsync<Models.DataStore>();
		}

		/// <summary>
		/// Stored as the text of bool.ToString(), "True" or "False", which is the form
		/// CheckDataDamageAsync parses back.
		/// </summary>
		public static async Task SetDataDamageAsync(bool value)
		{
			await DataStore.SaveAsync(new Models.DataStore() { dataId = "DataDamage", data = value.ToString() });
		}

		/// <summary>
		/// Returns true only when the flag is stored as true. In that case it alerts the user and,
		/// when allowed, logs out and shows the login page. A missing or blank value means no
		/// damage.
		/// </summary>
		public static async Task<bool> CheckDataDamageAsync()
		{
			var value = await DataStore.GetDataAsync("DataDamage");
			// Covers a fresh install or a cleared DataStore, where the key has never been written.
			if (string.IsNullOrWhiteSpace(value))
				return false;
			else if (bool.Parse(value))
			{
				// Needs a MainPage to be set already, so this cannot be called before the UI is
				// up.
				await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Variables.AppName, Resources.AppResources.DataDamageError, Resources.AppResources.OK);
				// When logout is not allowed, the alert is still shown and the method still
				// returns true, so the caller must stop further work itself.
				if (await UserManager.IsValidToLogout())
				{
					await Functions.Logout();
					// Replacing MainPage drops the whole navigation stack, so the user cannot go
					// back into the damaged session.
					Xamarin.Forms.Application.Current.MainPage = new Views.LoginPage();
				}
				return true;
			}
			else
				return false;
		}		
	}
}
