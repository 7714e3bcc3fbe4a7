/*
 * Maps township delivery rows with the string ts_pcode as the sqlite-net primary key, so each code
 * identifies one row, and defines CityDelivery for binding a name and freight charge.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace RalriVio.Models
{
    public class TownshipDelivery : Model.township_delivery
    {
        [SQLite.PrimaryKey]
        public override string ts_pcode { get => base.ts_pcode; set => base.ts_pcode = value; }
    }

    public class CityDelivery : INotifyPropertyChanged
    {

        private string _ts_name;
        public string ts_name { get => _ts_name; set { _ts_name = value; OnPropertyChanged(nameof(ts_name)); } }
        /// <summary>
        /// A plain property: changing freight_charge raises no PropertyChanged, unlike ts_name.
        /// </summary>
        public decimal freight_charge { get; set; }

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
}
