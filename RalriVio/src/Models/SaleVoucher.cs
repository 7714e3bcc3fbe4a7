/*
 * Represents a sale voucher as a SQLite row and a bindable object. Its customer, sale person,
 * detail lines, cash receipts and tags are attached but left out of the table. Amount, text and
 * due-date properties keep their values in this class and raise PropertyChanged on each set, and
 * the f_ strings format amounts on each read with the decimal places for currid. SaleVoucherSync
 * adds sync state and a balance, SaleVoucherGroupBy pairs a voucher with its detail lines as one
 * list group, and ToolbarBadge holds badge text and position.
 */
using RalriVio.Globals;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself; base members it does not override, such as
    /// total_payment and total_balance, raise no notice from here.
    /// </summary>
    public class SaleVoucher : Model.sale_voucher, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the overrides below; those overrides read and write only these fields
        /// and do not call the base accessors.
        /// </summary>
        private decimal _discount_amount;
        private decimal _tax_amount;
        private decimal _transport_fee;
        private decimal _total;

        private decimal _adjustment;
        private decimal _ichange_amount;
        private decimal _point_amount;
        private decimal _service;

        private string _url_attach;
        private string _oinfo;
        private string _note;
        private string _url_cs_sign;
        private DateTime? _duedate;

        /// <summary>
        /// Primary key of the voucher table; a plain auto-property, so setting it raises no notice.
        /// </summary>
        [PrimaryKey]
        public override Guid voucherid { get; set; }

        /// <summary>
        /// Linked customer and sale person, excluded from the table and set without notices.
        /// </summary>
        [Ignore]
        public Models.SaleCustomer sale_customer { get; set; }
        [Ignore]
        public Models.SalePerson sale_person { get; set; }

        /// <summary>
        /// Detail lines, cash receipts and tags pass through to the base storage and are left out
        /// of the column mapping; total_qty reads the detail lines.
        /// </summary>
        [Ignore]
        public override Model.sale_voucher_detail[] sale_vouchers_details
        {
            get => base.sale_vouchers_details;
            set { base.sale_vouchers_details = value;}
        }

        [Ignore]
        public override Model.sale_voucher_cashreceive[] sale_vouchers_cashreceives
        {
            get => base.sale_vouchers_cashreceives;
            set { base.sale_vouchers_cashreceives = value; }
        }

        [Ignore]
        public override Guid[] tags
        {
            get => base.tags;
            set { base.tags = value; }
        }

        /// <summary>
        /// Each setter stores and announces the value without comparing it to the old one, so an
        /// unchanged assignment still notifies.
        /// </summary>
        public override decimal discount_amount
        {
            get => _discount_amount;
            set
            {
                _discount_amount = value;
                OnPropertyChanged("discount_amount");
            }
        }
        public override decimal tax_amount
        {
            get => _tax_amount;
            set
            {
                _tax_amount = value;
                OnPropertyChanged("tax_amount");
            }
        }
        public override decimal transport_fee
        {
            get => _transport_fee;
            set
            {
                _transport_fee = value;
                OnPropertyChanged("transport_fee");
            }
        }
        public override decimal total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged("total");
            }
        }

        /// <summary>
        /// adjustment, ichange_amount, point_amount and service follow the same store-and-notify
        /// pattern as the amounts above.
        /// </summary>
        public override decimal adjustment
        {
            get => _adjustment;
            set {
                _adjustment = value;
                OnPropertyChanged("adjustment");
            }
        }
        public override decimal ichange_amount
        {
            get => _ichange_amount;
            set
            {
                _ichange_amount = value;
                OnPropertyChanged("ichange_amount");
            }
        }
        public override decimal point_amount
        {
            get => _point_amount;
            set {
                _point_amount = value;
                OnPropertyChanged("point_amount");
            }
        }
        public override decimal service
        {
            get => _service;
            set {
                _service = value;
                OnPropertyChanged("service");
            }
        }

        /// <summary>
        /// The text fields and the due date below also store their values in this class and notify
        /// on each set; duedate may be null.
        /// </summary>
        public override string url_attach
        {
            get => _url_attach;
            set
            {
                _url_attach = value;
                OnPropertyChanged("url_attach");
            }
        }

        public override string oinfo
        {
            get => _oinfo;
            set
            {
                _oinfo = value;
                OnPropertyChanged("oinfo");
            }
        }

        public override string note
        {
            get => _note;
            set
            {
                _note = value;
                OnPropertyChanged("note");
            }
        }
        public override string url_cs_sign
        {
            get => _url_cs_sign;
            set
            {
                _url_cs_sign = value;
                OnPropertyChanged("url_cs_sign");
            }
        }

        public override DateTime? duedate
        {
            get => _duedate;
            set {
                _duedate = value;
                OnPropertyChanged("duedate");
            }
        }

        /// <summary>
        /// Sums qty over sale_vouchers_details on every read, and gives 0 when the details are
        /// null. Example: three lines of 2, 5 and 1.5 give 8.5.
        /// </summary>
        public decimal total_qty { get => sale_vouchers_details?.Sum(d => d.qty) ?? 0m; set {; } }
        /// <summary>
        /// Each f_ string formats on every read using the decimal places for currid, a base member,
        /// and ignores writes; setting an amount announces only that amount's own name, not its f_
        /// string.
        /// </summary>
        public string f_discount_amount { get { return Functions.GetNumberFormattedString(discount_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_adjustment { get { return Functions.GetNumberFormattedString(adjustment, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_point_amount { get { return Functions.GetNumberFormattedString(point_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_tax_amount { get { return Functions.GetNumberFormattedString(tax_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_ichange_amount { get { return Functions.GetNumberFormattedString(ichange_amount, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_transport_fee { get { return Functions.GetNumberFormattedString(transport_fee, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_service { get { return Functions.GetNumberFormattedString(service, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_total { get { return Functions.GetNumberFormattedString(total, Functions.GetDecimalPlace(currid)); } set { } }
        /// <summary>
        /// total_payment and total_balance come from the base class, which this class does not
        /// override.
        /// </summary>
        public string f_total_payment { get { return Functions.GetNumberFormattedString(total_payment, Functions.GetDecimalPlace(currid)); } set { } }
        public string f_total_balance { get { return Functions.GetNumberFormattedString(total_balance, Functions.GetDecimalPlace(currid)); } set { } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler before testing it so a subscriber removed concurrently can't cause a
        /// null call; the callers here pass the name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Adds an ignored balance object, a server-data flag, and the voucher_no and offline_url_v_pdf
    /// strings, none of which raise notices.
    /// </summary>
    public class SaleVoucherSync : SaleVoucher
    {
        [Ignore]
        public SaleCustomerBalance sale_customer_balance { get; set; }
        public bool is_serverdata { get; set; }

        public string voucher_no { get; set; }
        public string offline_url_v_pdf { get; set; }
    }

    /// <summary>
    /// A list of detail lines together with the voucher they belong to, forming one group of a
    /// grouped list.
    /// </summary>
    public class SaleVoucherGroupBy : List<Model.sale_voucher_detail>
    {
        public Models.SaleVoucherSync salevoucher { get; private set; }

        /// <summary>
        /// Copies saleVoucherDetails into the list; a null array makes List&lt;T&gt; throw
        /// ArgumentNullException. The voucher is kept as given, and its own details array is not
        /// consulted.
        /// </summary>
        public SaleVoucherGroupBy(SaleVoucherSync voucher, Model.sale_voucher_detail[] saleVoucherDetails) : base(saleVoucherDetails)
        {
            salevoucher = voucher;
        }
    }

    /// <summary>
    /// Text and position of a toolbar badge; the empty constructor leaves both unset.
    /// </summary>
    public class ToolbarBadge
    {
        public string text { get; set; }
        public Models.BadgePosition badgePosition { get; set; }

        public ToolbarBadge()
        {
        }
    }
}
