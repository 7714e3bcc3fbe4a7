/*
 * Currency row mapped to SQLite with rowid as primary key.
 */
using System;

namespace RalriVio.Models
{
    public class Currency : Model.currency
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid rowid { get; set; }
    }
}
