/*
 * Wraps a warehouse transfer header and its lines for sqlite-net storage and data binding. The
 * header is keyed by stocktransferid. Its detail array, warehouses, customer and color carry
 * [Ignore], so other code loads and saves them; the lines are rows of their own. Header setters
 * call OnPropertyChanged() without a name, and CallerMemberName fills in the property being set.
 * On the lines, only no, adj_qty and received_qty notify.
 */
using RalriVio.Globals;
using Model;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;

namespace RalriVio.Models
{
    public class WarehouseTransfer : warehouse_transfer, INotifyPropertyChanged
    {
        /// <summary>
        /// These fields back overrides whose setters never call the base, so the base properties
        /// keep whatever values they had.
        /// </summary>
        private string _stocktransfer_ref_id;

        /// <summary>
        /// scheck_i_* and scheck_r_* are two parallel groups of by, url and date values. Each
        /// property notifies on its own, and nothing here keeps a group consistent.
        /// </summary>
        private string _scheck_i_by;
        private string _scheck_i_url;
        private DateTime? _scheck_i_dt;

        private string _scheck_r_by;
        private string _scheck_r_url;
        private DateTime? _scheck_r_dt;

        private Warehouse _from_warehouse;
        private Warehouse _to_warehouse;
        private SaleCustomer _sale_customer;

        private string _rdate;
        private DateTime? _receiveddate;

        [PrimaryKey]
        public override Guid stocktransferid { get => base.stocktransferid; set => base.stocktransferid = value; }
        [Ignore]
        public override warehouse_transfer_detail[] detail { get => base.detail; set => base.detail = value; }
        public override string stocktransfer_ref_id { get => _stocktransfer_ref_id; set { _stocktransfer_ref_id = value; OnPropertyChanged(); } }


        public override string scheck_i_by { get => _scheck_i_by; set { _scheck_i_by = value; OnPropertyChanged(); } }
        public override string scheck_i_url { get => _scheck_i_url; set { _scheck_i_url = value; OnPropertyChanged(); } }
        public override DateTime? scheck_i_dt { get => _scheck_i_dt; set { _scheck_i_dt = value; OnPropertyChanged(); } }

        public override string scheck_r_by { get => _scheck_r_by; set { _scheck_r_by = value; OnPropertyChanged(); } }
        public override string scheck_r_url { get => _scheck_r_url; set { _scheck_r_url = value; OnPropertyChanged(); } }
        public override DateTime? scheck_r_dt { get => _scheck_r_dt; set { _scheck_r_dt = value; OnPropertyChanged(); } }

        [Ignore]
        public Warehouse from_warehouse { get => _from_warehouse; set { _from_warehouse = value; OnPropertyChanged(); } }
        [Ignore]
        public Warehouse to_warehouse { get => _to_warehouse; set { _to_warehouse = value; OnPropertyChanged(); } }
        [Ignore]
        public SaleCustomer sale_customer { get => _sale_customer; set { _sale_customer = value; OnPropertyChanged(); } }

        public string warehousetransfer_no { get; set; }
        public bool is_serverdata { get; set; }
        /// <summary>
        /// Not mapped, so color is lost when a row is reloaded, and code must set it again.
        /// </summary>
        [Ignore]
        public Color color { get; set; }
        /// <summary>
        /// rdate is a string and receiveddate a nullable DateTime. Both notify, but setting one
        /// does not update the other.
        /// </summary>
        public string rdate { get => _rdate; set { _rdate = value; OnPropertyChanged(); } }

        public override DateTime? receiveddate { get => _receiveddate; set { _receiveddate = value; OnPropertyChanged(); } }

        /// <summary>
        /// Declared new, so it stands apart from any event on the base. The setters raise only this
        /// event, which the INotifyPropertyChanged listed on the class maps to.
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

    /// <summary>
    /// Transfer line; like the voucher lines, its table has no primary key, so a transfer's lines
    /// are the rows sharing its stocktransferid.
    /// </summary>
    public class WarehouseTransferDetail : warehouse_transfer_detail, INotifyPropertyChanged
    {
        /// <summary>
        /// Passes through to base storage, so setting it here and setting base.stocktransferid
        /// change the same value.
        /// </summary>
        public override Guid stocktransferid { get => base.stocktransferid; set => base.stocktransferid = value; }


        public override int detailno { get => base.detailno; set => base.detailno = value; }
        [Ignore]
        public override warehouse_transfer_detail_expire[] expires { get => base.expires; set => base.expires = value; }
        [Ignore]
        public override warehouse_transfer_detail_product_code[] product_codes { get => base.product_codes; set => base.product_codes = value; }
        /// <summary>
        /// Not mapped. itemname uses item only for its unit and takes the name, color and size from
        /// the line's own inherited fields.
        /// </summary>
        [Ignore]
        public Item item { get; set; }

        private decimal _no;
        public decimal no { get => _no; set { _no = value; OnPropertyChanged(nameof(no)); } }

        /// <summary>
        /// item_price, like item and stock_adjustment, raises no PropertyChanged.
        /// </summary>
        public decimal item_price { get; set; }
        public string itemname
        {
            get => Functions.GenerateItemName(item_name, item?.unit, color, size);
            set { }
        }
        [Ignore]
        public StockAdjustment stock_adjustment { get; set; }
        /// <summary>
        /// adj_qty and received_qty are independent values; nothing here derives one from the
        /// other.
        /// </summary>
        private decimal _adj_qty;
        public decimal adj_qty { get => _adj_qty; set { _adj_qty = value; OnPropertyChanged(nameof(adj_qty)); } }
        private decimal _received_qty;
        public decimal received_qty { get => _received_qty; set { _received_qty = value; OnPropertyChanged(nameof(received_qty)); } }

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
}
