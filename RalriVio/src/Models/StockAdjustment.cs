/*
 * Wraps a stock adjustment record so it can be stored with sqlite-net, keyed by stock_adjust_id,
 * and bound in views through PropertyChanged. The expiry and product-code arrays, the item and the
 * warehouse carry [Ignore], so other code fills and saves them rather than the table mapping.
 * itemname and d_itemname build their text from item on every read. StockAdjustmentGroupBy copies
 * adjustments into a list labelled with an adjustment type, and the last two classes add nothing
 * to their bases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;
using Model;
using RalriVio.Globals;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class StockAdjustment : stock_adjustment, INotifyPropertyChanged
    {
        private stock_adjustment_expire[] _stock_adjustment_expires;
        private stock_adjustment_product_code[] _stock_adjustment_product_codes;
        private string _stock_adjust_ref_id;
        private Item _item;

        [PrimaryKey]
        public override Guid stock_adjust_id { get  => base.stock_adjust_id;  set=> base.stock_adjust_id = value; }

        [Ignore]
        public override stock_adjustment_expire[] stock_adjustment_expires
        {
            get { return _stock_adjustment_expires; }
            set { _stock_adjustment_expires = value; OnPropertyChanged(); }
        }

        [Ignore]
        public override stock_adjustment_product_code[] stock_adjustment_product_codes
        {
            get { return _stock_adjustment_product_codes; }
            set { _stock_adjustment_product_codes = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Not marked [Ignore], so it stays mapped as a column, while its value is kept in this
        /// class's own field.
        /// </summary>
        public override string stock_adjust_ref_id
        {
            get { return _stock_adjust_ref_id; }
            set { _stock_adjust_ref_id = value; OnPropertyChanged(); }
        }

        [Ignore]
        public Item item
        {
            get { return _item; }
            set { _item = value; OnPropertyChanged(); }
        }
        [Ignore]
        public Warehouse warehouse { get; set; }

        public bool is_serverdata { get; set; }
        public string stockadjustment_no { get; set; }

        /// <summary>
        /// The item setter raises PropertyChanged only for item. After changing item, assign any
        /// value to itemname or d_itemname: the setter stores nothing and only tells bound views to
        /// re-read the text.
        /// </summary>
        public string itemname
        {
            get => Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
            set { OnPropertyChanged(nameof(itemname)); }
        }

        public string d_itemname
        {
            // Prefixes the item code and a comma when the code has non-blank text. A code of "A12"
            // gives "A12, " followed by the generated name, while a null, empty or whitespace code
            // gives the generated name alone. With item null, every argument is null.
            get => (!string.IsNullOrWhiteSpace(item?.item_code) ? item?.item_code + ", " : "") + Functions.GenerateItemName(item?.item_name, item?.unit, item?.color, item?.size);
            set { OnPropertyChanged(nameof(d_itemname)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class StockAdjustmentGroupBy : List<StockAdjustment>
    {
        public string adjustment_type { get; private set; }

        /// <summary>
        /// The base List constructor copies the sequence, so later changes to the source do not
        /// reach the group, and a null sequence throws ArgumentNullException.
        /// </summary>
        public StockAdjustmentGroupBy(string type, IEnumerable<StockAdjustment> stockAdjustments) : base(stockAdjustments)
        {
            adjustment_type = type;
        }
    }

    public class StockAdjustmentExpire : stock_adjustment_expire
    {

    }

    public class StockAdjustmentProductCode : stock_adjustment_product_code
    {

    }
}
