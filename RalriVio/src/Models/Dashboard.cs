/*
 * Adds text versions of the amounts on customer and supplier dashboard rows. Every f_ getter
 * formats with the decimal places of Variables.DefaultCurrencyId, read at each call, not with any
 * currency on the row. Dashboard itself is internal and empty.
 */
using RalriVio.Globals;
using Xamarin.Forms;

namespace RalriVio.Models
{
    class Dashboard
    {
        public Dashboard()
        { 

        }
    }

    public class CustomerDashboard : Model.customer_dashboard
    {
        /// <summary>
        /// Example: credit_amount 1500 with a default currency of 0 decimal places is passed as
        /// (1500, 0); changing DefaultCurrencyId alters the next read, though no change event is
        /// raised.
        /// </summary>
        public string f_credit_amount
        {
            get => Functions.GetNumberFormattedString(credit_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_credit_sale_amount
        {
            get => Functions.GetNumberFormattedString(credit_sale_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_credit_sale_return_amount
        {
            get => Functions.GetNumberFormattedString(credit_sale_return_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_sale_overdue_amount
        {
            get => Functions.GetNumberFormattedString(sale_overdue_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_tmr_sale_overdue_amount
        {
            get => Functions.GetNumberFormattedString(tmr_sale_overdue_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_credit_note_amount
        {
            get => Functions.GetNumberFormattedString(credit_note_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }

    }

    public class SupplierDashboard : Model.supplier_dashboard
    {
        /// <summary>
        /// Same formatting rule as the customer side, applied to the three purchase-side amounts.
        /// </summary>
        public string f_credit_amount
        {
            get => Functions.GetNumberFormattedString(credit_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_credit_purchase_amount
        {
            get => Functions.GetNumberFormattedString(credit_purchase_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
        public string f_credit_purchase_return_amount
        {
            get => Functions.GetNumberFormattedString(credit_purchase_return_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        }
    }
}
