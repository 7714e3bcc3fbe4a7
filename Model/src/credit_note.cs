/*
 * Credit notes with their detail lines, a detail variant that carries item text, a per-note
 * summary and a paged result wrapper. Details reference their note through cnoteid and are kept in
 * an Ignore-marked array, so they are loaded and saved separately from the header.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class credit_note
    {
        public credit_note()
        {
            // details has no initializer, so this constructor is what keeps it non-null on new
            // instances.
            this.details = new credit_note_detail[] { };
        }

        [PrimaryKey()]
        public virtual Guid cnoteid { get; set; } = System.Guid.NewGuid();
        [ForeignKey()]
        public Guid? cnlid { get; set; } = null;
        public string cnote_ref_id { get; set; } = "";
        public DateTime createdate { get; set; } = System.DateTime.Now;
        [ForeignKey()]
        public Guid customerid { get; set; } = Guid.Empty;
        public string note { get; set; } = "";
        public decimal total_amount { get; set; } = 0M;
        public bool used { get; set; } = false;

        /// <summary>
        /// Nullable and not marked ForeignKey, and it stays null until set.
        /// </summary>
        public Guid? cash_receive_id { get; set; } = null;

        [Ignore()]
        public credit_note_detail[] details { get; set; }
    }

    public class credit_note_detail
    {
        [PrimaryKey()]
        [ParentKey()]
        public virtual Guid cnoteid { get; set; } = System.Guid.NewGuid();
        /// <summary>
        /// A Guid rather than a sequence number, so each detail line gets a fresh random id.
        /// </summary>
        [PrimaryKey()]
        public virtual Guid detailno { get; set; } = System.Guid.NewGuid();
        public Guid? itemid { get; set; }
        public decimal? qty { get; set; }
        public string voucher_ref_id { get; set; } = "";
        public string description { get; set; } = "";

        public string cnote_type { get; set; } = FormData.SaleInfos.CNoteType.on_item;

        public decimal amount { get; set; } = 0M;
    }

    public class credit_note_detail_with_item : credit_note_detail
    {
        public string item_name { get; set; }
        public string item_code { get; set; }
        public string unit { get; set; }
    }

    public class credit_note_detail_summary
    {

        public Guid cnoteid { get; set; } = Guid.Empty;
        public decimal total_qty { get; set; } = 0;
        public decimal total_amount { get; set; } = 0M;
        public string description { get; set; } = "";
    }

    public class credit_note_result
    {
        /// <summary>
        /// total and current_count are plain ints set by whoever fills the result, and credit_notes
        /// defaults to an empty list.
        /// </summary>
        public int total { get; set; }
        public int current_count { get; set; }
        public IEnumerable<credit_note> credit_notes { get; set; } = new List<credit_note>();
    }


}
