/*
 * Expense group keyed by expensegroupid; groupname is rebuilt on each read from acc_no,
 * description and typeofgroup, and levels are not mapped.
 */
using RalriVio.Globals;
using System;

namespace RalriVio.Models
{
    public class ExpenseGroup : Model.expense_group
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid expensegroupid { get; set; }

        public string groupname { get => Functions.GenerateExpenseGroupName(base.acc_no, base.description, base.typeofgroup); set { } }

        [SQLite.Ignore]
        public override Guid[] levels { get => base.levels; set => base.levels = value; }
    }
}
