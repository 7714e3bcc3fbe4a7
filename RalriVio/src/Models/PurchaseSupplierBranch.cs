/*
 * Supplier-to-branch link whose branchid and supplierid overrides pass straight through to the
 * base; no primary key is declared here.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class PurchaseSupplierBranch : Model.purchase_supplier_branch
    {
        public override Guid branchid { get => base.branchid; set => base.branchid = value; }
        public override Guid supplierid { get => base.supplierid; set => base.supplierid = value; }
    }
}
