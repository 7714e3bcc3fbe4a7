/*
 * Expense records and their journal lines, each with an optional account, a string currency code,
 * a rate, and payment and journal amounts.
 */
using System;

namespace Model
{
	public class expense : common_field
    {
        [PrimaryKey()]
        public virtual Guid expenseid { get; set; } = System.Guid.NewGuid();
        /// <summary>
        /// Defaults to the text of a new Guid, so each new expense has a distinct ref until one is
        /// assigned.
        /// </summary>
        public virtual string expense_ref_id { get; set; } = System.Guid.NewGuid().ToString();
        public DateTime expensedate { get; set; } = DateTime.Today;
        public virtual string description { get; set; } = "";
        public string journaltype { get; set; } = "expense";

        [ForeignKey()]
        public Guid? accid { get; set; } = null;
        /// <summary>
        /// Defaults to null, unlike account.currid, which defaults to an empty string.
        /// </summary>
        [ForeignKey()]
        public string currid { get; set; } = null;
        /// <summary>
        /// Defaults to 1.0, unlike account_transfer.curr_rate, which defaults to 0.
        /// </summary>
        public virtual decimal curr_rate { get; set; } = 1.0M;
        public virtual decimal payment { get; set; } = 0M;
        public decimal journal { get; set; } = 0M;
        [ForeignKey()]
        public Guid expensesubid { get; set; } = Guid.Empty;
        [ForeignKey()]
        public Guid branchid { get; set; } = Guid.Empty;
        public string imgurl { get; set; } = "";

        public Guid? refid { get; set; } = null; //transport receive id
        public Guid? routeid { get; set; } = null; //transport route id
    }

    public class expense_journal : common_field
    {
        [PrimaryKey()]
        public virtual Guid journalid { get; set; } = System.Guid.NewGuid();
        /// <summary>
        /// Not ForeignKey-marked and defaults to Guid.Empty, so the owning expense id has to be set
        /// by the caller.
        /// </summary>
        public virtual Guid expenseid { get; set; } = Guid.Empty;
        public DateTime journaldate { get; set; } = DateTime.Today;
        public string description { get; set; } = "";
        [ForeignKey()]
        public Guid? accid { get; set; } = null;
        [ForeignKey()]
        public string currid { get; set; } = null;
        public decimal curr_rate { get; set; } = 1.0M;
        public decimal payment { get; set; } = 0M;
        public decimal journal { get; set; } = 0M;
    }

}
