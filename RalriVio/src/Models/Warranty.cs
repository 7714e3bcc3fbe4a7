/*
 * Wraps the shared warranty model as a SQLite row with change notification for bound views: the
 * setters of the linked customer, salesperson, route and warranty_ref_id store into private fields
 * and raise PropertyChanged with their own name.
 */
using Model;
using SQLite;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IgnoreAttribute = SQLite.IgnoreAttribute;
using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;


namespace RalriVio.Models
{
    /// <summary>
    /// Local warranty record keyed by warrantyid; customer, salesperson and route objects are not
    /// stored as columns.
    /// </summary>
    public class Warranty : Model.warranty, INotifyPropertyChanged
    {
        private SaleCustomer _sale_customer;
        private SalePerson _sale_person;
        private Route _route;
        private string _warranty_ref_id;

        /// <summary>
        /// An auto-property, so the id is kept in this class's own backing field.
        /// </summary>
        [PrimaryKey]
        public override Guid warrantyid { get; set; }
        [Ignore]
        public SaleCustomer sale_customer { get => _sale_customer; set { _sale_customer = value; OnPropertyChanged(); } }
        [Ignore]
        public SalePerson sale_person { get => _sale_person; set { _sale_person = value; OnPropertyChanged(); } }
        [Ignore]
        public Route route { get => _route; set { _route = value; OnPropertyChanged(); } }
        /// <summary>
        /// Kept in a local field so changes notify bound views.
        /// </summary>
        public override string warranty_ref_id { get => _warranty_ref_id; set { _warranty_ref_id = value; OnPropertyChanged(); } }
        public string warranty_no { get; set; }
        public bool is_serverdata { get; set; }

        /// <summary>
        /// Raised only by the setters above; warranty_no, is_serverdata and warrantyid change
        /// without notice.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The delegate is copied first so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
