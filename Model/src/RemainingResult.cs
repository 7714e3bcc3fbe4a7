/*
 * Balance rows keyed by customer, item or supplier. Each has a stock_balance, and all but the
 * plain customer row also have a total_sale. remaining_balance_customer gets customerid and
 * stock_balance by inheriting remaining_stock_customer.
 */
using System;
namespace Model
{
    public class remaining_stock_customer
    {
        public Guid customerid { get; set; }
        public decimal stock_balance { get; set; }
    }

    public class remaining_balance_item
    {
        public Guid itemid { get; set; }
        public string voucher_ref_id { get; set; }
        public decimal stock_balance { get; set; }
        public decimal total_sale { get; set; }
    }

    public class remaining_balance_customer : remaining_stock_customer
    {
        public decimal total_sale { get; set; }
    }

    public class remaining_balance_supplier
    {
        public Guid supplierid { get; set; }
        public decimal stock_balance { get; set; }
        public decimal total_sale { get; set; }
    }
}
