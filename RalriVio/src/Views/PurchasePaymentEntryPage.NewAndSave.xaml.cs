/*
 * Builds, saves and adjusts a purchase cash payment for the payment entry page. GenerateNewObject
 * creates the payment and, when the signed-in user has a default account, attaches that account
 * and makes sure the account picker can show it. Save posts the payment with its distinct voucher
 * lines to the server while holding the shared Variables.semaphore and a loading dialog, then
 * removes the matching offline copy once the server reports success. OpenCashDetailsAsync checks
 * the paid amount and the user's adjustment level before opening the discount popup for a voucher.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using RalriVio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalriVio.Views
{
    public partial class PurchasePaymentEntryPage : ContentPage
    {
        public async Task GenerateNewObject()
        {
            this.PurchaseCashPaid = await GetNewObj();
            // The decimal format follows the new payment's currency, so it must be set after
            // GetNewObj returns.
            DecFormatBySelectedCurr = Functions.GetDecFormat(this.PurchaseCashPaid.currid);

            if (Variables.CurrentUser?.default_accid.HasValue == true)
            {
                this.PurchaseCashPaid.accid = (Variables.CurrentUser?.default_accid.Value)??new Guid();
                var id = this.PurchaseCashPaid.accid;
                this.PurchaseCashPaid.account = await ObjectDataManager.GetAccount(this.PurchaseCashPaid.accid);
                // A populated list gets the default account inserted at the top if it is missing;
                // with no list, a known account locks the picker instead.
                if (this.DataAccountList != null && this.DataAccountList.Count > 0)
                {
                    if (!this.DataAccountList.Contains(PurchaseCashPaid.account))
                    {
                        this.DataAccountList.Insert(0, PurchaseCashPaid.account);
                    }
                }
                else if (PurchaseCashPaid.account != null)
                {
                    this.ppAccount.IsEnable = false;
                }
            }

        }

        public async Task<bool> Save(PurchaseCashPaid purchase_cash_paid)
        {
            var returnBool = false;
            if (purchase_cash_paid != null)
            {
                if (purchase_cash_paid.invtype == "p")
                {
                    // A plain purchase payment with an extra amount above zero is posted as type
                    // "o" instead.
                    var extra = GetExtraPayment(purchase_cash_paid);
                    if (extra > 0)
                    {
                        purchase_cash_paid.invtype = "o";
                    }
                }

                // DistinctBy keeps the first line for each voucherid, so duplicate voucher lines
                // are sent once.
                var distinct_voucher_cash_receive = this.PurchaseVoucherCashReceiveList.DistinctBy(d => d.voucherid).ToArray();
                var post_purchase_payment = new Model.post_purchase_payment()
                {
                    payment = new Model.purchase_cash_paid(),
                    voucher_payments = distinct_voucher_cash_receive,
                };
                await Task.Delay(50);

                // The semaphore is released in the finally block, so a thrown save or id error
                // cannot leave other callers waiting.
                await Variables.semaphore.WaitAsync();
                await AlertDialog.ShowLoading(AppResources.Loading);
                try
                {
                    try
                    {
                        // Only payments not yet on the server get a new reference id, prefixed
                        // with "CP" and the counter id.
                        if (!purchase_cash_paid.is_serverdata)
                        {
                            purchase_cash_paid.cash_paid_ref_id = APIAccess.Shared.Helper.GenerateNewStringId("CP" + Variables.CounterId, "purchase_cash_paid", "cash_paid_ref_id");
                        }

                        post_purchase_payment.payment = purchase_cash_paid;

                        // Any count above zero counts as saved; the offline copy under the same
                        // cash_paid_id is then deleted.
                        if (await APIAccess.purchase_cash_paid.SaveMobile(post_purchase_payment) > 0)
                        {
                            purchase_cash_paid.dirty = false;
                            purchase_cash_paid.is_serverdata = true;
                            var ar_old = await DataAccess.PurchaseCashPaid.GetAsync(purchase_cash_paid.cash_paid_id);
                            if (ar_old != null)
                            {
                                await DataAccess.PurchaseCashPaid.DeleteAsync(purchase_cash_paid.cash_paid_id);
                            }

                            ShouldRefresh.IsShouldRefreshOfflinePurchasePayment = true;
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                        }
                        else
                        {
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveUnsuccess);
                        }

                        // True is returned whenever no exception occurs, even when the server
                        // count was zero; only the toast tells those cases apart.
                        returnBool = true;
                    }
                    catch (Exception e)
                    {
                        await AlertDialog.ShowErrorDialog(e.Message);
                        returnBool = false;
                    }
                }
                finally
                {
                    await AlertDialog.HideLoading();
                    Variables.semaphore.Release();
                }

            }

            return returnBool;
        }

        private async Task OpenCashDetailsAsync(object param)
        {
            var ContinueOpenDetails = true;
            // A paid amount below one, such as 0.50, opens nothing.
            if (this.PurchaseCashPaid.paid_amount < decimal.One)
            {
                ContinueOpenDetails = false;
            }
            else if (Variables.CurrentUser.userLevel?.sale_adjustment <= 0)
            {
                // Confirming the dialog cancels opening; dismissing it some other way lets the
                // popup proceed.
                if (await AlertDialog.ShowInformationDialog("You don't have permission to change purchase discount."))
                {
                    ContinueOpenDetails = false;
                }
            }

            if (ContinueOpenDetails)
            {
                // Only a CreditPurchaseVoucher with at least one unit already paid opens the
                // discount popup.
                if (param as CreditPurchaseVoucher is CreditPurchaseVoucher dm && dm != null && dm.current_paid >= decimal.One)
                {
                    await OpenDiscountPopup(dm);
                }
            }
        }
    }
}
