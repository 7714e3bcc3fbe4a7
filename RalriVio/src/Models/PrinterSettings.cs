/*
 * Holds printer configuration as a bindable object, plus five constant classes that list fixed
 * text values for print service, connection type, paper size, command set and invoice footer
 * style. The settings keep those choices as plain strings. Nothing ties a property to its constant
 * list, so any comparison against a constant is an exact, case-sensitive text match, such as "80
 * mm" with its space. Only selected_printer, paper_size and copy_count raise PropertyChanged, so a
 * view bound to any other property will not see later changes.
 */
namespace RalriVio.Models
{
    public class PrinterSettings : System.ComponentModel.INotifyPropertyChanged
    {
        public string printing_service { get; set; }
        public string printer_type { get; set; }
        public string ip_address { get; set; }
        private BDevice _selected_printer;
        public BDevice selected_printer { get => _selected_printer; set { _selected_printer = value; OnPropertyChanged(); } }
        public string printer_command { get; set; }
        private string _paper_size;
        public string paper_size { get => _paper_size; set { _paper_size = value; OnPropertyChanged(); } }
        private int _copy_count;
        public int copy_count { get => _copy_count; set { _copy_count = value; OnPropertyChanged(); } }
        public string invoice_footer_style { get; set; }
        public double top_margin { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes a bare OnPropertyChanged() call inside a setter report that
        /// setter's property name. The handler is copied to a local first, so a subscriber removed
        /// between the null check and the call cannot make the call fail.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class PrintingService
    {
        public const string VALNOTEC = "VALNOTEC Print Service";
        public const string Android = "Android Print Service";
    }

    public class PrinterType
    {
        public const string Wifi = "Wifi";
        public const string Bluetooth = "Bluetooth";
    }

    public class PrintPaperSize
    {
        public const string mm100 = "100 mm";
        public const string mm80 = "80 mm";
        public const string mm58 = "58 mm";
        public const string A5 = "A5";
        public const string A4 = "A4";
    }

    public class PrintCommand
    {
        public const string POS = "ESC/POS";
        public const string Sunmi = "ESC/POS Sunmi";
    }

    public class InvoicePrintFooterStyle
    {
        public const string None = "None";
        public const string TotalBalance = "Total Balance";
    }
}
