/*
 * Describes a sale customer: contact details, credit settings, place, pricing and promotion flags.
 * It is keyed by customerid, and customer_ref_id is marked as the natural key. Its branches and
 * discounts arrays carry the same customerid pairings that sale_customer_branch and
 * sale_customer_discount rows store, each keyed by customerid plus the other Guid.
 */
using System;
using System.Data.SqlTypes;

namespace Model
{
    public class sale_customer: common_field
    {
        public sale_customer()
        {
            // Both arrays start empty rather than null, so a new customer has no branches or
            // discounts until assigned.
            discounts = new Guid[] { };
            branches = new Guid[] { };
        } 
        
        [PrimaryKey]
        public virtual System.Guid customerid { get; set; }
        [NaturalKey]
        public virtual string customer_ref_id { get; set; }
        public string cardid { get; set; }
        public string name { get; set; }
        public string custype { get; set; }
        public string bustype { get; set; }
        public string address { get; set; }
        public string mobile { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public bool allowcredit { get; set; }
        /// <summary>
        /// Credit limits come in three independent forms: an amount, an invoice count and a number
        /// of days.
        /// </summary>
        public decimal creditlimit_amount { get; set; }
        public int creditlimit_invoicecount { get; set; }
        public int creditlimit_day { get; set; }
        [ForeignKey]
        public Nullable<System.Guid> cityid { get; set; }
        public Nullable<int> priceid { get; set; }
        public Nullable<DateTime> dob { get; set; }
        /// <summary>
        /// lat and lng are nullable single-precision floats, so coordinates may be absent.
        /// </summary>
        public virtual Nullable<float> lat { get; set; }
        public virtual Nullable<float> lng { get; set; }
        public Nullable<Guid> zaybanid { get; set; }
        public bool is_black { get; set; }
        public string black_why { get; set; }
        public int sortno { get; set; }
        public string remark { get; set; }
        public bool show_stock { get; set; }
        public bool nodemanddis { get; set; }
        public bool nopromotion { get; set; }
        public bool noipromotion { get; set; }
        public bool is_consign { get; set; }
        public bool sale_target { get; set; }
        /// <summary>
        /// Nullable Guid with the same name and type as sale_target_detail's key, alongside the
        /// sale_target flag.
        /// </summary>
        public Nullable<Guid> targetlimitid { get; set; }
        public string contact_name { get; set; }
        public string contact_no { get; set; }
        [Ignore]
        public virtual Guid[] branches { get; set; }
        [Ignore]
        public virtual Guid[] discounts { get; set; }

    }
}
