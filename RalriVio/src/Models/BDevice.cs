/*
 * Holds a named device with an address and a Xamarin.Forms background colour. Only the colour
 * raises PropertyChanged, so changes to Name and Address are not announced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RalriVio.Models
{
    public class BDevice : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Starts as white until a colour is set.
        /// </summary>
        private Color _backgroundColor = Color.White;
        public Color backgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
