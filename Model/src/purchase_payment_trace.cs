/*
 * One row per supplier payment: cash_paid_id and paid_date, the supplier's id, reference and name,
 * paid_amount and voucher_receive, in currency currid.
 */
using System;

namespace Model
{
    public class purchase_payment_trace
    {
        public Guid cash_paid_id { get; set; }
        public Guid supplierid { get; set; }
        public DateTime paid_date { get; set; }
        public string supplier_ref_id { get; set; }
        public string name { get; set; }
        public decimal paid_amount { get; set; }
        public decimal voucher_receive { get; set; }
        public string currid { get; set; }
    }
}
