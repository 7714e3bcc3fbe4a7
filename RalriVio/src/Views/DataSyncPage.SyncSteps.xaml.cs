/*
 * Every upload step hands Upload its progress row, its list of local records and a per-record
 * callback that returns true when the server took the record. A step can also pass a callback that
 * deletes the synced rows afterwards. LoadLatestDataFromServer hands Download, for each kind, a
 * server read, a table insert and the DataManager list to refill. Both helpers write their outcome
 * to the row, and any failure sets the page's IsFail.
 */
using Model;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.Views
{
    /// <summary>
    /// The steps of SyncData: each upload sends the unsynced local records of one kind to the
    /// server and, for every record the server takes, clears its dirty flag and then removes the
    /// synced rows, and raises the refresh flag of the list that showed them; LoadLatestDataFromServer
    /// then downloads the master data again. Each step shows its progress on its row (done/total,
    /// running, success or fail).
    /// </summary>
    public partial class DataSyncPage
    {
        #region Uploads

        /// <summary>
        /// No delete callback is passed, so synced customers stay in the local table with dirty
        /// cleared. A save result of 0 or less leaves the customer dirty and counts it as failed.
        /// </summary>
        private async Task StartSyncCustomer()
        {
            await Upload(fCustomer, Customers, async c =>
            {
                if (await APIAccess.sale_customer.Save(c) <= 0) return false;
                c.dirty = false;
                await DataAccess.SaleCustomer.UpdateAsync(c);
                return true;
            });
        }

        /// <summary>
        /// Sale vouchers go as the entry page sends them online; a voucher the server refuses as
        /// changed there (-2) is dropped locally and listed in ErrorSaleVouchers.
        /// </summary>
        private async Task StartSync()
        {
            await Upload(fVoucher, SaleVouchers, async v =>
            {
                // When DoProcessWithInternetAccess returns false, nothing is sent and the voucher
                // counts as failed.
                if (!await SaleManager.DoProcessWithInternetAccess(v)) return false;
                int result = await APIAccess.sale_voucher.SaveFromDesktop(v);
                // A voucher refused with -2 is deleted locally and kept in ErrorSaleVouchers.
                // Because -2 is also 0 or less, the next check still returns false, so the row
                // fails.
                if (result == -2)
                {
                    ErrorSaleVouchers.Add(v);
                    await DataAccess.SaleVoucher.DeleteAsync(v.voucherid);
                }
                if (result <= 0) return false;
                // The success handling runs before the local copy is deleted.
                await SaleManager.SuccessVoucherSave(v);
                await DataAccess.SaleVoucher.DeleteAsync(v.voucherid);
                return true;
            });
            // Raised after the upload whether or not every voucher went.
            ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
        }

        /// <summary>
        /// Same flow as StartSync, for purchase vouchers and their own error list.
        /// </summary>
        private async Task StartSyncForPurchaseVoucher()
        {
            await Upload(fPurchaseVoucher, PurchaseVouchers, async v =>
            {
                if (!await PurchaseManager.DoProcessWithInternetAccess(v)) return false;
                int result = await APIAccess.purchase_voucher.SaveFromDesktop(v);
                if (result == -2)
                {
                    ErrorPurchaseVouchers.Add(v);
                    await DataAccess.PurchaseVoucher.DeleteAsync(v.voucherid);
                }
                if (result <= 0) return false;
                await PurchaseManager.SuccessVoucherSave(v);
                await DataAccess.PurchaseVoucher.DeleteAsync(v.voucherid);
                return true;
            });
            ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = true;
        }

        /// <summary>
        /// A warranty goes with its lines; it counts as synced only when every line is taken too.
        /// </summary>
        private async Task StartSyncWarranty()
        {
            await Upload(fWarranty, Warranties, async w =>
            {
                if (await APIAccess.warranty.Save(w) <= 0) return false;
                // A line's failed save returns false in the middle of the loop. The lines already
                // sent stay clean, while the header stays dirty.
                foreach (var detail in WarrantyDetails.Where(d => d.warrantyid == w.warrantyid))
                {
                    if (await APIAccess.warranty_detail.Save(detail) <= 0) return false;
                    detail.dirty = false;
                    await DataAccess.WarrantyDetail.UpdateAsync(detail);
                }
                w.dirty = false;
                await DataAccess.Warranty.UpdateAsync(w);
                return true;
            }, async () =>
            {
                // The synced lines are deleted before the synced headers.
                await DataAccess.WarrantyDetail.DeleteSyncWarrantyDetail();
                await DataAccess.Warranty.DeleteSyncWarranty();
            });
            ShouldRefresh.IsShouldRefreshWarranty = true;
        }

        private async Task StartSyncTaskInfo()
        {
            await Upload(fTaskInfo, TaskInfos, async t =>
            {
                // a task not yet on the server takes its manual id from the server when first sent, as the online save does
                if (!t.is_serverdata) t.manualid = APIAccess.Shared.Helper.GenerateNewStringId(Variables.CounterId, "task", "manualid");
                // For a task not yet on the server, the manual id is set just before this send.
                if (await APIAccess.task.Save(t) <= 0) return false;
                t.dirty = false;
                await DataAccess.TaskInfo.UpdateAsync(t);
                return true;
            }, DataAccess.TaskInfo.DeleteSyncStockAdjustment);
            ShouldRefresh.IsShouldRefreshTaskInfo = true;
        }

        private async Task StartSyncPurchaseRequest()
        {
            await Upload(fPurchaseRequest, PurchaseRequests, async r =>
            {
                if (await APIAccess.purchase_request.Save(r) <= 0) return false;
                r.dirty = false;
                await DataAccess.PurchaseRequest.UpdateAsync(r);
                return true;
            }, DataAccess.PurchaseRequest.DeleteSyncPurchaseRequest);
            ShouldRefresh.IsShouldRefreshPurchaseRequest = true;
        }

        private async Task StartSyncForCreditPayment()
        {
            await Upload(fCreditPayment, CreditPayments, async c =>
            {
                // a receipt not yet on the server takes a new number from the server, as SaveCreditPayment does
                if (!c.is_serverdata)
                    c.cash_receive_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(Functions.GetCashReceivePrefixByInvtype(c.invtype) + Variables.CounterId, "sale_cash_receive", "cash_receive_ref_id");
                // Only a receipt whose save returns a positive result has its dirty flag cleared.
                if (await APIAccess.sale_cash_receive.Save(c) <= 0) return false;
                c.dirty = false;
                await DataAccess.SaleCashReceive.UpdateAsync(c);
                return true;
            }, DataAccess.SaleCashReceive.DeleteSyncSaleCashReceive);
            ShouldRefresh.IsShouldRefreshOfflineCreditPayment = true;
        }

        private async Task StartSyncForAccountTransfer()
        {
            await Upload(fAccountTransfer, AccountTransfers, async a =>
            {
                if (await APIAccess.account_transfer.Save(a) <= 0) return false;
                a.dirty = false;
                await DataAccess.AccountTransfer.UpdateAsync(a);
                return true;
            }, DataAccess.AccountTransfer.DeleteSyncAccountTransfer);
            ShouldRefresh.IsShouldRefreshAccountTransfer = true;
        }

        private async Task StartSyncForExpense()
        {
            await Upload(fExpense, Expenses, async e =>
            {
                if (await APIAccess.expense.Save(e) <= 0) return false;
                e.dirty = false;
                await DataAccess.Expense.UpdateAsync(e);
                return true;
            }, DataAccess.Expense.DeleteSyncExpense);
            ShouldRefresh.IsShouldRefreshExpense = true;
        }

        /// <summary>
        /// Uploads the StockAdjustments list on the fStockAdjustment row.
        /// </summary>
        private async Task StartSyncForOtherIncome()
        {
            await Upload(fStockAdjustment, StockAdjustments, async s =>
            {
                if (await APIAccess.stock_adjustment.Save(s) <= 0) return false;
                s.dirty = false;
                await DataAccess.StockAdjustment.UpdateAsync(s);
                return true;
            }, DataAccess.StockAdjustment.DeleteSyncStockAdjustment);
            ShouldRefresh.IsShouldRefreshStockAdjustment = true;
        }

        /// <summary>
        /// Sends each record; a record whose save fails or throws stays unsynced (and the row
        /// fails), the others are counted as done.
        /// </summary>
        private async Task Upload<T>(SyncFrame frame, List<T> records, Func<T, Task<bool>> save, Func<Task> deleteSynced = null)
        {
            frame.Status = Status.Running;
            int done = 0;
            string error = null;
            // Iterates over a copy, so the loop is not disturbed if the list changes while a save
            // is awaited.
            foreach (var record in records.ToList())
            {
                try
                {
                    // A false result records the generic save-failed text only when no error is
                    // set yet. A thrown exception overwrites any earlier message, so the row shows
                    // the last exception or else the first refusal.
                    if (await save(record)) done++;
                    else error = error ?? RalriVio.Resources.AppResources.SaveUnsuccess;
                }
                catch (Exception ex)
                {
                    error = Logger.GetInnerMessage(ex);
                    Logger.Log(ex, nameof(DataSyncPage));
                }
                // Updated after every record, failed or not. For example, with 3 records and the
                // second refused, the row shows 1/3, 1/3 and then 2/3.
                frame.SyncCount = $"{done}/{records.Count}";
            }
            try
            {
                // The delete callback runs even when some records failed.
                if (deleteSynced != null) await deleteSynced();
            }
            catch (Exception ex)
            {
                // A failing delete replaces any earlier save error and fails the row.
                error = Logger.GetInnerMessage(ex);
            }
            frame.Error = error;
            ShowResult(frame, error == null);
            // IsFail is set here but never cleared, so one failed kind marks the whole sync as
            // failed.
            if (error != null) IsFail = true;
        }

        /// <summary>Success and Fail only show their icon, so the row's spinner is stopped first.</summary>
        private static void ShowResult(SyncFrame frame, bool success)
        {
            frame.Status = Status.NotRunning;
            frame.Status = success ? Status.Success : Status.Fail;
        }

        #endregion

        #region Download

        /// <summary>
        /// Downloads the master data the way login does (branch-wide where login asks by branch),
        /// replaces the local tables and the in-memory lists, and records the time as SyncAt when
        /// every kind came down.
        /// </summary>
        private async Task LoadLatestDataFromServer()
        {
            // With no signed-in user, nothing downloads, no row changes and SyncAt is not written.
            if (Variables.CurrentUser == null) return;
            var branchid = Variables.CurrentUser.branchid;
            var failed = false;

            // The right side is always evaluated, so every kind is still downloaded after an
            // earlier one fails; failed ends true if any of them did.
            failed |= !await Download<user_tbl, UserSync>(fUser, () => APIAccess.user_tbl.GetAsync(), DataAccess.User.InsertAsync, DataManager.Users);
            failed |= !await Download<user_level, UserLevel>(fUserLevel, () => APIAccess.user_level.GetAsync(), DataAccess.UserLevel.InsertAsync, DataManager.User_Levels);
            failed |= !await Download<account, Account>(fAccount, () => APIAccess.account.GetAsync(), DataAccess.Account.InsertAsync, DataManager.Accounts);
            failed |= !await Download<branch, Branch>(fBranch, () => APIAccess.branch.GetAsync(), DataAccess.Branch.InsertAsync, DataManager.Branches);
            failed |= !await Download<route, Route>(fRoute, () => APIAccess.route.GetAsync(), DataAccess.Route.InsertAsync, DataManager.Routes);
            failed |= !await Download<city, City>(fCity, () => APIAccess.city.GetAsync(), DataAccess.City.InsertAsync, DataManager.Cities);
            failed |= !await Download<township_delivery, TownshipDelivery>(fTownshipDelivery, () => APIAccess.township_delivery.GetAsync(), DataAccess.TownshipDelivery.InsertAsync, DataManager.TownshipDeliveries);
            failed |= !await Download<currency, Currency>(fCurrency, () => APIAccess.currency.GetAsync(), DataAccess.Currency.InsertAsync, DataManager.Currencies);
            // Sale people, price types, items, demand discounts, demand amounts and discounts on
            // payment are asked for by the user's branch; the other kinds are read whole.
            failed |= !await Download<sale_person, SalePerson>(fSalePerson, () => APIAccess.sale_person.GetByBranch(branchid), DataAccess.SalePerson.InsertAsync, DataManager.Sale_People);
            failed |= !await Download<purchase_supplier, PurchaseSupplier>(fSupplier, () => APIAccess.purchase_supplier.GetAsync(), DataAccess.PurchaseSupplier.InsertAsync, DataManager.Purchase_Suppliers);
            failed |= !await Download<price_type, PriceType>(fPriceLevel, () => APIAccess.price_type.GetByBranchAsync(branchid), DataAccess.PriceType.InsertAsync, DataManager.Price_Types);
            failed |= !await Download<item, ItemSync>(fItem, () => APIAccess.item.GetByBranchAsync(branchid), DataAccess.Item.InsertAsync, DataManager.Items);
            failed |= !await Download<item_multi_barcode, ItemMultiBarcode>(fItemMultiBarcode, () => APIAccess.item_multi_barcode.GetAsync(), DataAccess.ItemMultiBarcode.InsertAsync, DataManager.Item_Multi_Barcodes);
            failed |= !await Download<demand_discount, DemandDiscount>(fDemandDiscount, () => APIAccess.demand_discount.GetByBranchAsync(branchid), DataAccess.DemandDiscount.InsertAsync, DataManager.Demand_Discounts);
            failed |= !await Download<demand_amount, DemandAmount>(fDemandAmount, () => APIAccess.demand_amount.GetByBranchAsync(branchid), DataAccess.DemandAmount.InsertAsync, DataManager.Demand_Amounts);
            failed |= !await Download<discount_onpayment, DiscountOnPayment>(fDiscountOnPayment, () => APIAccess.discount_onpayment.GetByActiveBranchAsync(branchid), DataAccess.DiscountOnPayment.InsertAsync, DataManager.Discount_On_Payments);
            failed |= !await Download<promotion, Promotion>(fPromotion, () => APIAccess.promotion.GetAsync(), DataAccess.Promotion.InsertAsync, DataManager.Promotions);
            failed |= !await Download<promotion2, Promotion2>(fPromotion2, () => APIAccess.promotion2.GetAsync(), DataAccess.Promotion2.InsertAsync, DataManager.Promotion2s);
            failed |= !await Download<program_option, ProgramOption>(fOptions, () => APIAccess.program_option.GetAsync(), DataAccess.ProgramOption.InsertAsync, DataManager.Program_Options);
            failed |= !await Download<warehouse, Warehouse>(fWarehouse, () => APIAccess.warehouse.GetAsync(), DataAccess.Warehouse.InsertAsync, DataManager.Warehouses);
            failed |= !await Download<option_value, OptionValue>(fOptionVaue, () => APIAccess.option_value.GetAsync(), DataAccess.OptionValue.InsertAsync, DataManager.Option_Values);
            failed |= !await Download<tag, Tag>(fTags, () => APIAccess.tag.Get(), DataAccess.Tag.InsertAsync, DataManager.Tags);
            failed |= !await Download<offday, OffDay>(fOffDay, () => APIAccess.offday.GetAsync(), DataAccess.OffDay.InsertAsync, DataManager.OffDays);
            // the SmartPay settings that PaymentDetailPage offers; the page has no row of its own for them
            failed |= !await Download<smart_pay, SmartPay>(new SyncFrame(), () => APIAccess.smart_pay.Get(), DataAccess.SmartPay.InsertAsync, new List<SmartPay>());

            // the customers' own item discounts ("fixed discounts")
            fFixedDiscount.Status = Status.Running;
            // DataManager loads the fixed discounts itself. An exception fails their row and the
            // whole download.
            try
            {
                await DataManager.GetSaleCustomerItemDiscountsFromCloud();
                ShowResult(fFixedDiscount, true);
            }
            catch (Exception ex)
            {
                fFixedDiscount.Error = Logger.GetInnerMessage(ex);
                ShowResult(fFixedDiscount, false);
                failed = true;
            }

            // After any failure, SyncAt keeps its earlier value and the page is marked failed.
            if (failed)
            {
                IsFail = true;
                return;
            }
            // The time is stored as text in the current culture's format.
            await DataAccess.DataStore.SaveAsync(new DataStore() { dataId = "SyncAt", data = DateTime.Now.ToString() });
        }

        private async Task<bool> Download<TModel, TLocal>(SyncFrame frame, Func<Task<IEnumerable<TModel>>> get, Func<IEnumerable<TLocal>, Task> save, List<TLocal> cache)
        {
            frame.Status = Status.Running;
            try
            {
                // ToDerived turns the server rows into the local type. A null reply becomes an
                // empty list, which still empties the local table.
                var list = (await get())?.ToDerived<TModel, TLocal>() ?? new List<TLocal>();
                // The table is emptied before the insert. If the insert throws, the table can be
                // left empty or partial, while the in-memory list keeps its old items because it
                // is replaced only after the save.
                await Variables.SQLiteConn.DeleteAllAsync<TLocal>();
                await save(list);
                cache.Clear();
                cache.AddRange(list);
                // Shows only the number of rows, for example "120", not the done/total form used
                // by uploads.
                frame.SyncCount = list.Count.ToString();
                ShowResult(frame, true);
                return true;
            }
            catch (Exception ex)
            {
                frame.Error = Logger.GetInnerMessage(ex);
                ShowResult(frame, false);
                // The tag names the local type; for items this gives "DataSyncPage.ItemSync".
                Logger.Log(ex, nameof(DataSyncPage) + "." + typeof(TLocal).Name);
                return false;
            }
        }

        #endregion
    }
}
