/*
 * Carries payment figures for one voucher. receive, discount_amount, discount_percent, receivable
 * and balance raise PropertyChanged, while voucherid, totalreceived, totaldiscount and
 * change_given are plain. No arithmetic links these values here, so whatever sets one must set the
 * others.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class SaleVoucherPayment : INotifyPropertyChanged
    {
        public Guid voucherid { get; set; }
        public decimal totalreceived { get; set; }
        public decimal totaldiscount { get; set; }
        public decimal change_given { get; set; }

        private decimal rec;
        public decimal receive { get => rec; set { rec = value; OnPropertyChanged(nameof(receive)); } }

        private decimal disamt;
        public decimal discount_amount { get => disamt; set { disamt = value; OnPropertyChanged(nameof(discount_amount)); } }

        private decimal dispercent;
        public decimal discount_percent { get => dispercent; set { dispercent = value; OnPropertyChanged(nameof(discount_percent)); } }

        private decimal toreceive;
        public decimal receivable { get => toreceive; set { toreceive = value; OnPropertyChanged(nameof(receivable)); } }

        private decimal bal;
        public decimal balance { get => bal; set { bal = value; OnPropertyChanged(nameof(balance)); } }

        /// <summary>
        /// Formats totaldiscount with the decimal places of the default currency, looked up on each
        /// read whatever currency the voucher uses. It has no setter and raises no notification.
        /// </summary>
        public string f_totaldiscount { get => Globals.Functions.GetNumberFormattedString(totaldiscount, Globals.Functions.GetDecimalPlace(Globals.Variables.DefaultCurrencyId)); }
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
