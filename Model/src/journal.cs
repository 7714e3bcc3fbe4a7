/*
 * A journal header holding a branch, a date, a currency and debit and credit totals, with its
 * lines in journal_details.
 */
using System;
namespace Model
{
    public class journal : common_field
    {
        /// <summary>
        /// ref_id starts as an empty string and journal_details as an empty array, so neither reads
        /// as null.
        /// </summary>
        public journal()
        {
            ref_id = "";
            journal_details = new journal_detail[] { };
        }
        [PrimaryKey]
        public Guid journalid { get; set; }
        public string ref_id { get; set; }
        public DateTime jdate { get; set; }
        public Guid branchid { get; set; }
        public string description { get; set; }
        public decimal totaldebit { get; set; }
        public decimal totalcredit { get; set; }
        public string currid { get; set; }

        [Ignore]
        public journal_detail[] journal_details { get; set; }
    }
}
