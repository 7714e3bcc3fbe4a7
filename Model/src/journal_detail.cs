/*
 * One line of a journal, keyed by journalid plus detailno, with an account, debit, credit and
 * rate.
 */
using System;
namespace Model
{
    public class journal_detail
    {
        /// <summary>
        /// acc_type and remark start empty, so a new line never holds null text in them.
        /// </summary>
        public journal_detail()
        {
            acc_type = "";
            remark = "";
        }
        [PrimaryKey]
        [ForeignKey]
        [ParentKey]
        public Guid journalid { get; set; }
        [PrimaryKey]
        public int detailno { get; set; }
        public Guid jaccid { get; set; }
        public string acc_type { get; set; }
        public decimal debit { get; set; }
        public decimal credit { get; set; }
        public decimal curr_rate { get; set; }
        public string remark { get; set; }
    }
}
