/*
 * Credit note header keyed in SQLite by cnoteid, which forwards to the base property.
 */
using System;

namespace RalriVio.Models
{
    public class CreditNote : Model.credit_note
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid cnoteid { get => base.cnoteid; set => base.cnoteid = value; }
    }
}
