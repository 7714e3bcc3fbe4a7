/*
 * Option value row keyed on oid for sqlite-net, with an IsSelected flag that raises
 * PropertyChanged every time it is set, even to the same value.
 */
using Model;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class OptionValue : Model.option_value, INotifyPropertyChanged
    {
        bool isSelected;
        [SQLite.PrimaryKey]
        public override Guid oid { get => base.oid; set => base.oid = value; }
        
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged itself, bindings going through that
        /// interface subscribe here; new keeps this event apart from any inherited PropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
