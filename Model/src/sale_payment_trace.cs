/*
 * One row per customer receipt: cash_receive_id and receive_date, the customer's id, reference and
 * name, receive_amount and voucher_receive, in currency currid.
 */
using System;

namespace Model
{
    public class sale_payment_trace
    {
        public Guid cash_receive_id { get; set; }
        public Guid customerid { get; set; }
        public DateTime receive_date { get; set; }
        public string customer_ref_id { get; set; }
        public string name { get; set; }
        public decimal receive_amount { get; set; }
        public decimal voucher_receive { get; set; }
        public string currid { get; set; }
    }
}
