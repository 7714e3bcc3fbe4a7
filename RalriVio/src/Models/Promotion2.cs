/*
 * Second promotion row type keyed on promotion2id; its branch ids, customer types and
 * promotion2_item array are marked Ignore, so sqlite-net does not store them in this row's table.
 */
using System;
using SQLite;
using RalriVio.Globals;
using Xamarin.Forms.Shapes;
using Model;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class Promotion2 : Model.promotion2
    {
        [PrimaryKey]
        public override Guid promotion2id { get => base.promotion2id; set => base.promotion2id = value; }

        [Ignore]
        public override Guid[] branches { get => base.branches; set => base.branches = value; }
        [Ignore]
        public override string[] custypes { get => base.custypes; set => base.custypes = value; }
        [Ignore]
        public override promotion2_item[] items { get => base.items; set => base.items = value; }
    }
}
