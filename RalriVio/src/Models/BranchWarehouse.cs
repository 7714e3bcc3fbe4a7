/*
 * Holds one branch id and warehouse id pair; both overrides only forward to the inherited
 * properties.
 */
using System;

namespace RalriVio.Models
{
    public class BranchWarehouse : Model.branch_warehouse
    {
        public override Guid branchid { get => base.branchid; set => base.branchid = value; }
        public override Guid warehouseid { get => base.warehouseid; set => base.warehouseid = value; }
    }
}
