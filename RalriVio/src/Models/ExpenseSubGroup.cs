/*
 * Expense subgroup keyed by expensesubid; subgroupname is built on each read by the item group
 * name helper from acc_no and description.
 */
using RalriVio.Globals;
using System;

namespace RalriVio.Models
{
    public class ExpenseSubGroup : Model.expense_sub
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid expensesubid { get; set; }

        [SQLite.Ignore]
        public override Guid[] branches { get; set; }

        public string subgroupname { get => Functions.GenerateItemGroupName(base.acc_no, base.description); set { } }
    }
}
