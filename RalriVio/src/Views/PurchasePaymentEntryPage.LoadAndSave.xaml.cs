/*
 * Loads, saves, prints, previews and deletes one purchase cash payment for the page. Loading asks
 * the server first and falls back to the local database when the server returns nothing. Both load
 * paths set PurchaseCashPaid, the decimal format and the visibility of the exchange-rate and
 * account sections. Save checks the record by invtype, asks for confirmation, then goes through
 * CheckSignOption. That method opens a signature popup only when cloud storage is used and no
 * local signature image exists; otherwise it goes straight to SaveData or Print. Local writes and
 * deletes share Variables.semaphore, and the isBusy, IsPrinting and IsOpenedSignaturePopup flags
 * stop each flow from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.Helpers;
using DataAccess = RalriVio.DataAccess;

namespace RalriVio.Views
{
    public partial class PurchasePaymentEntryPage : ContentPage
    {
        #region Methods

        /// <summary>
        /// Guid.Parse throws if CashPaidId is not a GUID; that exception, like any API failure,
        /// lands in the catch and is shown as an error. The loading dialog is hidden in finally on
        /// every path, including the offline fallback.
        /// </summary>
        private async Task GetPurchaseCashPaidOnlineData()
        {
            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading);

                // A null API result sends the load to the local copy instead. The offline method
                // shows no loading dialog of its own, so the one opened here stays up until this
                // method's finally.
                var purchase_cash_paid = (await APIAccess.purchase_cash_paid.GetAsync(Guid.Parse(CashPaidId)))?.ToDerived<Model.purchase_cash_paid, PurchaseCashPaid>();
                if (purchase_cash_paid == null)
                {
                    await GetPurchaseCashPaidOfflineData();
                    return;
                }

                // Account and currency are looked up only when their ids are set, while the
                // supplier is always looked up.
                if (purchase_cash_paid.accid != null)
                {
                    purchase_cash_paid.account = await ObjectDataManager.GetAccount(purchase_cash_paid.accid);
                }
                purchase_cash_paid.supplier = await ObjectDataManager.GetPurchaseSupplier(purchase_cash_paid.supplierid);
                if (purchase_cash_paid.currid != null)
                {
                    purchase_cash_paid.currency = await ObjectDataManager.GetCurrency(purchase_cash_paid.currid);
                }
                // is_serverdata marks the record as loaded from the server. The value returned by
                // CloneObj becomes the page's PurchaseCashPaid.
                purchase_cash_paid.is_serverdata = true;
                PurchaseCashPaid = Functions.CloneObj(purchase_cash_paid);
                DecFormatBySelectedCurr = Functions.GetDecFormat(PurchaseCashPaid.currid);

                // The exchange-rate row is shown only when the payment's currency differs from the
                // default currency.
                slExchangeRate.IsVisible = PurchaseCashPaid.currid != Variables.DefaultCurrencyId;

                // When this call returns null, both lists keep their previous contents and
                // FilterData is not run.
                var purchase_voucher_cash_receive_list = (await APIAccess.purchase_voucher.GetPurchaseVoucherCashPayment(Guid.Parse(CashPaidId)))?.ToDerived<Model.purchase_voucher_cashreceive, PurchaseVoucherCashReceive>();
                if (purchase_voucher_cash_receive_list != null)
                {
                    PurchaseVoucherCashReceiveList.Clear();
                    PurchaseVoucherCashReceiveList.AddRange(purchase_voucher_cash_receive_list);

                    // Vouchers are requested by the voucherid of every allocation.
                    // PurchaseVouchers is cleared even if this call returns null, so vouchers from
                    // an earlier load cannot remain.
                    var purchase_voucher_list = (await APIAccess.purchase_voucher.Gets(PurchaseVoucherCashReceiveList.Select(c => c.voucherid).ToArray()))?.ToDerived<Model.purchase_voucher, PurchaseVoucher>();
                    PurchaseVouchers.Clear();
                    if (purchase_voucher_list != null) PurchaseVouchers.AddRange(purchase_voucher_list);
                    FilterData();
                }

                slAccount.IsVisible = PurchaseCashPaid.accid != null;
                UpdateUIVisible();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// If no local record exists, the method returns quietly and leaves the page state
        /// unchanged. Errors are shown but not rethrown, so the online caller continues to its
        /// finally.
        /// </summary>
        private async Task GetPurchaseCashPaidOfflineData()
        {
            try
            {
                var purchase_cash_paid = await DataAccess.PurchaseCashPaid.GetWithChildAsync(Guid.Parse(CashPaidId));
                if (purchase_cash_paid == null) return;

                PurchaseCashPaid = Functions.CloneObj(purchase_cash_paid);
                DecFormatBySelectedCurr = Functions.GetDecFormat(PurchaseCashPaid.currid);

                slExchangeRate.IsVisible = PurchaseCashPaid.currid != Variables.DefaultCurrencyId;

                slAccount.IsVisible = PurchaseCashPaid.accid != null;
                UpdateUIVisible();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the server cannot be reached, and that null is passed on to the print
        /// image builder. The closing balance is keyed by supplier, currency, paid date and branch.
        /// </summary>
        private async Task<decimal?> GetPurchasePaymentBalance(PurchaseCashPaid purchaseCashPaid)
        {
            decimal? balance = null;
            if (await Functions.IsConnectedWithServer())
            {
                var bal = await APIAccess.purchase_voucher.GetClosingBalanceByGivenDate(purchaseCashPaid.supplierid, purchaseCashPaid.currid, purchaseCashPaid.paid_date, purchaseCashPaid.branchid);
                balance = bal;
            }

            return balance;
        }

        /// <summary>
        /// Same pattern as the balance: null when offline, otherwise the discount requested by
        /// cash_paid_id.
        /// </summary>
        private async Task<decimal?> GetPurchasePaymentDiscount(PurchaseCashPaid purchaseCashPaid)
        {
            decimal? discount = null;
            if (await Functions.IsConnectedWithServer())
            {
                var disc = await APIAccess.purchase_voucher.GetCashReceiveDiscount(purchaseCashPaid.cash_paid_id);
                discount = disc;
            }

            return discount;
        }

        /// <summary>
        /// Both rules read PurchaseCashPaid when they run, not when they are added, so they check
        /// whichever record the page holds at that time. A remark of exactly 50 characters passes.
        /// </summary>
        private void SetupValidation()
        {
            ppAccount.Rules.Add(new ValidationRule
            {
                Rule = (t) => { return PurchaseCashPaid.account != null; },
                ErrMsg = AppResources.ChooseAccount
            });

            veRemark.Rules.Add(new ValidationRule
            {
                Rule = (t) => { return PurchaseCashPaid.remark.Length <= 50; },
                ErrMsg = AppResources.WarningMax_50
            });
        }

        /// <summary>
        /// The parameter is cast to string, so a non-string value throws, and unknown strings do
        /// nothing. The page is removed from the navigation stack only when Delete reports success.
        /// </summary>
        private async Task InitializeCommand(object parameter)
        {
            string para = (string)parameter;
            switch (para)
            {
                case "print":
                    await CheckSignOption();
                    break;
                case "preview":
                    await InitComponentForPreview();
                    break;
                case "delete":
                    bool isdeleted = await Delete();
                    if (isdeleted)
                    {
                        Functions.RemovePageFromNavigationStack(typeof(PurchasePaymentEntryPage));
                    }
                    break;
            }
        }

        /// <summary>
        /// isBusy stops repeated taps from building several previews. The loading dialog is hidden
        /// before the popup is pushed, and again in catch because there is no hide in finally. A
        /// null image path ends the method without a popup.
        /// </summary>
        private async Task InitComponentForPreview()
        {
            if (isBusy)
                return;

            isBusy = true;

            try
            {
                await AlertDialog.ShowLoading(AppResources.Loading + "...");

                var balance = await GetPurchasePaymentBalance(PurchaseCashPaid);
                var discount = await GetPurchasePaymentDiscount(PurchaseCashPaid);
                string imgPath = await PdfHelper.InitPrintImageForPurchasePayment(PurchaseCashPaid, balance, discount);

                await AlertDialog.HideLoading();

                if (imgPath == null) return;

                PopupPrintPreview page = new PopupPrintPreview(imgPath);
                // The Appearing handler only waits 100 ms.
                page.Appearing += async (sd, er) => await Task.Delay(100);

                await PopupNavigation.Instance.PushAsync(page, false);
            }
            catch (Exception ex)
            {
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// The signature image is named "&lt;cash_paid_id&gt;.png", and its folder is chosen from
        /// the extension. A signature is asked for only when cloud storage is used and the file is
        /// missing. isFromSave picks SaveData over Print; passing null to Print makes it build the
        /// image itself.
        /// </summary>
        private async Task CheckSignOption(bool isFromSave = false)
        {
            string path = PurchaseCashPaid.cash_paid_id.ToString() + ".png";
            var filestream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(path), path);
            if (Variables.IsCloudStorageUse && filestream == null)
            {
                await InitComponentForSignaturePad(isFromSave);
            }
            else
            {
                if (isFromSave)
                    await SaveData();
                else
                    await Print(null);
            }
        }

        /// <summary>
        /// The system-time check comes first. PurchaseCashPaid.currency must be set, because its id
        /// overwrites currid. With no account, account?.currid is null, which never equals a set
        /// currid, so a missing account fails the check.
        /// </summary>
        private async Task<bool> CheckValidation()
        {
            if (!await Functions.IsValidSystemDateTimeAndShowAlert())
                return false;

            PurchaseCashPaid.currid = PurchaseCashPaid.currency.currid;
            if (PurchaseCashPaid.currid != PurchaseCashPaid.account?.currid)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: paid 1000 with allocations of 300 and 500 gives 200 paid in advance, and paid
        /// 800 against 800 gives 0. Absolute values are compared, so paid -1000 against -800 gives
        /// -200. Save shows the advance line only when the result is above 0.
        /// </summary>
        private decimal GetExtraPayment(PurchaseCashPaid purchase_cash_paid)
        {
            var totalReceive = PurchaseVoucherCashReceiveList.Sum(s => s.receive);

            decimal extraPayment = 0;
            if (Math.Abs(purchase_cash_paid.paid_amount) > Math.Abs(totalReceive))
            {
                extraPayment = purchase_cash_paid.paid_amount - totalReceive;
            }

            return extraPayment;
        }

        private async Task InitComponentForSignaturePad(bool isFromSave = false)
        {
            // The flag blocks a second popup while one is being pushed. It is cleared as soon as
            // the push call completes, not when the popup closes.
            if (IsOpenedSignaturePopup) return;

            IsOpenedSignaturePopup = true;

            List<Signature> signatures = new List<Signature>();
            signatures.Add(new Signature()
            {
                filename = PurchaseCashPaid.cash_paid_id.ToString() + ".png",
                title = AppResources.CashPayeeSign2,
                IsOnlyShowSignImage = false
            });

            PopupSignaturePad page = new PopupSignaturePad(signatures);
            // SignAction is attached on each Appearing, so one more handler is added every time
            // the popup appears. Setting it to null on Disappearing drops all of them, so an
            // earlier handler cannot run save or print again.
            page.Appearing += (sd, er) =>
            {
                page.SignAction += async () =>
                {
                    if (isFromSave)
                        await SaveData();
                    else
                        await Print(null);
                };
            };
            page.Disappearing += (sd, er) => page.SignAction = null;

            await PopupNavigation.Instance.PushAsync(page, false);

            IsOpenedSignaturePopup = false;
        }

        private async Task Print(string path)
        {
            // Early returns inside try still reach finally, so IsPrinting is always reset.
            if (IsPrinting)
                return;

            IsPrinting = true;
            try
            {
                if (PurchaseCashPaid == null) return;

                bool existPrinter = await Functions.CheckPrinterOption();
                if (!existPrinter)
                    return;

                var balance = await GetPurchasePaymentBalance(PurchaseCashPaid);
                var discount = await GetPurchasePaymentDiscount(PurchaseCashPaid);
                // A given path skips building the image, although balance and discount are still
                // fetched first.
                var imgPath = path ?? await PdfHelper.InitPrintImageForPurchasePayment(PurchaseCashPaid, balance, discount);
                if (string.IsNullOrWhiteSpace(imgPath))
                    return;

                bool printSuccess = false;
                // The print counts as a success if any copy printed. With copy_count 2, a failed
                // first copy and a good second copy show no toast. With copy_count 0, nothing
                // prints and the toast appears.
                for (int x = 0; x < Variables.PrinterSettings.copy_count; x++)
                {
                    var isSuccess = await Functions.Print(imgPath);
                    printSuccess |= isSuccess;
                }

                if (!printSuccess)
                    Functions.ShowToastForAndroidNotPrint(AppResources.NotPrintCashPayment);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsPrinting = false;
            }
        }

        #endregion Methods

        public async Task Save()
        {
            if (PurchaseCashPaid == null)
                return;

            // Validate runs the account rule added in SetupValidation. An invtype other than "p",
            // "t" or "o" makes Save do nothing.
            if (!ppAccount.Validate())
                return;

            // Types "p" and "t" go through full validation and a confirmation summary ("t" without
            // the vouchers). Type "o" only checks that the currencies match.
            if (PurchaseCashPaid.invtype == "p" || PurchaseCashPaid.invtype == "t")
            {
                var isValid = await CheckValidation();
                if (isValid)
                {
                    // For "t", the voucher count and the advance line are both left out, because
                    // the advance text sits inside the same branch of the conditional. For other
                    // types, the advance line appears only when extraPayment is positive.
                    decimal extraPayment = GetExtraPayment(PurchaseCashPaid);
                    if (!await AlertDialog.ShowConfirmationDialog(AppResources.PurchasePayment + " : " + String.Format(DecFormatBySelectedCurr, PurchaseCashPaid.paid_amount) + "\n" +
                               (PurchaseCashPaid.invtype == "t" ? "" : AppResources.NumberOfVouchers + " : " + PurchaseVoucherCashReceiveList.Count.ToString() + "\n" +
                               (extraPayment > 0 ? AppResources.PaidInAdvance + " : " + String.Format(DecFormatBySelectedCurr, extraPayment) + "\n" : "")) +
                               "Do you want to save data?"))
                    {
                        return;
                    }

                    await CheckSignOption(true);
                }
            }
            else if (PurchaseCashPaid.invtype == "o")
            {
                // Type "o" skips the system-time check. Like CheckValidation, it needs currency to
                // be set and fails when the account is missing or in another currency.
                PurchaseCashPaid.currid = PurchaseCashPaid.currency.currid;
                if (PurchaseCashPaid.currid != PurchaseCashPaid.account?.currid)
                {
                    await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                    return;
                }

                await CheckSignOption(true);
            }
        }

        public async Task<bool> SaveData()
        {
            // Every allocation is given the payment's account, currency and rate, so they always
            // match the payment being saved.
            if (PurchaseCashPaid.account != null)
                PurchaseCashPaid.accid = PurchaseCashPaid.account.accid;
            if (PurchaseCashPaid.currency != null)
                PurchaseCashPaid.currid = PurchaseCashPaid.currency.currid;

            foreach (var cash_rece in PurchaseVoucherCashReceiveList)
            {
                cash_rece.accid = PurchaseCashPaid.accid;
                cash_rece.currid = PurchaseCashPaid.currid;
                cash_rece.curr_rate = PurchaseCashPaid.curr_rate;
            }

            // The paid date joins the date picker's day with the time picker's hours, minutes and
            // seconds. Example: a picked day with time 14:30:05 is stored as that day at 14:30:05,
            // and any milliseconds are dropped.
            PurchaseCashPaid.paid_date = new DateTime(dpReceiveDate.Date.Year, dpReceiveDate.Date.Month, dpReceiveDate.Date.Day, tpReceiveDate.Time.Hours, tpReceiveDate.Time.Minutes, tpReceiveDate.Time.Seconds);

            bool isSuccess = false;
            // Types "p" and "t" need a server connection and go through the Save overload that
            // takes the record. Any other invtype leaves isSuccess false. Only a successful save
            // resets the new-payment and cash-receive-button flags.
            if (PurchaseCashPaid.invtype == "p" || PurchaseCashPaid.invtype == "t")
            {
                if (!await Functions.IsConnectedWithServerAndShowAlert()) return false;

                SetPurchasePaymentRequireData();
                isSuccess = await Save(PurchaseCashPaid);
            }
            else if (PurchaseCashPaid.invtype == "o")
            {
                isSuccess = await SaveOfflinePurchasePayment();
            }

            if (isSuccess)
            {
                IsNewCashPayment = false;
                IsClickedCashReceiveBtn = false;

                UpdateUIVisible();
            }

            return isSuccess;
        }

        /// <summary>
        /// The user, branch and supplier ids come from the current user and the chosen supplier, so
        /// supplier must be set before this runs. dirty is set to true.
        /// </summary>
        private void SetPurchasePaymentRequireData()
        {
            PurchaseCashPaid.userid = Variables.CurrentUser?.userid;
            PurchaseCashPaid.branchid = Variables.CurrentUser.branchid;
            PurchaseCashPaid.supplierid = PurchaseCashPaid.supplier.supplierid;

            if (!PurchaseCashPaid.dirty)
                PurchaseCashPaid.dirty = true;
        }

        private async Task<bool> SaveOfflinePurchasePayment()
        {
            SetPurchasePaymentRequireData();
            PurchaseCashPaid.invtype = "o";

            // The wait happens before try, so Release in finally runs only once the semaphore has
            // actually been acquired. The semaphore serializes this write with Delete.
            await Variables.semaphore.WaitAsync();

            try
            {
                // An existing row with the same cash_paid_id is updated; otherwise a new row is
                // inserted.
                var localPurchasePayment = await DataAccess.PurchaseCashPaid.GetAsync(PurchaseCashPaid.cash_paid_id);
                if (localPurchasePayment == null)
                {
                    await DataAccess.PurchaseCashPaid.InsertAsync(PurchaseCashPaid);
                }
                else
                {
                    await DataAccess.PurchaseCashPaid.UpdateAsync(PurchaseCashPaid);
                }

                ShouldRefresh.IsShouldRefreshOfflinePurchasePayment = true;

                var toast = DependencyService.Get<IToast>();
                toast.LongAlert(AppResources.SaveSuccess);

                return true;
            }
            catch (Exception exp)
            {
                await AlertDialog.ShowErrorDialog(exp.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }

        private async Task<bool> Delete()
        {
            // Any early return after isBusy is set still passes through finally, which releases
            // the semaphore and clears isBusy.
            if (PurchaseCashPaid == null || isBusy)
                return false;

            isBusy = true;
            try
            {
                // Acquired inside try, so finally always releases it, including when the user
                // cancels. The confirmation dialog is shown while the semaphore is held.
                await Variables.semaphore.WaitAsync();

                if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                    return false;

                // A server delete that returns a positive count ends here and does not touch the
                // local data. A count of 0 or less falls through to the local delete, which every
                // other invtype uses directly.
                if (PurchaseCashPaid.invtype == "p")
                {
                    if (!await Functions.IsConnectedWithServerAndShowAlert())
                        return false;

                    var result = await APIAccess.purchase_cash_paid.Delete(PurchaseCashPaid);
                    if (result > 0)
                    {
                        PurchaseCashPaid.dirty = false;
                        return true;
                    }
                }

                await DeleteLocalData();
                ShouldRefresh.IsShouldRefreshOfflinePurchasePayment = true;

                return true;
            }
            catch (Exception exp)
            {
                await AlertDialog.ShowErrorDialog(exp.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
                isBusy = false;
            }
        }

        /// <summary>
        /// Removes the database row by cash_paid_id along with the "&lt;id&gt;.pdf" file and the
        /// "&lt;id&gt;.png" file. The png has the same name as the signature file that
        /// CheckSignOption looks for.
        /// </summary>
        private async Task DeleteLocalData()
        {
            await DataAccess.PurchaseCashPaid.DeleteAsync(PurchaseCashPaid.cash_paid_id);
            Functions.DeleteFileFromLocal(PurchaseCashPaid.cash_paid_id.ToString() + ".pdf");
            Functions.DeleteFileFromLocal(PurchaseCashPaid.cash_paid_id.ToString() + ".png");
        }
    }
}
