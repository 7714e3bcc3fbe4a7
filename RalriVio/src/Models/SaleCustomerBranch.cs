/*
 * Links a customer to a branch; both ids pass straight through to the base properties.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class SaleCustomerBranch : Model.sale_customer_branch
    {
        public override Guid customerid { get => base.customerid; set => base.customerid = value; }
        public override Guid branchid { get => base.branchid; set => base.branchid = value; }
    }
}
