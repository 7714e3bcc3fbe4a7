/*
 * Purchase request line prepared for a selectable list. The unmapped Item supplies only the unit
 * for itemname, while requestby_name, isselectedrow and backgroundcolor raise PropertyChanged each
 * time they are set.
 */
using RalriVio.Globals;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RalriVio.Models
{
    public class PurchaseRequestItem: Model.purchase_request_item, INotifyPropertyChanged
    {
        private string _requestby_name;
        private bool _isselectedrow;
        /// <summary>
        /// Rows start white until a caller sets another colour.
        /// </summary>
        private Color _backgroundcolor = Color.White;

        [SQLite.Ignore]
        public Item item { get; set; }
        /// <summary>
        /// The unit comes from item and is null when item is unset; color and size come from this
        /// row.
        /// </summary>
        public string itemname { get => Functions.GenerateItemName(this.item_name, item?.unit, this.color, this.size); set { } }
        public string requestby_name { get => _requestby_name; set { _requestby_name = value; OnPropertyChanged(); } }
        public bool isselectedrow { get => _isselectedrow; set { _isselectedrow = value; OnPropertyChanged(); } }
        public Color backgroundcolor 
        { 
            get => _backgroundcolor; 
            set
            {
                _backgroundcolor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Because the class lists INotifyPropertyChanged itself, bindings going through that
        /// interface subscribe to this event; new keeps it apart from any inherited
        /// PropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
