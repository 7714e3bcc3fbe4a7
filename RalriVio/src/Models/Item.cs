/*
 * Item record keyed by itemid, with its detail, branch-limit and assembly arrays, group links,
 * prices and parent and costing items kept out of SQLite. Stock figures and the parent and costing
 * links raise PropertyChanged when set. ItemSync adds a sync flag, and ItemListVir adds price and
 * display fields for item lists.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RalriVio.Globals;

namespace RalriVio.Models
{
    public class Item : Model.item, INotifyPropertyChanged
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid itemid { get; set; }

        [SQLite.Ignore]
        public override Model.item_detail[] item_details { get => base.item_details; set => base.item_details = value; }

        [SQLite.Ignore]
        public override Model.item_branch_limit[] branches { get => base.branches; set => base.branches = value; }

        [SQLite.Ignore]
        public override Model.item_assembly[] assemblies { get => base.assemblies; set => base.assemblies = value; }

        [SQLite.Ignore]
        public ItemGroup item_group { get; set; }

        [SQLite.Ignore]
        public ItemSubGroup item_subgroup { get; set; }

        [SQLite.Ignore]
        public ItemPrice[] item_prices { get; set; }

        [SQLite.Ignore]
        public Item parent_item { get => _parent_item; set { _parent_item = value; OnPropertyChanged(); } }
        private Item _parent_item;

        [SQLite.Ignore]
        public Item costing_item { get => _costing_item; set { _costing_item = value; OnPropertyChanged(); } }
        private Item _costing_item;

        /// <summary>
        /// Unlike the links above, this has no Ignore attribute, so it is mapped as a column, like
        /// all_warehouse_stock.
        /// </summary>
        public decimal current_warehouse_stock { get => _current_warehouse_stock; set { _current_warehouse_stock = value; OnPropertyChanged(); } }
        private decimal _current_warehouse_stock;

        public decimal all_warehouse_stock { get => _all_warehouse_stock; set { _all_warehouse_stock = value; OnPropertyChanged(); } }
        private decimal _all_warehouse_stock;

        /// <summary>
        /// Both use Options.options.SDECP for decimal places, read at each call, e.g.
        /// parent_require_qty 3 with SDECP 2 is passed as (3, 2).
        /// </summary>
        public string f_parent_require_qty { get => Functions.GetNumberFormattedString(parent_require_qty, Options.options.SDECP); }
        public string f_costing_require_qty { get => Functions.GetNumberFormattedString(costing_require_qty, Options.options.SDECP); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ItemSync : Item
    {
        public bool sync { get; set; }
    }

    public class ItemListVir : Item
    {
        /// <summary>
        /// Nullable, so a row can carry no price id.
        /// </summary>
        public int? priceid { get; set; }
        public decimal price { get; set; }
        /// <summary>
        /// f_price and i_price format the same price with dec_place but with different currency
        /// ids, currid and i_currid.
        /// </summary>
        public string f_price { get => Functions.GetNumberFormattedString(price, dec_place, currid); }
        public string i_price { get => Functions.GetNumberFormattedString(price, dec_place, i_currid); }
        /// <summary>
        /// Built on each read from this item's own name, unit, color and size; writes are ignored.
        /// </summary>
        public string itemname { get => Globals.Functions.GenerateItemName(item_name, unit, color, size); set { } }
        public string subgroup_name { get; set; }
        public string promo_value { get; set; }
        public decimal rate { get; set; }
        public int dec_place { get; set; }
        public bool isshowimageview { get; set; }
        public string imgsource { get; set; }
        public string i_currid { get; set; }
    }
}
