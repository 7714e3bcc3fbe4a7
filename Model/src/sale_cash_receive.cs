/*
 * A cash receipt from a customer in a given currency and rate. It is keyed by cash_receive_id,
 * with customer_ref_id-style text kept in cash_receive_ref_id. Its Guid matches the nullable
 * cash_receive_id that sale_voucher_cashreceive rows can point to.
 */
using System;

namespace Model
{
    public class sale_cash_receive: common_field
    {
        [PrimaryKey]
        public virtual System.Guid cash_receive_id { get; set; }
        public virtual string cash_receive_ref_id { get; set; }
        public string invtype { get; set; }
        [ForeignKey] public System.Guid customerid { get; set; }
        public System.DateTime receive_date { get; set; }
        public string remark { get; set; }
        public virtual decimal receive_amount { get; set; }
        public decimal bank_charge { get; set; }
        /// <summary>
        /// accid is nullable, so a receipt may carry no account.
        /// </summary>
        [ForeignKey] public Nullable<System.Guid> accid { get; set; }
        [ForeignKey] public String currid { get; set; }
        public virtual decimal curr_rate { get; set; }
        [ForeignKey] public System.Guid branchid { get; set; }
        public string url_attach { get; set; }
        public bool is_credit_note { get; set; }
        /// <summary>
        /// cnoteid and offsetid are both nullable Guids, each empty unless set; is_credit_note is a
        /// separate flag.
        /// </summary>
        public Nullable<System.Guid> cnoteid { get; set; }
        public Nullable<System.Guid> offsetid { get; set; }
        public string paytype { get; set; }
        public string payref { get; set; }
        public string paystatus { get; set; }
        public string payacc { get; set; }
        public Nullable<System.Guid> oid { get; set; }
    }
}
