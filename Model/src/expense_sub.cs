/*
 * Expense subgroups under one expense group, each with a marketing flag, an account number, and
 * branches linked through expense_sub_branch rows.
 */
using System;


namespace Model
{
	public class expense_sub: common_field
	{
        public expense_sub()
        {
            this.branches = new Guid[] { };
        }

        [PrimaryKey()]
        public virtual Guid expensesubid { get; set; } = Guid.NewGuid();
        public string description { get; set; } = "";
        /// <summary>
        /// Marked ForeignKey and ParentKey to tie the subgroup to its expense_group, and it
        /// defaults to a fresh Guid that matches no group until set.
        /// </summary>
        [ForeignKey()]
        [ParentKey()]
        public Guid expensegroupid { get; set; } = Guid.NewGuid();
        public bool marketing { get; set; } = false;
        public string acc_no { get; set; } = "";

        [Ignore()][UpdateIgnore()]
        public virtual Guid[] branches { get; set; } = new Guid[] { };
    }
    public class expense_sub_branch
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid expensesubid { get; set; } = Guid.NewGuid();
        [PrimaryKey()]
        [ForeignKey()]
        public virtual Guid branchid { get; set; } = Guid.NewGuid();
    }
}
