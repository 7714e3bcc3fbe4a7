/*
 * Maps a branch to a SQLite table keyed by branchid; the warehouses array is not mapped.
 */
using System;

namespace RalriVio.Models
{
    public class Branch : Model.branch
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid branchid { get; set; }

        [SQLite.Ignore]
        public override Guid[] warehouses { get => base.warehouses; set => base.warehouses = value; }
    }
}
