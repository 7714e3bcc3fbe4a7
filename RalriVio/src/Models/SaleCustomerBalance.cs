/*
 * Customer balance row whose customerid is the SQLite primary key.
 */
using SQLite;
using System;

namespace RalriVio.Models
{
    public class SaleCustomerBalance : Model.sale_customer_balance
    {
        [PrimaryKey]
        public override Guid customerid { get; set; }
    }
}
