/*
 * A flat receipt record with no key attributes. It repeats the receipt fields of sale_cash_receive
 * (date, amount, account, currency and rate, branch, bank charge, invtype, remark) and adds
 * tblName and detailno as plain values.
 */
using System;

namespace Model
{
    public class cash_transaction
    {
        public System.Guid id { get; set; }
        public string refid { get; set; }
        public System.DateTime receive_date { get; set; }
        public virtual decimal receive_amount { get; set; }
        public Nullable<System.Guid> accid { get; set; }
        public String currid { get; set; }
        public decimal curr_rate { get; set; }
        public System.Guid branchid { get; set; }
        public String remark { get; set; }
        public String invtype { get; set; }
        public decimal bank_charge { get; set; }
        public String tblName { get; set; }
        public int detailno { get; set; }
    }
}
