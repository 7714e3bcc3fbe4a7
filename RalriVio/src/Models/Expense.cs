/*
 * Expense record keyed in SQLite by expenseid, with linked account, route, subgroup and currency
 * objects that are not mapped. Description, reference id, payment, rate, subgroup and currency
 * raise PropertyChanged on set so bindings see new values. ExpenseViewGroupByCurrency is a list of
 * expenses for one currency with a total, and the two constant classes hold type codes.
 */
using RalriVio.Globals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class Expense : Model.expense, INotifyPropertyChanged
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid expenseid { get; set; }

        [SQLite.Ignore]
        public Account account { get; set; }

        [SQLite.Ignore]
        public Route route { get; set; }

        /// <summary>
        /// Raises a change notice when replaced, unlike account and route.
        /// </summary>
        [SQLite.Ignore]
        public ExpenseSubGroup expense_subgroup { get => _expense_subgroup; set { _expense_subgroup = value; OnPropertyChanged(); } }

        private ExpenseSubGroup _expense_subgroup;

        [SQLite.Ignore]
        public Currency currency { get => _currency; set { _currency = value; OnPropertyChanged(); } }
        private Currency _currency;

        public string expense_no { get; set; }
        public bool is_serverdata { get; set; }

        public override string description { get => _description; set { _description = value; OnPropertyChanged(); } }
        private string _description;

        public override string expense_ref_id { get => _expense_ref_id; set { _expense_ref_id = value; OnPropertyChanged(); } }
        private string _expense_ref_id;

        public override decimal payment { get => _payment; set { _payment = value; OnPropertyChanged(); } }
        private decimal _payment;

        public override decimal curr_rate { get => _curr_rate; set { _curr_rate = value; OnPropertyChanged(); } }
        private decimal _curr_rate;

        /// <summary>
        /// Formats payment with the decimal places of the expense's own currid, e.g. payment 250
        /// with 2 places is passed as (250, 2); writes are ignored.
        /// </summary>
        public string f_payment { get => Functions.GetNumberFormattedString(payment, Functions.GetDecimalPlace(base.currid)); set { } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null) return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ExpenseViewGroupByCurrency : List<Expense>
    {
        public string currid { get; private set; }
        public int sorting { get; private set; }
        public decimal total_payment { get; set; }
        public string f_total_payment { get => Functions.GetNumberFormattedString(total_payment, Functions.GetDecimalPlace(currid)); set { } }
        /// <summary>
        /// The total is taken as given, not summed from the expenses, so the caller keeps it
        /// matching the list; currid and sorting cannot change after construction.
        /// </summary>
        public ExpenseViewGroupByCurrency(string cid, int sort, decimal total, IEnumerable<Expense> expenses)
            : base(expenses)
        {
            currid = cid;
            sorting = sort;
            total_payment = total;
        }
    }

    /// <summary>
    /// ExpenseType and ExpenseJournalType members pair by name; only Drawing has no ExpenseType
    /// code.
    /// </summary>
    public class ExpenseType
    {
        public const string Expense = "ex";
        public const string OtherIncome = "oi";
        public const string Purchase = "pd";
    }

    public class ExpenseJournalType
    {
        public const string Expense = "EX-CP";
        public const string Drawing = "DR-CW";
        public const string OtherIncome = "OI-CR";
        public const string Purchase = "PD-CP";
    }
}
