/*
 * Wraps a sale voucher line for display and editing. It overrides the inherited line fields with
 * notifying properties, adds quantities, stock state and currency details, and exposes formatted
 * text built from those values. Members marked [Ignore] are not mapped to sqlite-net columns, so
 * the item and the product-code and expiry arrays are loaded and saved by other code. The
 * formatted getters and itemname recompute on every read and their setters discard input; no
 * setter raises PropertyChanged for those names. SaleVoucherDetailExpire and
 * SaleVoucherDetailProductCode add nothing to their bases.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RalriVio.Globals;
using Model;
using SQLite;
using IgnoreAttribute = SQLite.IgnoreAttribute;

namespace RalriVio.Models
{
    public class SaleVoucherDetail : sale_voucher_detail, INotifyPropertyChanged
    {
        /// <summary>
        /// An auto-implemented override, so the value lives in this class's own storage rather than
        /// passing through to the base implementation as detailno does.
        /// </summary>
        public override Guid voucherid { get; set; }
        public override int detailno { get => base.detailno; set => base.detailno = value; }
        private Item _item;
        [Ignore]
        public Item item
        {
            get { return _item; }
            set { _item = value; OnPropertyChanged(nameof(item)); }
        }

        [Ignore]
        public override sale_voucher_detail_product_code[] sale_vouchers_detail_product_codess { get => base.sale_vouchers_detail_product_codess; set => base.sale_vouchers_detail_product_codess = value; }
        [Ignore]
        public override sale_voucher_detail_expire[] sale_vouchers_detail_expires { get => base.sale_vouchers_detail_expires; set => base.sale_vouchers_detail_expires = value; }

        /// <summary>
        /// From here on, line fields keep their values in private fields of this class instead of
        /// in the base properties, and each setter raises PropertyChanged under its own name.
        /// </summary>
        private string _itemName;
        public override string item_name { get => _itemName; set { _itemName = value; OnPropertyChanged(nameof(item_name)); } }

        private decimal _itemPrice;
        public override decimal price { get => _itemPrice; set { _itemPrice = value; OnPropertyChanged(nameof(price)); } }
        

        private decimal _lamt;
        public override decimal lineamount { get => _lamt; set { _lamt = value; OnPropertyChanged(nameof(lineamount)); } }

        private decimal _tax;
        public override decimal tax { get => _tax; set { _tax = value; OnPropertyChanged(nameof(tax)); } }

        private decimal _dis;
        public override decimal discount { get => _dis; set { _dis = value; OnPropertyChanged(nameof(discount)); } }

        private decimal _discount_amount;
        public override decimal discount_amount { get => _discount_amount; set { _discount_amount = value; OnPropertyChanged(nameof(discount_amount)); } }

        private decimal _dis_plus;
        public override decimal dis_plus { get => _dis_plus; set { _dis_plus = value; OnPropertyChanged(nameof(dis_plus)); } }

        private decimal _qty;
        public override decimal qty { get => _qty; set { _qty = value; OnPropertyChanged(nameof(qty)); } }

        private string _qtyx;
        public override string qtyx { get => _qtyx; set { _qtyx = value; OnPropertyChanged(nameof(qtyx)); } }

        private bool _foc;
        public override bool foc { get => _foc; set { _foc = value; OnPropertyChanged(nameof(foc)); } }

        private decimal _order_qty;
        /// <summary>
        /// order_qty and available_qty are not overrides; they exist only on this class.
        /// </summary>
        public decimal order_qty { get => _order_qty; set { _order_qty = value; OnPropertyChanged(nameof(order_qty)); } }

        private decimal _available_qty;
        public decimal available_qty { get => _available_qty; set { _available_qty = value; OnPropertyChanged(nameof(available_qty)); } }
        /// <summary>
        /// currid, dec_place and rate are plain properties, so changing them raises no
        /// notification, and formatted text built from them is not refreshed by that change.
        /// </summary>
        public string currid { get; set; }
        public int dec_place { get; set; }
        public decimal rate { get; set; }
        public string f_price 
        { 
            // Only f_price and f_discount_amount pass currid. f_tax and f_lineamount pass null for
            // the currency, so they format with dec_place alone, which is 0 until set.
            get => Functions.GetNumberFormattedString(price, dec_place, currid); 
            set { } 
        }
        public string f_tax
        {
            get => Functions.GetNumberFormattedString(tax, dec_place, null);
            set { }
        }
        public string f_lineamount
        {
            get => Functions.GetNumberFormattedString(lineamount, dec_place, null);
            set { }
        }
        public string f_discount_amount
        {
            get => Functions.GetNumberFormattedString(discount_amount, dec_place, currid);
            set { }
        }

        private bool _is_sufficient_stock;
        /// <summary>
        /// Set by callers; it is not computed from qty and available_qty here.
        /// </summary>
        public bool is_sufficient_stock 
        { 
            get => _is_sufficient_stock; 
            set {_is_sufficient_stock = value; OnPropertyChanged(nameof(is_sufficient_stock));} 
        }

        public string itemname
        {
            // Built from this line's own item_name, the unit of item when item is set (null
            // otherwise), and the inherited color and size.
            get => Functions.GenerateItemName(item_name, item?.unit, color, size);
            set { }
        }

        private string _item_group_name;
        public string item_group_name { get => _item_group_name; set { _item_group_name = value; OnPropertyChanged(nameof(item_group_name)); } }

        /// <summary>
        /// Declared new, so it stands apart from any PropertyChanged inherited from the base.
        /// Listing INotifyPropertyChanged on the class maps the interface to this event, and the
        /// setters here raise only this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class SaleVoucherDetailExpire : sale_voucher_detail_expire
    {

    }

    public class SaleVoucherDetailProductCode : sale_voucher_detail_product_code
    {

    }

}
