/*
 * Describes a sale customer as a SQLite row with bindable id, reference and location values. It
 * also carries colours, a price type and id arrays that are kept out of the table.
 * SaleCustomerSync extends it with sync and distance values and a bindable city, reusing the
 * inherited change notice, while SaleCustomerSort is a separate key and value pair.
 */
using System;
using SQLite;
using RalriVio.Globals;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class SaleCustomer : Model.sale_customer, INotifyPropertyChanged
    {
        private Guid _customerid;
        private string _customer_ref_id;
        /// <summary>
        /// Latitude and longitude are nullable, so a customer can be stored without a position.
        /// </summary>
        private float? _lat;
        private float? _lng;

        [PrimaryKey]
        public override Guid customerid { get =>  _customerid; 
            set
            {
                _customerid = value;
                OnPropertyChanged("customerid");
            }
        }

        public override string customer_ref_id
        {
            get => _customer_ref_id;
            set {
                _customer_ref_id = value;
                OnPropertyChanged("customer_ref_id");
            }
        }

        public override float? lat {
            get => _lat;
            set
            {
                _lat = value;
                OnPropertyChanged("lat");
            }
        }

        public override float? lng
        {
            get => _lng;
            set
            {
                _lng = value;
                OnPropertyChanged("lng");
            }
        }

        /// <summary>
        /// Takes its decimal places from the app-wide default currency rather than a per-customer
        /// one, and has no setter.
        /// </summary>
        public string f_creditlimit_amount { get { return Functions.GetNumberFormattedString(base.creditlimit_amount, Functions.GetDecimalPlace(Variables.DefaultCurrencyId)); } }

        /// <summary>
        /// Xamarin.Forms colours held on the object; Ignore keeps them out of the table, and they
        /// raise no notice.
        /// </summary>
        [Ignore]
        public Xamarin.Forms.Color BackgroundColor { get; set; }
        [Ignore]
        public Xamarin.Forms.Color TextColor { get; set; }

        [Ignore]
        public Models.PriceType price_type { get; set; }

        /// <summary>
        /// The discount and branch id arrays pass through to the base storage and are left out of
        /// the table mapping by Ignore.
        /// </summary>
        [Ignore]
        public override Guid[] discounts { get => base.discounts; set { base.discounts = value; } }
        [Ignore]
        public override Guid[] branches { get => base.branches; set { base.branches = value; } }

        public bool is_serverdata { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class SaleCustomerSync : Models.SaleCustomer
    {
        private City _city;

        /// <summary>
        /// id, miles and city_address are plain values set by callers without change notices.
        /// </summary>
        public Guid id { get; set; }
        public double miles { get; set; }
        public string city_address { get; set; }

        /// <summary>
        /// Raises its notice through the protected OnPropertyChanged inherited from SaleCustomer.
        /// </summary>
        [Ignore]
        public City city { get => _city; set
            {
                _city = value;
                OnPropertyChanged("city");
            }
        }
    }

    public class SaleCustomerSort
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
