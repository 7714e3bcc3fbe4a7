/*
 * Checks whether a payment's discount, converted by the voucher's rate, stays within the current
 * user's level sale adjustment.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Services;
using Rg.Plugins.Popup.Pages;
using Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PaymentDetailPage : PopupPage
    {
        private bool fst(string t)
        {
            int i = -1;
            // A manual discount is always allowed when the user's sale adjustment is zero.
            if (IsManualDiscount && Variables.CurrentUser.userLevel?.sale_adjustment == 0)
            {
                return true;
            }

            // Requires the amount to lie within plus or minus sale_adjustment; with adjustment 50,
            // discount 10 at rate 3 gives 30, which passes. A missing userLevel makes both
            // comparisons false.
            if (Payment.discount_amount * Voucher.curr_rate >= (Variables.CurrentUser.userLevel?.sale_adjustment * i) &&
                Payment.discount_amount * Voucher.curr_rate <= Variables.CurrentUser.userLevel?.sale_adjustment)
            {
                return true;
            }

            return false;
        }
    }
}
