/*
 * Holds one account id and branch id pair; both overrides only forward to the inherited
 * properties.
 */
using System;

namespace RalriVio.Models
{
    public class AccountBranch : Model.account_branch
    {
        public override Guid accid { get => base.accid; set => base.accid = value; }
        public override Guid branchid { get => base.branchid; set => base.branchid = value; }
    }
}
