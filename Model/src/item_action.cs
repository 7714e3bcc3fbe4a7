/*
 * Records per-person actions on items, plus the shapes built from them: comment lists, rating
 * aggregates, per-person ratings and view counts. item_action_detail extends the action row with
 * the person's name and mobile. item_action_comment holds those detailed rows with total and
 * current_count.
 */
using System;

namespace Model
{
    public class item_action
    {
        /// <summary>
        /// The key spans all four fields. One person may therefore hold several rows of the same
        /// atype on one item, told apart by detailno.
        /// </summary>
        [PrimaryKey]
        public Guid personid { get; set; }
        [PrimaryKey]
        public Guid itemid { get; set; }
        [PrimaryKey]
        public string atype { get; set; }
        [PrimaryKey]
        public int detailno { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no count.
        /// </summary>
        public int? count { get; set; }
        public string comment { get; set; }
        public DateTime atime { get; set; }
    }

    public class item_action_comment
    {
        public int total { get; set; }
        public int current_count { get; set; }
        public item_action_detail[] item_actions { get; set; }
    }

    public class item_action_rating
    {
        public float avg { get; set; }
        public int nop { get; set; }
        public int s1 { get; set; }
        public int s2 { get; set; }
        public int s3 { get; set; }
        public int s4 { get; set; }
        public int s5 { get; set; }
    }

    public class item_rating
    {
        public Guid itemid { get; set; }
        public float avg { get; set; }
        public int nop { get; set; }
    }

    public class item_action_rating_person
    {
        public Guid personid { get; set; }
        public int rating { get; set; }
    }

    public class item_detail_view_count
    {
        public Guid itemid { get; set; }
        public int count { get; set; }
    }

    public class item_action_detail : item_action
    {
        public string name { get; set; }
        public string mobile { get; set; }
    }
}
