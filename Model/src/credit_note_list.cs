/*
 * A dated credit note list with an optional branch and four offer flags.
 */
using System;

namespace Model
{
    public class credit_note_list: common_field
    {
        [PrimaryKey()]
        public virtual Guid cnlid { get; set; } = System.Guid.NewGuid();
        public string cnl_ref_id { get; set; } = "";
        /// <summary>
        /// startdate and enddate both default to today's date at midnight.
        /// </summary>
        public DateTime startdate { get; set; } = DateTime.Today;
        public DateTime enddate { get; set; } = DateTime.Today;
        public string note { get; set; } = "";
        /// <summary>
        /// Nullable but defaults to Guid.Empty, so on a new list HasValue is true rather than the
        /// value being null.
        /// </summary>
        [ForeignKey()]
        public Guid? branchid { get; set; } = Guid.Empty;

        //offer - on discount
        public bool o_fixeddis { get; set; } = false;
        public bool o_dispercent { get; set; } = false;
        public bool o_disamount { get; set; } = false;
        public bool o_paybank { get; set; } = false;

    }
}
