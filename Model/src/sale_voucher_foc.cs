/*
 * A row of free-of-charge quantity for one voucher, with its reference, date and customer name.
 */
using System;

namespace Model
{
    public class sale_voucher_foc
    {
        public System.Guid voucherid { get; set; }        
        public string voucher_ref_id { get; set; }
        public System.DateTime invdate { get; set; }
        public string customer_name { get; set; }
        public decimal foc_qty { get; set; }
    }
}
