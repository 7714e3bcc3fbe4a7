/*
 * Loads, validates, saves, prints and deletes one credit payment (a cash receive with its voucher
 * lines) for this page. The payment is fetched from the API first, and falls back to the local
 * database when the server returns nothing. IsOnlineData records which source was used, and it
 * decides later whether saving and deleting go to the server or stay local. Printing and saving
 * both pass through CheckSignOption, which may open a signature pad first. The pad's SignAction
 * then resumes the same save or print. Preview, printed view and delete share the isBusy flag, so
 * only one of them runs at a time.
 */
namespace RalriVio.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AzureBlobHelper;

using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;

using Model;

using Rg.Plugins.Popup.Services;

using SQLite;

public partial class CreditPaymentEntryPage
{
    private async Task GetSaleCashReceiveOnlineData()
    {
        try
        {
            await AlertDialog.ShowLoading(AppResources.Loading);

            // Guid.Parse throws on a malformed CashReceiveId; the catch below shows that as an
            // error dialog.
            sale_cash_receive sale_CashReceive = await APIAccess.sale_cash_receive.Get(Guid.Parse(CashReceiveId));
            SaleCashReceive sale_cash_receive = sale_CashReceive?.ToDerived<sale_cash_receive, SaleCashReceive>();
            // No server record means the payment exists only locally. The return still runs the
            // finally block, so the loading overlay is hidden after the offline load.
            if (sale_cash_receive is null)
            {
                await this.GetSaleCashReceiveOfflineData();
                return;
            }

            this.IsOnlineData = true;

            // For credit notes the reference id is copied from the linked credit note, and its row
            // is shown only when that lookup succeeds.
            if (sale_cash_receive.is_credit_note)
            {
                if (sale_cash_receive.cnoteid != null)
                {
                    if (await APIAccess.credit_note.GetAsync((Guid)sale_cash_receive.cnoteid) is credit_note cn && cn.ToDerived<credit_note, CreditNote>() is CreditNote credit_note)
                    {
                        if (credit_note != null)
                        {
                            sale_cash_receive.cnote_ref_id = credit_note.cnote_ref_id;
                            slCreditNoteRefId.IsVisible = true;
                        }
                    }
                }
            }

            // Account, customer and currency are resolved into objects so the pickers and
            // validation can work with them rather than raw ids.
            if (sale_cash_receive.accid.HasValue) sale_cash_receive.account = await Globals.ObjectDataManager.GetAccount(sale_cash_receive.accid.Value);
            if (sale_cash_receive.customerid is Guid customerid) sale_cash_receive.sale_customer = await Globals.ObjectDataManager.GetSaleCustomer(sale_cash_receive.customerid);
            if (sale_cash_receive.currid != null) sale_cash_receive.currency = await Globals.ObjectDataManager.GetCurrency(sale_cash_receive.currid);
            sale_cash_receive.is_serverdata = true;
            // The page works on a clone, so edits do not change the object built from the server
            // response.
            SaleCashReceive = Functions.CloneObj(sale_cash_receive);

            this.DecFormatBySelectedCurr = Functions.GetDecFormat(this.SaleCashReceive.currid);
            // The exchange-rate row only matters when the payment is in a currency other than the
            // default one.
            slExchangeRate.IsVisible = this.SaleCashReceive.currid != Variables.DefaultCurrencyId;

            var sale_voucherCashReceive = await APIAccess.sale_voucher.GetSaleVoucherCashPayment(Guid.Parse(CashReceiveId));
            List<SaleVoucherCashReceive> sale_voucherCashReceives = sale_voucherCashReceive?.ToDerived<sale_voucher_cashreceive, SaleVoucherCashReceive>();
            // When the voucher call returns null, the existing voucher lines and the SaleVouchers
            // list are left as they were.
            if (sale_voucherCashReceives != null)
            {
                SaleVoucherCashReceiveList.Clear();
                SaleVoucherCashReceiveList.AddRange(sale_voucherCashReceives);

                // The full vouchers are fetched in one call using the voucher ids of the
                // cash-receive lines. FilterData then runs on both lists.
                var sale_voucher = await APIAccess.sale_voucher.Gets(SaleVoucherCashReceiveList.Select(c => c.voucherid).ToArray());
                List<SaleVoucherSync> _SaleVouchers = sale_voucher?.ToDerived<sale_voucher, SaleVoucherSync>();

                SaleVouchers.Clear();
                if (_SaleVouchers != null) SaleVouchers.AddRange(_SaleVouchers);

                this.FilterData();
            }

            slAccount.IsVisible = SaleCashReceive.accid.HasValue;

            this.UpdateUIVisible();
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

    private async Task GetSaleCashReceiveOfflineData()
    {
        try
        {
            // The local record is read with its child rows. A missing record returns early and
            // leaves the page state unchanged.
            var sale_cash_receive = await DataAccess.SaleCashReceive.GetWithChildAsync(Guid.Parse(CashReceiveId));
            if (sale_cash_receive is null)
            {
                return;
            }

            this.SaleCashReceive = Functions.CloneObj(sale_cash_receive);
            this.DecFormatBySelectedCurr = Functions.GetDecFormat(this.SaleCashReceive.currid);
            slExchangeRate.IsVisible = this.SaleCashReceive.currid != Variables.DefaultCurrencyId;
            slAccount.IsVisible = SaleCashReceive.accid.HasValue;

            // Marks the data as local, so Save skips online validation and SaveData and Delete use
            // the local store.
            this.IsOnlineData = false;

            this.UpdateUIVisible();
        }
        catch (Exception ex)
        {
            await AlertDialog.ShowErrorDialog(ex.Message);
        }
    }

    private void SetupValidation()
    {
        // The rule ignores its input and only checks that SaleCashReceive has an account object.
        // Save skips this check for credit notes.
        ppAccount.Rules.Add(new ValidationRule
        {
            Rule = (t) =>
            {
                return SaleCashReceive.account != null;
            },
            ErrMsg = AppResources.ChooseAccount
        });
    }

    private async Task InitializeCommand(object parameter)
    {
        // Unknown command strings do nothing. A non-string parameter makes the cast throw.
        switch ((string)parameter)
        {
            case "print":
                await CheckSignOption();
                break;

            case "preview":
                await InitComponentForPreview();
                break;

            case "printed":
                await InitComponentForPrintedView();
                break;

            case "delete":
                // The page leaves the navigation stack only when Delete reports success, so a
                // cancelled or failed delete keeps it open.
                if (await Delete()) Functions.RemovePageFromNavigationStack(typeof(CreditPaymentEntryPage));
                break;
        }
    }

    private async Task InitComponentForPreview()
    {
        // isBusy stops a second tap from starting another preview, printed view or delete while
        // one is running.
        if (isBusy) return;
        isBusy = true;

        try
        {
            await AlertDialog.ShowLoading(AppResources.Loading + "...");

            // Balance and discount are computed first and passed to the image builder, so the
            // preview shows them next to the payment.
            decimal? balance = await Functions.GetCreditPaymentBalance(saleCashReceive);
            decimal? discount = await Functions.GetCreditPaymentDiscount(saleCashReceive);
            string imgPath = await PdfHelper.InitPrintImageForCreditPayment(SaleCashReceive, balance, discount);

            // Loading is hidden before the popup is pushed. A null image path ends here with no
            // popup, and finally still clears isBusy.
            await AlertDialog.HideLoading();

            if (imgPath is null) return;
            PopupPrintPreview page = new(imgPath);
            page.Appearing += async (sd, er) =>
            {
                await Task.Delay(100);
            };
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

    private async Task InitComponentForPrintedView()
    {
        if (isBusy) return;
        isBusy = true;

        try
        {
            // The printed view reads the stored attachment from the server, so it needs a
            // connection.
            if (await Functions.IsConnectedWithServerAndShowAlert() == false) return;

            // Without an attachment there is no printed copy to show. If the user agrees, the
            // sign-and-print flow runs instead.
            if (string.IsNullOrWhiteSpace(SaleCashReceive.url_attach))
            {
                if (await DisplayAlert(Variables.AppName, AppResources.PrintedViewSignNotIncludedWarning, AppResources.Yes, AppResources.Cancel))
                {
                    await CheckSignOption();
                }
                return;
            }

            PopupPrintPreview page = new(null, SaleCashReceive.url_attach);
            page.Appearing += async (sd, er) =>
            {
                // The action is cleared before it is assigned, so repeated Appearing events do not
                // stack several print handlers.
                page.PrintedView_PrintAction = null;
                page.PrintedView_PrintAction += async (string printImagePath) =>
                {
                    // The shared flag is set before printing so that this print of an existing
                    // attachment is marked as a copy.
                    Variables.IsShowCopyInPrint = true;
                    await Print(printImagePath);
                };
                await Task.Delay(100);
            };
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

    private async Task CheckSignOption(string path = null, bool isFromSave = false)
    {
        // Signature files follow a naming rule: the id plus ".png" for the shop-side signature and
        // "cus_" plus the id plus ".png" for the customer's. DeleteLocalData removes files with
        // the same names.
        var saleFileNameWithoutExt = SaleCashReceive.cash_receive_id.ToString();
        var filename1 = saleFileNameWithoutExt + ".png";
        var sign1 = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(filename1), filename1);

        string cusFileNameWithoutExt = "cus_" + SaleCashReceive.cash_receive_id.ToString(); ;
        var filename2 = cusFileNameWithoutExt + ".png";
        var sign2 = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(filename2), filename2);

        if (Variables.IsCloudStorageUse)
        {
            // A signature pad opens only when cloud storage is used and an enabled signature is
            // missing locally. For example, if MsSps is on and the id.png file is absent, the pad
            // opens. Otherwise the code goes straight to saving or printing.
            if ((Options.options.MsSps && sign1 is null) || (Options.options.MsCs && sign2 is null))
            {
                await InitComponentForSignaturePad(path, isFromSave);
                return;
            }
        }

        if (isFromSave) await SaveData(); else await Print(path);
    }

    private async Task<bool> CheckValidation()
    {
        // Payments of type "t" have no voucher limit and only need a non-zero amount.
        if (this.SaleCashReceive.invtype == "t")
        {
            if (this.SaleCashReceive.receive_amount == decimal.Zero)
            {
                await AlertDialog.ShowWarningDialog(AppResources.OtherTransactionReceiveWarning);
                return false;
            }
        }
        else
        {
            // Sign is ignored in both limit checks. For example, a receive of -150 against voucher
            // balances that sum to -100 fails (150 > 100), and the negative amount picks
            // CreditPaymentWarning.
            if (Math.Abs(this.SaleCashReceive.receive_amount) > Math.Abs(this.CreditVouchers.Sum(s => s.total_balance)))
            {
                string err = "";
                if (this.IsNegative(this.SaleCashReceive.receive_amount)) err = AppResources.CreditPaymentWarning;
                else err = AppResources.CreditReceiveWarning;
                await AlertDialog.ShowWarningDialog(err);
                return false;
            }
            if (Math.Abs(this.SaleCashReceive.receive_amount) > Math.Abs(this.SaleVoucherCashReceiveList.Sum(s => s.receive)))
            {
                await AlertDialog.ShowWarningDialog("Payment is greater than credit invoices total balance.");
                return false;
            }
        }

        // The currency-versus-account check runs only after the system date and time check passes.
        // A failed date check returns false.
        if (await Functions.IsValidSystemDateTimeAndShowAlert())
        {
            this.SaleCashReceive.currid = this.SaleCashReceive.currency.currid;
            if (!this.SaleCashReceive.is_credit_note)
            {
                // Except for credit notes, the payment currency must equal the account's currency.
                if (this.SaleCashReceive.currid != this.SaleCashReceive.account?.currid)
                {
                    await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    private async Task InitComponentForSignaturePad(string path = null, bool isFromSave = false)
    {
        // The guard is cleared as soon as PushAsync completes, so it only blocks calls that
        // overlap the push itself.
        if (IsOpenedSignaturePopup) return;
        IsOpenedSignaturePopup = true;
        List<Signature> signatures = new();
        if (Options.options.MsSps)
        {
            signatures.Add(new Signature
            {
                filename = SaleCashReceive.cash_receive_id.ToString() + ".png",
                title = IsNegative(SaleCashReceive.receive_amount) ? AppResources.CashPayeeSign2 : AppResources.CashRecipientSign,
                IsOnlyShowSignImage = false,
            });
        }

        if (Options.options.MsCs)
        {
            signatures.Add(new Signature
            {
                filename = "cus_" + SaleCashReceive.cash_receive_id.ToString() + ".png",
                title = IsNegative(SaleCashReceive.receive_amount) ? AppResources.CashRecipientSign : AppResources.CashPayeeSign,
                IsOnlyShowSignImage = false,
            });
        }

        var page = new PopupSignaturePad(signatures);
        page.Appearing += (sd, er) =>
        {
            // SignAction resumes whichever step asked for the signatures, either saving or
            // printing with the given path.
            page.SignAction += async () =>
            {
                if (isFromSave) await SaveData(); else await Print(path);
            };
        };
        page.Disappearing += (sd, er) =>
        {
            // Clearing the action on Disappearing stops a closed pad from firing it later. It also
            // drops the handler added on the last Appearing.
            page.SignAction = null;
        };
        await PopupNavigation.Instance.PushAsync(page, false);
        IsOpenedSignaturePopup = false;
    }

    private async Task Print(string path = null)
    {
        // IsPrinting ignores overlapping print requests, and the finally block always releases it.
        if (this.IsPrinting) return;
        this.IsPrinting = true;

        try
        {
            if (this.SaleCashReceive is null) return;
            await Functions.CreditPaymentPrint(SaleCashReceive, path);
        }
        catch (Exception ex)
        {
            await AlertDialog.ShowErrorDialog(ex.Message);
        }
        finally
        {
            this.IsPrinting = false;
        }
    }

    public async Task Save()
    {
        if (this.SaleCashReceive is null) return;
        // Only non-credit-note payments need an account to pass the picker rule.
        if (!this.SaleCashReceive.is_credit_note && !ppAccount.Validate()) return;

        // Local payments skip the balance checks and the confirmation dialog; they only need
        // matching account and payment currencies.
        if (!IsOnlineData)
        {
            this.SaleCashReceive.currid = this.SaleCashReceive.currency.currid;
            if (this.SaleCashReceive.currid != this.SaleCashReceive.account?.currid)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                return;
            }

            await CheckSignOption(isFromSave: true);
        }
        else
        {
            if (await CheckValidation())
            {
                string receiveMsg = "";
                if (this.IsNegative(this.SaleCashReceive.receive_amount))
                    receiveMsg = AppResources.PurchasePayment;
                else
                    receiveMsg = AppResources.Payment;

                // The confirmation shows the amount formatted with the selected currency's decimal
                // format. It also shows the number of voucher lines, except for type "t" payments,
                // which have none. Declining ends the save.
                if (!await AlertDialog.ShowConfirmationDialog(receiveMsg + " : " + string.Format(this.DecFormatBySelectedCurr, this.SaleCashReceive.receive_amount) + (this.SaleCashReceive.invtype == "t" ? "" : "\n" + AppResources.NumberOfVouchers + " : " + SaleVoucherCashReceiveList.Count.ToString()) + "\n" + "Do you want to save data?"))
                    return;

                await CheckSignOption(isFromSave: true);
            }
        }
    }

    public async Task<bool> SaveData()
    {
        // The header ids are taken from the chosen account and currency objects before they are
        // copied down to every voucher line.
        if (this.SaleCashReceive.account != null) this.SaleCashReceive.accid = this.SaleCashReceive.account.accid;

        if (this.SaleCashReceive.currency != null) this.SaleCashReceive.currid = this.SaleCashReceive.currency.currid;
        foreach (var item in SaleVoucherCashReceiveList)
        {
            item.accid = SaleCashReceive.accid;
            item.currid = SaleCashReceive.currid;
            item.curr_rate = SaleCashReceive.curr_rate;
        }

        // The date comes from the date picker and the time of day from the time picker, to whole
        // seconds. A time of 14:30:05 gives the picked day at 14:30:05.
        SaleCashReceive.receive_date = new DateTime(dpReceiveDate.Date.Year, dpReceiveDate.Date.Month, dpReceiveDate.Date.Day, tpReceiveDate.Time.Hours, tpReceiveDate.Time.Minutes, tpReceiveDate.Time.Seconds);

        bool result = false;
        // Online saves send the header and the voucher lines together. Offline saves store only
        // the header.
        if (IsOnlineData)
        {
            if (await Functions.IsConnectedWithServerAndShowAlert() == false) return false;
            result = await Functions.SaveCreditPayment(SaleCashReceive, SaleVoucherCashReceiveList);
        }
        else
        {
            result = await Functions.SaveOfflineCreditPayment(SaleCashReceive);
        }
        // The page counts as an existing payment only after a successful save, and the visible
        // controls are updated to match.
        if (result)
        {
            IsNewCreditPayment = false;
            IsClickedCashReceiveBtn = false;
            this.UpdateUIVisible();
        }
        return result;
    }

    private async Task<bool> Delete()
    {
        // These early returns happen before the try, so they neither release the semaphore nor
        // clear isBusy.
        if (SaleCashReceive is null) return false;
        if (isBusy) return false;
        isBusy = true;
        try
        {
            // The shared semaphore keeps this delete from running alongside other work that waits
            // on the same lock. It is released in finally on every path inside the try, including
            // cancellation.
            await Variables.semaphore.WaitAsync();

            if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                return false;

            if (IsOnlineData)
            {
                if (await Functions.IsConnectedWithServerAndShowAlert() == false) return false;

                // Success means the API reports at least one affected row. Only then is the record
                // marked clean and its stored attachment removed from blob storage.
                if (await APIAccess.sale_cash_receive.Delete(SaleCashReceive) > 0)
                {

                    SaleCashReceive.dirty = false;
                    if (!string.IsNullOrWhiteSpace(SaleCashReceive.url_attach)) await BlobStorage.DeleteFileAsync(SaleCashReceive.url_attach);

                    return true;
                }
                return false;
            }

            // This is reached for local payments.
            await DeleteLocalData();

            // Tells the offline credit payment list that it must reload after the local delete.
            Globals.ShouldRefresh.IsShouldRefreshOfflineCreditPayment = true;
            return true;
        }
        catch (Exception ex)
        {
            await AlertDialog.ShowErrorDialog(ex.Message);
            return false;
        }
        finally
        {
            Variables.semaphore.Release();
            isBusy = false;
        }
    }

    private async Task DeleteLocalData()
    {
        // Deletes the local record, then the local PDF and both signature images, using the file
        // names built in CheckSignOption.
        await DataAccess.SaleCashReceive.DeleteAsync(SaleCashReceive.cash_receive_id);

        Functions.DeleteFileFromLocal(saleCashReceive.cash_receive_id.ToString() + ".pdf");
        Functions.DeleteFileFromLocal(saleCashReceive.cash_receive_id.ToString() + ".png");
        Functions.DeleteFileFromLocal("cus_" + saleCashReceive.cash_receive_id.ToString() + ".png");
    }
}
