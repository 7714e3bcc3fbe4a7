/*
 * Holds one line of a purchase voucher as a row that SQLite can store and that the UI can bind to.
 * Each overridden value property keeps its value in a field of this class and raises
 * PropertyChanged on every set. Some cost setters also raise notices under the names
 * lc_total_amount and totalcharges, so views bound to those names re-read them. The linked
 * warehouse and item objects and the expiry and product-code arrays are kept out of the table.
 * itemname and the f_ strings are built on each read from the current values and currid.
 */
using System;
using System.ComponentModel;
using SQLite;
using System.Runtime.CompilerServices;

using RalriVio.Globals;

namespace RalriVio.Models
{
    /// <summary>
    /// Overrides the base line's properties so each change can be announced; the base class
    /// supplies the other columns, such as item_name, color and size.
    /// </summary>
    public class PurchaseVoucherDetail : Model.purchase_voucher_detail,INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the overrides below; those overrides read and write only these fields
        /// and do not call the base accessors.
        /// </summary>
        private decimal _qty;
        private string _qtyx;
        private decimal _itemPrice;
        private decimal _lamt;
        private decimal _tax;
        private decimal _dis;
        private decimal _discount_amount;
        private decimal _mmk_costperqty;
        private decimal _lc;
        private decimal _tt;
        private decimal _transport_cost1;
        private decimal _license;
        private decimal _bank;
        private decimal _duty_cost;
        private decimal _clearing;
        private decimal _labour;
        private decimal _loading;
        private decimal _transport_cost2;
        private decimal _other_cost;
        private decimal _commercial;
        private decimal _income;
        private decimal _lc_total_amount;

        /// <summary>
        /// Linked objects set by callers; Ignore keeps them out of the table, and each setter
        /// announces the change.
        /// </summary>
        private Models.Warehouse _warehouse;
        private Models.Item _item;

        /// <summary>
        /// order_qty and available_qty exist only on this class and each raises its own change
        /// notice.
        /// </summary>
        private decimal _order_qty;
        private decimal _available_qty;

        /// <summary>
        /// These pass straight through to the base storage and raise no notice, so a binding on
        /// voucherid or detailno is not refreshed when they change.
        /// </summary>
        public override Guid voucherid { get => base.voucherid; set { base.voucherid = value; } }
        public override int detailno { get => base.detailno; set { base.detailno = value; } }

        /// <summary>
        /// Ignore keeps these arrays out of the SQLite column mapping; the values still pass
        /// through to the base storage.
        /// </summary>
        [Ignore] public override Model.purchase_voucher_detail_expire[] purchase_vouchers_detail_expires { get => base.purchase_vouchers_detail_expires; set { base.purchase_vouchers_detail_expires = value; } }
        [Ignore] public override Model.purchase_voucher_detail_product_code[] purchase_vouchers_detail_product_codess { get => base.purchase_vouchers_detail_product_codess; set { base.purchase_vouchers_detail_product_codess = value; } }

        /// <summary>
        /// Each setter stores the value and raises a notice without comparing it to the old one, so
        /// assigning an unchanged value still notifies.
        /// </summary>
        public override decimal qty 
        { 
            get => _qty;
            set
            {
                _qty = value;
                OnPropertyChanged("qty");
            }
        }
        public override string qtyx {
            get => _qtyx;
            set
            {
                _qtyx = value;
                OnPropertyChanged("qtyx");
            }
        }
        public override decimal price
        {
            get => _itemPrice;
            set
            {
                _itemPrice = value;
                OnPropertyChanged("price");
            }
        }
        public override decimal lineamount
        {
            get => _lamt;
            set
            {
                _lamt = value;
                OnPropertyChanged("lineamount");
            }
        }
        public override decimal tax
        {
            get => _tax;
            set
            {
                _tax = value;
                OnPropertyChanged("tax");
            }
        }
        public override decimal discount
        {
            get => _dis;
            set
            {
                _dis = value;
                OnPropertyChanged("discount");
            }
        }
        public override decimal discount_amount
        {
            get => _discount_amount;
            set
            {
                _discount_amount = value;
                OnPropertyChanged("discount_amount");
            }
        }
        public override decimal mmk_costperqty
        {
            get => _mmk_costperqty;
            set
            {
                _mmk_costperqty = value;
                OnPropertyChanged("mmk_costperqty");
            }
        }
        public override decimal lc
        {
            get => _lc;
            set
            {
                _lc = value;
                OnPropertyChanged("lc");
            }
        }
        /// <summary>
        /// Besides its own name, this setter announces lc_total_amount so bound views re-read that
        /// property; lc_total_amount itself changes only through its own setter.
        /// </summary>
        public override decimal tt
        {
            get => _tt;
            set
            {
                _tt = value;
                OnPropertyChanged("tt");
                OnPropertyChanged("lc_total_amount");
            }
        }
        public override decimal transport_cost1
        {
            get => _transport_cost1;
            set
            {
                _transport_cost1 = value;
                OnPropertyChanged("transport_cost1");
                OnPropertyChanged("lc_total_amount");
            }
        }
        /// <summary>
        /// This setter, and each charge setter after it down to income, also announces the name
        /// totalcharges, which this class declares no property for; listeners keyed on that name
        /// get a notice after each charge change.
        /// </summary>
        public override decimal license
        {
            get => _license;
            set
            {
                _license = value;
                OnPropertyChanged("license");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal bank
        {
            get => _bank;
            set
            {
                _bank = value;
                OnPropertyChanged("bank");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal duty_cost
        {
            get => _duty_cost;
            set
            {
                _duty_cost = value;
                OnPropertyChanged("duty_cost");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal clearing
        {
            get => _clearing;
            set
            {
                _clearing = value;
                OnPropertyChanged("clearing");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal labour
        {
            get => _labour;
            set
            {
                _labour = value;
                OnPropertyChanged("labour");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal loading
        {
            get => _loading;
            set
            {
                _loading = value;
                OnPropertyChanged("loading");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal transport_cost2
        {
            get => _transport_cost2;
            set
            {
                _transport_cost2 = value;
                OnPropertyChanged("transport_cost2");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal other_cost
        {
            get => _other_cost;
            set
            {
                _other_cost = value;
                OnPropertyChanged("other_cost");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal commercial
        {
            get => _commercial;
            set
            {
                _commercial = value;
                OnPropertyChanged("commercial");
                OnPropertyChanged("totalcharges");
            }
        }
        public override decimal income
        {
            get => _income;
            set
            {
                _income = value;
                OnPropertyChanged("income");
                OnPropertyChanged("totalcharges");
            }
        }
        /// <summary>
        /// Declared here rather than overridden. It holds whatever callers assign and raises its
        /// own notice, in addition to the ones that tt and transport_cost1 send under its name.
        /// </summary>
        public decimal lc_total_amount
        {
            get => _lc_total_amount;
            set
            {
                _lc_total_amount = value;
                OnPropertyChanged("lc_total_amount");
            }
        }

        [Ignore]
        public Models.Warehouse warehouse
        {
            get => _warehouse;
            set
            {
                _warehouse = value;
                OnPropertyChanged("warehouse");
            }
        }
        [Ignore]
        public Models.Item item
        {
            get => _item;
            set
            {
                _item = value;
                OnPropertyChanged("item");
            }
        }

        /// <summary>
        /// Built on each read from the base item_name, color and size plus the unit of the linked
        /// item; when item is null, the unit passed is null. The empty setter lets bindings or
        /// mappers assign without effect.
        /// </summary>
        public string itemname
        {
            get => Functions.GenerateItemName(base.item_name, item?.unit, base.color, base.size);
            set { }
        }

        /// <summary>
        /// Currency id that the f_ strings use to pick decimal places; changing it raises no
        /// notice.
        /// </summary>
        public string currid { get; set; }

        /// <summary>
        /// f_price and f_discount_amount also pass currid as a third argument to the formatter,
        /// while f_tax and f_lineamount pass only the decimal places; all four setters discard
        /// input.
        /// </summary>
        public string f_price { get { return Functions.GetNumberFormattedString(price, Functions.GetDecimalPlace(currid), currid); } set { } }
        public string f_tax { get { return Functions.GetNumberFormattedString(tax, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_lineamount { get { return Functions.GetNumberFormattedString(lineamount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_discount_amount { get { return Functions.GetNumberFormattedString(discount_amount, Functions.GetDecimalPlace(currid), currid); } set { } }

        public decimal order_qty { get => _order_qty; set { _order_qty = value; OnPropertyChanged("order_qty"); } }
        public decimal available_qty { get => _available_qty; set { _available_qty = value; OnPropertyChanged("available_qty"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler to a local before the null check so a subscriber removed between the
        /// check and the call can't cause a null reference; every caller here passes an explicit
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
