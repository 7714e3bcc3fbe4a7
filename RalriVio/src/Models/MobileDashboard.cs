/*
 * Dashboard figures whose TotalBalance and Receivable are formatted as strings on each read, using
 * the decimal places of the currency in Variables.DefaultCurrencyId.
 */
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class MobileDashboard: Model.sale_voucher_mobile_dashboard
    {
        public string F_TotalBalance => Functions.GetNumberFormattedString(TotalBalance, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
        public string F_Receivable => Functions.GetNumberFormattedString(Receivable, Functions.GetDecimalPlace(Variables.DefaultCurrencyId));
    }
}
