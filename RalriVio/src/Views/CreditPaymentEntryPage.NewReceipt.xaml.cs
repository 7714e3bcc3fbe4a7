/*
 * Prepares a new cash receipt for credit payment entry and controls when the discount popup may
 * open. GetData must run first, since it sets SaleCashReceive, which OpenDiscountPopup reads.
 */
using System;
using System.Threading.Tasks;

using RalriVio.Models;
using System.Linq;
using AzureBlobHelper;
using Xamarin.Forms;
using RalriVio.Globals;
using RalriVio.DataAccess;
using RalriVio.Controls;
using RalriVio.ViewModels;

namespace RalriVio.Views
{    
    public partial class CreditPaymentEntryPage : ContentPage
    {
        public async Task GetData()
        {
            SaleCashReceive = await GetNewObj();
            // The decimal format follows the new receipt's currency, so it is read right after the
            // receipt is created.
            DecFormatBySelectedCurr = Functions.GetDecFormat(SaleCashReceive.currid);
            if (Variables.CurrentUser?.default_accid != null)
            {
                SaleCashReceive.accid = Variables.CurrentUser?.default_accid;
                if (SaleCashReceive.accid != null)
                {
                    SaleCashReceive.account = await ObjectDataManager.GetAccount((Guid)SaleCashReceive.accid);
                }
                if (DataAccountList != null && DataAccountList.Count > 0)
                {
                    // Puts the default account first in a non-empty list only when the list lacks
                    // it, avoiding a duplicate entry.
                    if (!DataAccountList.Contains(SaleCashReceive.account))
                        DataAccountList.Insert(0, SaleCashReceive.account);
                }
                else
                {
                    if (SaleCashReceive.account != null)
                    {
                        // With no list to choose from, the picker is locked to the loaded default
                        // account.
                        ppAccount.IsEnable = false;
                    }
                }
            }
        }

        async Task OpenDiscountPopup(object param)
        {
            if (SaleCashReceive.receive_amount >= 1)
            {
                // A null user level makes this comparison false, so the permission check is
                // skipped; otherwise the dialog's result decides whether to stop.
                if (Variables.CurrentUser.userLevel?.sale_adjustment <= 0 && await AlertDialog.ShowInformationDialog("You don't have permission to change sale discount."))
                {
                    return;
                }
                // Only a CreditVoucher with at least 1 currently received reaches the
                // CreditVoucher overload; any other param does nothing.
                if ((param as CreditVoucher)?.current_receive >= 1)
                {
                    await OpenDiscountPopup((CreditVoucher)param);
                }
            }
        }
    }
}
