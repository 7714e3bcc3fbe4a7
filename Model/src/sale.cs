/*
 * Holds small projections of sale_customer data, all keyed by customerid. Three classes pair the
 * id with a single column (cityid, priceid, allowcredit). sale_customer_amount extends the full
 * customer with sold and limit amounts. sale_customer_info and sale_customer_result carry a
 * trimmed customer list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Model
{
    public class CustomerIdCity
    {
        public System.Guid customerid { get; set; }
        public Nullable<System.Guid> cityid { get; set; }
    }

    public class CustomerIdPricId
    {
        public System.Guid customerid { get; set; }
        public Nullable<int> priceid { get; set; }
    }

    public class CustomerIdAllowCredit
    {
        public System.Guid customerid { get; set; }
        public bool allowcredit { get; set; }
    }

    public class sale_customer_amount : sale_customer
    {
        public decimal sold_amount { get; set; }
        public decimal limit_amount { get; set; }
    }

    public class sale_customer_info
    {
        public System.Guid customerid { get; set; }
        public string customer_ref_id { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
        public bool  is_online { get; set; }
    }
    
    /// <summary>
    /// One page of customer rows: total is the overall count and current_count the count in this
    /// page, with the rows in sale_customer_infos.
    /// </summary>
    public class sale_customer_result
    {
        public int total { get; set; }
        public int current_count { get; set; }
        public IEnumerable<sale_customer_info> sale_customer_infos { get; set; }
    }
}
