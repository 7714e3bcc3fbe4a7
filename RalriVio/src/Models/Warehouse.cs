/*
 * Marks warehouseid as the sqlite-net primary key for warehouse rows; the override keeps the value
 * in its own storage.
 */
using SQLite;
using System;

namespace RalriVio.Models
{
    public class Warehouse : Model.warehouse
    {
        [PrimaryKey]
        public override Guid warehouseid { get; set; }
    }
}
