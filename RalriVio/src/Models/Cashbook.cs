/*
 * Adds a custom_description to the cashbook report row and raises PropertyChanged when it is set,
 * so a bound view shows the edited text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class Cashbook : Model.report.cashbook, INotifyPropertyChanged
    {
        private string _custom_description;
        public string custom_description
        {
            get => _custom_description;
            set
            {
                _custom_description = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the handler into a local before the null check so the check and the call see the
        /// same delegate.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
