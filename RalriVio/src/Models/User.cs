/*
 * Marks user records for sqlite-net with rowid as primary key. It excludes the level object and
 * the route, account, warehouse, branch and supplier arrays from the table mapping, so those are
 * filled and saved separately. UserSync adds a sync flag.
 */
using System;
using Model;
using SQLite;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class User : user_tbl
    {
        [PrimaryKey]
        public override Guid rowid { get; set; }
        [Ignore]
        public override user_level userLevel { get; set; }
        /// <summary>
        /// userlevelid and userid stay mapped, so a stored user row refers to its level by id while
        /// userLevel itself is not stored.
        /// </summary>
        public override Guid userlevelid { get; set; }
        public override string userid { get; set; }
        /// <summary>
        /// routes and warehouses are auto-implemented overrides with their own storage, whereas
        /// accounts, branches and suppliers pass through to the base properties.
        /// </summary>
        [Ignore]
        public override Guid[] routes { get; set; }
        [Ignore]
        public override Guid[] accounts { get => base.accounts; set => base.accounts = value; }
        [Ignore]
        public override Guid[] warehouses { get; set; }
        [Ignore]
        public override Guid[] branches { get => base.branches; set => base.branches = value; }
        [Ignore]
        public override Guid[] suppliers { get => base.suppliers; set => base.suppliers = value; }
    }

    public class UserSync : User
    {
        public bool sync { get; set; }
    }
}
