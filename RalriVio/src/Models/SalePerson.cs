/*
 * Sale person row keyed by salepersonid, with its commission id array left out of the table.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class SalePerson : Model.sale_person
    {
        [PrimaryKey]
        public override Guid salepersonid { get; set; }
        [Ignore]
        public override Guid[] commissions { get => base.commissions; set { base.commissions = value; } }
    }
}
