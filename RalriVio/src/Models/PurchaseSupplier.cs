/*
 * Supplier row keyed on supplierid; the branch id array and the bank records are kept out of
 * sqlite-net mapping, while is_serverdata and city_address are stored as ordinary columns.
 */
using System;
using SQLite;

namespace RalriVio.Models
{
    public class PurchaseSupplier: Model.purchase_supplier
    {
        [PrimaryKey]
        public override Guid supplierid { get => base.supplierid; set => base.supplierid = value; }
        [Ignore]
        public override Guid[] branches { get => base.branches; set => base.branches = value; }
        [Ignore]
        public override Model.purchase_supplier_bank[] purchase_supplier_banks { get => base.purchase_supplier_banks; set => base.purchase_supplier_banks = value; }

        public bool is_serverdata { get; set; }
        public string city_address { get; set; }

    }
}
