/*
 * A customer's running figures: credit amount, count of credit vouchers and a decimal point total.
 */
using System;

namespace Model
{
    public class sale_customer_balance
    {
        public virtual Guid customerid { get; set; }
        public decimal credit_amount { get; set; }
        public int credit_voucher_count { get; set; }
        public decimal point { get; set; }
    }
}
