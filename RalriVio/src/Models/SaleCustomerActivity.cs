/*
 * Customer activity row keyed by aid, with a linked customer object kept out of the table and
 * names for its action and media held as extra strings.
 */
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class SaleCustomerActivity : Model.sale_customer_activity
    {
        /// <summary>
        /// Passes aid through to the base storage and only adds the PrimaryKey mapping.
        /// </summary>
        [PrimaryKey]
        public override Guid aid { get => base.aid; set { base.aid = value; } }

        [Ignore]
        public Models.SaleCustomer customer { get; set; }

        public string action_name { get; set; }
        public string media_name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var handler = PropertyChanged;
            if (handler == null) return;
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
