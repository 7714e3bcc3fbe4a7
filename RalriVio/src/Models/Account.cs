/*
 * Maps an account to a SQLite table keyed by accid; the branches array is not mapped.
 */
using System;

namespace RalriVio.Models
{
    public class Account : Model.account
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid accid { get; set; }

        [SQLite.Ignore]
        public override Guid[] branches { get => base.branches; set => base.branches = value; }
    }
}
